/*
 * Serving table whose slots count as free when their itemDataId network variable is 0. A client
 * calls ServeDishesServerRpc, and the server finds that client's container and walks a copy of its
 * items. For each food or drink item it removes one unit and spawns a dish on the first free slot,
 * stopping once no slot is left.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using System.Linq;

using System;

public class ServingTable : NetworkBehaviour {

    public List<ServingTableSlot> slots;

    public int GetFreeSlotsCount() {
        return slots.FindAll(x => x.itemDataId.Value == 0).Count;// total free slots
    }

    public bool HaveFreeSlot(out ServingTableSlot slot) {
        foreach (var item in slots)
        {
            if (item.itemDataId.Value == 0)
            {
                slot = item;
                return true;
            }
        }
        slot = null;
        return false;
    }

    /// <summary>
    /// RequireOwnership is false so any client can serve; the sender's id from the RPC parameters
    /// selects whose container is used.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void ServeDishesServerRpc(ServerRpcParams serverRpcParams = default) {
        var clientId = serverRpcParams.Receive.SenderClientId;

        // get player's inventory
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet container)) {
            Debug.Log($"ServingTable.ServeDishesServerRpc GetPlayerContainer clientId={clientId}");
            return;// no container was found
        }

        if (GetFreeSlotsCount() == 0 || container.IsEmpty())
            return;// no free slots or no items

        List<Item> containerItemIdList = new List<Item>(container.items.ToList());// potential problem point since we work with copy

        for (int i = 0; i < containerItemIdList.Count; i++)
        {
            if (!ItemManager.Instance.GetItemData(containerItemIdList[i].dataId, out ItemData itemData))
            {
                Debug.Log($"ST.ServeDishesServerRpc no itemData with id={containerItemIdList[i].dataId}");
                continue;
            }

            ItemData.Type itemType = itemData.type;
            if (itemType != ItemData.Type.FoodFork
                && itemType != ItemData.Type.FoodSpoon
                && itemType != ItemData.Type.Drink)
                continue;// skip non ontarget items

            if (!HaveFreeSlot(out ServingTableSlot servingTableSlot))
                break;// no free slot

            // Each item entry yields at most one dish, and a dish appears only when removing one
            // unit succeeded.
            if (container.RemoveAmount(itemData.id, 1))
            {
                servingTableSlot.SpawnDishGameobject(itemData);// spawn on empty slot
            }
        }
    }
}
