using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Editor checks run from the data hubs' inspector buttons.
/// </summary>
public static class DortatroTools
{
    /// <summary>
    /// Logs every networked prefab of the hub's items that the network prefab list lacks.
    /// </summary>
    public static void CheckObjects(ItemDataHub hub, NetworkPrefabsList networkPrefabsList)
    {
#if UNITY_EDITOR
        foreach (ItemData itemData in hub.itemData)
        {
            foreach (GameObject prefab in new[] { itemData.collectiblePrefab, itemData.netPrefab })
            {
                if (prefab != null && prefab.TryGetComponent(out NetworkObject _) && !networkPrefabsList.Contains(prefab))
                    Debug.LogError($"DortatroTools.CheckObjects {itemData.name}: {prefab.name} is not in {networkPrefabsList.name}");
            }
        }
#endif
    }
}
