/*
 * Maps each KeyCode to a byte index, stored alongside a TextMeshPro sprite asset and a separate
 * holdIndexOffset byte.
 */
using System;
using TMPro;
using UnityEngine;

[CreateAssetMenu(fileName = "KeyIcons", menuName = "Data/KeyIcons", order = 0)]
public class KeyIcons : ScriptableObject
{
    [Serializable]
    public class KeyAtlasIndex : UDictionary<KeyCode, byte> { }
    
    [UDictionary.Split(50, 50)]
    public KeyAtlasIndex keyPress;
    public byte holdIndexOffset;
    public TMP_SpriteAsset spriteAsset;
}
