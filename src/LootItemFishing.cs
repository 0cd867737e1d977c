/*
 * A fishing loot entry: the item, a difficulty and a drop chance.
 */
using System;
using UnityEngine;

[Serializable]
public class LootItemFishing
{
    public ItemData itemData;
    public ushort difficult;
    public float dropChance;
}
