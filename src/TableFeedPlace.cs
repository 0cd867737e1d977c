/*
 * Manages one seat at a customer table on the server. It tracks the seated customer through
 * currentCustomerId and serves ordered dishes out of a player's container when interacted with.
 * Served dishes are placed as networked objects on DishSpawnPoints, and cleared dishes are turned
 * into dirty tableware collectibles. spawnedDishesList and dishesSpawnPlaces are kept in step:
 * each spawned dish is in both. Dishes leave either from the front, oldest first, or all at once,
 * and either way their spawn points are freed.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class TableFeedPlace : NetworkBehaviour
{
    /// <summary>
    /// Compared against TableSpeakManager's speaker id to find who is talking.
    /// </summary>
    public NetworkVariable<int> id = new NetworkVariable<int>();
    /// <summary>
    /// 0 means the seat is empty.
    /// </summary>
    public NetworkVariable<ushort> currentCustomerId = new NetworkVariable<ushort>();
    [SerializeField] private List<DishSpawnPoint> dishSpawnPoints = new List<DishSpawnPoint>();
    /// <summary>
    /// Oldest dish first; DespawnDishGameobject removes from index 0.
    /// </summary>
    private List<NetworkObject> spawnedDishesList = new List<NetworkObject>();
    /// <summary>
    /// Maps each spawned dish to the point it occupies so that point can be freed on removal.
    /// </summary>
    private Dictionary<NetworkObject, DishSpawnPoint> dishesSpawnPlaces = new Dictionary<NetworkObject, DishSpawnPoint>();
    public Transform sittingPosition;
    /// <summary>
    /// Gets an entry for every dish served; SpawnDirtyTablewareOnDanger turns these into dirty
    /// tableware and then clears the list.
    /// </summary>
    [HideInInspector] public List<uint> servedDishesId;
    private NetworkObject currentDish;
    private bool _debugLog;

    public Customer CurrentCustomer { get; private set; }
    [field: SerializeField] public CustomerTable Table { get; private set; }
    [field: SerializeField] public Transform LookAtTarget { get; private set; }
    [field: SerializeField] public float CorrectYRotationValue { get; private set; }

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.customersManager);
        currentCustomerId.OnValueChanged += OnCustomerIdChanged;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        // Only the server registers the seat with FeedPlacesManager.
        if (IsServer)
            FeedPlacesManager.Instance.AddFeedPlaceToList(this);
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        currentCustomerId.OnValueChanged -= OnCustomerIdChanged;
    }

    /// <summary>
    /// Server only. A nonzero id loads that customer's data, while 0 clears the customer and
    /// registers the seat as available again. The table re-checks availability in both cases.
    /// </summary>
    private void OnCustomerIdChanged(ushort prevValue, ushort newValue)
    {
        if (IsServer)
        {
            if (newValue != 0)
                CurrentCustomer = CustomersManager.Instance.GetCustomerData(newValue);
            else
            {
                CurrentCustomer = null;
                FeedPlacesManager.Instance.AddFeedPlaceToList(this);
            }

            Table.CheckRemoveAvailability();
        }
    }

    public void Interact(Interactive.Event interactiveEvent, ushort itemDataId, uint itemId, ulong clientId)
    {
        // With no customer seated, interactions are ignored; serving happens on UseUp only.
        if (CurrentCustomer == null) return;
        if (interactiveEvent == Interactive.Event.UseUp)
            if (CurrentCustomer.IsPlayerCanServeDish())
                ServeDish(clientId);
    }

    /// <summary>
    /// Walks the order in sequence and serves the first dish of which one unit can be taken from
    /// the player's container; the break limits it to one dish per interaction. Example: order [5,
    /// 7] with only 7 in the container gives a failed removal of 5, then 7 is removed, spawned and
    /// reported to the customer.
    /// </summary>
    private void ServeDish(ulong clientId)
    {
        if (ContainerManager.Instance.GetPlayerContainer(clientId, out var container))
        {
            for (var i = 0; i < CurrentCustomer.OrderItemsIds.Count; i++)
            {
                var dishId = CurrentCustomer.OrderItemsIds[i];
                var removed = container.RemoveAmount(dishId, 1);
                if (removed)
                {
                    SpawnDishGameobject(dishId);
                    servedDishesId.Add(dishId);
                    CurrentCustomer.OnDishServed(dishId);
                    break;
                }
            }
        }
        else
            Debug.Log($"TFP.ServeDish GetPlayerContainer clientId={clientId}");
    }

    [ServerRpc(RequireOwnership = false)]
    public void LeaveRewardServerRpc(ulong reward)
    {
        GameStatus.Instance.AddMoney(reward);
    }

    private void SpawnDishGameobject(uint itemDataId)
    {
        if (ItemManager.Instance.GetItemData(itemDataId, out var itemData))
        {
            var dishSpawnPoint = GetFreeDishSpawnPoint();
            // The spawn point is claimed before instantiation, so it stays marked busy even when
            // the prefab has no NetworkObject.
            if (Instantiate(itemData.netPrefab, dishSpawnPoint.transform.position, Quaternion.identity).TryGetComponent<NetworkObject>(out var tableDish))
            {
                spawnedDishesList.Add(tableDish);
                dishesSpawnPlaces.Add(tableDish, dishSpawnPoint);

                // While clients are still connecting and the queue setting is on, spawning goes
                // through Game's queue instead of happening at once.
                if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
                    Game.Instance.SpawnEnqueue(tableDish);
                else
                    tableDish.Spawn();
            }
            else
                Debug.LogError($"TFP.SpawnDishGameobject itemDataId={itemDataId} has no NetworkObject");

            // The put-down sound plays whether or not the dish object was spawned.
            if (itemData.type == ItemData.Type.Drink)
                SoundManager.Instance.PlayServerRpc(SoundEvent.DrinkPut, dishSpawnPoint.transform.position);
            else
                SoundManager.Instance.PlayServerRpc(SoundEvent.FoodPut, dishSpawnPoint.transform.position);
        }
        else
            Debug.Log($"TableFeedPlace.SpawnDishGameobject no itemData with id={itemDataId}");
    }

    /// <summary>
    /// A drink leaves the dish object in place and spawns item 103. Any other dish removes the
    /// oldest dish object unless needDespawnPlate is false, then spawns item 107.
    /// </summary>
    public void SpawnDirtyTableware(uint itemDataId, bool needDespawnPlate = true)
    {
        if (ItemManager.Instance.GetItemData(itemDataId, out var itemData))
        {
            if (itemData.type == ItemData.Type.Drink)
                SpawnDirtyTablewareItem(103);
            else
            {
                if (needDespawnPlate)
                    DespawnDishGameobject();
                SpawnDirtyTablewareItem(107);
            }
        }
        else
            Debug.Log($"TableFeedPlace.HandleSpawnDirtyTableWare no itemData with id={itemDataId}");
    }

    /// <summary>
    /// The eating dish removes the oldest dish object. Served dishes only add tableware, since
    /// DespawnAllDishGameobjects then removes every remaining dish object and the served list is
    /// emptied.
    /// </summary>
    public void SpawnDirtyTablewareOnDanger(uint eatingDishId)
    {
        SpawnDirtyTableware(eatingDishId);
        for (var i = 0; i < servedDishesId.Count; i++)
            SpawnDirtyTableware((ushort) servedDishesId[i], false);
        DespawnAllDishGameobjects();
        servedDishesId.Clear();
    }
    
    public void DespawnAllDishGameobjects()
    {
        // Every recorded point is freed through its RPC before the dishes despawn; objects not yet
        // spawned are skipped, and both collections end empty.
        currentDish = null;
        foreach (var pair in dishesSpawnPlaces)
            pair.Value.MakeSpawnPointFreeServerRpc();
        for (var i = spawnedDishesList.Count - 1; i >= 0; i--)
        {
            if (spawnedDishesList[i].IsSpawned)
                spawnedDishesList[i].Despawn();
        }
        spawnedDishesList.Clear();
        dishesSpawnPlaces.Clear();
    }

    public void SetCurrentDish()
    {
        // Needs at least one spawned dish; an empty list throws on index 0.
        currentDish = spawnedDishesList[0];
    }
    
    public void DespawnDishGameobject()
    {
        SetCurrentDish();
        // The point is freed and both collections are updated before the despawn, so they stay in
        // step even if the object is no longer spawned.
        dishesSpawnPlaces[currentDish].MakeSpawnPointFreeServerRpc();
        spawnedDishesList.RemoveAt(0);
        dishesSpawnPlaces.Remove(currentDish);
        if (currentDish != null && currentDish.IsSpawned)
            currentDish.Despawn();
        else
            Debug.LogError("TFP.DespawnDishGameobject currentDish is null or not spawned");
    }

    private void SpawnDirtyTablewareItem(ushort itemDataId)
    {
        if (ItemManager.Instance.GetItemData(itemDataId, out var itemData))
        {
            var item = new Item(itemData) {amount = 1};
            // Dirty tableware always appears at the third spawn point, so the list needs at least
            // three entries.
            var dirtyPlatePlace = dishSpawnPoints[2];

            CollectibleManager.Instance.Spawn(item, dirtyPlatePlace.transform.position, Quaternion.identity);
        }
        else
            Debug.Log($"TableFeedPlace.SpawnDirtyTableware no itemData with id={itemDataId}");
    }

    public bool IsHasFreeFoodPlaces() => dishSpawnPoints.Exists(x => x.isBusy.Value == false);

    /// <summary>
    /// Marks the chosen point busy; isDirtyTableware picks the last free point instead of the
    /// first. With no free point, index 0 is returned without being marked.
    /// </summary>
    private DishSpawnPoint GetFreeDishSpawnPoint(bool isDirtyTableware = false)
    {
        if (!IsHasFreeFoodPlaces()) return dishSpawnPoints[0];

        if (!isDirtyTableware)
        {
            var FirstFreePlace = dishSpawnPoints.Find(x => x.isBusy.Value == false);
            FirstFreePlace.isBusy.Value = true;
            return FirstFreePlace;
        }

        var LastFreePlace = dishSpawnPoints.FindLast(x => x.isBusy.Value == false);
        LastFreePlace.isBusy.Value = true;
        return LastFreePlace;
    }
}
