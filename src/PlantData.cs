/*
 * Asset describing one plant: seed and grown items, a view prefab, grow time and take amount.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "0-Plant", menuName = "Data/PlantData")]
public class PlantData : ScriptableObject
{
    public ushort id;
    public string name;
    public ItemData seedItem;
    public ItemData grownPlantItem;
    public GameObject plantView;
    public ushort growTime;
    public ushort takeAmount;
}
