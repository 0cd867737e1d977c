/*
 * Tracks which container holds each live item instance and looks up static item definitions. It
 * also runs shop buying and selling, item use, tool wear and repair, and container-to-container
 * moves through Netcode server RPCs. Awake builds the definition table and a weighted common-loot
 * table, and on a server loading a save it rebuilds the item-to-container map from the saved
 * containers. After that, AddItem, EditItem and RemoveItem keep the map current. Client-side entry
 * points such as Buy and OnItemUse pre-check and send an RPC, and the server repeats the checks
 * before changing anything. GetItemSellPrice is used both for selling and for weighting loot, so
 * cheaper items drop more often.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using Random = UnityEngine.Random;

public class ItemManager : NetworkBehaviour
{
    /// <summary>
    /// Singleton set in Awake. A second instance logs an error and returns early, so its own tables
    /// are never built.
    /// </summary>
    public static ItemManager Instance;
    /// <summary>
    /// Set once in Awake: logNothing overrides both logAll and the per-manager itemManager flag.
    /// </summary>
    private bool _debugLog;

    public ItemDataHub itemDataHub;

    /// <summary>
    /// Maps definition id to ItemData. When ids are duplicated, the first entry in the hub wins and
    /// later ones are only logged.
    /// </summary>
    private Dictionary<uint, ItemData> _itemData;
    
    /// <summary>
    /// Maps definition id to a loot weight of 1 divided by the sell price of a half-filled sample
    /// item. The running total in the next field is the upper bound for the random roll.
    /// </summary>
    private Dictionary<ushort, float> _commonLootItemDropChances;
    private float _commonLootItemDropChancesSumm;

    /// <summary>
    /// Last id returned by GenId. It persists between calls, so ids rise until the wrap point.
    /// </summary>
    private uint _idIterator;

    /// <summary>
    /// Filled and used only on the server. AddItem and EditItem never accept 0 as a key, which lets
    /// callers treat container 0 as unknown.
    /// </summary>
    private Dictionary<uint, ushort> _itemContainer = new Dictionary<uint, ushort>(); // itemId, containerId
    
    [SerializeField] private NetworkPrefabsList networkPrefabsList;
    public ItemData reviveItemData;
    
    [InspectorButton(nameof(Button))]
    public bool printContent;
    /// <summary>
    /// Inspector-button handler that logs every tracked item and its container.
    /// </summary>
    private void Button()
    {
        Debug.Log($"ItemManager.Button count={_itemContainer.Count}");
        foreach (var con in _itemContainer)
        {
            Debug.Log($"- itemId={con.Key}, contId={con.Value}"); 
        }
    }
    
    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing &&
                    (DebugLog.Instance.logAll ||
                     DebugLog.Instance.itemManager);
        
        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }
        Instance = this;

        // Recreated here so the map starts empty before LoadGame fills it from the save.
        _itemContainer = new Dictionary<uint, ushort>();
        _itemData = new Dictionary<uint, ItemData>();
        
        for (byte i = 0; i < itemDataHub.itemData.Length; i++)
        {
            if (!_itemData.ContainsKey(itemDataHub.itemData[i].id))
            {
                _itemData.Add(itemDataHub.itemData[i].id, itemDataHub.itemData[i]);
            }
            else
            {
                Debug.LogError($"ItemDataHub.Awake Duplicate item id {itemDataHub.itemData[i].id}");
            }
        }

        _commonLootItemDropChances = new Dictionary<ushort, float>();
        
        for (byte i = 0; i < itemDataHub.itemData.Length; i++)
        {
            if (itemDataHub.itemData[i].commonLootItem)
            {
                // Numerator of the weight: an item selling for 50 gets weight 1/50 = 0.02.
                const float k = 1f;
                
                // The sample item is half-filled to price it. For example, maxStack 10 without
                // buyByOne gives amount ceil(5) = 5, and a base price of 100 then sells for
                // floor(100*5/10) = 50.
                Item item = new Item(itemDataHub.itemData[i]);
                if (itemDataHub.itemData[i].maxStack > 1)
                {
                    if (itemDataHub.itemData[i].buyByOne)
                    {
                        item.amount = 1;
                    }
                    else
                    {
                        item.amount = (ushort)(Mathf.CeilToInt(itemDataHub.itemData[i].maxStack * 0.5f));
                    }
                }
                else if (itemDataHub.itemData[i].maxCharge > 1)
                {
                    // Charge is set only when the item does not stack. For example, maxCharge 7
                    // gives charge ceil(3.5) = 4.
                    item.charge = (ushort)(Mathf.CeilToInt(itemDataHub.itemData[i].maxCharge * 0.5f));
                }

                float price = GetItemSellPrice(item, itemDataHub.itemData[i]);
                float chance = k / price;
                
                if (!_commonLootItemDropChances.ContainsKey(itemDataHub.itemData[i].id))
                {
                    _commonLootItemDropChances.Add(itemDataHub.itemData[i].id, chance);
                    _commonLootItemDropChancesSumm += chance;
                }
                else
                {
                    Debug.LogError($"ItemDataHub.Awake Duplicate item id {itemDataHub.itemData[i].id}");
                }
            }
        }

        // Only the server rebuilds the map, and only when a saved game is being loaded.
        if (NetworkManager.Singleton.IsServer && SaveManager.Instance.isLoadingGame)
        {
            LoadGame();
        }
    }

    /// <summary>
    /// Replays every saved container's items into the map. A duplicate item id across the save
    /// makes Dictionary.Add throw. A null container list leaves the map empty.
    /// </summary>
    private void LoadGame()
    {
        if (!NetworkManager.Singleton.IsServer)
        {
            Debug.LogError("ItemManager.LoadGame is Server only");
            return;
        }
        if (SaveManager.Instance.saveData.containers is null)
        {
            return;
        }
        
        foreach (var cont in SaveManager.Instance.saveData.containers)
        {
            foreach (var item in cont.items)
            {
                _itemContainer.Add(item.id, cont.id);
            }
        }
    }

    /// <summary>
    /// Returns false with a null definition and a log line when the id is unknown. Every RPC below
    /// relies on this lookup before acting.
    /// </summary>
    public bool GetItemData(uint id, out ItemData itemData)
    {
        if (_itemData.ContainsKey(id))
        {
            itemData = _itemData[id];
            return true;
        }
        
        Debug.Log($"ItemManager.GetItemData No item data with id={id}");
        itemData = null;
        return false;
    }

    /// <summary>
    /// Returns 0 on a client, which other methods treat as empty. On the server it advances the
    /// iterator and skips 0 and any id already in the map. When the iterator reaches 65535 it
    /// restarts at 1. For example, 65534 becomes 65535, then resets to 1, and if 1 is taken it
    /// continues to 2.
    /// </summary>
    public uint GenId()
    {
        if (!NetworkManager.Singleton.IsServer)
        {
            Debug.LogError("ItemManager.GenId is Server only");
            return 0;
        }
        
        do
        {
            _idIterator++;
            if (_idIterator == ushort.MaxValue) _idIterator = 1; // reset
        } while (_itemContainer.ContainsKey(_idIterator) || _idIterator == 0);

        return _idIterator;
    }

    /// <summary>
    /// Registers a new item in a container. Id 0 and ids already present are rejected with an
    /// error, and the map is left unchanged.
    /// </summary>
    public void AddItem(uint itemId, ushort contId)
    {
        if (!NetworkManager.Singleton.IsServer)
        {
            Debug.LogError("ItemManager.AddItem is Server only");
            return;
        }
        
        if (_debugLog) Debug.Log($"ItemManager.AddItem itemId={itemId}, contId={contId}");
        
        if (itemId != 0 && !_itemContainer.ContainsKey(itemId))
        {
            _itemContainer.Add(itemId, contId);
        }
        else
        {
            Debug.LogError($"ItemManager.AddItem Item with id={itemId} is already added");
        }
    }

    /// <summary>
    /// Re-points an already registered item to another container. Unknown ids and id 0 only log an
    /// error.
    /// </summary>
    public void EditItem(uint itemId, ushort contId)
    {
        if (!NetworkManager.Singleton.IsServer)
        {
            Debug.LogError("ItemManager.EditItem is Server only");
            return;
        }
        
        if (_debugLog) Debug.Log($"ItemManager.EditItem itemId={itemId}, contId={contId}");
        
        if (itemId != 0 && _itemContainer.ContainsKey(itemId))
        {
            _itemContainer[itemId] = contId;
        }
        else
        {
            Debug.LogError($"ItemManager.EditItem No item with id={itemId}");
        }
    }
    
    /// <summary>
    /// Returns true only if the id was tracked and has now been removed. Unknown ids log an error
    /// and return false.
    /// </summary>
    public bool RemoveItem(uint itemId)
    {
        if (!NetworkManager.Singleton.IsServer)
        {
            Debug.LogError("ItemManager.RemoveItem is Server only");
            return false;
        }
        
        // TryGetValue is used here so that logging a missing id prints container 0 instead of
        // throwing.
        if (_debugLog) Debug.Log($"ItemManager.RemoveItem itemId={itemId}, contId={(_itemContainer.TryGetValue(itemId, out var logContId) ? logContId : 0)}");
        
        if (_itemContainer.ContainsKey(itemId))
        {
            return _itemContainer.Remove(itemId);
        }

        Debug.LogError($"ItemManager.RemoveItem ERROR: No item with id={itemId}");
        return false;
    }

    // works only on a Server
    public ushort GetItemContainer(uint itemId)
    {
        // Returns 0 on a client and also for an untracked item, so callers cannot tell these two
        // cases apart.
        if (!NetworkManager.Singleton.IsServer)
        {
            Debug.LogError("ItemManager.GetItemContainer is Server only");
            return 0;
        }
        
        if (_itemContainer.ContainsKey(itemId))
        {
            return _itemContainer[itemId];
        }
        
        Debug.Log($"ItemManager.GetItemContainer no cont for itemId={itemId}");
        return 0;
    }

    /// <summary>
    /// Resolves an item through three steps: the map gives the container id, ContainerManager gives
    /// the container, and the container returns the item. Any failed step yields a default Item and
    /// a null container.
    /// </summary>
    public bool GetItemById(uint itemId, out Item item, out ContainerNet cont)
    {
        if (!NetworkManager.Singleton.IsServer)
        {
            Debug.LogError("ItemManager.GetItemById is Server only");
            item = new Item();
            cont = null;
            return false;
        }
        
        if (_itemContainer.ContainsKey(itemId) &&
            ContainerManager.Instance.GetContainer(_itemContainer[itemId], out cont) && 
            cont.GetItemById(itemId, out item, true))
        {
            return true;
        }
        
        item = new Item();
        cont = null;
        return false;
    }

    /// <summary>
    /// Client-side pre-check that mirrors the server rules. The buy sound plays straight after
    /// sending, without waiting to learn whether the server accepted the purchase.
    /// </summary>
    public void Buy(ushort itemDataId)
    {
        if (!GetItemData(itemDataId, out var itemData)) return;
        
        // An item is level-locked when it has a required level above the current one: required 3
        // at level 2 is locked. An item is quest-locked until its quest is active or completed.
        bool levelDependant = itemData.levelDependant > 0 && GameStatus.Instance.level.Value < itemData.levelDependant;
        bool questDependant = itemData.questDependant > 0 && !QuestManager.Instance.completedQuests.Contains(itemData.questDependant) && !QuestManager.Instance.activeQuests.Contains(itemData.questDependant);
        if (levelDependant || questDependant)
        {
            return;
        }
                    
        BuyServerRpc(itemDataId);
        SoundManager.Instance.Play(SoundEvent.ShopBuy);
    }

    [ServerRpc(RequireOwnership = false)]
    private void BuyServerRpc(ushort itemDataId, ServerRpcParams serverRpcParams = default)
    {
        // Any client may call this RPC. The sender's id selects that player's own container to
        // receive the item.
        var clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var cont))
        {
            Debug.Log($"ItemManager.BuyServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }

        if (GetItemData(itemDataId, out var itemData))
        {
            // A recipe can be held only once, so buying is refused while the player already has
            // one.
            if (itemData.type is ItemData.Type.Recipe)
            {
                if (cont.GetItemAmount(itemDataId) > 0)
                {
                    return;
                }
            }
            
            // The lock checks are repeated on the server, so the outcome does not depend on what
            // the client checked.
            bool levelDependant = itemData.levelDependant > 0 && GameStatus.Instance.level.Value < itemData.levelDependant;
            bool questDependant = itemData.questDependant > 0 && !QuestManager.Instance.completedQuests.Contains(itemData.questDependant) && !QuestManager.Instance.activeQuests.Contains(itemData.questDependant);
            if (levelDependant || questDependant)
            {
                return;
            }
            
            var price = itemData.GetItemPrice();
            // Money is taken only if enough is available, and the item is created only after
            // payment succeeds. This uses the buy price from GetItemPrice, not the sell price.
            if (GameStatus.Instance.TryRemoveMoney(price))
            {
                var item = new Item(itemData);
                // buyByOne items arrive as a single unit. Other items keep the amount set by the
                // Item constructor.
                if (itemData.buyByOne) item.amount = 1;
                cont.AddNewItem(item, PlayerManager.Instance.GetPlayerDropPos(clientId), false);
                Game.Instance.InvokeGameEvent(GameEvent.ItemBuy, itemDataId, 1);
            }
        }
        else
        {
            Debug.Log($"ItemManager.BuyServerRpc no itemData with id={itemDataId}");
        }
    }

    /// <summary>
    /// In shop state, clicking an item sells it. Otherwise only items marked usable in the
    /// inventory send a use request. The sell request is sent even for unsellable items; the server
    /// rejects those, and the sell sound plays only for sellable ones.
    /// </summary>
    public void OnItemUse(uint itemId, ItemData itemData)
    {
        if (_debugLog) Debug.Log($"ItemManager.OnItemClick itemId={itemId}");
        
        if (PlayerInventory.Instance.state == PlayerInventory.State.Shop)
        {
            SellItemServerRpc(itemId);
            PlayerUI.Instance.OnItemMouseOut();
            
            if (!itemData.playerCantSell)
                SoundManager.Instance.Play(SoundEvent.ShopSell);
        }
        else if(itemData.isInvUseable)
        {
            OnItemUseServerRpc(itemId);
                    
            PlayerUI.Instance.OnItemMouseOut();
            if (itemData.useSoundEvent != SoundEvent.None)
                SoundManager.Instance.Play(itemData.useSoundEvent);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void OnItemUseServerRpc(uint itemId, ServerRpcParams serverRpcParams = default)
    {
        var clientId = serverRpcParams.Receive.SenderClientId;
        // The container is found through the map rather than from the sender, so a client can use
        // an item in any tracked container. Container 0 means the item is not tracked.
        var contId = GetItemContainer(itemId);

        if (contId > 0)
        {
            if (ContainerManager.Instance.GetContainer(contId, out var cont))
            {
                if (cont.GetItemById(itemId, out var item, true))
                {
                    if (GetItemData(item.dataId, out var itemData))
                    {
                        if (_debugLog) Debug.Log($"ItemManager.OnItemUseServerRpc item={item}");
                        // The actual effect of using the item is delegated. The ItemUse game event
                        // then fires with a count of 1.
                        InventoryItemUseManager.Instance.UseInventoryItem(cont, itemId, itemData, clientId);                 
                        Game.Instance.InvokeGameEvent(GameEvent.ItemUse, itemData.id, 1);
                    }
                    else
                    {
                        Debug.Log($"ItemManager.OnItemUseServerRpc no ItemData for id={item.dataId}");
                    }
                }
                else
                {
                    Debug.Log($"ItemManager.OnItemUseServerRpc no item with id={itemId} in contId={itemId}");
                }
            }
            else
            {
                Debug.Log($"ItemManager.OnItemUseServerRpc no cont with contId={itemId}");
            }
        }
        else
        {
            Debug.Log($"ItemManager.OnItemUseServerRpc contId={itemId}");
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void SellItemServerRpc(uint itemId, ServerRpcParams serverRpcParams = default)
    {
        var clientId = serverRpcParams.Receive.SenderClientId;
        // Only items in the sender's own container can be sold.
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var cont))
        {
            Debug.Log($"ItemManager.SellItemServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }
        if (cont.GetItemById(itemId, out var item, true))
        {
            if (GetItemData(item.dataId, out var itemData))
            {
                if (!itemData.playerCantSell)
                {
                    // Money is added only after the removal succeeds, priced from the item's
                    // current amount, charge or durability.
                    if (cont.RemoveItemById(itemId))
                    {
                        GameStatus.Instance.AddMoney(GetItemSellPrice(item, itemData));
                        Game.Instance.InvokeGameEvent(GameEvent.ItemSell, itemData.id, 1);
                    }
                }
            }
            else
            {
                Debug.LogWarning($"ItemManager.SellItemServerRpc no itemData with id={item.dataId}");
            }
        }
        else
        {
            Debug.LogWarning($"ItemManager.SellItemServerRpc no item with id={itemId}");
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void DamageToolServerRpc(uint itemId, ServerRpcParams serverRpcParams = default)
    {
        var clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var cont))
        {
            Debug.Log($"ItemManager.DamageToolServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }
        if (cont.GetItemById(itemId, out var item, false))
        {
            if (GetItemData(item.dataId, out var itemData))
            {
                // Wear is applied per hit. Durability 10 with 3 per hit becomes 7. Durability 3
                // with 3 per hit is not greater, so the tool is removed instead of reaching 0.
                if (item.durability > itemData.durabilityPerHit)
                {
                    item.durability -= itemData.durabilityPerHit;
                    cont.SetItemById(itemId, item);
                }
                else
                {
                    cont.RemoveItemById(itemId);
                }
            }
            else
            {
                Debug.LogWarning($"ItemManager.SellItemServerRpc no itemData with id={item.dataId}");
            }
        }
        else
        {
            Debug.LogWarning($"ItemManager.SellItemServerRpc no item with id={itemId}");
        }
    }

    /// <summary>
    /// Only the first matching rule applies. A durable furniture item with price 120 and 2 repairs
    /// sells for floor(120/3) = 40. A partial stack of 3 out of 10 at price 100 sells for 30, while
    /// a full stack keeps the full price. A charged item with a clean container sells for that
    /// container's price plus the charge share. A durable item at 4/10 durability with price 50
    /// sells for 20.
    /// </summary>
    public ushort GetItemSellPrice(Item item, ItemData itemData)
    {
        int price = itemData.price;
        if (itemData.type == ItemData.Type.Furniture && itemData.durability > 0)
        {
            price = Mathf.FloorToInt(price * 1f / (1f + item.repairCount));
        }
        else if (itemData.maxStack > 1 && item.amount < itemData.maxStack)
        {
            price = Mathf.FloorToInt(price * 1f * item.amount / itemData.maxStack);
        }
        else if (itemData.maxCharge > 0 && itemData.containerClean != null)
        {
            price = itemData.containerClean.price + Mathf.FloorToInt((price * 1f * item.charge / itemData.maxCharge));
        }
        else if (itemData.durability > 0 && item.durability < itemData.durability)
        {
            price = Mathf.FloorToInt((price * 1f * item.durability / itemData.durability));
        }

        // The price is computed as an int and returned cast to ushort.
        return (ushort)price;
    }

    [ServerRpc(RequireOwnership = false)]
    public void MoveItemToContServerRpc(uint itemId, ushort itemContId, ushort toContId, ServerRpcParams serverRpcParams = default)
    {
        // Only the server's own calls move items: a client has no say over other containers.
        if (serverRpcParams.Receive.SenderClientId != Unity.Netcode.NetworkManager.ServerClientId) return;

        // A zero item or zero target means there is nothing to move.
        if (itemId is 0 || toContId == 0)
        {
            return; // empty
        }
        
        if (_debugLog) Debug.Log($"ItemManager.MoveItemToContServerRpc itemId={itemId}, toContId={toContId}");

        // The map is consulted first. If it does not know the item, the caller-supplied container
        // is accepted only if that container actually holds the item.
        var fromContId = GetItemContainer(itemId);
        if (fromContId == 0) // we do not know from where
        {
            // possible that item is not added to any con yet (equipped case)
            if (itemContId != 0 && ContainerManager.Instance.GetContainer(itemContId, out var itemCont) &&
                itemCont.GetItemById(itemId, out var _, false))
            {
                fromContId = itemContId;
            }
            else
            {
                Debug.LogError($"ItemManager.MoveItemToContServerRpc itemId={itemId}, fromContId==0, itemCont={itemContId}");
                return;
            }
        }
        
        if (ContainerManager.Instance.GetContainer(fromContId, out var fromCont) &&
            ContainerManager.Instance.GetContainer(toContId, out var toCont) &&
            fromCont.GetItemById(itemId, out var item, true))
        {
            // Clearing the id makes the target container add the item as a new entry instead of
            // matching the old id.
            item.id = 0; // to add new one in toCont
            if (toCont.AddNewItem(item, out var restAmount, false))
            {
                // A partial fit writes the leftover amount back into the source container under
                // the original id. A full fit removes the item from the source. If AddNewItem
                // fails, the source is left untouched.
                if (restAmount > 0)
                {
                    item.id = itemId;
                    item.amount = restAmount;
                    fromCont.SetItemById(itemId, item);
                }
                else
                {
                    fromCont.RemoveItemById(itemId);
                }
            }
        }
    }

    /// <summary>
    /// Weighted roll that walks the dictionary and subtracts each weight until the roll falls
    /// within one. For example, with weights A 0.02 and B 0.05 (sum 0.07), a roll of 0.03 skips A,
    /// leaves 0.01, and picks B. Locked picks are rerolled, with up to 11 tries in total.
    /// </summary>
    public Item GetCommonLootItem()
    {
        ushort itemId = 0;
        float rnd = Random.Range(0f, _commonLootItemDropChancesSumm);

        if (_debugLog) Debug.Log($"ItemManager.GetCommonLootItem rnd={rnd}");

        for (int i = 0; i <= 10; i++)
        {
            if (i > 0) rnd = Random.Range(0f, _commonLootItemDropChancesSumm);
            // rnd loot pick
            foreach (var iter in _commonLootItemDropChances)
            {
                if (rnd <= iter.Value)
                {
                    itemId = iter.Key;
                    break;
                }

                rnd -= iter.Value;
            }
        
            // check unlocks
            if (GetItemData(itemId, out var itemData))
            {
                bool levelDependant = itemData.levelDependant > 0 && GameStatus.Instance.level.Value < itemData.levelDependant;
                bool questDependant = itemData.questDependant > 0 && !QuestManager.Instance.completedQuests.Contains(itemData.questDependant) && !QuestManager.Instance.activeQuests.Contains(itemData.questDependant);
                bool locked = levelDependant || questDependant;
                if (_debugLog) Debug.Log($"- try {itemData.name}({itemId}), locked={locked}");
                if (!locked) // if ok - return loot item
                {
                    Item item = new Item(itemData);
                    if (itemData.maxStack > 1)
                    {
                        // The integer Random.Range excludes its upper bound, so the amount is 1 to
                        // maxStack.
                        item.amount = (ushort)Random.Range(1, itemData.maxStack + 1);
                    }
                    else if (itemData.maxCharge > 1)
                    {
                        // Charge is 1 to maxCharge-1, because the upper bound is exclusive here
                        // too.
                        item.charge = (ushort)Random.Range(1, itemData.maxCharge);
                    }
                    return item;
                }
            }
        }
     
        // bad case
        return new Item(_itemData[10]);
    }

    // Events
    public bool UseItemOnItem(ItemData.UseItemOnItemType useType, uint useItemId, ItemData useItemData, uint onItemId)
    {
        // Only the RepairTool use type is handled. Every other type returns false.
        if (useType == ItemData.UseItemOnItemType.RepairTool)
        {
            return RepairTool(useItemId, useItemData, onItemId);
        }
        
        return false;
    }

    /// <summary>
    /// Consumes one unit of the used item to repair the tool. Each repair lowers the tool's ceiling
    /// by durabilityDecreasePerRepair. The tool must be below the ceiling for its current repair
    /// count. For example, max 100, decrease 10, 1 repair and current 50: the ceiling is 90, so the
    /// repair goes ahead, the count becomes 2 and durability becomes 80.
    /// </summary>
    private bool RepairTool(uint itemId, ItemData itemData, uint toolItemId)
    {
        if (_debugLog) Debug.Log($"ItemManager.RepairTool item={itemData.name}({itemId}), toolItemId={toolItemId}");
        
        if (GetItemById(toolItemId, out var toolItem, out var toolItemCont) 
            && GetItemData(toolItem.dataId, out var toolItemData) 
            && toolItemData.type == ItemData.Type.Tool && toolItem.durability < toolItemData.durability - toolItemData.durabilityDecreasePerRepair * toolItem.repairCount
            && GetItemById(itemId, out var updItem, out var updItemCont)
            && updItemCont.RemoveItemAmount(itemId, 1))
        {
            //update tool
            toolItem.repairCount++;
            // The new durability uses the repair count after the increment, so each repair
            // restores to a lower value than the last.
            toolItem.durability = (ushort)(toolItemData.durability - toolItemData.durabilityDecreasePerRepair * toolItem.repairCount);
            // The tool's state is written back only after the consumed unit has been removed from
            // its container.
            toolItemCont.SetItemById(toolItemId, toolItem);
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Applies the same repair formula to a tool in the sender's own container, but without
    /// consuming any item.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void RepairToolServerRpc(uint itemId, ServerRpcParams serverRpcParams = default)
    {
        if (_debugLog) Debug.Log($"ItemManager.RepairToolServerRpc itemId={itemId}");
        
        var clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var cont))
        {
            Debug.Log($"ItemManager.DamageToolServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }
        
        if (cont.GetItemById(itemId, out var item, false) && GetItemData(item.dataId, out var itemData) 
               && itemData.type == ItemData.Type.Tool
               && item.durability < itemData.durability - itemData.durabilityDecreasePerRepair * item.repairCount)
        {
            //update tool
            item.repairCount++;
            item.durability = (ushort)(itemData.durability - itemData.durabilityDecreasePerRepair * item.repairCount);
            // The updated copy must be stored back with SetItemById for the change to take effect
            // in the container.
            cont.SetItemById(itemId, item);
        }
    }
}
