using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

// OrderStickersDesk — отображает стикеры заказов игрока на панели.
public partial class OrderStickersDesk : NetworkBehaviour
{
    private bool _debugLog;

    [SerializeField]
    private OrderSticker orderStickerPrefab;       // префаб стикера заказа
    [SerializeField]
    private Transform stickersPanel;               // родительская панель для стикеров

    /// <summary>
    /// Stickers in creation order; several can share the same item id, one per order.
    /// </summary>
    private List<OrderSticker> orderStickers = new ();  // активные стикеры

    // Awake — включаем лог при необходимости
    void Awake()
    {
        this._debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.ordersDesk);
    }

    // OnNetworkSpawn — подписываемся на изменения списка заказов и инициализируем стикеры
    public override void OnNetworkSpawn()
    {
        // The current list is read right after subscribing, so the panel starts with existing
        // orders and then follows changes.
        OrdersManager.Instance.clientOrders.OnListChanged += OnClientOrders;
        foreach (var itemMap in OrdersManager.Instance.clientOrders)
        {
            // The y component of each entry is the item data id shown on the sticker.
            this.OnOrderAdded(itemMap.y);
        }
    }

    // OnNetworkDespawn — отписываемся от событий
    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        OrdersManager.Instance.clientOrders.OnListChanged -= OnClientOrders;
    }

    // OnClientOrders — a sticker per order added, one removed per order removed
    private void OnClientOrders(NetworkListEvent<V2Ushort> changeEvent)
    {
        if (changeEvent.Type == NetworkListEvent<V2Ushort>.EventType.Add)
        {
            this.OnOrderAdded(changeEvent.Value.y);
        }
        else if (changeEvent.Type == NetworkListEvent<V2Ushort>.EventType.Remove || changeEvent.Type == NetworkListEvent<V2Ushort>.EventType.RemoveAt)
        {
            this.OnOrderRemoved(changeEvent.Value.y);
        }
    }

    // OnOrderAdded — создаёт новый стикер для заказа
    private void OnOrderAdded(ushort itemId)
    {
        if (this._debugLog)
        {
            Debug.Log("OD.OnOrderAdded id=" + itemId);
        }

        var sticker = Instantiate(this.orderStickerPrefab, this.stickersPanel);
        sticker.Set(itemId);
        this.orderStickers.Add(sticker);
    }

    // OnOrderRemoved — удаляет стикер заказа
    private void OnOrderRemoved(ushort itemId)
    {
        if (this._debugLog)
        {
            Debug.Log("OD.OnOrderRemoved id=" + itemId);
        }

        // Only the first sticker with a matching id is removed, one per removed order; returning
        // right after Remove keeps the foreach from running over the changed list.
        foreach (var orderSticker in this.orderStickers)
        {
            if (orderSticker.itemDataId == itemId)
            {
                this.orderStickers.Remove(orderSticker);
                Destroy(orderSticker.gameObject);
                return;
            }
        }
    }
}
