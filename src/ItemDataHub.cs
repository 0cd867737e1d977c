/*
 * Registry of every item asset, with inspector buttons for maintaining it. SortById and
 * SortByLevel remove duplicate references and rewrite itemData in place, and CheckNetworkPrefabs
 * passes the hub and networkPrefabsList to a checking helper. The three grouping buttons rebuild
 * serialized lists that group items by levelDependant (all items, common loot only, non-common
 * only) so they can be browsed in the inspector, and HideInfo empties those lists again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

[CreateAssetMenu(fileName = "ItemDataHub", menuName = "DataHub/ItemDataHub")]
public class ItemDataHub : ScriptableObject
{
    public ItemData[] itemData;
    public NetworkPrefabsList networkPrefabsList;

    [InspectorButton("SortById")]
    public bool sortById;
        
    [InspectorButton("SortByLevel")]
    public bool sortByLevel;
    
    [InspectorButton("CheckNetworkPrefabs")]
    public bool Check;
    
    [Space]
    [Header("All items By Level")]
    [InspectorButton("ItemsByLevel")]
    public bool itemsByLevel;
    /// <summary>
    /// Index i holds the items whose levelDependant is i; filled only by ItemsByLevel, and saved
    /// with the asset because it is serialized.
    /// </summary>
    [SerializeField]
    List<DataArray<ItemData>> itemsByLevelDependant = new List<DataArray<ItemData>>();
    
    [Space]
    [Header("Common Loot By Level")]
    [InspectorButton("LootBoxItemsByLevel")]
    public bool lootBoxItemsByLevel;
    [SerializeField]
    List<DataArray<ItemData>> lootBoxItemsByLevelDependant = new List<DataArray<ItemData>>();
    
    [Space]
    [Header("Not Common Loot By Level")]
    [InspectorButton("NotCommonItemsByLevel")]
    public bool notCommonItemsByLevel;
    [SerializeField]
    List<DataArray<ItemData>> notCommonItemsByLevelDependant = new List<DataArray<ItemData>>();
    
    [Space]
    [Header("Hide All Info")]
    [InspectorButton("HideInfo")]
    public bool hideInfo;

    /// <summary>
    /// Wrapper class so a list of lists can be serialized, since Unity does not serialize nested
    /// lists directly.
    /// </summary>
    [Serializable]
    public class DataArray<T>
    {
        public List<T> listData = new List<T>();
    }

    private void SortById()
    {
        Debug.Log("ItemDataHub.Sort");
        // Distinct drops repeated references to the same asset, then List.Sort orders by id
        // through ItemData.CompareTo.
        var list = itemData.Distinct().ToList();
        list.Sort();
        itemData = list.ToArray();
    }
    
    private void SortByLevel()
    {
        Debug.Log("ItemManager.SortByLevel");
        // OrderBy is a stable sort, so items on the same level keep their current relative order.
        var sortedItems = itemData.Distinct().ToList().OrderBy(o => o.levelDependant).ToList();
        itemData = sortedItems.ToArray();
    }

    private void CheckNetworkPrefabs()
    {
        DortatroTools.CheckObjects(this, networkPrefabsList);
    }
    
    void ItemsByLevel()
    {
        Debug.Log("ItemDataHub.ShowItemsByLevel");

        // The copy is only read for levels; the items themselves are taken from itemData at the
        // same index, which lines up because neither changes during the loop.
        List<ItemData> list = itemData.ToList();
        itemsByLevelDependant.Clear();
        
        for (int i = 0; i < list.Count; i++)
        {
            int lvl = list[i].levelDependant;

            // Pads with empty groups up to lvl, so levels without items still get an empty slot; a
            // first item at level 3 creates groups 0 to 3.
            for (; itemsByLevelDependant.Count <= lvl; )
            {
                itemsByLevelDependant.Add(new DataArray<ItemData>());
            }

            if (itemsByLevelDependant[lvl] == null)
            {
                itemsByLevelDependant[lvl] = new DataArray<ItemData>();
            }
            
            itemsByLevelDependant[lvl].listData.Add(itemData[i]);
        }
    }

    void LootBoxItemsByLevel()
    {
        Debug.Log("ItemDataHub.ShowLootBoxItemsByLevel");

        List<ItemData> list = itemData.ToList();
        lootBoxItemsByLevelDependant.Clear();
        
        for (int i = 0; i < list.Count; i++)
        {
            // Only items flagged commonLootItem; NotCommonItemsByLevel takes exactly the rest, so
            // the two lists together cover itemData.
            if (list[i].commonLootItem)
            {
                int lvl = list[i].levelDependant;
                
                for (; lootBoxItemsByLevelDependant.Count <= lvl; )
                {
                    lootBoxItemsByLevelDependant.Add(new DataArray<ItemData>());
                }
                
                if (lootBoxItemsByLevelDependant[lvl] == null)
                {
                    lootBoxItemsByLevelDependant[lvl] = new DataArray<ItemData>();
                }
                
                lootBoxItemsByLevelDependant[lvl].listData.Add(itemData[i]);
            }
        }
    }

    void NotCommonItemsByLevel()
    {
        Debug.Log("ItemDataHub.ShowNotCommonItemsByLevel");

        List<ItemData> list = itemData.ToList();
        notCommonItemsByLevelDependant.Clear();
        
        for (int i = 0; i < list.Count; i++)
        {
            if (!list[i].commonLootItem)
            {
                int lvl = list[i].levelDependant;
                
                for (; notCommonItemsByLevelDependant.Count <= lvl; )
                {
                    notCommonItemsByLevelDependant.Add(new DataArray<ItemData>());
                }
                
                if (notCommonItemsByLevelDependant[lvl] == null)
                {
                    notCommonItemsByLevelDependant[lvl] = new DataArray<ItemData>();
                }
                
                notCommonItemsByLevelDependant[lvl].listData.Add(itemData[i]);
            }
        }
    }
    
    /// <summary>
    /// Clears only the three display lists; itemData is left unchanged.
    /// </summary>
    void HideInfo()
    {
        Debug.Log("ItemDataHub.HideActualRecipesInfo");
        itemsByLevelDependant.Clear();
        lootBoxItemsByLevelDependant.Clear();
        notCommonItemsByLevelDependant.Clear();
    }
}
