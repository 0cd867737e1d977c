/*
 * A networked station that turns one item from a player's container into another, optionally
 * paying from shared supply sources. Only the server builds the input-to-transition table in
 * Awake; on spawn each supply source's value is watched so the interact prompt is enabled only
 * while every source holds its required amount. A matching client interaction sends a server RPC.
 * The RPC rechecks the sources, consumes one input item, deducts the supply costs and gives the
 * output to the player, or drops it at collectibleSpawn.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class ItemTransformer : NetworkBehaviour
{
    private static bool debugLog;
    public TransitionData[] transitionDatas;
    /// <summary>
    /// Keyed by the input item's data id; a duplicate input id in transitionDatas makes Add throw
    /// in Awake.
    /// </summary>
    private Dictionary<ushort, TransitionData> _transitions;

    /// <summary>
    /// Set only on the server, so on clients it stays false and OnNetworkSpawn takes the else
    /// branch.
    /// </summary>
    private bool requiresSupplySources;
    /// <summary>
    /// Amount taken from each supply source per transformation.
    /// </summary>
    [UDictionary.Split(80f, 20f)] public SupplySourceAmount ingredientsAmount;

    public Transform collectibleSpawn;

    bool canInteract;
    public Interactive.Event iEvent;
    public Interactive interactive;
    bool hasInteractive;

    [Serializable]
    public class SupplySourceAmount : UDictionary<SupplySource, ushort>
    {
    }

    private void Awake()
    {
        debugLog = DebugLog.Instance.itemTransformer;

        hasInteractive = interactive != null;
        if (hasInteractive)
        {
            interactive.onInteract += Interact;
        }
        
        // Clients stop here, so they never build _transitions; only the server RPC reads it.
        if (!NetworkManager.Singleton.IsServer)
        {
            return;
        }

        requiresSupplySources = ingredientsAmount != null && ingredientsAmount.Count > 0;

        _transitions = new Dictionary<ushort, TransitionData>();
        foreach (var t in transitionDatas)
        {
            _transitions.Add(t.itemIn.id, t);
        }
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (requiresSupplySources)
        {
            foreach (var item in ingredientsAmount)
            {
                item.Key.value.OnValueChanged += OnSSValueChanged;
                // Runs the check once with the current value so the prompt is correct before any
                // change arrives.
                OnSSValueChanged(item.Key.value.Value, item.Key.value.Value);
            }
        }
        else
        {
            canInteract = true;
            // A zero event leaves the prompt settings untouched.
            if (iEvent != 0)
            {
                interactive.SetInteractParams(iEvent, canInteract, "", 0);
            }
        }
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        
        if (hasInteractive)
        {
            interactive.onInteract -= Interact;
        }
        
        if (requiresSupplySources)
        {
            foreach (var item in ingredientsAmount)
            {
                item.Key.value.OnValueChanged -= OnSSValueChanged;
            }
        }
    }

    void OnSSValueChanged(ushort oldValue, ushort newValue)
    {
        CheckTake();
    }

    /// <summary>
    /// Enables interaction only if every source meets its cost; a source holding 2 against a cost
    /// of 3 disables it.
    /// </summary>
    void CheckTake()
    {
        if (hasInteractive)
        {
            canInteract = true;
            if (requiresSupplySources)
            {
                foreach (var item in ingredientsAmount)
                {
                    if (item.Key.value.Value < item.Value)
                    {
                        canInteract = false;
                        break;
                    }
                }
            }

            if (iEvent != 0)
            {
                interactive.SetInteractParams(iEvent, canInteract, "", 0);
            }
        }
    }

    /// <summary>
    /// itemId is the clicked item and may be 0, which sends the server into the fallback search.
    /// </summary>
    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == iEvent)
        {
            InteractServerRpc(itemId);
        }
    }

    /// <summary>
    /// RequireOwnership is false so any client may use the station, not just its owner.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void InteractServerRpc(uint itemId, ServerRpcParams serverRpcParams = default)
    {
        ulong senderClientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(senderClientId, out var pContainer))
        {
            Debug.Log(string.Format("ItemTransformer.InteractServerRpc GetPlayerContainer clientId={0}", senderClientId));
            return;
        }

        // Rechecked here because the client's prompt state may be stale.
        if (requiresSupplySources) // хард-ресурсы
        {
            foreach (var item in ingredientsAmount)
            {
                if (item.Key.value.Value < item.Value)
                {
                    return;
                }
            }
        }

        var itemTransformed = false;
        var newItem = new Item();

        if (itemId > 0 && pContainer.GetItemById(itemId, out Item itemIn, true) && _transitions.ContainsKey(itemIn.dataId))
        {
            if (pContainer.RemoveItemAmount(itemId, 1))
            {
                newItem = new Item(_transitions[itemIn.dataId].itemOut);
                itemTransformed = true;
            }
        }
        
        //не кликали или посмотрел оружие в руках
        if (!itemTransformed)
        {
            // Fallback takes the first input, in dictionary order, that the player holds.
            foreach (var key in _transitions.Keys)
            {
                if (pContainer.GetItemAmount(key) > 0 && pContainer.RemoveAmount(key))
                {
                    newItem = new Item(_transitions[key].itemOut);
                    itemTransformed = true;
                    break;
                }
            }
        }

        // A dataId of 0 means no output, so nothing is paid or given.
        if (itemTransformed && newItem.dataId > 0)
        {
            // The output is always a single unit, whatever amount itemOut carries.
            newItem.amount = 1;
            if (requiresSupplySources)
            {
                foreach (var item in ingredientsAmount)
                {
                    item.Key.RemoveAmount(item.Value);
                }
            }

            // If the container cannot take the item, it is spawned as a collectible instead.
            if (!pContainer.AddNewItem(newItem, out var containerItemId))
            {
                CollectibleManager.Instance.Spawn(newItem, collectibleSpawn.position, Quaternion.identity);
            }

            Game.Instance.InvokeGameEvent(GameEvent.ItemTransformed, newItem.dataId, 1);
        }
    }
}
