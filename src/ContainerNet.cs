/*
 * Keeps a grid container's items in step over Unity Netcode. The server writes the NetworkList of
 * Item values and the id and size variables, and every peer rebuilds two local caches from that
 * list: the place-indexed orderedItems array and per-dataId amount and charge totals.
 * OnNetworkSpawn fills the list from a save or from initItems, builds the caches and subscribes to
 * list and size changes. OnItemListChanged then rebuilds the caches on each change and raises the
 * per-place and per-item callbacks. Server methods add, merge, split, remove and sort items and
 * register or unregister item ids with ItemManager, while ServerRpc methods let any client request
 * these edits.
 */
using System;
using System.Collections.Generic;
using Netcode.Transports.Facepunch;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public partial class ContainerNet : NetworkBehaviour
{
    /// <summary>
    /// Read once in Awake from DebugLog.Instance.storage; gates every verbose Debug.Log call below.
    /// </summary>
    bool _debugLog;
    /// <summary>
    /// Set from the save when loading; stamped into each new item's contId and used to unregister
    /// from ContainerManager on despawn.
    /// </summary>
    public NetworkVariable<ushort> id = new NetworkVariable<ushort>(0,
        NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    /// <summary>
    /// Item is a value type (NetworkList needs unmanaged elements), so every edit reads an element,
    /// changes the copy and writes it back by index. Recreated in Awake.
    /// </summary>
    public NetworkList<Item> items = new NetworkList<Item>();
    /// <summary>
    /// Sizes orderedItems in Awake and is copied into size on a fresh spawn while size is still
    /// zero.
    /// </summary>
    public Vector2Int initSize;
    /// <summary>
    /// Grid width and height; the cell count x*y bounds places in SetItemByPlace and defines
    /// IsFull.
    /// </summary>
    public NetworkVariable<Vector2Int> size = new NetworkVariable<Vector2Int>(Vector2Int.zero,
        NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    /// <summary>
    /// Starting contents for a fresh server spawn; each gets a new id and places 0, 1, 2 ... in
    /// array order.
    /// </summary>
    public Item[] initItems;
    /// <summary>
    /// When set, the container neither adds itself to nor removes itself from ContainerManager on
    /// spawn and despawn.
    /// </summary>
    [SerializeField] bool _manualRegister = false;
    /// <summary>
    /// Server Time.time of the last accepted sort, used to limit SortServerRpc to one run per
    /// second.
    /// </summary>
    float _lastSortTime = 0;
    /// <summary>
    /// Local cache indexed by place and rebuilt by UpdItemOrder; an entry whose id is 0 marks an
    /// empty place. Its length follows size through Resize.
    /// </summary>
    [NonSerialized]
    public Item[] orderedItems;
    /// <summary>
    /// Sum of amount per dataId over all items, rebuilt by UpdItemAmount and read by GetItemAmount.
    /// </summary>
    Dictionary<uint, uint> _itemAmountSumm;
    /// <summary>
    /// Sum of charge per dataId, counting only items with nonzero charge; read by GetItemCharge.
    /// </summary>
    Dictionary<uint, uint> _itemChargeSumm;
    /// <summary>
    /// Raised after every list change, after the more specific callbacks.
    /// </summary>
    public System.Action onContainerChanged;
    public System.Action<ushort> onAdd;
    public System.Action<ushort> onRemove;
    public System.Action<ushort> onChange;
    public System.Action<ushort> onValueChange;
    public System.Action<ushort, ushort> onSwap;
    public System.Action<uint> onItemChange;

    public bool hasMoney;
    public NetworkVariable<ulong> money = new NetworkVariable<ulong>(0,
        NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
    public float priceBuyMultipler = 1f;
    public float priceSellMultipler = 1f;
    public bool isShop;
    [SerializeField] Interactive interactive;
    bool hasInteractive;

    /// <summary>
    /// Set before spawn; OnNetworkSpawn reads id, size and items from it only while SaveManager
    /// reports a load in progress.
    /// </summary>
    [NonSerialized]
    public SavedDevice.Container savedContainer;

    [InspectorButton(nameof(PrintContent))]
    public bool printContent;
    /// <summary>
    /// Only items whose dataId resolves in ItemManager are logged; the others are skipped without a
    /// message.
    /// </summary>
    void PrintContent()
    {
        Debug.Log($"ContainerNet.PrintContent id={id.Value}, item count={items.Count}, size={size.Value}, oil={orderedItems.Length}");
        foreach(Item item in items)
        {
            if (ItemManager.Instance.GetItemData(item.dataId, out ItemData itemData))
            {
                Debug.Log($"Item order={item.order}, id={item.id}, iid={itemData.name}, amount={item.amount}, charge={item.charge}, durability={item.durability}/{itemData.durability}");
            }
        }
    }

    /// <summary>
    /// Subscribes Interact to the optional Interactive and creates the list and caches before
    /// spawn. orderedItems is sized from initSize here because size is not yet synced.
    /// </summary>
    void Awake()
    {
        _debugLog = DebugLog.Instance.storage;
        hasInteractive = interactive != null;
        if (hasInteractive)
        {
            interactive.onInteract += Interact;
            interactive.IsPressAvailable = true;
        }
        items = new NetworkList<Item>();
        _itemAmountSumm = new Dictionary<uint, uint>();
        _itemChargeSumm = new Dictionary<uint, uint>();
        orderedItems = new Item[initSize.x * initSize.y];
    }
    /// <summary>
    /// On the server, a load restores id, size and the stored items with their ids and places kept.
    /// A fresh spawn takes initSize when size is unset and adds initItems with generated ids, after
    /// registering with ContainerManager. Every peer then resizes, rebuilds both caches from the
    /// list it holds and subscribes last, so the initial fills raise none of the callbacks.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        if (_debugLog)
        {
            Debug.Log($"Container.OnNetworkSpawn {id.Value} IsServer={IsServer}, IsHost={IsHost}, IsClient={IsClient}, IsOwner={IsOwner}, IsOwnedByServer={IsOwnedByServer}, IsLocalPlayer={IsLocalPlayer}");
        }
        if (IsServer)
        {
            if (SaveManager.Instance.isLoadingGame && savedContainer != null)
            {
                id.Value = savedContainer.id;
                size.Value = savedContainer.size;
                // Resized at once; the later Resize(size.Value) then finds the same length and
                // returns.
                Resize(size.Value);
                if (savedContainer.items != null && savedContainer.items.Length > 0)
                {
                    foreach (Item item in savedContainer.items)
                    {
                        items.Add(item);
                    }
                }
                if (!_manualRegister)
                    ContainerManager.Instance.AddContainer(this);
            }
            else
            {
                // Only a zero size is replaced, so a size already set before spawn is kept.
                if (size.Value == Vector2Int.zero && initSize != Vector2Int.zero)
                {
                    size.Value = initSize;
                }
                if (!_manualRegister)
                    ContainerManager.Instance.AddContainer(this);
                if (initItems != null && initItems.Length > 0)
                {
                    // Places are handed out in array order from 0: three initItems take places 0,
                    // 1 and 2.
                    ushort place = 0;
                    for (int i = 0; i < initItems.Length; i++)
                    {
                        initItems[i].id = ItemManager.Instance.GenId();
                        initItems[i].order = place++;
                        initItems[i].contId = id.Value;
                        items.Add(initItems[i]);
                        ItemManager.Instance.AddItem(initItems[i].id, id.Value);
                    }
                }
            }
        }
        // Runs on every peer, so clients build their caches from the list they received at spawn.
        Resize(size.Value);
        UpdItemOrder();
        UpdItemAmount();
        size.OnValueChanged += OnSizeValueChanged;
        items.OnListChanged += OnItemListChanged;
    }
    /// <summary>
    /// Undoes the subscriptions made in Awake and OnNetworkSpawn; the server also unregisters the
    /// container id unless registration is manual.
    /// </summary>
    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        if (hasInteractive)
        {
            interactive.onInteract -= Interact;
        }
        size.OnValueChanged -= OnSizeValueChanged;
        items.OnListChanged -= OnItemListChanged;
        if (IsServer && !_manualRegister)
        {
            ContainerManager.Instance.RemoveContainer(id.Value);
        }
    }
    /// <summary>
    /// Only the array length follows a size change; its contents are refilled by the next
    /// UpdItemOrder call.
    /// </summary>
    void OnSizeValueChanged(Vector2Int previousValue, Vector2Int newValue)
    {
        Resize(newValue);
    }
    /// <summary>
    /// Rebuilds both caches before any callback, so handlers see current totals and places. Add and
    /// Insert report the new item's place and Remove and RemoveAt the removed item's place; Value
    /// events are split below.
    /// </summary>
    void OnItemListChanged(NetworkListEvent<Item> changeEvent)
    {
        if (_debugLog)
        {
            Debug.Log($"ContainerNet.OnItemListChanged containerId={id.Value}, {changeEvent.Type}, {changeEvent.Value}, prev={changeEvent.PreviousValue}");
        }
        UpdItemOrder();
        UpdItemAmount();
        Item item = changeEvent.Value;
        Item prev = changeEvent.PreviousValue;
        switch (changeEvent.Type)
        {
            case NetworkListEvent<Item>.EventType.Add:
            case NetworkListEvent<Item>.EventType.Insert:
                onAdd?.Invoke(item.order);
                break;
            case NetworkListEvent<Item>.EventType.Remove:
            case NetworkListEvent<Item>.EventType.RemoveAt:
                onRemove?.Invoke(item.order);
                break;
            case NetworkListEvent<Item>.EventType.Value:
                // The same item in the same place: only its amount, charge or durability changed.
                if (item.id == prev.id && item.dataId == prev.dataId && item.order == prev.order)
                {
                    onValueChange?.Invoke(item.order);
                }
                else
                {
                    // The slot now holds a different item or the item moved; when its place
                    // changed, both the old and new places get onChange so both cells can refresh.
                    if (item.order != prev.order)
                    {
                        onChange?.Invoke(prev.order);
                    }
                    onChange?.Invoke(item.order);
                }
                // Every Value event, from either branch, also reports the item id.
                onItemChange?.Invoke(item.id);
                break;
        }
        onContainerChanged?.Invoke();
    }

    /// <summary>
    /// Growing keeps entries at their indices and appends empty ones. Shrinking copies, in index
    /// order, each entry with nonzero dataId and amount to the front of a new array until it is
    /// full: going from 6 to 4 cells with occupied indices 1, 3 and 5 gives indices 0, 1 and 2. The
    /// list and the items' order fields are not touched.
    /// </summary>
    public void Resize(Vector2Int s)
    {
        int currentSize = orderedItems.Length;
        int newSize = s.x * s.y;
        // Equal cell counts, such as 2x3 to 3x2, keep the array unchanged.
        if (currentSize == newSize) return;
        if (currentSize > newSize)
        {
            Item[] oldItems = orderedItems;
            orderedItems = new Item[s.x * s.y];
            int index = 0;
            for (int i = 0; i < oldItems.Length; i++)
            {
                if (oldItems[i].dataId != 0 && oldItems[i].amount != 0)
                {
                    if (index >= orderedItems.Length) break;
                    orderedItems[index++] = oldItems[i];
                }
            }
        }
        else
        {
            Array.Resize(ref orderedItems, newSize);
        }
    }
    /// <summary>
    /// Overwrites the element with that id and forces the new value's id to match, so place and
    /// contId come from the caller's item. Logs an error and returns false when no element has the
    /// id.
    /// </summary>
    public bool SetItemById(uint id, Item item)
    {
        for(int i = 0; i < items.Count; i++)
        {
            if (items[i].id == id)
            {
                item.id = id;
                items[i] = item;
                return true;
            }
        }
        Debug.LogError($"ContainerNet.SetItemById No item with id={id}");
        return false;
    }
    /// <summary>
    /// Rejects places outside the x*y grid, then overwrites the element at that place or appends
    /// the item when the place is empty. The item's id and contId are used as given.
    /// </summary>
    public bool SetItemByPlace(ushort place, Item item)
    {
        if (place >= size.Value.x * size.Value.y) return false;
        item.order = place;
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].order == place)
            {
                items[i] = item;
                return true;
            }
        }
        items.Add(item);
        return true;
    }
    /// <summary>
    /// Linear scan; on a miss outItem is a default Item, whose id 0 reads as empty elsewhere.
    /// </summary>
    public bool GetItemById(uint id, out Item outItem, bool genError = true)
    {
        foreach(Item i in items)
        {
            if (i.id == id)
            {
                outItem = i;
                return true;
            }
        }
        if(genError)
            Debug.LogError($"ContainerNet.GetItemById No item with id={id}");
        outItem = new Item();
        return false;
    }
    /// <summary>
    /// genError false lets callers probe places without logging.
    /// </summary>
    public bool GetItemByPlace(ushort place, out Item outItem, bool genError = true)
    {
        foreach (Item i in items)
        {
            if (i.order == place)
            {
                outItem = i;
                return true;
            }
        }
        if(genError)
            Debug.LogError($"ContainerNet.GetItemByPlace No item with place={place}");
        outItem = new Item();
        return false;
    }
    /// <summary>
    /// Returns a default Item with id 0 for an empty place instead of reporting failure.
    /// </summary>
    public Item GetItemByPlace(ushort place)
    {
        foreach (Item i in items)
        {
            if (i.order == place)
            {
                return i;
            }
        }
        return new Item();
    }
    /// <summary>
    /// Returns 0 for an absent dataId; reflects the list as of the last UpdItemAmount.
    /// </summary>
    public uint GetItemAmount(ushort dataItemId)
    {
        if (_itemAmountSumm.ContainsKey(dataItemId))
        {
            return _itemAmountSumm[dataItemId];
        }
        return 0;
    }
    public uint GetItemCharge(ushort dataItemId)
    {
        if (_itemChargeSumm.ContainsKey(dataItemId))
        {
            return _itemChargeSumm[dataItemId];
        }
        return 0;
    }
    /// <summary>
    /// Marks every place empty by zeroing only the id, so other fields stay stale, then copies each
    /// item with a nonzero id to the index given by its order. Items whose order lies past the
    /// array stay in the list but not in the cache.
    /// </summary>
    void UpdItemOrder()
    {
        for (int i = 0; i < orderedItems.Length; i++)
        {
            orderedItems[i].id = 0;
        }
        foreach(Item i in items)
        {
            if (i.id > 0 && i.order < orderedItems.Length)
            {
                orderedItems[i.order] = i;
            }
        }
    }
    /// <summary>
    /// Two stacks of dataId 7 with amounts 5 and 3 and charges 0 and 40 give an amount total of 8
    /// and a charge total of 40. A dataId whose items all have charge 0 gets no charge entry, so
    /// GetItemCharge returns 0 for it.
    /// </summary>
    void UpdItemAmount()
    {
        _itemAmountSumm.Clear();
        for (byte i = 0; i < items.Count; i++)
        {
            if (_itemAmountSumm.ContainsKey(items[i].dataId))
            {
                _itemAmountSumm[items[i].dataId] += items[i].amount;
            }
            else
            {
                _itemAmountSumm.Add(items[i].dataId, items[i].amount);
            }
        }
        _itemChargeSumm.Clear();
        for (byte i = 0; i < items.Count; i++)
        {
            if (items[i].charge == 0) continue;
            if (_itemChargeSumm.ContainsKey(items[i].dataId))
            {
                _itemChargeSumm[items[i].dataId] += items[i].charge;
            }
            else
            {
                _itemChargeSumm.Add(items[i].dataId, items[i].charge);
            }
        }
    }
    /// <summary>
    /// Places only items with id 0, so a value that already has an id adds nothing and returns
    /// false. Unless doNotMerge is set, stackable amounts first top up existing stacks of the same
    /// dataId in list order, and the rest becomes a new item in the first empty place. leftAmount
    /// is what did not fit, and a true result (anything added) also fires ItemAdded and a client
    /// popup.
    /// </summary>
    public bool AddNewItem(Item item, out ushort leftAmount, bool doNotMerge = false)
    {
        leftAmount = item.amount;
        if (!IsServer) return false;
        ushort prevAmount = item.amount;
        if (!ItemManager.Instance.GetItemData(item.dataId, out ItemData itemData))
        {
            Debug.Log($"ContainerNet.AddNewItem no itemData with id={item.dataId}");
            return false;
        }
        if (_debugLog)
        {
            Debug.Log($"Container.AddNewItem containerId={id.Value}, {itemData.name}, item={item}, {prevAmount}");
        }
        if (item.id == 0)
        {
            // The GetItemAmount check skips the scan when the container holds none of this dataId.
            if (itemData.maxStack > 1 && GetItemAmount(item.dataId) > 0 && doNotMerge == false)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    Item ext = items[i];
                    if (ext.dataId == item.dataId && ext.amount < itemData.maxStack)
                    {
                        // With maxStack 20, an existing 15 and 10 added, ext reaches 25, so 5 is
                        // carried on and ext is capped at 20; the loop then moves to the next
                        // stack with the 5.
                        ext.amount += item.amount;
                        item.amount = 0;
                        if (ext.amount > itemData.maxStack)
                        {
                            item.amount = (ushort)(ext.amount - itemData.maxStack);
                            ext.amount = itemData.maxStack;
                        }
                        items[i] = ext;
                        if (item.amount == 0)
                        {
                            if(_debugLog)
                                Debug.Log($"Container.AddNewItem Added to existing item {ext}");
                            break;
                        }
                    }
                }
            }
            if (item.amount > 0)
            {
                // 65535 means no free place was found; a place is free when its cached id is 0.
                ushort pl = 65535;
                for (ushort i = 0; i < orderedItems.Length; i++)
                {
                    if (orderedItems[i].id == 0)
                    {
                        pl = i;
                        break;
                    }
                }
                if (pl != 65535)
                {
                    Item newItem = item;
                    newItem.id = ItemManager.Instance.GenId();
                    newItem.order = (ushort)pl;
                    newItem.contId = id.Value;
                    // The new id is registered with ItemManager together with this container's id
                    // before entering the list.
                    ItemManager.Instance.AddItem(newItem.id, id.Value);
                    items.Add(newItem);

                    // The whole remainder went into the one new item, so nothing is left.
                    item.amount = 0;
                    if (_debugLog)
                        Debug.Log($"Container.AddNewItem Added new item {newItem}");
                }
            }
        }
        leftAmount = item.amount;
        if(leftAmount != prevAmount)
        {
            // Reports only the amount actually placed: 10 offered with 4 left reports 6.
            Game.Instance.InvokeGameEvent(GameEvent.ItemAdded, item.dataId, prevAmount - leftAmount);
            NewItemsPanel.Instance.ShowItemPopupClientRpc(item.dataId, prevAmount - leftAmount, this.id.Value);
        }
        return leftAmount != prevAmount;
    }
    /// <summary>
    /// Adds what fits and spawns the remainder as a collectible at dropPos; does nothing on
    /// clients.
    /// </summary>
    public void AddNewItem(Item item, Vector3 dropPos, bool doNotMerge = false)
    {
        if (!IsServer)
            return;
        
        AddNewItem(item, out ushort left, doNotMerge);
        item.amount = left;
        if (left > 0)
            CollectibleManager.Instance.Spawn(item, dropPos, Quaternion.identity, 0);
    }

    /// <summary>
    /// Deletes the whole item with that id, unregisters it and raises ItemRemoved with an amount of
    /// 1. Returns false on a client or when no item matches.
    /// </summary>
    public bool RemoveItemById(uint itemId)
    {
        if (!IsServer) return false;
        if (_debugLog)
        {
            Debug.Log($"ContainerNet.RemoveItemById containerId={id.Value}, itemId={itemId}");
        }
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].id == itemId)
            {
                var ext = items[i];
                // Remove matches by value equality on the copied element.
                items.Remove(ext);
                ItemManager.Instance.RemoveItem(itemId);
                Game.Instance.InvokeGameEvent(GameEvent.ItemRemoved, ext.dataId, 1);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes the item at a place only if its dataId, amount and id are all nonzero, and returns
    /// ItemManager's RemoveItem result; no ItemRemoved event is raised here.
    /// </summary>
    public bool RemoveItemByPlace(uint place)
    {
        if (!IsServer) return false;
        if (_debugLog)
        {
            Debug.Log($"ContainerNet.RemoveItemByPlace containerId={id.Value}, place={place}");
        }
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].order == place
                && items[i].dataId > 0
                && items[i].amount > 0
                && items[i].id > 0)
            {
                var ext = items[i];
                items.Remove(items[i]);
                return ItemManager.Instance.RemoveItem(ext.id);
            }
        }
        return false;
    }
    /// <summary>
    /// Overwrites the element at a place and stamps that place and this container's id on it. An
    /// empty place leaves the list unchanged, and the loop does not stop at the first match.
    /// </summary>
    public void SetItem(Item item, ushort place)
    {
        if (!IsServer) return;
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].order == place)
            {
                item.order = place;
                item.contId = id.Value;
                items[i] = item;
            }
        }
    }

    public bool RemoveAmount(ushort itemDataId)
    {
        return RemoveAmount(itemDataId, 1);
    }
    /// <summary>
    /// Changes nothing unless the totals hold at least amount, then takes from stacks in list
    /// order. With stacks of 3 and 5 and 4 to remove, the 3 is queued for deletion leaving 1, and
    /// the 5 becomes 4. Emptied stacks are deleted after the loop so indices stay valid during the
    /// scan.
    /// </summary>
    public bool RemoveAmount(ushort itemDataId, ushort amount)
    {
        if (!IsServer) return false;
        if (GetItemAmount(itemDataId) < amount) return false;
        if (_debugLog)
        {
            Debug.Log($"ContainerNet.RemoveAmount Begin itemDataId={itemDataId}, amount={amount}");
        }
        List<Item> delItems = new List<Item>();
        ushort amountToRemove = amount;
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].dataId == itemDataId)
            {
                if (items[i].amount <= amountToRemove)
                {
                    amountToRemove -= items[i].amount;
                    delItems.Add(items[i]);
                }
                else
                {
                    Item ext = items[i];
                    ext.amount -= amountToRemove;
                    // SetItem writes the reduced copy back at its place.
                    SetItem(ext, ext.order);
                    amountToRemove = 0;
                }
                if (amountToRemove == 0) break;
            }
        }
        if (delItems.Count > 0)
        {
            foreach (Item i in delItems)
            {
                items.Remove(i);
                ItemManager.Instance.RemoveItem(i.id);
            }
        }
        if (_debugLog)
        {
            Debug.Log($"ContainerNet.RemoveItemAmount End amountToRemove={amountToRemove}, itemsToRemove={delItems.Count}");
        }
        return true;
    }
    /// <summary>
    /// Takes the same walk as RemoveAmount but removes whatever is there and returns the part it
    /// could not remove: with 6 held and 10 asked, all 6 go and 4 is returned. On a client, or when
    /// none is held, amount comes back unchanged.
    /// </summary>
    public ushort TryRemoveAmount(ushort itemDataId, ushort amount)
    {
        if (!IsServer) return amount;
        if (GetItemAmount(itemDataId) == 0) return amount;
        if (_debugLog)
        {
            Debug.Log($"ContainerNet.TryRemoveAmount Begin itemDataId={itemDataId}, amount={amount}");
        }
        List<Item> delItems = new List<Item>();
        ushort amountToRemove = amount;
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].dataId == itemDataId)
            {
                if (items[i].amount <= amountToRemove)
                {
                    amountToRemove -= items[i].amount;
                    delItems.Add(items[i]);
                }
                else
                {
                    Item ext = items[i];
                    ext.amount -= amountToRemove;
                    SetItem(ext, ext.order);
                    amountToRemove = 0;
                }
                if (amountToRemove == 0) break;
            }
        }
        if (delItems.Count > 0)
        {
            foreach (Item i in delItems)
            {
                items.Remove(i);
                ItemManager.Instance.RemoveItem(i.id);
            }
        }
        if (_debugLog)
        {
            Debug.Log($"ContainerNet.RemoveItemAmount End amountToRemove={amountToRemove}, itemsToRemove={delItems.Count}");
        }
        return amountToRemove;
    }
    /// <summary>
    /// Draws charge from items of this dataId in list order, skipping id 0, and returns the charge
    /// not found. An item whose charge runs out is deleted and counted in itemsRemoved, and if its
    /// data names a containerDirty item a fresh one is added through AddNewItem. With charges 2 and
    /// 6 and 5 to remove, the first item is deleted (3 still owed), the second drops to 3, and 0 is
    /// returned.
    /// </summary>
    public ushort TryRemoveCharge(ushort itemDataId, ushort charge, out ushort itemsRemoved)
    {
        itemsRemoved = 0;
        if (!IsServer) return charge;
        if (GetItemAmount(itemDataId) < 1) return charge;
        if (_debugLog)
        {
            Debug.Log($"ContainerNet.TryRemoveCharge Begin itemDataId={itemDataId}, charge={charge}");
        }
        List<Item> delItems = new List<Item>();
        ushort chargeToRemove = charge;
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].id == 0 || items[i].dataId != itemDataId) continue;
            if (items[i].charge <= chargeToRemove)
            {
                chargeToRemove -= items[i].charge;
                delItems.Add(items[i]);
            }
            else
            {
                Item ext = items[i];
                ext.charge -= chargeToRemove;
                SetItem(ext, ext.order);
                chargeToRemove = 0;
            }
            if (chargeToRemove == 0) break;
        }
        if (delItems.Count > 0)
        {
            itemsRemoved = (ushort)delItems.Count;
            if (ItemManager.Instance.GetItemData(itemDataId, out ItemData itemData))
            {
                foreach (Item i in delItems)
                {
                    items.Remove(i);
                    ItemManager.Instance.RemoveItem(i.id);
                    if(itemData.containerDirty != null)
                    {
                        Item newItem = new Item(itemData.containerDirty);
                        newItem.order = i.order;
                        if (AddNewItem(newItem, out ushort left, false))
                        {
                            if (left > 0)
                            {
                                Debug.LogError("ContainerNet.TryRemoveItemCharge");
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.Log($"ContainerNet.RemoveItemCharge no itemData with id={itemDataId}");
            }
        }
        if (_debugLog)
        {
            Debug.Log($"ContainerNet.RemoveItemCharge End chargeToRemove={chargeToRemove}, itemsRemoved={itemsRemoved}");
        }
        return chargeToRemove;
    }

    /// <summary>
    /// Any client may ask; the remainder returned by TryRemoveAmount is discarded.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void RemoveAmountServerRpc(ushort itemDataId, ushort amount)
    {
        if (_debugLog)
        {
            Debug.Log($"ContainerNet.RemoveItemAmountServerRpc Begin itemDataId={itemDataId}, amount={amount}");
        }
        TryRemoveAmount(itemDataId, amount);
    }
    /// <summary>
    /// Client request for TryRemoveCharge; the count of removed items is not sent back.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void RemoveChargeServerRpc(ushort itemDataId, ushort charge)
    {
        if (!IsServer) return;
        if (_debugLog)
        {
            Debug.Log($"ContainerNet.RemoveChargeServerRpc Begin itemDataId={itemDataId}, charge={charge}");
        }
        TryRemoveCharge(itemDataId, charge, out ushort removedItems);
    }
    /// <summary>
    /// Adds charge to one item only when its data has a maxCharge and the item is below it,
    /// clamping at maxCharge: with maxCharge 100 and charge 90, adding 30 gives 100. An itemId of 0
    /// is ignored.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void AddItemChargeServerRpc(uint itemId, ushort charge)
    {
        if (!IsServer) return;
        if (_debugLog)
        {
            Debug.Log($"ContainerNet.AddItemChargeServerRpc Begin itemId={itemId}, charge={charge}");
        }
        if (itemId > 0 && GetItemById(itemId, out Item item))
        {
            if (_debugLog)
            {
                Debug.Log($"- item={item}");
            }
            if (ItemManager.Instance.GetItemData(item.dataId, out ItemData itemData))
            {
                if (itemData.maxCharge > 0 && item.charge < itemData.maxCharge)
                {
                    item.charge += charge;
                    if (item.charge > itemData.maxCharge)
                    {
                        item.charge = itemData.maxCharge;
                    }
                    SetItemById(item.id, item);
                }
                if (_debugLog)
                {
                    Debug.Log($"- item={item}");
                }
            }
            else
            {
                Debug.Log($"ContainerNet.AddItemChargeServerRpc no itemData with id={item.dataId}");
            }
        }
    }
    /// <summary>
    /// Takes charge from one item without going below 0: with charge 10 and 25 asked, 10 is
    /// removed. The item stays in the list at charge 0.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void RemoveItemChargeServerRpc(uint itemId, ushort charge)
    {
        if (!IsServer) return;
        if (_debugLog)
        {
            Debug.Log($"ContainerNet.RemoveItemChargeServerRpc Begin itemId={itemId}, charge={charge}");
        }
        if (itemId > 0 && GetItemById(itemId, out Item item))
        {
            if (ItemManager.Instance.GetItemData(item.dataId, out ItemData itemData))
            {
                if (itemData.maxCharge > 0 && item.charge > 0)
                {
                    ushort chargeToRemove = (ushort)Mathf.Min(charge, item.charge);
                    item.charge -= chargeToRemove;
                    SetItemById(item.id, item);
                }
            }
            else
            {
                Debug.Log($"ContainerNet.RemoveItemChargeServerRpc no itemData with id={item.dataId}");
            }
        }
    }
    /// <summary>
    /// Reduces one item by v, deleting and unregistering it when v equals its amount. Returns false
    /// with no change when v exceeds the amount or the id is absent.
    /// </summary>
    public bool RemoveItemAmount(uint itemId, ushort v)
    {
        if (!IsServer) return false;
        if (_debugLog)
        {
            Debug.Log($"ContainerNet.RemoveItemAmount containerId={id.Value}, itemId={itemId}, amount={v}");
        }
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].id == itemId)
            {
                var item = items[i];
                if (item.amount > v)
                {
                    item.amount -= v;
                    items[i] = item;
                    return true;
                }
                else if (item.amount == v)
                {
                    items.Remove(item);
                    ItemManager.Instance.RemoveItem(itemId);
                    return true;
                }
            }
        }
        return false;
    }
    public void OnEmpty()
    {
        var server = IsServer;
    }
    /// <summary>
    /// Only UseUp hands this container to PlayerInventory as its external container; other events
    /// and the item arguments are ignored.
    /// </summary>
    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == Interactive.Event.UseUp)
        {
            PlayerInventory.Instance.SetExtContainer(this);
        }
    }


    /// <summary>
    /// Moves the current first element, one at a time, through ItemManager into the sender's player
    /// container until that container is full or this one is empty. The loop advances only as each
    /// move shrinks this list or fills the target. Does nothing if the sender has no player
    /// container.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void TakeAllServerRpc(ServerRpcParams serverRpcParams = default)
    {
        if (items.Count == 0) return;
        ulong clientId = serverRpcParams.Receive.SenderClientId;
        if(ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet cont))
        {
            while (!cont.IsFull() && items.Count > 0)
            {
                Item item = items[0];
                ItemManager.Instance.MoveItemToContServerRpc(item.id, item.contId, cont.id.Value);
            }
        }
    }
    public bool IsEmpty()
    {
        return items.Count == 0;
    }
    /// <summary>
    /// Counts items, not cells, so full means one item for each cell of the grid.
    /// </summary>
    public bool IsFull()
    {
        return items.Count == size.Value.x * size.Value.y;
    }
    /// <summary>
    /// Walks backwards so removals do not shift the indices still to be visited.
    /// </summary>
    public void Clear()
    {
        for (int i = items.Count - 1; i >= 0; i--)
        {
            RemoveItemById(items[i].id);
        }
    }

    /// <summary>
    /// Splits amount off a stack of a stackable item, requiring 0 &lt; amount &lt; stack size. With
    /// a stack of 10 and 3 split off, the original keeps 7 and a new unmerged item of 3 goes to the
    /// first empty place. With no empty place, it is dropped at the sender's drop position.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void SplitItemServerRpc(uint itemId, ushort amount, ServerRpcParams serverRpcParams = default)
    {
        ulong clientId = serverRpcParams.Receive.SenderClientId;
        if (GetItemById(itemId, out Item item)
            && item.amount > 1
            && amount > 0
            && amount < item.amount
            && ItemManager.Instance.GetItemData(item.dataId, out ItemData itemData)
            && itemData.maxStack > 1)
        {
            Item litem = item;
            litem.amount -= amount;
            Item ritem = item;
            // Id 0 makes AddNewItem treat it as new and give it its own id.
            ritem.id = 0;
            ritem.amount = amount;
            ritem.contId = id.Value;
            SetItemById(litem.id, litem);
            AddNewItem(ritem, PlayerManager.Instance.GetPlayerDropPos(clientId), true);
        }
    }

    /// <summary>
    /// Ignored within one second of the last sort, whichever client asks. It first merges partial
    /// stacks into earlier stacks of the same dataId, then compacts places so items fill the front.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void SortServerRpc(ServerRpcParams serverRpcParams = default)
    {
        if (Time.time - _lastSortTime < 1f)
            return;
            
        _lastSortTime = Time.time;
        if (_debugLog)
        {
            Debug.Log("ContainerNet.SortServerRpc");
        }
        // Walks from the last element down to index 1, pouring each partial litem into earlier
        // non-full stacks. Once it is empty it is removed and the inner loop stops; otherwise its
        // remainder is written back.
        for (int i = items.Count - 1; i > 0; i--)
        {
            Item litem = items[i];
            if (ItemManager.Instance.GetItemData(litem.dataId, out ItemData itemData)
                && itemData.maxStack != 1
                && litem.amount != itemData.maxStack)
            {
                for (int j = 0; j < i; j++)
                {
                    Item ritem = items[j];
                    if (ritem.id != litem.id
                        && ritem.dataId == litem.dataId
                        && ritem.amount < itemData.maxStack)
                    {
                        if (_debugLog)
                        {
                            Debug.Log($"- merge {litem} to {ritem}");
                        }
                        ritem.amount += litem.amount;
                        litem.amount = 0;
                        if (ritem.amount > itemData.maxStack)
                        {
                            litem.amount = (ushort)(ritem.amount - itemData.maxStack);
                            ritem.amount = itemData.maxStack;
                        }
                        if (_debugLog)
                            Debug.Log($"- merged {litem} to {ritem}");
                        items[j] = ritem;
                        if (litem.amount == 0)
                        {
                            if (_debugLog)
                            {
                                Debug.Log($"- removing {litem}");
                            }
                            RemoveItemById(litem.id);
                            break;
                        }
                        items[i] = litem;
                    }
                }
            }
        }
        UpdItemOrder();
        // Each occupied place, taken from the end, moves to the first empty place before it: slots
        // [A, -, -, B] become [A, B, -, -]. A at 0 has no earlier empty place and stays.
        for (int i = orderedItems.Length - 1; i > 0; i--)
        {
            Item item = orderedItems[i];
            if (item.id > 0)
            {
                ushort place = 65535;
                for (ushort j = 0; j < i; j++)
                {
                    if (orderedItems[j].id == 0)
                    {
                        place = j;
                        break;
                    }
                }
                if (place < i)
                {
                    if (_debugLog)
                    {
                        Debug.Log($"- sort {item} to {place}");
                    }
                    item.order = place;
                    SetItemById(item.id, item);
                    // Updates the local cache so later iterations see this place as taken.
                    orderedItems[place] = item;
                }
            }
        }
    }
}
