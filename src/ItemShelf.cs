/*
 * Runs a networked shelf that holds up to one item per view slot, with the server writing the
 * stored count and every peer showing that many slots. A release on the Interactive component
 * takes one item into the sender's container, and a hold fills the shelf from it; both run as
 * server RPCs. On spawn the server sets the count from save data when loading, or to zero
 * otherwise. Reset refills the shelf to capacity.
 */
using Unity.Netcode;
using UnityEngine;

public class ItemShelf : NetworkBehaviour
{
    [SerializeField] private ItemData itemData;
    [SerializeField] private Transform[] itemsView;
    [SerializeField] private SoundEvent _putSoundEvent;
    public NetworkVariable<byte> currentCount;

    [HideInInspector] public SavedDevice.ItemShelf savedItemShelf;

    private Interactive interactive;

    private void Awake()
    {
        interactive = GetComponent<Interactive>();
        interactive.onInteract += Interact;
        interactive.IsPressAvailable = true;
        interactive.IsHoldAvailable = true;

        currentCount.OnValueChanged += OnCountChanged;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        if (IsServer)
        {
            if (SaveManager.Instance.isLoadingGame)
            {
                    if (savedItemShelf != null)
                    {
                        currentCount.Value = savedItemShelf.count;
                    }
                    else
                    {
                        currentCount.Value = 0;
                    }
            }
            else
            {
                currentCount.Value = 0;
            }
        }
        // Refreshes the slots directly for the count present at spawn, since the change callback
        // only reports later changes.
        OnCountChanged(currentCount.Value, currentCount.Value);
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        interactive.onInteract -= Interact;

        currentCount.OnValueChanged -= OnCountChanged;
    }

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        // These checks use this peer's copy of the count, so the server RPCs check it again.
        if (e == Interactive.Event.UseUp && currentCount.Value > 0)
        {
            TakeItemServerRpc();
        }
        else if (e == Interactive.Event.UseHold && currentCount.Value < itemsView.Length && PlayerInventory.Instance.inventory.GetItemAmount(itemData.id) > 0)
        {
            LoadItemsServerRpc();
            SoundManager.Instance.Play(_putSoundEvent, transform.position);
            SoundManager.Instance.PlayServerRpc(_putSoundEvent, transform.position, true);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void TakeItemServerRpc(ServerRpcParams serverRpcParams = default)
    {
        // Another client may have emptied the shelf before this request arrived.
        if (currentCount.Value == 0) return;

        ulong clientId = serverRpcParams.Receive.SenderClientId;

        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet container))
        {
            Debug.Log($"ItemShelf.TakeItemServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }

        if (!container.IsFull())
        {
            // The count drops only if the container accepted the item, so a failed add loses
            // nothing.
            if (container.AddNewItem(new Item(itemData) { amount = 1 }, out ushort itemId))
            {
                currentCount.Value -= 1;
                Game.Instance.InvokeGameEvent(GameEvent.ItemShelfTake, itemData.id, 1);
            }    
        }
    }

    [ServerRpc(RequireOwnership = false)]
    private void LoadItemsServerRpc(ServerRpcParams serverRpcParams = default)
    {
        if (currentCount.Value >= itemsView.Length) return;

        ulong clientId = serverRpcParams.Receive.SenderClientId;

        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet container))
        {
            Debug.Log($"ItemShelf.LoadItemsServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }

        // For example, with 5 slots and count 2, three items are requested; if the container holds
        // one, TryRemoveAmount returns the shortfall 2 and the count becomes 3.
        int toLoadAmount = itemsView.Length - currentCount.Value;

        ushort neededAmount = container.TryRemoveAmount(itemData.id, (ushort)toLoadAmount);

        currentCount.Value += (byte)(toLoadAmount - neededAmount);

        // The event fires only when at least one item was actually moved onto the shelf.
        if (toLoadAmount != neededAmount)
        {
            Game.Instance.InvokeGameEvent(GameEvent.ItemShelfPut, itemData.id, toLoadAmount - neededAmount);
        }
    }

    private void OnCountChanged(byte prevValue, byte newValue)
    {
        // A count above the number of slots leaves the current view unchanged.
        if (newValue > itemsView.Length) return;

        for (int i = 0; i < itemsView.Length; i++)
        {
            itemsView[i].gameObject.SetActive(i < newValue);
        }
    }

    public void Reset()
    {
        if(!IsHost) return;
        currentCount.Value = (byte)itemsView.Length;
    }
}
