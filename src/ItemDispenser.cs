using System;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Gives item when player has container with water or other liquids
/// 
/// When has supply source it is limited
/// May be not a liquid from any source by setting supplySource to null and itemData to needed liquid
/// 
/// </summary>
public class ItemDispenser : NetworkBehaviour
{
    /// <summary>
    /// Flag from debug settings SO
    /// </summary>
    bool _debugLog;

    /// <summary>
    /// SS amount per one dispense
    /// </summary>
    public ushort ssAmountPerTake = 1;
    /// <summary>
    /// Amount given to player
    /// </summary>
    public ushort givenItemAmount = 1;

    /// <summary>
    /// Component for liquid charge of object
    /// </summary>
    [SerializeField]
    public SupplySource supplySource;
    /// <summary>
    /// Flag for supply component present
    /// </summary>
    bool hasSupplySource;

    /// <summary>
    /// Given item data
    /// </summary>
    [SerializeField]
    public ItemData itemData;

    /// <summary>
    /// Interactive event to use for take
    /// </summary>
    [SerializeField]
    public Interactive.Event takeEvent;
    /// <summary>
    /// Interactive component
    /// </summary>
    [SerializeField]
    public Interactive interactive;

    /// <summary>
    /// Flag for interactive component present
    /// </summary>
    bool hasInteractive;

    /// <summary>
    /// Unity method Awake
    /// </summary>
    void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing &&
            (DebugLog.Instance.logAll || DebugLog.Instance.itemDispenser);

        hasSupplySource = supplySource != null;
        hasInteractive = interactive != null;

        if (hasInteractive)
        {
            interactive.onInteract += Interact;
        }
    }

    /// <summary>
    /// Netcode method OnNetworkSpawn
    /// Subscribe to supply value changes
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (_debugLog)
        {
            Debug.Log(String.Format("ItemDispenser.OnNetworkSpawn requiresSupplySource={0}", hasSupplySource), this);
        }

        // With a supply, whether the prompt is available follows the supply value. Without one,
        // the prompt is always on.
        if (hasSupplySource)
        {
            supplySource.value.OnValueChanged += OnSSValueChanged;
            // Run once by hand so that the current supply value sets the prompt at spawn without
            // waiting for a change.
            OnSSValueChanged(0, supplySource.value.Value);
        }
        else if (hasInteractive && takeEvent != Interactive.Event.None)
        {
            // No supply means an unlimited dispenser, so the take is always available.
            interactive.SetInteractParams(takeEvent, true, "", 0);
        }
    }
    /// <summary>
    /// Netcode method OnNetworkDespawn
    /// Unsubscribe
    /// </summary>
    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        if (hasInteractive)
        {
            interactive.onInteract -= Interact;
        }

        if (hasSupplySource)
        {
            supplySource.value.OnValueChanged -= OnSSValueChanged;
        }
    }


    /// <summary>
    /// Callback for changed value of supply
    /// </summary>
    /// <param name="oldValue">Previous value</param>
    /// <param name="newValue">New value</param>
    void OnSSValueChanged(ushort oldValue, ushort newValue)
    {
        if (hasInteractive && takeEvent != Interactive.Event.None)
        {
            // Available only while the supply can cover one full take.
            interactive.SetInteractParams(takeEvent, newValue >= ssAmountPerTake, "", 0);
        }
        if (_debugLog)
        {
            Debug.Log(String.Format("ItemDispenser.OnChargeChanged {0} {1} {2}",
               newValue, interactive.IsPressAvailable, interactive.IsHoldAvailable), this);
        }
    }

    /// <summary>
    /// Callback
    /// </summary>
    /// <param name="e">Event type from list of component</param>
    /// <param name="itemDataId">Not used</param>
    /// <param name="itemId">Not used</param>
    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == takeEvent)
        {
            TakeInteract();
        }
    }

    /// <summary>
    /// Called from interactive item
    /// 
    /// Rpc call on server
    /// </summary>
    public void TakeInteract ()
    {
        bool canTake = true;
        if (hasSupplySource)
        {
            // A client-side check only. The server removes the amount again and decides.
            canTake = supplySource.value.Value >= ssAmountPerTake;
        }
        if (_debugLog)
        {
            Debug.Log(String.Format("ItemDispenser.Interact can={0}", canTake), this);
        }
        if (canTake)
        {
            TakeServerRpc();
        }
    }

    /// <summary>
    /// Server Rpc call to server from remote client
    /// 
    /// Dispenses item giving it to player
    /// </summary>
    /// <param name="serverRpcParams"></param>
    [ServerRpc(RequireOwnership = false)]
    void TakeServerRpc(ServerRpcParams serverRpcParams = default)
    {
        ulong clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet container))
        {
            Debug.Log(String.Format("ItemDispenser.InteractServerRpc GetPlayerContainer clientId={0}", clientId));
            return;
        }

        // With a supply, an item is given only if RemoveAmount succeeds. Without one, it is always
        // given.
        if (hasSupplySource && supplySource.RemoveAmount(ssAmountPerTake) || !hasSupplySource)
        {
            Item resultItem = new Item(itemData);
            // Zero keeps the amount that the Item constructor sets from itemData.
            if (givenItemAmount != 0)
            {
                resultItem.amount = givenItemAmount;
            }
            // The item goes into the sender's container, with the player's drop position passed
            // along.
            container.AddNewItem(resultItem, PlayerManager.Instance.GetPlayerDropPos(clientId), false);
        }
    }
}
