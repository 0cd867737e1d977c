using System;
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Localization;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class ServingTableSlot : NetworkBehaviour
{
    [SerializeField] GameObject selectionObject;
    [SerializeField] ServingTable table;
    [SerializeField] int id;
    public ushort initItemDataId;
    [NonSerialized] public NetworkVariable<ushort> itemDataId = new(0);
    private ItemData _itemData;
    private GameObject _currentDishGo;

    private Interactive _interactive;

    private void Awake()
    {
        _interactive = GetComponent<Interactive>();
        _interactive.onInteract += Interact;
        _interactive.IsPressAvailable = true;
        _interactive.IsHoldAvailable = true;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        itemDataId.OnValueChanged += OnItemDataIdChanged;
        
        if (initItemDataId > 0)
        {
            itemDataId.Value = initItemDataId;
            if (ItemManager.Instance.GetItemData((ushort)initItemDataId, out var itemData))
            {
                _itemData = itemData;
                SpawnDishGameobject(_itemData);
            }
            else
            {
                Debug.Log($"STS.OnNetworkSpawn no itemData with id={initItemDataId}");
            }
        }

        if (!IsServer && itemDataId.Value != 0)
        {
            OnItemDataIdChanged(itemDataId.Value, itemDataId.Value);
        }
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        _interactive.onInteract -= Interact;
        itemDataId.OnValueChanged -= OnItemDataIdChanged;
    }

    void OnItemDataIdChanged(ushort p, ushort dataId)
    {
        if (dataId == 0)
        {
            var localizedString = new LocalizedString("Interactive", "InteractivePressDishSlot");
            _interactive.SetInteractParams(Interactive.Event.UseDown, true, localizedString.GetLocalizedString());
        }
        else if (ItemManager.Instance.GetItemData(dataId, out var itemData))
        {
            var itemName = new LocalizedString("ItemData", itemData.name);
            var localizedString = new LocalizedString("Interactive", "InteractiveItemCombinerTake");
            localizedString.Arguments = new[] { itemName.GetLocalizedString() };
            _interactive.SetInteractParams(Interactive.Event.UseDown, true, localizedString.GetLocalizedString());

            SoundManager.Instance.Play(
                itemData.type == ItemData.Type.Drink ? SoundEvent.DrinkPut : SoundEvent.FoodPut,
                transform.position);
        }
        else
        {
            Debug.Log($"STS.OnItemDataIdChanged no itemData with id={itemDataId}");
        }
    }

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == Interactive.Event.UseHold)
        {
            table.ServeDishesServerRpc();
        }
        else if (e == Interactive.Event.UseUp)
        {
            if (this.itemDataId.Value > 0)
            {
                if (ItemManager.Instance.GetItemData(this.itemDataId.Value, out var itemData))
                    SoundManager.Instance.Play(
                        itemData.type == ItemData.Type.Drink ? SoundEvent.DrinkTake : SoundEvent.FoodTake,
                        transform.position);
                TakeDishServerRpc();
            }
            else if (itemId > 0)
            {
                ServeSingleDishServerRpc(itemId);
            }
        }
        else if (e == Interactive.Event.LookOver)
        {
            selectionObject.transform.DOScale(1.2f, 0.2f).SetEase(Ease.OutBack).SetLink(gameObject);
        }
        else if (e == Interactive.Event.LookOut)
        {
            selectionObject.transform.DOScale(1f, 0.2f).SetEase(Ease.OutBack).SetLink(gameObject);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    void TakeDishServerRpc(ServerRpcParams serverRpcParams = default)
    {
        var clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var container))
        {
            Debug.Log($"STS.TakeDishServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }

        if (itemDataId.Value > 0 && ItemManager.Instance.GetItemData(itemDataId.Value, out var itemData))
        {
            container.AddNewItem(new Item(itemData), PlayerManager.Instance.GetPlayerDropPos(clientId));
            _currentDishGo.GetComponent<NetworkObject>().Despawn();
            itemDataId.Value = 0;
            _itemData = null;
        }
        else Debug.Log($"STS.TakeDishServerRpc itemDataId.Value={itemDataId.Value}");
    }

    [ServerRpc(RequireOwnership = false)]
    public void ServeSingleDishServerRpc(uint itemId, ServerRpcParams serverRpcParams = default)
    {
        if (itemId == 0 || itemDataId.Value > 0) return;
        var clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var container))
        {
            Debug.Log($"ServingTable.ServeSingleDishServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }

        if (container.GetItemById(itemId, out var item))
        {
            if (ItemManager.Instance.GetItemData(item.dataId, out var itemData))
            {
                var itemType = itemData.type;
                if (itemType is ItemData.Type.FoodFork or ItemData.Type.FoodSpoon or ItemData.Type.Drink)
                {
                    if (container.RemoveItemById(itemId))
                    {
                        SpawnDishGameobject(itemData);
                    }
                }
            }
            else Debug.Log($"ST.ServeSingleDishServerRpc no itemData with id={item.dataId}");
        }
    }

    public void SpawnDishGameobject(ItemData itemData)
    {
        _itemData = itemData;
        itemDataId.Value = itemData.id;
        var dishPrefab = itemData.netPrefab;
        _currentDishGo = Instantiate(dishPrefab, transform);
        var dishNetObject = _currentDishGo.GetComponent<NetworkObject>();
        if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
        {
            Game.Instance.SpawnEnqueue(dishNetObject);
        }
        else
        {
            dishNetObject.Spawn();
        }
    }
}
