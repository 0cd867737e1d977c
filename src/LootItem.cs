/*
 * A loot table entry: the item to drop, an amount override and a drop chance.
 */
using System;
using UnityEngine;

[Serializable]
public class LootItem {
    public ItemData itemData;
    public ushort amountOverride;
    public float dropChance;

    public LootItem(ItemData newItemData, ushort newAmountOverride, float newDropChance) {
        itemData = newItemData;
        amountOverride = newAmountOverride;
        dropChance = newDropChance;
    }
}
