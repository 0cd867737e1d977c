/*
 * Holds a charge that a server tick drains at a fixed rate per second and that players refill by
 * spending supply items from their container. Clients ask for a refill through interaction, and
 * the server works out how many items fill the gap and raises charge. After adding charge it fires
 * onSupplyAdd. onEmpty fires when draining takes the charge to zero or below, which CraftingDevice
 * relies on.
 */
using UnityEngine;
using Unity.Netcode;
using System;

/// <summary>
/// Furnace, battery box, fuel tank
/// </summary>
public class EnergySource : NetworkBehaviour
{
    static bool debugLog;
    
    public float maxCharge = 100;
    public float chargePerItemUnit = 10;
    public ItemData supplyItemData;
    public float chargeConsumptionPerSecond = 1;
    public NetworkVariable<float> charge;

    public Action<Interactive.Event> onInteract;
    public Action onSupplyAdd;
    public Action onEmpty;

    public Interactive interactive;
    bool hasInteractive;


    void Awake()
    {
        debugLog = DebugLog.Instance.energySource;

        hasInteractive = interactive != null;
        if (hasInteractive)
        {
            interactive.onInteract += Interact;
        }

        // Subscribed in Awake, so every peer updates press availability whenever the synced charge
        // changes.
        charge.OnValueChanged += OnChargeChanged;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        if (hasInteractive)
        {
            // Refilling is offered only while there is room for more than one item unit. With
            // maxCharge 100 and chargePerItemUnit 10, that means a charge below 90.
            interactive.IsPressAvailable = charge.Value < maxCharge - chargePerItemUnit;
        }
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        if (hasInteractive)
        {
            interactive.onInteract -= Interact;
        }
        charge.OnValueChanged -= OnChargeChanged;
    }

    void OnChargeChanged(float oldValue, float newValue)
    {
        if (hasInteractive)
        {
            interactive.IsPressAvailable = charge.Value < maxCharge - chargePerItemUnit;
        }
    }

    //===== INTERACTIBLE =====

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == Interactive.Event.UseDown)
        {
            if (charge.Value < maxCharge - chargePerItemUnit)
                ChargeServerRpc();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    void ChargeServerRpc(ServerRpcParams serverRpcParams = default)
    {
        if (charge.Value > maxCharge - chargePerItemUnit)
            return;

        ulong clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet playerContainer))
        {
            Debug.Log($"EnergySource.ChargeServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }

        Debug.Log("EnergySource.ChargeServerRpc");
        // Item count needed to fill the gap, rounded up. With charge 35, the gap of 65 divided by
        // 10 is 6.5, which becomes 7 items.
        ushort amountToRemove = (ushort)Mathf.CeilToInt((ushort)(maxCharge - charge.Value) / chargePerItemUnit);
        ushort removed = playerContainer.TryRemoveAmount(supplyItemData.id, amountToRemove);
        if (removed < amountToRemove)
        {
            // Charge grows by the difference between the requested count and the value
            // TryRemoveAmount returns, scaled by chargePerItemUnit. Nothing is added when that
            // returned value reaches the requested count.
            charge.Value += (amountToRemove - removed) * chargePerItemUnit;
            onSupplyAdd?.Invoke();
        }
    }

    void FixedUpdate()
    {
        if (IsServer && charge.Value > 0)
        {
            charge.Value -= chargeConsumptionPerSecond * Time.fixedDeltaTime;
            // This fires once per depletion, because on the next tick the charge is no longer
            // above 0 and the whole block is skipped.
            if (charge.Value <= 0)
                onEmpty?.Invoke();
        }
    }
}
