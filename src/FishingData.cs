/*
 * Holds the fishing loot table and difficulty presets, and picks a catch by weighted random draw.
 * An item's weight is its dropChance in items unless SetDropChance has stored an override for its
 * id; RemoveDropChance and ResetDropChance remove overrides again. GetRandomItemDataId and the
 * ListItems button both read weights through GetDropChance, so overrides take effect at once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "FishingData", menuName = "Data/FishingData", order = 0)]
public class FishingData : ScriptableObject
{
    [SerializeField]
    public LootItemFishing[] items;
    
    public List<FishingDifficulty> difficulties;

    [System.Serializable]
    public class FishingDifficulty
    {
        public string name;
        public int minAmplitude;
        public int maxAmplitude;
        public float minTime;
        public float maxTime;
        public int holdTime;
    }
    
    [InspectorButton("ListItems")]
    public bool listItems;
    
    private void ListItems()
    {
        Debug.Log("FishingData.ListItems");
        
        foreach (var item in items)
        {
            Debug.Log($"- {item.itemData.id}, {item.itemData.name}, {item.difficult}, {GetDropChance(item.itemData.id)}");
        }
    }
    
    /// <summary>
    /// Get random itemId, based on drop chance.
    /// </summary>
    public ushort GetRandomItemDataId(out LootItemFishing lootItem)
    {
        // Zero and null are returned if no item is picked, for example when items is empty.
        ushort dataId = 0;
        lootItem = null;
    
        float totalChance = 0f;
        foreach (var item in items)
        {
            totalChance += GetDropChance(item.itemData.id);
        }

        // Draws in [0, totalChance], then walks items, subtracting each weight until the remainder
        // fits. With weights 2, 3, 5 and a draw of 4.2: 4.2 > 2 leaves 2.2, which is <= 3, so the
        // second item wins.
        var randomValue = UnityEngine.Random.Range(0f, totalChance);
        foreach (var item in items)
        {
            var chance = GetDropChance(item.itemData.id);
            // Uses <=, so a draw of exactly 0 picks the first item even if its weight is 0.
            if (randomValue <= chance)
            {
                dataId = item.itemData.id;
                lootItem = item;
                break;
            }

            randomValue -= chance;
        }

        return dataId;
    }
    
    /// <summary>
    /// Change drop chance by individual ItemData object.
    /// </summary>
    public void SetDropChance(ushort dataId, float v)
    {
        if (DebugLog.Instance.fishing)
        {
            Debug.Log($"FishingData.SetDropChance {dataId}, {v}");
        }
        
        // Inserts or replaces, so repeated calls for one id keep only the last value.
        if (_chanceOverride.ContainsKey(dataId))
        {
            _chanceOverride[dataId] = v;
        }
        else
        {
            _chanceOverride.Add(dataId, v);
        }
    }

    /// <summary>
    /// Get drop chance.
    /// </summary>
    public float GetDropChance(ushort dataId)
    {
        float chance = 0f;
        
        // An override wins even when it is 0, which gives the item zero weight.
        if (_chanceOverride.ContainsKey(dataId))
        {
            chance = _chanceOverride[dataId];
        }
        else
        {
            // The loop does not stop at a match, so if an id appears twice the last entry's
            // dropChance is used; ids that are not found get 0.
            foreach (var item in items)
            {
                if (item.itemData.id == dataId)
                {
                    chance = item.dropChance;
                }
            }
        }

        return chance;
    }
    
    /// <summary>
    /// Remove not unique drop chance.
    /// </summary>
    public void RemoveDropChance(ushort dataId)
    {
        if (DebugLog.Instance.fishing)
        {
            Debug.Log($"FishingData.RemoveDropChance {dataId}");
        }
            
        if (_chanceOverride.ContainsKey(dataId))
        {
            _chanceOverride.Remove(dataId);
        }
    }

    /// <summary>
    /// Remove all overridden params.
    /// </summary>
    public void ResetDropChance()
    {
        if (DebugLog.Instance.fishing)
        {
            Debug.Log($"FishingData.ResetDropChance");
        }
            
        _chanceOverride.Clear();
    }

    /// <summary>
    /// Get loot item.
    /// </summary>
    public LootItemFishing GetLootItemByDataId(ushort dataId)
    {
        // Returns null when no entry has this id; unlike GetDropChance, the first match wins.
        return items.FirstOrDefault(item => item.itemData.id == dataId);
    }

    /// <summary>
    /// Get fishing difficulty parameters.
    /// </summary>
    public FishingDifficulty GetFishingDifficultyByIndex(int index)
    {
        // Indices at or past Count fall back to the first preset.
        return index < difficulties.Count ? difficulties[index] : difficulties[0];
    }
    
    /// <summary>
    /// Unity does not serialize a Dictionary, so overrides exist only in memory while the asset is
    /// loaded.
    /// </summary>
    private Dictionary<ushort, float> _chanceOverride = new Dictionary<ushort, float>();
}
