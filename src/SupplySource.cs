/*
 * Keeps a networked supply counter between zero and maxValue, which players refill from their
 * inventory through an Interactive. Interact routes the put and put-all events to ChargeServerRpc.
 * On the server, that RPC consumes matching items from the sender's container and raises value.
 * Each change to value runs OnChargeChanged on every peer, which refreshes the title and enables
 * or disables the put actions. Server-side consumers drain the counter with RemoveAmount, which
 * fires onSupplyRemove and, at zero, onEmpty.
 */
using System;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Localization;
using static Interactive;

public class SupplySource : NetworkBehaviour {
    bool _debugLog;
    
    public NetworkVariable<ushort> value;
    public ushort maxValue;
    
    [Serializable] public class ItemDataByte : UDictionary<ItemData, byte> { }
    
    /// <summary>
    /// Maps each accepted item data to the supply units gained per item amount, or per charge for
    /// chargeable items.
    /// </summary>
    [UDictionary.Split(80, 20)]
    public ItemDataByte supplyItemUnitValue;
    
    public Action<ushort> onSupplyAdd; //server
    public Action onSupplyRemove; //server
    public Action onEmpty;
    
    public Interactive interactive;
    bool hasInteractive;
    
    bool canPut;
    public Event putEvent;
    bool canPutAll;
    public Event putAllEvent;

    string baseObjectTitle;
    
    public bool isInteractiveUsedConcurrently; //other users should keep the control

    [NonSerialized] public SavedDevice.SupplySource savedSupplySource;
    
    void Awake() {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.supplySource);

        hasInteractive = interactive != null;
        if (hasInteractive) {
            interactive.onInteract += Interact;
            // The original title is captured before OnChargeChanged overwrites it, and it is later
            // used as the key into the "Interactive" localization table.
            baseObjectTitle = interactive.ObjectTitle;
        }
    }

    public override void OnNetworkSpawn() {
        base.OnNetworkSpawn();

        value.OnValueChanged += OnChargeChanged;
        
        // A saved value is applied before the manual refresh below, so the first refresh already
        // shows the loaded amount.
        if (SaveManager.Instance.isLoadingGame && savedSupplySource != null) {
            value.Value = savedSupplySource.value;
        }
        
        // Called once by hand because OnValueChanged does not fire for the value present at spawn.
        OnChargeChanged(value.Value, value.Value);
    }

    public override void OnNetworkDespawn() {
        base.OnNetworkDespawn();

        if (hasInteractive) { interactive.onInteract -= Interact; }
        value.OnValueChanged -= OnChargeChanged;
    }

    void OnChargeChanged(ushort oldValue, ushort newValue) {
        // Both actions are offered only while there is room, so a full source greys out put and
        // put-all.
        canPutAll = canPut = value.Value < maxValue;

        if (hasInteractive) {
            if (!isInteractiveUsedConcurrently) {
                var baseObjectTitleLoc = new LocalizedString("Interactive", baseObjectTitle);
                interactive.ObjectTitle = $"{baseObjectTitleLoc.GetLocalizedString()} {value.Value}/{maxValue}";
            }
            
            if (putEvent != default) {
                // When several users share the interactive, the parameters are keyed by this
                // component's instance id so that other users keep their own state.
                if (isInteractiveUsedConcurrently) interactive.SetInteractParams(putEvent, canPut, instanceId: GetInstanceID());
                else interactive.SetInteractParams(putEvent, canPut);
            }

            if (putAllEvent != default) {
                if (isInteractiveUsedConcurrently) interactive.SetInteractParams(putAllEvent, canPutAll, instanceId: GetInstanceID());
                else interactive.SetInteractParams(putAllEvent, canPutAll);
            }
        }
    }

    public bool RemoveAmount(ushort amount) {
        // Only the server may remove. A request larger than the stock is refused whole, which
        // keeps the unsigned value from wrapping below zero.
        if (!IsServer || value.Value < amount) return false;

        value.Value -= amount;
        onSupplyRemove?.Invoke();
        
        if (value.Value <= 0) onEmpty?.Invoke();
        
        return true;
    }

    public void Interact(Event e, ushort itemDataId, uint itemId) {
        if (putEvent != default && e == putEvent) {
            PutInteract(itemId);
        }
        if (putAllEvent != default && e == putAllEvent) {
            PutAllInteract();
        }
    }

    public void PutInteract(uint itemId) {
        // An item id of 0 is reserved for put-all, so a single put needs a real id.
        if (value.Value >= maxValue || itemId <= 0) return;
        ChargeServerRpc(itemId);
    }
    
    public void PutAllInteract() {
        if (value.Value >= maxValue) return;
        ChargeServerRpc(0);
    }

    /// <summary>
    /// charge called from player's inventory
    /// </summary>
    /// <param name="itemId"></param>
    /// <param name="serverRpcParams"></param>
    [ServerRpc(RequireOwnership = false)]
    void ChargeServerRpc(uint itemId, ServerRpcParams serverRpcParams = default) {
        if (NetworkManager == null || !NetworkManager.IsListening) return;
        if (value.Value == maxValue) return;

        var senderId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(senderId, out var playerContainer)) {
            Debug.Log($"SupplySource.ChargeServerRpc GetPlayerContainer clientId={senderId}");
            return;
        }
       
        var initialSupply = value.Value;
        var value2Max = maxValue - value.Value;

        //try to remove the given item id first
        //calc the remain value2Max and remove other possible item fit to supplyItemUnitValue
        if (itemId > 0 && playerContainer.GetItemById(itemId, out var item)) {
            foreach (var pair in supplyItemUnitValue) {
                var unitValue = pair.Value;
                var itemData = pair.Key;
                if (itemData.id != item.dataId) continue;
                
                // This is the number of whole units needed to fill, rounded up. For example, with
                // max 100, value 73 and unit 10, value2Max is 27, which gives 3.
                var value2MaxRemainUnit = (ushort) Mathf.CeilToInt(value2Max * 1f / unitValue);

                if (itemData.maxCharge > 0) {
                    //item of charge can be eaten one by one without necessary to reach a whole unit value
                    if (item.charge <= value2MaxRemainUnit) {
                        // The whole charge fits, so the item is consumed and the total is clamped
                        // to max, since rounding up can overshoot.
                        value.Value = (ushort) Mathf.Min(maxValue, value.Value + item.charge * unitValue);
                        playerContainer.RemoveItemById(item.id);
                        
                        if (itemData.containerDirty == null) break;
                        var dirtyItem = new Item(itemData.containerDirty) {
                            order = item.order
                        };
                        // This loop breaks when there is no dirty container, when adding it fails,
                        // or when it fits fully. An error is logged only if it was added with
                        // overflow.
                        if (!playerContainer.AddNewItem(dirtyItem, out var overflowAmount) || overflowAmount <= 0) break;
                        Debug.LogError("SupplySource.TryRemoveItemCharge");
                    }
                    else {
                        value.Value = maxValue;
                        // The fill is reached with charge to spare, so only the needed charges are
                        // deducted and the item is written back.
                        item.charge -= value2MaxRemainUnit;
                        playerContainer.SetItemById(item.id, item);
                    }
                    break;
                }

                //item of amount can only be eaten if the max value reaching a whole unit value
                if (item.amount <= value2MaxRemainUnit) {
                    value.Value = (ushort) Mathf.Min(maxValue, value.Value + item.amount * unitValue);
                    playerContainer.RemoveItemById(item.id);
                }
                else {
                    value.Value = maxValue;
                    item.amount -= value2MaxRemainUnit;
                    playerContainer.SetItemById(item.id, item);
                }
                break;
            }
        }
        else { //item null, try to find possible item fit the supplyItemUnitValue
            foreach (var pair in supplyItemUnitValue) {
                var itemData = pair.Key;
                var amountOwn = playerContainer.GetItemAmount(itemData.id);
                if (amountOwn == 0) continue;
                
                // This is recomputed for each entry because earlier entries may already have
                // raised value.
                value2Max = maxValue - value.Value;
                var unitValue = pair.Value;
                var value2MaxRemainUnit = (ushort) Mathf.CeilToInt(value2Max * 1f / unitValue);

                if (itemData.maxCharge > 0) {
                    var unitRest = playerContainer.TryRemoveCharge(itemData.id, value2MaxRemainUnit, out var itemId2);
                    // The call returns the units it could not remove. If that is all of them,
                    // nothing was taken and the next item type is tried.
                    if (unitRest >= value2MaxRemainUnit) continue;
                    
                    value.Value = (ushort) Mathf.Min(maxValue, value.Value + (value2MaxRemainUnit - unitRest) * unitValue);
                    if (value.Value == maxValue) break;
                }
                else {
                    var restAmount = playerContainer.TryRemoveAmount(itemData.id, value2MaxRemainUnit);
                    if (restAmount < value2MaxRemainUnit) {
                        value.Value = (ushort) Mathf.Min(maxValue, value.Value + (value2MaxRemainUnit - restAmount) * unitValue);
                        if (value.Value == maxValue) break;
                    }
                }
            }
        }
        
        // Listeners receive only the amount added by this call, which may be 0 if nothing matched.
        onSupplyAdd?.Invoke((ushort) (value.Value - initialSupply));
    }
    
    public void Reset() {
        // Only the host clears the supply.
        if (!IsHost) return;
        value.Value = 0;
    }
}
