/*
 * Applies the effects of usable inventory items to the player identified by a client id.
 * UseInventoryItem runs the potion pass and then the food pass. Each pass matches the item data
 * against its configured list, takes one unit from the container per match and applies that
 * entry's instant and continuous effects. The food pass also hands back a dirty container item
 * when the food defines one, and teleports reach only the owning client through a client RPC.
 */
using Items.UsableInventoryItem;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class InventoryItemUseManager : NetworkBehaviour
{
    public List<UsableInventoryItem> potions = new List<UsableInventoryItem>();
    public List<UsableInventoryItem> food = new List<UsableInventoryItem>();

    public static InventoryItemUseManager Instance;

    private bool _debugLog = false;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing
            && (DebugLog.Instance.logAll || DebugLog.Instance.inventoryItemUseManager);

        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }
        Instance = this;
    }


    /// <summary>
    /// Both passes run on every call, so item data listed as both potion and food is consumed and
    /// applied twice.
    /// </summary>
    public void UseInventoryItem(ContainerNet cont, uint itemId, ItemData itemData, ulong clientId)
    {
        if (_debugLog)
        {
            Debug.Log(string.Format("ItemManager.UsePotion clientId={0}, itemId={1}({2})", clientId, itemId, itemData.name));
        }

        PlayerNet player = PlayerManager.Instance.players[clientId];

        UsePotion(cont, itemId, itemData, player);
        UseFood(cont, itemId, itemData, clientId, player);
    }

    // wszystko na serwerze

    private void UsePotion(ContainerNet cont, uint itemId, ItemData itemData, PlayerNet player)
    {
        // The loop does not stop at the first match, so each entry with this item data removes
        // another unit, and effects apply only when the removal succeeds.
        for (int i = 0; i < potions.Count; i++)
        {
            if (potions[i].itemData == itemData)
            {
                if (cont.RemoveItemAmount(itemId, 1))
                {
                    AddEffects(player, potions, i);
                }
            }
        }
    }

    private void UseFood(ContainerNet cont, uint itemId, ItemData itemData, ulong clientId, PlayerNet player)
    {
        for (int i = 0; i < food.Count; i++)
        {
            if (food[i].itemData == itemData)
            {
                if (cont.RemoveItemAmount(itemId, 1))
                {
                    AddEffects(player, food, i);
                    if (itemData.containerDirty != null)
                    {
                        GiveDirtyFoodContainer(itemData, clientId);
                    }
                }
            }
        }
    }

    private void AddEffects(PlayerNet player, List<UsableInventoryItem> itemsList, int i)
    {
        for (int j = 0; j < itemsList[i].instantEffects.Count; j++)
        {
            InstantEffect instantEffect = itemsList[i].instantEffects[j];
            // Teleportation sends the player to the first spawn position, and Wormhole sends them
            // to a random walkable NavMesh point.
            if (instantEffect.effectType == EffectsController.EffectType.HealthRestore)
            {
                RestoreHealth(player, instantEffect);
            }
            if (instantEffect.effectType == EffectsController.EffectType.Teleportation)
            {
                TeleportPlayer(player.OwnerClientId, PlayerManager.Instance.playerSpawnPos[0].position);
            }
            if (instantEffect.effectType == EffectsController.EffectType.Wormhole)
            {
                Vector3 pos = SpawnManager.Instance.GetRandomWalkableNavMeshPoint();
                TeleportPlayer(player.OwnerClientId, pos);
            }
        }

        for (int j = 0; j < itemsList[i].continuousEffects.Count; j++)
        {
            // Up to three property values are packed into a Vector3Int, with missing ones left at
            // 0, so properties 5 and 2 give (5, 2, 0).
            int[] value = new int[3];
            ContinuousEffect continuousEffect = itemsList[i].continuousEffects[j];
            for (int k = 0; k < continuousEffect.effectProperties.Count && k < 3; k++)
            {
                value[k] = continuousEffect.effectProperties[k].value;
            }
            Vector3Int v = new Vector3Int(value[0], value[1], value[2]);
            player.GetComponent<EffectsController>().AddEffectServerRpc(continuousEffect.effectType, continuousEffect.duration, v);
        }
    }

    private void TeleportPlayer(ulong clientId, Vector3 position)
    {
        // Only the server sends the RPC, and the params target just the given client.
        if (!IsServer)
        {
            return;
        }

        ClientRpcParams clientRpcParams = new ClientRpcParams
        {
            Send = new ClientRpcSendParams
            {
                TargetClientIds = new ulong[] { clientId }
            }
        };
        TeleportClientRpc(position, clientRpcParams);
    }


    [ClientRpc]
    private void TeleportClientRpc(Vector3 position, ClientRpcParams clientRpcParams = default)
    {
        // Runs on the targeted client, which teleports its own PlayerNet.Instance.
        PlayerNet.Instance.Teleport(position, false);
    }

    private void RestoreHealth(PlayerNet player, InstantEffect effect)
    {
        // The amount is clamped to the missing health, so with max 100, hp 80 and a value of 50,
        // hpNeeded is 20 and hp becomes 100.
        int hpNeeded = player.GetMaxHpValue() - player.hp.Value;
        int restore = System.Math.Clamp(effect.effectProperties[0].value, 0, hpNeeded);

        player.hp.Value += (short)restore;
    }

    /// <summary>
    /// Nothing is given if the player has no container; otherwise one unit of the dirty container
    /// item is added at the player's drop position.
    /// </summary>
    private void GiveDirtyFoodContainer(ItemData itemData, ulong clientId)
    {
        ContainerNet cont;
        if (ContainerManager.Instance.GetPlayerContainer(clientId, out cont))
        {
            Item newCont = new Item(itemData.containerDirty);
            newCont.amount = 1;
            cont.AddNewItem(newCont, PlayerManager.Instance.GetPlayerDropPos(clientId), false);
        }
    }
}
