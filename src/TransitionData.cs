/*
 * A transition asset names the item that goes in and the item that comes out.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Trans_", menuName = "Data/TransData")]
public class TransitionData : ScriptableObject {
    public uint id;
    public new string name;
    public ItemData itemIn;
    public ItemData itemOut;
}
