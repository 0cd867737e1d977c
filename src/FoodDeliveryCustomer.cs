/*
 * Networked customer that waits for one or two dishes and leaves once served. SetRaw or Set
 * registers its id with InteractiveObject and fills the pending dish list. A client's UseDown
 * calls InteractServerRpc, where the server starts the quest if needed, takes each pending dish
 * from that player's container, spawns it at a free place and drops it from the list. When the
 * list empties, _canInteract turns false, each peer reacts in OnInteractChanged, and a delayed
 * despawn removes the customer from FoodDeliveryController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Serialization;

public class FoodDeliveryCustomer : NetworkBehaviour
{
    private bool _debugLog;

    [SerializeField] private float despawnTimeAfterDelivery = 30;
    [SerializeField] private List<Transform> dishSpawnPlaces = new List<Transform>();
    private List<ushort> _dishItemDataIds = new List<ushort>();
    /// <summary>
    /// A NetworkVariable, so its change to false reaches every peer and runs OnInteractChanged
    /// there.
    /// </summary>
    private NetworkVariable<bool> _canInteract = new NetworkVariable<bool>(false);
    public NetworkVariable<uint> id;
    public ushort questId;
    private Interactive _interactive;
    private InteractiveObject _interactiveObject;
    private GenericQuestRaw _raw;

    public bool failed;

    void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing
                    &&
                    (DebugLog.Instance.logAll || DebugLog.Instance.foodDeliveryController);


        _interactive = GetComponent<Interactive>();
        _interactiveObject = GetComponent<InteractiveObject>();

        _interactive.onInteract += OnInteract;

        _canInteract.OnValueChanged += OnInteractChanged;
    }


    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (_debugLog)
        {
            Debug.Log($"FDCustomer.OnNetworkSpawn IsServer={IsServer}, questId={_raw.id}, data={_raw.data}");
        }

        // A positive quest id means SetRaw ran before spawning, and only then is interaction
        // enabled here; otherwise the current id is registered again.
        if (_raw.id > 0)
        {
            _canInteract.Value = true;
        }
        else
        {
            _interactiveObject.Register(id.Value);
        }

        if (_debugLog)
        {
            Debug.Log($"- id={id.Value}");
        }
    }


    public void OnInteractChanged(bool prevValue, bool newValue)
    {
        // Only the change to false acts, which happens once every dish is delivered.
        if (!newValue)
        {
            _interactive.SetInteractParams(Interactive.Event.UseDown, false, String.Empty);
            SoundManager.Instance.Play(SoundEvent.OrderCompleted, transform.position);
        }
    }

    public void SetRaw(GenericQuestRaw raw)
    {
        _raw = raw;
        questId = raw.id;
        // The raw data holds the customer id in x, the first dish in y and an optional second dish
        // in z; data (7, 12, 0) gives id 7 and dishes [12].
        id.Value = (uint)raw.data.x;
        _interactiveObject.Register(id.Value);

        _dishItemDataIds.Add((ushort)raw.data.y);
        if (raw.data.z > 0)
        {
            _dishItemDataIds.Add((ushort)raw.data.z);
        }
    }


    public void Set(uint id, ushort questId, ushort[] dishes)
    {
        this.questId = questId;
        this.id.Value = id;
        _interactiveObject.Register(id);

        // Zero ids are skipped, so dishes {12, 0, 5} leave [12, 5] pending.
        foreach (var dishId in dishes)
        {
            if (dishId > 0)
            {
                _dishItemDataIds.Add(dishId);
            }
        }
    }


    void OnInteract(Interactive.Event e, ushort itemDataId, uint itemId)
    {
        if (e == Interactive.Event.UseDown)
        {
            InteractServerRpc();
        }
    }

    [ServerRpc(RequireOwnership = false)]
    void InteractServerRpc(ServerRpcParams serverRpcParams = default)
    {
        // This also rejects calls after the last dish, since completion sets the flag false.
        if (!_canInteract.Value)
        {
            return;
        }

        var clientId = serverRpcParams.Receive.SenderClientId;
        ContainerNet container;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out container))
        {
            Debug.Log($"FDCustomer.InteractServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }


        if (_debugLog)
        {
            Debug.Log(
                $"FDCustomer.InteractServerRpc questId={questId}, id={id.Value}, data={_raw.data}");
        }

        //TRY TO START QUEST, if not already started
        if (!QuestManager.Instance.activeQuests.Contains(questId))
        {
            QuestManager.Instance.StartQuest(questId);
        }

        List<ushort> deliveredDishesIds = new List<ushort>();
        // Each pending dish costs one unit of that item; a dish the player lacks stays pending, so
        // an order can be delivered over several interactions.
        foreach (var item in _dishItemDataIds)
        {
            ItemData itemData;
            if (ItemManager.Instance.GetItemData(item, out itemData))
            {
                if (container.RemoveAmount(item, 1))
                {
                    SpawnDish(itemData, GetFreeDishSpawnPlace());
                    deliveredDishesIds.Add(item);

                    Game.Instance.InvokeGameEvent(GameEvent.DeliverFoodToCustomer,
                        item, (int)id.Value);
                }
            }
            else
            {
                Debug.Log($"FDCustomer.InteractServerRpc no itemData with id={item}");
            }
        }

        // Removal waits until after the loop because changing a List inside its foreach throws.
        // Remove drops one entry per delivery, so a dish listed twice needs two units.
        if (deliveredDishesIds.Count > 0)
        {
            foreach (var deliveredDishesId in deliveredDishesIds)
            {
                _dishItemDataIds.Remove(deliveredDishesId);
            }
        }

        if (_dishItemDataIds.Count == 0)
        {
            _canInteract.Value = false;
            StartCoroutine(DespawnAfterDelay());

            if (_debugLog)
            {
                Debug.Log(
                    $"- quest should be complete {questId}, " +
                    $"{QuestManager.Instance.activeQuests.Contains(questId)}");
            }
        }
    }

    private void SpawnDish(ItemData data, Transform container)
    {
        var instance = Instantiate(data.netPrefab, container.position, container.rotation);

        var netObj = instance.GetComponent<NetworkObject>();
        // While clients are still connecting and the queue setting is on, the spawn goes through
        // Game's spawn queue instead of happening at once.
        if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
        {
            Game.Instance.SpawnEnqueue(netObj);
        }
        else
        {
            netObj.Spawn();
        }

        netObj.TrySetParent(transform);
    }


    private Transform GetFreeDishSpawnPlace()
    {
        Transform freeSpawnPlace = null;

        // The chosen place is removed so a later dish cannot land on it; each delivered dish uses
        // up one place, so the list needs at least as many places as this customer's dishes.
        freeSpawnPlace = dishSpawnPlaces[UnityEngine.Random.Range(0, dishSpawnPlaces.Count)];

        dishSpawnPlaces.Remove(freeSpawnPlace);

        return freeSpawnPlace;
    }

    IEnumerator DespawnAfterDelay()
    {
        // After the wait the customer is reported as not failed, then shrinks over 0.3 s with an
        // InBack ease before the network despawn; SetLink kills the tween if the GameObject is
        // destroyed first.
        yield return new WaitForSeconds(despawnTimeAfterDelivery);

        FoodDeliveryController.Instance.RemoveCustomer(this, false);

        transform.DOScale(0f, .3f)
            .SetEase(Ease.InBack).SetLink(gameObject)
            .OnComplete(() => { GetComponent<NetworkObject>().Despawn(); });


        if (_debugLog)
        {
            Debug.Log("FDCustomer.DespawnAfterDelay");
        }
    }

    public void Despawn()
    {
        // Passes the current failed flag, where the delivery path passes false, then plays the
        // same shrink before despawning.
        FoodDeliveryController.Instance.RemoveCustomer(this, failed);


        transform.DOScale(0f, .3f)
            .SetEase(Ease.InBack)
            .OnComplete(() => { GetComponent<NetworkObject>().Despawn(); });

        if (_debugLog)
        {
            Debug.Log("FDCustomer.Despawn");
        }
    }
}
