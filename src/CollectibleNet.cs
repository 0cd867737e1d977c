/*
 * A networked pickup that holds one Item and the ItemData it was made from. On spawn the server
 * builds the item from itemData and the override fields if none is set yet, registers it with
 * CollectibleManager, may start a timed despawn that turns the item into money, and raises a spawn
 * game event. On every peer an Interactive, if present, is wired so a UseDown sends
 * PickupServerRpc, and the server hands the pickup to ContainerManager with the sender's client
 * id. SetItem, ChangeAmount and OnEmpty change or remove the item on the server only.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class CollectibleNet : NetworkBehaviour
{
    static bool debugLog = false;
    NetworkObject _networkObject;

    [InspectorButton(nameof(SetDefaultValues))]
    public bool setDefaultValues;
    /// <summary>
    /// Inspector helper: copies max stack, durability and max charge from itemData into the
    /// overrides and clears the repair count; it does nothing while itemData is unassigned.
    /// </summary>
    private void SetDefaultValues()
    {
        Debug.Log("CollectibleNet.SetDefaultValues");
        if (itemData == null)
        {
            return;
        }
        amountOverride= itemData.maxStack;
        durabilityOverride = itemData.durability;
        repairCountOverride = 0;
        chargeOverride = itemData.maxCharge;
    }

    [InspectorButton(nameof(PrintContent))]
    public bool printContent;
    private void PrintContent()
    {
        Debug.Log($"CollectibleNet.PrintContent id={id.Value}, item={item.Value}");
    }

    public ItemData itemData;
    /// <summary>
    /// Seconds before the server despawns the item; a value of 0 or less keeps the timer from
    /// starting.
    /// </summary>
    float autoDespawnTime = 120f;
    public bool isRegistered;
    public NetworkVariable<uint> id;
    /// <summary>
    /// A dataId of 0 marks an item that has not been set; OnNetworkSpawn builds one in that case.
    /// </summary>
    public NetworkVariable<Item> item;

    /// <summary>
    /// Zero means "keep the ItemData value" for amount, durability and repair count.
    /// </summary>
    public ushort amountOverride;
    public ushort durabilityOverride;
    public ushort repairCountOverride;
    public ushort chargeOverride;

    bool _isRegistered;

    public System.Action onEmpty;

    public Interactive interactive;
    /// <summary>
    /// Cached once in Awake, so assigning interactive later does not hook up interaction.
    /// </summary>
    bool hasInteractive;

    private void Awake()
    {
        // Reads the DebugLog singleton, so it must exist before any collectible wakes.
        debugLog = DebugLog.Instance.collectible;

        _networkObject = GetComponent<NetworkObject>();

        hasInteractive = interactive != null;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (IsServer)
        {
            // An item already set before spawn keeps its values; only an empty one is rebuilt.
            if (item.Value.dataId == 0)
            {
                var freshItem = new Item(itemData);
                if (amountOverride > 0)
                {
                    freshItem.amount = amountOverride;
                }
                // Charge is copied even when zero, unlike the other overrides, so a chargeOverride
                // of 0 gives an empty charge.
                freshItem.charge = chargeOverride;
                if (durabilityOverride > 0)
                {
                    freshItem.durability = durabilityOverride;
                }
                if (repairCountOverride > 0)
                {
                    freshItem.repairCount = repairCountOverride;
                }
                item.Value = freshItem;
            }

            if (!isRegistered)
            {
                CollectibleManager.Instance.AddCollectible(this);
            }

            if (debugLog)
            {
                Debug.Log($"CollectibleNet.OnNetworkSpawn id={id.Value}, cur={item.Value}");
            }

            if (itemData == null
                && ItemManager.Instance.GetItemData(item.Value.dataId, out ItemData spawnItemData))
            {
                itemData = spawnItemData;
            }

            // The timer starts only for non-quest items that are not flagged, have a positive
            // time, and lie outside _tavernRadius of _tavernCenter; with the radius at 70, a spawn
            // 80 units away starts it, and one 50 units away does not.
            if (!itemData.quest
                && !doNotAutoDespawn
                && autoDespawnTime > 0
                && Vector3.Distance(_tavernCenter, transform.position) > _tavernRadius)
            {
                StartCoroutine(AutoDespawnC());
            }

            Game.Instance.InvokeGameEvent(GameEvent.CollectibleSpawned, item.Value.dataId, (int)id.Value);
        }

        // Runs on the server and on clients, so each peer can offer the pickup prompt.
        if (hasInteractive)
        {
            interactive.onInteract += Interact;
            LocalizedString localizedString = new ((TableReference)"Interactive", (TableEntryReference)"InteractivePickup");
            interactive.SetInteractParams(Interactive.Event.UseDown, true, "InteractivePickup", 0);

            if (itemData == null
                && ItemManager.Instance.GetItemData(item.Value.dataId, out ItemData foundItemData))
            {
                itemData = foundItemData;
            }

            // The title is looked up in the "ItemData" table, keyed by the asset name.
            interactive.ObjectTitle = LocalizationSettings.StringDatabase.GetLocalizedString((TableReference)"ItemData", (TableEntryReference)itemData.name);
        }

        item.OnValueChanged += OnItemValueChanged;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        if (hasInteractive)
        {
            interactive.onInteract -= Interact;
        }

        // Mirrors the registration step in OnNetworkSpawn and raises the matching despawn event.
        if (IsServer && isRegistered)
        {
            CollectibleManager.Instance.RemoveCollectible(id.Value);
            Game.Instance.InvokeGameEvent(GameEvent.CollectibleDespawned, item.Value.dataId, (int)id.Value);
        }
    }

    /// <summary>
    /// Server-only: replaces the item, then resolves its ItemData to refresh the title; an unknown
    /// dataId shows the raw id as the title.
    /// </summary>
    public void SetItem(Item item)
    {
        if (!IsServer)
        {
            return;
        }
        if (debugLog)
        {
            Debug.Log($"CollectibleNet.SetItem {item}");
        }

        this.item.Value = item;
        if (ItemManager.Instance.GetItemData(item.dataId, out ItemData foundItemData))
        {
            itemData = foundItemData;
            interactive.ObjectTitle = LocalizationSettings.StringDatabase.GetLocalizedString((TableReference)"ItemData", (TableEntryReference)itemData.name);
        }
        else
        {
            interactive.ObjectTitle = $"dataId({item.dataId})";
        }
    }

    private void OnItemValueChanged(Item pv, Item nv)
    {
    }

    /// <summary>
    /// The item is copied, edited and assigned back, so the NetworkVariable gets a new value to
    /// sync.
    /// </summary>
    public void ChangeAmount(ushort a)
    {
        if (!IsServer)
        {
            return;
        }
        if (debugLog)
        {
            Debug.Log($"CollectibleNet.ChangeAmount {item.Value}, {a}");
        }
        var i = item.Value;
        i.amount = a;
        item.Value = i;
    }

    public void OnEmpty()
    {
        if (!IsServer)
        {
            return;
        }
        // The callback runs before Despawn, while the object is still spawned.
        onEmpty?.Invoke();
        _networkObject.Despawn();
    }

    public void Interact(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == Interactive.Event.UseDown)
        {
            PickupServerRpc();
        }
    }

    /// <summary>
    /// Ownership is not required, so any client may ask; the sender id picks whose container
    /// receives the item.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void PickupServerRpc(ServerRpcParams serverRpcParams = default)
    {
        ContainerManager.Instance.PickupCollectible(serverRpcParams.Receive.SenderClientId, this);
    }

    /// <summary>
    /// After the wait, the item's sell price is added to the shared money before the object
    /// despawns.
    /// </summary>
    IEnumerator AutoDespawnC()
    {
        yield return new WaitForSeconds(autoDespawnTime);

        ushort sellPrice = ItemManager.Instance.GetItemSellPrice(item.Value, itemData);
        GameStatus.Instance.AddMoney(sellPrice);

        _networkObject.Despawn();
    }

    /// <summary>
    /// Set to true to keep this collectible from timing out.
    /// </summary>
    public bool doNotAutoDespawn;
    bool _isNearTheTavern;
    private Vector3 _tavernCenter = new Vector3(17.5f, 0, -6.5f);
    private float _tavernRadius = 70;
}
