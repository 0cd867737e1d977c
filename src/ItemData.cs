/*
 * Defines one item type as an asset: identity, inventory and selling rules, price, prefabs,
 * self-use effects and item-on-item transitions. Items order by numeric id through CompareTo,
 * which the sort in ItemDataHub relies on. GetItemPrice turns the stored price into a per-unit
 * price for items that are bought one at a time.
 */
using System;
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(fileName = "Item_", menuName = "Data/ItemData", order = 0)]
public class ItemData : ScriptableObject, IComparable<ItemData>
{
    public enum Type
    {
        Material,
        Container,
        Resource,
        Tool,
        FoodSpoon,
        FoodFork,
        Drink,
        Recipe,
        Blueprint,
        Tech,
        Furniture,
        Seed,
        Decor,
        Food
    }

    public enum MetaType : byte
    {
        None,
        /// <summary>
        /// Place on ground etc, like floors, matressesv
        /// </summary>
        Furniture,
        /// <summary>
        /// Place on walls like picture, taxidermist mount
        /// </summary>
        Decor
    }

    /// <summary>
    /// Key compared by CompareTo and matched in id lookups such as FishingData's.
    /// </summary>
    public ushort id;
    public string name;
    public Sprite icon;
    public Type type;
    /// <summary>
    /// Also the divisor in GetItemPrice when buyByOne is set.
    /// </summary>
    public ushort maxStack;
    public ushort maxCharge;
    public ushort durability;
    public ushort durabilityPerHit;
    public ushort durabilityDecreasePerRepair;
    /// <summary>
    /// When buyByOne is set this is the price of a full stack, not of one unit.
    /// </summary>
    public ushort price;
    public bool playerCantSell;
    public bool playerCantDrop;
    public bool buyByOne;
    public bool quest;
    public bool shopItem;
    public bool alchemicalIngredient;
    public bool commonLootItem;
    public byte levelDependant;
    public ushort questDependant;
    public bool doNotSave;

    public GameObject collectiblePrefab;
    public GameObject fpPrefab;
    public GameObject tpPrefab;
    public GameObject netPrefab;
    
    public enum InventoryUseType : byte
    {
        None = 0,
        Recipe = 1,
        Food = 2,
        JuiceDrink = 3,
        AlcoholDrink = 4,
        HealthPotionSmall = 5,
        HealthPotionMedium = 6,
        HealthPotionBig = 7,
        ResistPhysicalPotion = 10,
        ResistFirePotion = 11,
        ResistIcePotion = 12,
        ResistWaterPotion = 13,
        ResistGroundPotion = 14,
        ResistPoisonPotion = 15,
    }
    /// <summary>
    /// Maps each self-use effect type to an integer amount.
    /// </summary>
    [Serializable] public class InvUse : UDictionary<InventoryUseType, int> { }
    
    /// <summary>
    /// Item-to-item pairs, used for transitions.
    /// </summary>
    [Serializable] public class ItemDataPair : UDictionary<ItemData, ItemData> { }

    public ItemData containerClean;
    public ItemData containerDirty;

    [TextArea]
    public string itemDescription;
    
    #region Inventory Use Item For Player self used Item
    
    [TextArea]
    public string useDescription;

    [UDictionary.Split(50, 50)]
    public InvUse invUse;
    
    public bool isInvUseable;
    public SoundEvent useSoundEvent;
    
    #endregion

    #region Item on Item Use
    
    public enum UseItemOnItemType : byte
    {
        None = 0,
        RepairTool = 1,
    }

    public UseItemOnItemType useItemOnItemType;

    [UDictionary.Split(50, 50)]
    public ItemDataPair transitions;
    #endregion
    
    /// <summary>
    /// Orders by id ascending and places null before any item; two assets with the same id compare
    /// as equal.
    /// </summary>
    public int CompareTo(ItemData itemData)
    {
        if (itemData == null)
            return 1;

        if (itemData.id == id)
            return 0;

        if (itemData.id > id)
            return -1;

        if (itemData.id < id)
            return 1;

        return 0;
    }

    /// <summary>
    /// Item price.
    /// For buy items by one unit, we must divide price.
    /// </summary>
    public ushort GetItemPrice()
    {
        if (buyByOne)
        {
            // Both operands are integers, so the division truncates: price 100 with maxStack 30
            // gives 3.
            return (ushort)Mathf.FloorToInt(price / maxStack);
        }
        
        return price;
    }
}
