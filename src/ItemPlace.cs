/*
 * Runs a networked slot that holds one synced Item: a player looking at it sees a ghost preview of
 * the selected inventory item, and the put and take interactions send server RPCs. The server
 * checks each request against the player's container before it writes the item variable. Every
 * peer reacts to changes of that variable in OnItemChanged, which uses the new item's id, amount
 * and charge to decide whether the linked Interactive offers put or take. It also spawns or
 * destroys a model at spawnTransform and fires the add, remove or charge-empty callbacks. A true
 * inactive flag switches both interactions off, and OnNetworkSpawn subscribes the handlers and
 * then replays them once, so state set before spawn or loaded from a save is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class ItemPlace : NetworkBehaviour
{
    /// <summary>
    /// Set once in Awake from the DebugLog flags; it gates every Debug.Log in this class except the
    /// missing-data messages.
    /// </summary>
    private bool _debugLog;

    //хранит состояние работает/не работает, может быть два значения 0 и 1;
    //!! Если NS выключен, то взаимодействовать нельзя
    //нельзя перезаписать
    public bool inactiveInit;
    /// <summary>
    /// The server copies inactiveInit into this at spawn; while it is true, OnInactiveChanged turns
    /// both put and take off.
    /// </summary>
    [HideInInspector] public NetworkVariable<bool> inactive;

    [Tooltip("Предметы, которые можно поместить на это место")]
    public List<ItemData> itemDatas;

    //Какой предмет установлен
    [HideInInspector] public NetworkVariable<Item> item;
    /// <summary>
    /// Refreshed in OnItemChanged whenever the item id changes to a nonzero value. TakeServerRpc
    /// reads it on the server for maxCharge and containerDirty.
    /// </summary>
    public ItemData itemData;

    //взаимодействие с игроком
    public Interactive interactive;
    /// <summary>
    /// Cached in Awake. Without an Interactive, OnItemChanged returns at once, so itemData, canPut
    /// and canTake are never updated.
    /// </summary>
    bool hasInteractive;
    public Interactive.Event putEvent, takeEvent;
    /// <summary>
    /// Local flags rebuilt by OnItemChanged; canPut also decides whether LookOver starts a preview.
    /// </summary>
    bool canPut, canTake;

    [Tooltip("Нужно ли спаунить предмет при установке")]
    public bool spawnItem;
    /// <summary>
    /// Keeps OnItemChanged from instantiating a second model while one already sits at
    /// spawnTransform.
    /// </summary>
    public bool _isItemSpawned;
    public Transform spawnTransform;
    private GameObject itemGO;
    public bool setLayerInteractive;

    //функции
    public Action<Item> onItemAdd, onItemRemove, onItemChargeEmpty;
    public UnityEvent onItemAddUA, onItemRemoveUA, onItemChargeEmptyUA;
    //показывать модель предмета перед установкой
    bool _lookOver;
    /// <summary>
    /// Zero means no ghost has been built yet, so ShowPreviewItem destroys nothing before its first
    /// Instantiate.
    /// </summary>
    private ushort _previewItemDataId;
    private GameObject _previewItemGo;
    public Material previewMaterial;

    /// <summary>
    /// Sent as the value of the ItemPlaceAdd game event; removal always sends 1.
    /// </summary>
    public int gameEventValue = 1;

    [SerializeField]
    private SoundEvent _putSoundEvent;
    [SerializeField]
    private SoundEvent _takeSoundEvent;

    /// <summary>
    /// Read only on the server during OnNetworkSpawn, and only while SaveManager reports a game is
    /// loading.
    /// </summary>
    [NonSerialized] public SavedDevice.ItemPlace savedItemPlace;

    [InspectorButton("Button")]
    public bool printContent;

    private void Button()
    {
        Debug.Log(string.Format("ItemPlace.Button item={0}, savedItem={1}", item.Value, savedItemPlace.item));
    }

    private bool _initialized;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.itemPlace);
        hasInteractive = interactive != null;
        if (hasInteractive)
        {
            // Removed again in OnNetworkDespawn.
            interactive.onInteract += Interact;
        }

        if (spawnTransform == null)
        {
            // Models and preview ghosts are parented here, so a missing spawnTransform falls back
            // to this object.
            spawnTransform = this.transform;
        }
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        if (IsServer)
        {
            // Written before the OnValueChanged subscriptions below, so no callback fires; the
            // explicit calls at the end of this method apply it.
            inactive.Value = inactiveInit;
        }

        item.OnValueChanged += OnItemChanged;
        inactive.OnValueChanged += OnInactiveChanged;

        if (IsServer && SaveManager.Instance.isLoadingGame && savedItemPlace != null)
        {
            // Also written before _initialized is set, so the saved item is applied by the replay
            // below.
            item.Value = savedItemPlace.item;
        }

        _initialized = true;
        // The old value is an empty Item, so an installed item has a different dataId and takes
        // case 4, spawning its model and offering take. An empty slot takes case 1.
        OnItemChanged(new Item(), item.Value);
        // Passing true as the previous value makes it look like a switch from inactive.
        OnInactiveChanged(true, inactive.Value);
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        if (hasInteractive)
        {
            interactive.onInteract -= Interact;
        }

        // The value handlers are only subscribed once OnNetworkSpawn has run to the end, so there
        // is nothing to remove before that.
        if (!_initialized) return;
        item.OnValueChanged -= OnItemChanged;
        inactive.OnValueChanged -= OnInactiveChanged;

        if (_lookOver)
        {
            PlayerInventory.Instance.onSelectedSlotChanged -= OnSelectedSlotChanged;
            if (_previewItemGo != null)
            {
                _previewItemGo.SetActive(false);
            }

            _lookOver = false;
        }
    }

    private void OnInactiveChanged(bool previousvalue, bool newvalue)
    {
        if (!newvalue)
        {
            OnItemChanged(item.Value, item.Value);
            // An installed item matches no branch there, so its take comes back here.
            if (hasInteractive && canTake) interactive.SetInteractParams(takeEvent, true, "", 0);
            return;
        }

        if (!hasInteractive) return;
        // While inactive, neither interaction is offered, whatever the slot holds.
        interactive.SetInteractParams(takeEvent, false, "", 0);
        interactive.SetInteractParams(putEvent, false, "", 0);
    }

    void OnItemChanged(Item oldVal, Item newVal)
    {
        if (_debugLog)
        {
            Debug.Log(string.Format("ItemPlace.OnItemChanged {0}, {1}", oldVal, newVal));
        }

        if (!hasInteractive) return;

        //чтобы itemData апдейтился на клиенте
        if (newVal.id != oldVal.id && item.Value.id > 0)
        {
            // The out argument writes straight into the itemData field. This runs on clients too,
            // so their data follows the synced item.
            if (ItemManager.Instance.GetItemData(item.Value.dataId, out itemData))
            {
                this.itemData = itemData;
            }
        }

        // 1. убран предмет
        if (newVal.id == 0)
        {
            item.Value = new Item();
            itemData = null;
            canTake = false;
            // Put is offered only when a nonzero put event is configured.
            canPut = putEvent != 0;
            interactive.SetInteractParams(takeEvent, canTake, "", 0);
            var ls = new LocalizedString("Interactive", "InteractivePutAnItem");
            interactive.SetInteractParams(putEvent, canPut, "InteractivePutAnItem", GetInstanceID());

            // The model is destroyed only if this slot spawned one.
            if (spawnItem && _isItemSpawned)
            {
                if (itemGO != null)
                {
                    Destroy(itemGO);
                    _isItemSpawned = false;
                }
            }

            onItemRemove?.Invoke(newVal);
            onItemRemoveUA?.Invoke();
            
            if (_debugLog)
            {
                Debug.Log(string.Format("- Предмет убран canPut={0}, canTake={1}", canPut, canTake));
            }
            return;
        }

        // 2. убран предмет amount
        else if (newVal.amount == 0 && itemData.maxStack > 1)
        {
            // A stack whose amount reached zero while maxStack is above 1, for example amount 0
            // with maxStack 4, is replaced by the server with an empty Item. That write fires
            // OnItemChanged again and lands in case 1.
            if (IsServer) item.Value = new Item();
            canTake = false;
            canPut = putEvent != 0;
            interactive.SetInteractParams(takeEvent, canTake, "", 0);
            var ls = new LocalizedString("Interactive", "InteractivePutAnItem");
            interactive.SetInteractParams(putEvent, canPut, "InteractivePutAnItem", 0);

            if (spawnItem && _isItemSpawned)
            {
                if (itemGO != null)
                {
                    Destroy(itemGO);
                    _isItemSpawned = false;
                }
            }
            
            onItemRemove?.Invoke(newVal);
            onItemRemoveUA?.Invoke();
            
            if (_debugLog)
            {
                Debug.Log(string.Format("- Предмет исчерпан canPut={0}, canTake={1}", canPut, canTake));
            }

            return;
        }
        
        // 3. предмет исчерпан charge
        else if (newVal.charge == 0 && itemData.maxCharge > 0)
        {
            // Spent charge leaves the item in the slot. Put stays off, and the take label names
            // itemData.containerDirty, which is what TakeServerRpc hands out in this state.
            canPut = false;
            canTake = takeEvent != 0;
            var itemName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.containerDirty.name);
            var ls = new LocalizedString("Interactive", "InteractiveItemCombinerTake");
            ls.Arguments = new object[] {itemName};
            interactive.SetInteractParams(putEvent, canPut, "", GetInstanceID());
            interactive.SetInteractParams(takeEvent, canTake, ls.GetLocalizedString(), 0);

            if (spawnItem && !_isItemSpawned)
            {
                // The model uses the prefab of the spent item itself.
                itemGO = Instantiate(itemData.tpPrefab, spawnTransform.position, spawnTransform.rotation, spawnTransform);
                if (setLayerInteractive)
                {
                    itemGO.layer = LayerMask.NameToLayer("Interactive");
                    // Iterating a Transform visits only its direct children, so deeper descendants
                    // keep their own layer.
                    foreach (Transform item in itemGO.transform) // Работает, а GetComponentsInChildren<Transform()> - нет
                    {
                        item.gameObject.layer = LayerMask.NameToLayer("Interactive");
                    }
                }

                _isItemSpawned = true;
            }
            
            onItemChargeEmpty?.Invoke(newVal);
            onItemChargeEmptyUA?.Invoke();
            
            if (_debugLog)
            {
                Debug.Log(string.Format("- Предмет исчерпан2 canPut={0}, canTake={1}", canPut, canTake));
            }
            
            return;
        }

        // 4. Предмет установлен
        else if (newVal.dataId != oldVal.dataId  // чтобы не апдейтить после каждого amount+
                 && newVal.dataId > 0 //чтобы не апдейтить после каждого charge
            )
        {
            // The dataId checks above keep this branch from running again on amount or charge
            // changes of the same item.
            if (ItemManager.Instance.GetItemData(newVal.dataId, out var allItemData))
            {
                canPut = false;
                canTake = takeEvent != 0;
                var itemName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", allItemData.name);
                var ls = new LocalizedString("Interactive", "InteractiveItemCombinerTake");
                ls.Arguments = new object[] {itemName};
                interactive.SetInteractParams(putEvent, canPut, "", GetInstanceID());
                interactive.SetInteractParams(takeEvent, canTake, ls.GetLocalizedString(), 0);

                if (spawnItem && !_isItemSpawned)
                {
                    itemGO = Instantiate(allItemData.tpPrefab, spawnTransform.position, spawnTransform.rotation, spawnTransform);
                    if (setLayerInteractive)
                    {
                        itemGO.layer = LayerMask.NameToLayer("Interactive");
                        foreach (Transform item in itemGO.transform) // Работает, а GetComponentsInChildren<Transform()> - нет
                        {
                            item.gameObject.layer = LayerMask.NameToLayer("Interactive");
                        }
                    }

                    _isItemSpawned = true;
                }

                // The real model now stands in the slot, so the ghost is hidden.
                if (_previewItemGo != null && _previewItemGo.activeSelf)
                {
                    _previewItemGo.SetActive(false);
                }

                onItemAdd?.Invoke(newVal);
                onItemAddUA?.Invoke();
                
                if (_debugLog)
                {
                    Debug.Log(string.Format("- Предмет установлен canPut={0}, canTake={1}", canPut, canTake));
                }
            }
            else
            {
                // With no data found, the flags and Interactive keep their previous state.
                Debug.Log(string.Format("ItemPlace.OnItemChanged no itemData with id={0}", newVal.dataId));
            }
        }

	}

	public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
	{
        if (_debugLog)
        {
            Debug.Log(string.Format("ItemPlace.Interact {0}, itemId={1}, canPut={2}, canTake={3}", e, itemId, canPut, canTake));
        }
        
        // A preview only starts when the slot can accept a put; itemDataId is the data id of the
        // item the player holds.
        if (canPut && e == Interactive.Event.LookOver)
        {
            PlayerInventory.Instance.onSelectedSlotChanged += OnSelectedSlotChanged;
            ShowPreviewItem(itemDataId);
            _lookOver = true;
        }
        else if (e == Interactive.Event.LookOut)
        {
            PlayerInventory.Instance.onSelectedSlotChanged -= OnSelectedSlotChanged;
            if (_previewItemGo != null)
            {
                _previewItemGo.SetActive(false);
            }

            _lookOver = false;
        }
        
        // These checks run on the client only, and PutServerRpc repeats all of them on the server.
        if (itemId > 0 && e == putEvent && item.Value.id == 0) // качаем в слот предмет из инвентаря
        {
            if (PlayerInventory.Instance.inventory.GetItemById(itemId, out Item itemFromIventory, true)) // проверить, есть ли этот предмет у игрока
            {
                bool found = false;
                foreach (var itemData in itemDatas)
                {
                    if (itemData.id == itemFromIventory.dataId)
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    PutServerRpc(itemId);
                    SoundManager.Instance.Play(_putSoundEvent, transform.position);
                    // The sound plays locally at once, and the same event is also sent to the
                    // server through PlayServerRpc.
                    SoundManager.Instance.PlayServerRpc(_putSoundEvent, transform.position, true);
                }
            }

            // Preview tracking stops after any put attempt, even one that was not sent. A shown
            // ghost stays up until case 4 hides it when the item arrives.
            PlayerInventory.Instance.onSelectedSlotChanged -= OnSelectedSlotChanged;
            _lookOver = false;
            return;
        }

        else if (e == takeEvent && item.Value.id > 0) // берем предмет в инвентарь
        {
            // The sound plays before the server has confirmed the take.
            TakeServerRpc(itemId);
            SoundManager.Instance.Play(_takeSoundEvent, transform.position);
            SoundManager.Instance.PlayServerRpc(_takeSoundEvent, transform.position, true);
        }
    }

    /// <summary>
    /// RequireOwnership is false so any client can call this; the sender id from the RPC params
    /// selects whose container is used.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void PutServerRpc(uint itemId, ServerRpcParams serverRpcParams = default)
    {
        ulong senderClientId = serverRpcParams.Receive.SenderClientId;

        if (!ContainerManager.Instance.GetPlayerContainer(senderClientId, out var pContainer))
        {
            Debug.Log(string.Format("ItemPlace.PutServerRpc GetPlayerContainer clientId={0}", senderClientId));
            return;
        }

        // The request is rejected if the slot is already full or the item is no longer in the
        // sender's container.
        if (item.Value.id > 0 || !pContainer.GetItemById(itemId, out Item newItem, true))
        {
            return;
        }

        bool canBePlaced = false;
        foreach (var itemData in itemDatas)
        {
            if (itemData.id == newItem.dataId)
            {
                canBePlaced = true;
                break;
            }
        }

        if (!canBePlaced)
        {
            return;
        }
        
        // The item is removed from the player first, and the slot is filled only if that removal
        // succeeds.
        if (pContainer.RemoveItemById(itemId))
        {
            item.Value = newItem;
            if (ItemManager.Instance.GetItemData(newItem.dataId, out var itemData))
            {
                // The game event fires only when the item's data can be found.
                Game.Instance.InvokeGameEvent(GameEvent.ItemPlaceAdd, itemData.id, gameEventValue);
            }
        }
    }

    [ServerRpc(RequireOwnership = false)]
    void TakeServerRpc(uint itemId, ServerRpcParams serverRpcParams = default) // itemId - предмет, который надо убрать из слота
    {
        ulong senderClientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(senderClientId, out var pContainer))
        {
            Debug.Log(string.Format("ItemPlace.TakeServerRpc GetPlayerContainer clientId={0}", senderClientId));
            return;
        }

        // An empty slot has nothing to return.
        if (item.Value.id == 0)
        {
            return;
        }

        //энергия исчерпана, берем DirtyItem
        if (itemData.maxCharge > 0 && item.Value.charge == 0)
        {
            // A fresh containerDirty item replaces the spent one. No ItemPlaceRemove event is sent
            // in this branch.
            Item newItem = new Item(itemData.containerDirty);
            pContainer.AddNewItem(newItem, PlayerManager.Instance.GetPlayerDropPos(senderClientId));
        }

        //обычный снятие
        else
        {
            Item newItem = item.Value;
            // The id is cleared before the copy goes back to the player's container.
            newItem.id = 0;
            pContainer.AddNewItem(newItem, PlayerManager.Instance.GetPlayerDropPos(senderClientId));
            Game.Instance.InvokeGameEvent(GameEvent.ItemPlaceRemove, itemData.id, 1);
        }

        // Clearing the slot fires OnItemChanged case 1 on every peer.
        item.Value = new Item();
    }

    /// <summary>
    /// Subscribed only while the player is looking at an empty slot, so the ghost follows the
    /// selected inventory slot.
    /// </summary>
    private void OnSelectedSlotChanged(byte prevSlot, byte newSlot)
    {
        //если слот пуст
        if (PlayerInventory.Instance.selectedItemDataId == 0 && _previewItemGo != null)
        {
            // An empty hand hides the ghost but keeps it for reuse.
            _previewItemGo.SetActive(false);
            return;
        }
        
        // A selected item that can't be placed here only hides the ghost.
        if (ItemManager.Instance.GetItemData(PlayerInventory.Instance.selectedItemDataId, out var itemData))
        {
            //Если этот предмет можно установить
            var targetId = itemData.id;
            if (itemDatas.Any(x=>x.id == targetId))
            {
                ShowPreviewItem(targetId);
            }
            
            //этот предмет нельзя установить
            else
            {
                //если выбранный предмет не подходит
                if (_previewItemGo != null)
                {
                    _previewItemGo.SetActive(false);
                }
            }
        }
        else
        {
            Debug.Log(string.Format("ItemPlace.OnSelectedSlotChanged no itemData with id={0}", PlayerInventory.Instance.selectedItemDataId));
        }
    }
    
    /// <summary>
    /// Builds the ghost for an allowed item, or reuses the existing one when the same item is shown
    /// again.
    /// </summary>
    private void ShowPreviewItem(ushort itemDataId)
    {
        //этот предмет нельзя установить
        if (itemDatas.All(x => x.id != itemDataId))
        {
            return;
        }
        
        //показать снова тот же
        if (_previewItemDataId == itemDataId && !ReferenceEquals(_previewItemGo, null))
        {
            // The same item is shown again, so the kept ghost is reactivated rather than
            // instantiated anew.
            _previewItemGo.SetActive(true);
        }

        //показать новый
        else if (ItemManager.Instance.GetItemData(itemDataId, out var itemData))
        {
            if (_previewItemDataId > 0)
            {
                // A different item replaces the ghost, so the old one is destroyed first.
                Destroy(_previewItemGo);
            }

            _previewItemGo = Instantiate(itemData.tpPrefab, spawnTransform.position, spawnTransform.rotation, spawnTransform);
            foreach (var meshRenderer in _previewItemGo.GetComponentsInChildren<MeshRenderer>())
            {
                // The ghost's renderers get previewMaterial, which sets it apart from a placed
                // model.
                meshRenderer.material = previewMaterial;
            }

            _previewItemDataId = itemDataId;
        }
        else
        {
            Debug.Log(string.Format("ItemPlace.ShowPreviewItem no itemData with id={0}", itemDataId));
        }
    }

    /// <summary>
    /// Only the host can clear the slot this way. The write fires case 1 on every peer without
    /// giving the item back to anyone.
    /// </summary>
    public void Reset()
    {
        if (!IsHost) return;
        item.Value = new Item();
    }
}
