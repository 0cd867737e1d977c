/*
 * Keeps a server-side registry that maps ushort ids to ContainerNet inventories and moves items
 * between them: picking up collectibles, dropping items into the world, and dragging items between
 * slots, including stacking, swapping, combining and buying or selling with shops. Preset player
 * and chest containers are registered in Awake with fixed ids, and containers created later get
 * generated ids through AddContainer. ItemManager keeps a parallel record of which container holds
 * each item id, so every move here updates both the container and that record. Clients reach the
 * server through the ServerRpc methods, and shared game money is copied into every player
 * container whenever it changes.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Works as a singleton that the first Awake sets. Nearly all mutating methods return early unless
/// running on the server.
/// </summary>
public class ContainerManager : NetworkBehaviour
{
    /// <summary>
    /// Assigned only by the first instance to run Awake; a later instance logs an error and leaves
    /// this reference unchanged.
    /// </summary>
    public static ContainerManager Instance;
    /// <summary>
    /// Next candidate for GenId. It starts at 1 because id 0 means "no container" throughout this
    /// class and in ItemManager lookups.
    /// </summary>
    private ushort _idIterator = 1;
    /// <summary>
    /// Holds player, chest and dynamically added containers under one key space, so generated ids
    /// must skip the preset ones.
    /// </summary>
    public Dictionary<ushort, ContainerNet> containers = new();
    /// <summary>
    /// Read once in Awake from the DebugLog settings: logNothing turns logging off even when logAll
    /// or storageManager is set.
    /// </summary>
    private bool _debugLog;
    
    // Containers related by ids
    public ContainerNet[] playerContainers;
    /// <summary>
    /// Chest ids start at 5, so player ids stay in 1–4 only while there are at most four player
    /// containers. Dictionary.Add throws on a duplicate key.
    /// </summary>
    public ContainerNet[] chestContainers; // Place containers on pre-made chests using script

    /// <summary>
    /// The attribute names the Log method by string, so renaming Log means updating this argument
    /// too.
    /// </summary>
    [InspectorButton("Log")]
    public bool log;
    
    /// <summary>
    /// Writes each registered key next to the id stored on the container, which makes a mismatch
    /// between the two visible.
    /// </summary>
    private void Log()
    {
        Debug.Log($"ContainerManager.Log {containers.Count}");
        foreach (var c in containers)
        {
            Debug.Log($"- {c.Key}({c.Value.id.Value}), {c.Value.items.Count}");
        }
    }
    
    private void Awake()
    {
        // Debug log
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.storageManager);

        // A duplicate returns before registering anything, so its own playerContainers and
        // chestContainers never enter the dictionary.
        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }
        Instance = this;

        // Register player containers
        for (int i = 0; i < playerContainers.Length; i++)
        {
            // Player slot i gets id i+1, and GetPlayerContainer relies on the same array order.
            // For example, index 0 becomes id 1.
            containers.Add((ushort)(i + 1), playerContainers[i]);
            playerContainers[i].id.Value = (ushort)(i + 1);
        }

        // Register chest containers
        for (int i = 0; i < chestContainers.Length; i++)
        {
            // Overwriting AddContainer because of hardcoded ids
            containers.Add((ushort)(i + 1 + 4), chestContainers[i]);
            // For example, chest index 0 becomes id 5 and index 2 becomes id 7.
            chestContainers[i].id.Value = (ushort)(i + 1 + 4);
        }

        // Saved data is applied only after both loops have run, because LoadGame indexes
        // containers by saved id and needs those keys to exist.
        if (NetworkManager.Singleton.IsServer && SaveManager.Instance.isLoadingGame)
        {
            LoadGame();
        }
    }

    private void Start()
    {
        
    }

    /// <summary>
    /// Every saved container id must match a key registered in Awake; the indexer throws for an
    /// unknown id. The restored data goes into savedContainer and not into items, and it is not
    /// used anywhere else in this class.
    /// </summary>
    private void LoadGame()
    {
        if (SaveManager.Instance.saveData.containers == null)
        {
            return;
        }
        
        foreach (var c in SaveManager.Instance.saveData.containers)
        {
            // Empty saved containers are skipped, so their savedContainer keeps whatever value it
            // had before.
            if (c.items == null || c.items.Length == 0) continue;
            containers[c.id].savedContainer = new SavedDevice.Container();
            containers[c.id].savedContainer.id = c.id;
            // The size is fixed at 5 by 5 for every restored container and is not read from the
            // save data.
            containers[c.id].savedContainer.size = new Vector2Int(5, 5);
            containers[c.id].savedContainer.items = new Item[c.items.Length];
            // Copies the array into a new one, so later edits to the container's saved items do
            // not change the save data's array itself.
            Array.Copy(c.items, containers[c.id].savedContainer.items, c.items.Length);
        }
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        
        // Only the server subscribes, because OnGameMoney writes to the containers' money network
        // variables.
        if (NetworkManager.Singleton.IsServer == false)
        {
            return;
        }
        
        GameStatus.Instance.money.OnValueChanged += OnGameMoney;
        
        // Since money is referenced inside players first time we load dude with correct value
        OnGameMoney(GameStatus.Instance.money.Value, GameStatus.Instance.money.Value);
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        
        // Unsubscribes the same handler that OnNetworkSpawn added, so a despawned manager stops
        // writing money values.
        GameStatus.Instance.money.OnValueChanged -= OnGameMoney;
    }

    /// <summary>
    /// Advances past every id already in containers and wraps from ushort.MaxValue back to 1, so it
    /// never returns 0 or 65535. The iterator is not advanced past the returned id; the caller must
    /// register it before the next call. Example: with preset ids 1–7 taken, the first call moves
    /// from 1 to 8 and returns 8.
    /// </summary>
    private ushort GenId()
    {
        if (NetworkManager.Singleton.IsServer == false)
        {
            Debug.LogError("ContainerManager.GenId is server only");
            return 0;
        }
        while (containers.ContainsKey(_idIterator)) // get new id, since can be taken by map containers
        {
            _idIterator++;
            if (_idIterator == ushort.MaxValue) _idIterator = 1;
        }
        return _idIterator;
    }
    
    public void AddContainer(ContainerNet cn)
    {
        if (NetworkManager.Singleton.IsServer == false)
        {
            Debug.LogError("ContainerManager.AddContainer is server only");
            return;
        }

        ushort id = cn.id.Value;
        // An id of 0 marks a container with no assigned id. Any nonzero id the container already
        // has is kept as it is.
        if (id == 0)
        {
            id = GenId();
            cn.id.Value = id;
        }
        
        // Should be loaded from save as full
        if (cn.items.Count > 0) // Loaded from save
        {
            // Registers each item's container with ItemManager. This runs before the duplicate-id
            // check below, so it happens even when the container itself is not added.
            foreach (var item in cn.items)
            {
                ItemManager.Instance.AddItem(item.id, cn.id.Value);
            }
        }

        if (_debugLog) Debug.Log($"ContainerManager.AddContainer {cn.id.Value}");
        // On a duplicate id the first registered container stays in the dictionary, and the new
        // one is only logged.
        if (containers.ContainsKey(id) == false)
        {
            containers.Add(id, cn);
        }
        else
        {
            if (_debugLog) Debug.Log($"ContainerManager.AddContainer Id already exists {cn.id.Value}");
        }
    }

    public bool RemoveContainer(ushort id)
    {
        if (NetworkManager.Singleton.IsServer == false)
        {
            Debug.LogError("ContainerManager.RemoveContainer Not a server");
            return false;
        }
        
        // Should be loaded from save as full
        if (containers.ContainsKey(id) == true)
        {
            // Items are unregistered from ItemManager before the container leaves the dictionary,
            // so no item points at a container id that is gone.
            if (containers[id].items.Count > 0) // Loaded from save
            {
                foreach (var item in containers[id].items)
                {
                    ItemManager.Instance.RemoveItem(item.id);
                }
            }
            return containers.Remove(id);
        }
        else
        {
            Debug.LogError($"ContainerManager.RemoveContainer ERROR: No container with id={id}");
            return false;
        }
    }
    
    /// <summary>
    /// Logs an error on every miss, so calling this just to test whether an id exists adds error
    /// lines to the log.
    /// </summary>
    public bool GetContainer(ushort id, out ContainerNet c)
    {
        if (containers.ContainsKey(id))
        {
            c = containers[id];
            return true;
        }
        
        Debug.LogError($"ContainerManager.GetContainer ERROR: No container with id={id}");
        c = null;
        return false;
    }

    public bool GetPlayerContainer(ulong clientId, out ContainerNet cont)
    {
        if (PlayerManager.Instance.playerIndex.ContainsKey(clientId))
        {
            // PlayerManager.playerIndex gives the slot index for a client, and that index is used
            // directly on playerContainers.
            cont = playerContainers[PlayerManager.Instance.playerIndex[clientId]];
            return true;
        }
        
        Debug.LogError($"ContainerManager.GetPlayerContainer clientId={clientId}");
        cont = null;
        return false;
    }
    
    //===========================================
    // Pickup
    //===========================================
    public void PickupCollectible(ulong clientId, CollectibleNet c)
    {
        if (NetworkManager.Singleton.IsServer == false)
        {
            Debug.LogError("ContainerManager.PickupCollectible Not a server");
            return;
        }

        if (_debugLog) Debug.Log($"ContainerNet.PickupCollectible collectibleId={c.id.Value}");
        
        // Reads a copy of the collectible's item value, and AddNewItem reports how much of it did
        // not fit.
        var item = c.item.Value;
        if (GetPlayerContainer(clientId, out var cn))
        {
            // When AddNewItem returns false the collectible is left untouched in the world.
            if (cn.AddNewItem(item, out var remainderPickup))
            {
                if (remainderPickup > 0)
                {
                    // A partial pickup leaves the collectible in place with only the amount that
                    // did not fit. For example, 8 picked up with room for 5 leaves 3.
                    c.ChangeAmount(remainderPickup);
                }
                else
                {
                    c.OnEmpty();
                }
            }
        }
        else
        {
            Debug.Log($"ContainerManager.PickupCollectible GetPlayerContainer {clientId}");
        }
    }

    //===========================================
    // Drop
    //===========================================
    public void OnItemDrop(uint itemId, Vector3 pos, Quaternion rot)
    {
        // Any client may call this; the server looks up the item's container itself, so the client
        // only sends the item id and the pose.
        OnItemDropServerRpc(itemId, pos, rot);
    }

    [ServerRpc(RequireOwnership = false)]
    private void OnItemDropServerRpc(uint itemId, Vector3 pos, Quaternion rot, ServerRpcParams serverRpcParams = default)
    {
        // Get container
        var contId = ItemManager.Instance.GetItemContainer(itemId);

        // ItemManager returns 0 for an item it has no container for, which matches the reserved
        // "no container" id.
        if (contId == 0)
        {
            if (_debugLog) Debug.Log($"ContainerManager.OnItemDropServerRpc No container for item id={itemId}");
            return;
        }
        
        if (GetContainer(contId, out var cont))
        {
            if (cont.GetItemById(itemId, out var item, true))
            {
                // Shop stock cannot be dropped; the return comes after the item lookup but before
                // anything is changed.
                if (cont.isShop) return;
                
                // Clears the id on the local copy only, so the spawned collectible carries no
                // container item id. The original id is still needed for the removal below.
                item.id = 0;
                
                // Forward
                var clientId = serverRpcParams.Receive.SenderClientId;
                // The throw direction comes from the sender's camera on the server-side player
                // object, not from the client's rotation argument.
                var forward = PlayerManager.Instance.players[clientId].GetComponent<PlayerMovement>().mainCamera.transform.forward;
                
                if (_debugLog) Debug.Log($"ContainerManager.OnItemDropServerRpc {item.dataId}, {item.amount}, pos={pos}");
                CollectibleManager.Instance.SpawnWithThrow(item, pos, rot, forward);

                // The collectible is spawned before the item is removed from the container.
                cont.RemoveItemById(itemId);
            }
        }
    }

    //===============================================================
    // Drag connection
    //===============================================================
    [ServerRpc(RequireOwnership = false)]
    public void OnItemDragServerRpc(uint itemId, ushort toContainerId, ushort toPlace, ServerRpcParams serverRpcParams = default)
    {
        if (_debugLog) Debug.Log($"ContainerManager.OnItemDragServerRpc itemId={itemId}, toContainerId={toContainerId}, toPlace={toPlace}");

        // Kept for the repair sound, which is played only to the client who dragged.
        var senderClientId = serverRpcParams.Receive.SenderClientId;
        
        // From container
        var fromContId = ItemManager.Instance.GetItemContainer(itemId);
        if (fromContId == 0)
        {
            Debug.LogError($"ContainerManager.OnItemDragServerRpc fromContainerId==0");
            return;
        }
        if (!GetContainer(fromContId, out var fromCont))
        {
            Debug.LogError("ContainerManager.OnItemDragServerRpc No fromContainer with id={fromContainerId}");
            return;
        }
        
        // To container
        if (!GetContainer(toContainerId, out var toCont))
        {
            Debug.LogError("ContainerManager.OnItemDragServerRpc No toContainer with id={toContainer}");
            return;
        }
        
        // Here we no longer rely on client since ids are stored in containers
        if (fromCont.GetItemById(itemId, out var fromItem, true) &&
            ItemManager.Instance.GetItemData(fromItem.dataId, out var fromItemData))
        {
            // An empty slot returns an item whose id is 0; that value selects the "to empty"
            // branches below.
            var toItem = toCont.GetItemByPlace(toPlace);

            // Dropping an item onto its own slot has matching ids and changes nothing.
            if (fromItem.id == toItem.id)
            {
                return; // moved to same place
            }

            // This is the full-stack value. The global stacking branch recomputes it from the
            // amount actually moved.
            var itemPrice = fromItemData.price * fromItem.amount;
            
            // Local shaffle
            if (fromContId == toContainerId)
            {
                if (_debugLog) Debug.Log("Local");
                
                // Items cannot be rearranged inside a shop.
                if (fromCont.isShop) return;

                if (toItem.id == 0) // Move to empty
                {
                    if (_debugLog) Debug.Log("To empty");
                    var changedItem = fromItem;
                    changedItem.order = toPlace;
                    // Only the order changes. The item stays in the same container, so ItemManager
                    // needs no update.
                    toCont.SetItemById(changedItem.id, changedItem);
                }
                else // Swap
                {
                    // Stacking needs the same data id, a stack limit above 1, and a target stack
                    // that is not already full.
                    if (fromItem.dataId == toItem.dataId &&     // Same item
                        fromItemData.maxStack > 1 &&            // Can be stacked
                        toItem.amount < fromItemData.maxStack)  // Not full
                    {
                        if (_debugLog) Debug.Log("To same");
                        toItem.amount += fromItem.amount;
                        fromItem.amount = 0;
                        // Overflow goes back to the source. For example, with maxStack 10, a
                        // target of 7 and a source of 5, the sum 12 leaves the target at 10 and 2
                        // in the source.
                        if (toItem.amount > fromItemData.maxStack)
                        {
                            fromItem.amount = (ushort)(toItem.amount - fromItemData.maxStack);
                            toItem.amount = fromItemData.maxStack;
                        }
                        toCont.SetItemById(toItem.id, toItem);

                        // A source emptied by the merge is removed instead of being kept as a
                        // zero-amount item.
                        if (fromItem.amount > 0)
                        {
                            fromCont.SetItemById(fromItem.id, fromItem);
                        }
                        else
                        {
                            fromCont.RemoveItemById(fromItem.id);
                        }
                    }
                    else if (fromItem.order != toItem.order) // Not self
                    {
                        // Mix items
                        ushort transitedItemDataId = 0;
                        if (fromItemData.transitions.Count > 0)
                        {

                            // Takes the first transition whose key data id matches the target
                            // item's data id, giving the data id that the pair turns into.
                            foreach (var t in fromItemData.transitions)
                            {
                                if (t.Key.id == toItem.dataId)
                                {
                                    transitedItemDataId = t.Value.id;
                                    break;
                                }
                            }
                        }

                        // Try use item on item
                        if (fromItemData.useItemOnItemType != ItemData.UseItemOnItemType.None && ItemManager.Instance.UseItemOnItem(fromItemData.useItemOnItemType, fromItem.id, fromItemData, toItem.id))
                        {
                            // use item on item successfull
                            if (fromItemData.useItemOnItemType == ItemData.UseItemOnItemType.RepairTool)
                            {
                                SoundManager.Instance.PlayOnClient(SoundEvent.ToolRepair, senderClientId);
                            }
                        }
                        else if (transitedItemDataId > 0)
                        {
                            if (_debugLog) Debug.Log("Mix");
                            // Get new item
                            if (ItemManager.Instance.GetItemData(transitedItemDataId, out var itemData))
                            {
                                // The combined item replaces the target in place and keeps the
                                // target's item id, so ItemManager's record for that id stays
                                // valid. The source item is consumed.
                                if (fromCont.RemoveItemById(fromItem.id))
                                {
                                    var newItem = new Item(itemData);
                                    newItem.id = toItem.id;
                                    newItem.order = toPlace;
                                    toCont.SetItemByPlace(toPlace, newItem);
                                    Game.Instance.InvokeGameEvent(GameEvent.ItemCreated, newItem.dataId);
                                }
                            }
                            else
                            {
                                Debug.Log($"ContainerManager.OnItemDragServerRpc no itemData with id={transitedItemDataId}");
                            }
                        }
                        else // Swap
                        {
                            if (_debugLog) Debug.Log("Swap");
                            // Exchanges the two items' slot orders within the same container.
                            toItem.order = fromItem.order;
                            fromItem.order = toPlace;
                            toCont.SetItemById(toItem.id, toItem);
                            fromCont.SetItemById(fromItem.id, fromItem);
                        }
                    }
                }
            }
            // Global
            else
            {
                if (_debugLog) Debug.Log("Global");

                if (toItem.id == 0) // if empty
                {
                    if (_debugLog) Debug.Log("To empty");
                    
                    // Check if player has enough money to buy
                    if (fromCont.isShop && itemPrice * fromCont.priceBuyMultipler > GameStatus.Instance.money.Value)
                    {
                        return;
                    }

                    var changedItem = fromItem;
                    changedItem.order = toPlace;
                    // Removes the item from the source, puts it in the target slot, and then
                    // points ItemManager's record at the target container.
                    fromCont.RemoveItemById(fromItem.id);
                    toCont.SetItemByPlace(toPlace, changedItem);
                    ItemManager.Instance.AddItem(changedItem.id, toCont.id.Value);

                    // Taking from a shop charges the buy price, and putting into a shop pays the
                    // sell price. Both can apply in the same move.
                    if (fromCont.isShop) GameStatus.Instance.RemoveMoneyServerRpc((ulong)(itemPrice * fromCont.priceBuyMultipler));
                    if (toCont.isShop) GameStatus.Instance.AddMoneyServerRpc((ulong)(itemPrice * toCont.priceSellMultipler));
                }
                else // Swap
                {
                    if (toItem.dataId == fromItemData.id && // Same item
                        fromItemData.maxStack > 1 &&            // Can be stacked
                        toItem.amount < fromItemData.maxStack)  // Not full
                    {
                        if (_debugLog) Debug.Log("To same");
                        
                        // Check if player has enough money to buy
                        if (fromCont.isShop && itemPrice * fromCont.priceBuyMultipler > GameStatus.Instance.money.Value)
                        {
                            return;
                        }

                        // Keeps the source amount before the merge so that the amount actually
                        // moved can be worked out afterwards.
                        var movedAmount = fromItem.amount;
                        toItem.amount += fromItem.amount;
                        fromItem.amount = 0;
                        if (toItem.amount > fromItemData.maxStack)
                        {
                            fromItem.amount = (ushort)(toItem.amount - fromItemData.maxStack);
                            toItem.amount = fromItemData.maxStack;
                        }
                        toCont.SetItemById(toItem.id, toItem);

                        if (fromItem.amount > 0)
                        {
                            fromCont.SetItemById(fromItem.id, fromItem);
                        }
                        else
                        {
                            fromCont.RemoveItemById(fromItem.id);
                        }
                        
                        // Money follows only what moved. For example, a source of 5 onto a target
                        // of 7 with maxStack 10 leaves 2 behind, so 3 units are charged or paid.
                        movedAmount -= fromItem.amount;
                        itemPrice = fromItemData.price * movedAmount;
                        if (fromCont.isShop) GameStatus.Instance.RemoveMoneyServerRpc((ulong)(itemPrice * fromCont.priceBuyMultipler));
                        if (toCont.isShop) GameStatus.Instance.AddMoneyServerRpc((ulong)(itemPrice * toCont.priceSellMultipler));
                    }
                    else
                    {
                        if (_debugLog) Debug.Log("Swap");
                        
                        // Check if player has enough money to buy
                        if (fromCont.isShop && itemPrice * fromCont.priceBuyMultipler > GameStatus.Instance.money.Value)
                        {
                            return;
                        }
                        
                        // Mix items
                        ushort transitedItemDataId = 0;
                        if (fromItemData.transitions.Count > 0)
                        {
                            foreach (var t in fromItemData.transitions)
                            {
                                if (t.Key.id == toItem.dataId)
                                {
                                    transitedItemDataId = t.Value.id;
                                    break;
                                }
                            }
                        }

                        // Try use item on item
                        if (fromItemData.useItemOnItemType != ItemData.UseItemOnItemType.None && ItemManager.Instance.UseItemOnItem(fromItemData.useItemOnItemType, fromItem.id, fromItemData, toItem.id))
                        {
                            // use item on item successfull
                            if (fromItemData.useItemOnItemType == ItemData.UseItemOnItemType.RepairTool)
                            {
                                SoundManager.Instance.PlayOnClient(SoundEvent.ToolRepair, senderClientId);
                            }
                        }
                        else if (transitedItemDataId > 0)
                        {
                            if (_debugLog) Debug.Log("Mix");
                            // Get new item
                            if (ItemManager.Instance.GetItemData(transitedItemDataId, out var itemData))
                            {
                                if (fromCont.RemoveItemById(fromItem.id))
                                {
                                    var newItem = new Item(itemData);
                                    newItem.id = toItem.id;
                                    newItem.order = toPlace;
                                    // Like the local combine, the new item keeps the target's id.
                                    // The target's container record stays correct, and the
                                    // consumed source is removed.
                                    toCont.SetItemByPlace(toPlace, newItem);
                                    Game.Instance.InvokeGameEvent(GameEvent.ItemCreated, newItem.dataId);
                                }
                            }
                            else
                            {
                                Debug.Log($"ContainerManager.OnItemDragServerRpc no itemData with id={transitedItemDataId}");
                            }
                        }
                        else // Swap
                        {
                            // After these two assignments fromItem.order is the target slot and
                            // toItem.order is the source slot, so each item is written into the
                            // other's container at the other's former place.
                            toItem.order = fromItem.order;
                            fromItem.order = toPlace;
                            toCont.SetItemByPlace(fromItem.order, fromItem);
                            fromCont.SetItemByPlace(toItem.order, toItem);
                            
                            // change item.containerId
                            ItemManager.Instance.EditItem(fromItem.id, toContainerId);
                            ItemManager.Instance.EditItem(toItem.id, fromContId);
                        }
                        
                        // Runs after the combine and use-item branches as well as the plain swap,
                        // so any global drag that gets past the money check is priced on the full
                        // dragged stack.
                        if (fromCont.isShop) GameStatus.Instance.RemoveMoneyServerRpc((ulong)(itemPrice * fromCont.priceBuyMultipler));
                        if (toCont.isShop) GameStatus.Instance.AddMoneyServerRpc((ulong)(itemPrice * toCont.priceSellMultipler));
                    }
                }
            }
        }
        else
        {
            Debug.Log($"ContainerManager.OnItemDragServerRpc no item with id={itemId} or no itemData with id={fromItem.dataId}");
        }
    }

    private void OnGameMoney(ulong previousValue, ulong newValue)
    {
        // Every player slot shares one money value, copied in from GameStatus.
        foreach (var p in playerContainers)
        {
            p.money.Value = newValue;
        }
    }

    /// <summary>
    /// Adds up the amount of one item data id across all player containers, chests excluded. It
    /// returns 0 when there are no player containers.
    /// </summary>
    public uint GetAllPlayersItemAmount(ushort itemDataId)
    {
        uint amount = 0;
        foreach (var playerContainer in playerContainers)
        {
            amount += playerContainer.GetItemAmount(itemDataId);
        }

        return amount;
    }

    /// <summary>
    /// Answers only ItemHave queries, where obj is an item data id. Id 0 and any other event return
    /// 0, and larger values are cut to ushort.
    /// </summary>
    public int GetItemHave(GameEvent e, uint obj)
    {
        if (e == GameEvent.ItemHave)
        {
            if (obj == 0) return 0;
            return (int)GetAllPlayersItemAmount((ushort)obj);
        }

        return 0;
    }

    public void InvokeItemHaveEvent(ushort itemDataId)
    {
        // Sends the current total for all players along with the event, so listeners get the
        // amount without having to query it.
        Game.Instance.InvokeGameEvent(GameEvent.ItemHave, itemDataId, (int)GetAllPlayersItemAmount(itemDataId));
    }
}
