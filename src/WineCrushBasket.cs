/*
 * A shared grape-crushing basket. Jumps reported by WineCrushTrigger call
 * IncreaseCompletionServerRpc, which raises completionPercent by completionByJump only while the
 * SupplySource is full, and every client plays a squash tween and particles. Once
 * completionPercent reaches 100, each peer marks the wine ready and enables pressing on the
 * Interactive. The take event then asks the server to refill a matching held item, use up a clean
 * container, or add a new item. After that the server resets completion and drains the supply.
 */
using System.Collections.Generic;
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;

public class WineCrushBasket : NetworkBehaviour
{
    [SerializeField] private Transform bunchMesh;

    /// <summary>
    /// Written by the server; its change callback keeps wineReady in step on every peer. With 35
    /// per jump the values go 35, 70, 105, so the third jump makes it ready, and the value is not
    /// clamped at 100.
    /// </summary>
    [SerializeField] private NetworkVariable<int> completionPercent = new(0);

    [SerializeField] private int completionByJump = 35;
    [SerializeField] private float shakeTime = 0.3f;
    [SerializeField] private List<ParticleSystem> jumpParticles = new();

    [SerializeField] private ItemData itemData;

    [SerializeField] private Interactive interactive;
    [SerializeField] private Interactive.Event takeEvent;

    [SerializeField] private bool requiresContainer;

    private SupplySource supplySource;

    private bool canTake;
    private bool wineReady;

    private void Awake()
    {
        supplySource = GetComponent<SupplySource>();

        interactive = GetComponent<Interactive>();

        // Subscribed in Awake, before the network spawn.
        completionPercent.OnValueChanged += OnCompletionPercentChanged;
        interactive.onInteract += Interact;
    }

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        // wineReady is only a local gate; the server checks completion again.
        if (e == takeEvent && wineReady)
        {
            TakeInteractServerRpc(itemId);
        }
    }

    private void OnCompletionPercentChanged(int prevValue, int newValue)
    {
        // Readiness turns on at 100 or more and turns off only when the value returns to exactly
        // 0, which TakeInteractServerRpc sets.
        if (newValue >= 100 && !wineReady)
        {
            interactive.IsPressAvailable = true;
            wineReady = true;
        }

        if (newValue == 0)
        {
            interactive.IsPressAvailable = false;
            wineReady = false;
        }
    }

    [ClientRpc]
    public void ShakeBunchScaleClientRpc()
    {
        // The punch brings the Y scale down to about 0.01 at its peak; SetLink ties the tween's
        // lifetime to this object.
        float shift = bunchMesh.localScale.y - 0.01f;

        bunchMesh.DOPunchScale(new Vector3(0, -shift, 0), shakeTime, 0).SetLink(gameObject);

        foreach (var particle in jumpParticles)
        {
            particle.Play();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void IncreaseCompletionServerRpc()
    {
        // Progress counts only while the supply is at maxValue; otherwise the jump just shakes the
        // bunch.
        if (supplySource.value.Value == supplySource.maxValue)
        {
            completionPercent.Value += completionByJump;
        }

        ShakeBunchScaleClientRpc();
    }

    [ServerRpc(RequireOwnership = false)]
    public void TakeInteractServerRpc(uint itemId, ServerRpcParams serverRpcParams = default)
    {
        var clientId = serverRpcParams.Receive.SenderClientId;

        // The wine may already be taken, or not be ready yet, when a request arrives.
        if (completionPercent.Value < 100) return;

        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out var clientContainer))
        {
            Debug.Log($"WCB.TakeInteractServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }

        // uniqueBottle is a held clean container to use up; uniqueBlank is a held item of the
        // output type to refill.
        uint uniqueBottle = 0;
        uint uniqueBlank = 0;

        Item item;
        if (itemId > 0 && clientContainer.GetItemById(itemId, out item, true))
        {
            if (item.id == itemId)
            {
                if (ItemManager.Instance.GetItemData(item.dataId, out ItemData takenItemData))
                {
                    // what we have is bottle and we need container
                    if (requiresContainer && takenItemData.id == itemData.containerClean.id)
                    {
                        uniqueBottle = itemId;
                    }

                    // is bottle and its charged or has the same type as we take
                    else if (takenItemData.maxCharge > 0 && takenItemData.id == itemData.id && item.charge < takenItemData.maxCharge)
                    {
                        uniqueBlank = itemId;
                    }

                    // is container and it's filled with the same tipe as we take
                    else if (takenItemData.maxStack > 1 && takenItemData.id == itemData.id && item.amount < takenItemData.maxStack)
                    {
                        uniqueBlank = itemId;
                    }
                }
                else
                {
                    Debug.Log($"WCB.TakeInteractServerRpc no itemData with id={item.dataId}");

                }
            }
        }
        else
        {
            item = new Item(itemData);
        }

        // cases without need in container or bottle or no items at all exist (including uniqueFilling = 0 )
        canTake = true;


        // filling non special item without container is canceled
        if (uniqueBlank == 0 && requiresContainer && uniqueBottle == 0 && clientContainer.GetItemAmount(itemData.containerClean.id) < 1)
        {
            canTake = false;
        }

        if (canTake)
        {
            if (requiresContainer)
            {
                // The held container is used up first; otherwise one is taken from the inventory.
                // Refills use no container.
                if (uniqueBottle > 0)
                {
                    clientContainer.RemoveItemById(uniqueBottle);
                }
                else if (uniqueBlank == 0)
                {
                    clientContainer.RemoveAmount(itemData.containerClean.id, 1);
                }
            }

            // A refill sets the held item to full charge or a full stack; otherwise a fresh item
            // is added at the player's drop position.
            if (uniqueBlank > 0)
            {
                if (itemData.maxCharge > 0)
                {
                    item.charge = itemData.maxCharge;
                }
                else if (itemData.maxStack > 1)
                {
                    item.amount = itemData.maxStack;
                }
                clientContainer.SetItemById(uniqueBlank, item);
            }
            else
            {
                clientContainer.AddNewItem(new Item(itemData), PlayerManager.Instance.GetPlayerDropPos(clientId), false);
            }

            Game.Instance.InvokeGameEvent(GameEvent.ItemCreated, itemData.id, 1);

            // Resetting to 0 clears wineReady on every peer through the change callback, and
            // removing the current value empties the supply.
            completionPercent.Value = 0;
            supplySource.RemoveAmount(supplySource.value.Value);
        }
    }
}
