/*
 * Keeps a server-side registry of networked furniture keyed by a 16-bit id, tracks which fixed
 * placement spots in the scene are taken, and spawns furniture from a loaded save, from the
 * new-game layout, or from player placement requests. Awake numbers the scene's placement spots,
 * and OnNetworkSpawn then fills the world before any player placement happens. Add and Remove keep
 * the id dictionary and the occupied-spot list in step. The two placement RPCs take an item out of
 * the sender's container, spawn its prefab with a fresh id from GenId and raise placement and
 * count game events. EnableFurniturePlaceholders and DisableFurniturePlaceholders show or hide
 * spot previews, and they record the active spot type that Remove uses when a spot frees up.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class FurnitureManager : NetworkBehaviour
{
    /// <summary>
    /// Set by the first Awake that runs; any later instance logs an error and leaves this
    /// unchanged.
    /// </summary>
    public static FurnitureManager Instance;

    /// <summary>
    /// Registered furniture keyed by its networked id; ids are never 0 here, because Add assigns
    /// one first when it is 0.
    /// </summary>
    public Dictionary<ushort, Furniture> furniture = new Dictionary<ushort, Furniture>();
    
    /// <summary>
    /// Placement spots keyed by the ids Awake gives them, which start at 1 and follow child order
    /// under furniturePlacesRoot.
    /// </summary>
    private Dictionary<ushort, FurniturePlace> _furniturePlaces = new Dictionary<ushort, FurniturePlace>();
    /// <summary>
    /// Spot ids currently holding furniture. Add and the spot-based RPC add to it, and Remove takes
    /// entries out; an id appears at most once.
    /// </summary>
    private List<ushort> _occupiedFurniturePlaces = new List<ushort>();

    private bool _debugLog;

    public Furniture[] initFurniture;

    [SerializeField] private Transform furniturePlacesRoot;
    public Transform furnitureRoot;

    /// <summary>
    /// Last id handed out by GenId; it starts at 0, so the first generated id is 1.
    /// </summary>
    private ushort _idIterator;
    private ushort _idIteratorMin = 1;

    public Color colorGood = new Color(0, 1, 0, 0.5f);
    public Color colorBad = new Color(1, 0, 0, 0.5f);
    
    [System.NonSerialized]
    public NetworkVariable<bool> forbidClientsRemoveFurniture = new NetworkVariable<bool>(); // forbid clients to remove furniture

    /// <summary>
    /// Keys are spot ids and values are the item placed there on a new game.
    /// </summary>
    [System.Serializable] public class ByteItemData : UDictionary<byte, ItemData> {
        // empty because we just need to Inspector to display it
    }
    [UDictionary.SplitAttribute(20, 80)]
    [SerializeField] private ByteItemData _newGameFurniture; // what furniture appears on new save file

    /// <summary>
    /// Spot type whose previews are showing, or None; Remove uses it to re-show the preview of a
    /// spot that has just been freed.
    /// </summary>
    private FurniturePlaceType _currentFurniturePlaceType;
    
    private void Awake()
    {
        // logNothing overrides everything; otherwise either the global flag or this manager's own
        // flag turns logging on.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.furnitureManager);

        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }

        Instance = this;
        
        // Only children that carry a FurniturePlace get an id, so ids stay consecutive: with
        // children A (spot), B (none) and C (spot), A gets 1 and C gets 2.
        ushort furniturePlaceIterator = 1;
        foreach (Transform child in furniturePlacesRoot)
        {
            if (child.TryGetComponent(out FurniturePlace furniturePlace))
            {
                furniturePlace.id = furniturePlaceIterator++;
                _furniturePlaces.Add(furniturePlace.id, furniturePlace);
            }
        }
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (IsServer)
        {
            // Only the server writes the network variable; clients receive the value from it.
            forbidClientsRemoveFurniture.Value = Master.Instance.forbidClientsRemoveFurniture;
        }
        
        // A loaded save replaces the new-game layout entirely, which is why this branch returns
        // before the _newGameFurniture step.
        if (SaveManager.Instance.isLoadingGame)
        {
            foreach (var savedDevice in SaveManager.Instance.saveData.devices)
            {
                // Entries with no item data id, or with an id ItemManager does not know, are
                // skipped without logging.
                if (savedDevice.itemDataId <= 0 || !ItemManager.Instance.GetItemData(savedDevice.itemDataId, out ItemData itemData))
                {
                    continue;
                }
                
                if (_debugLog)
                {
                    Debug.Log($"FurnitureManager.OnNetworkSpawn itemDataId={savedDevice.itemDataId}, pos={savedDevice.position}, rot={savedDevice.rotation}");
                }
                
                var go = Instantiate(itemData.netPrefab, savedDevice.position, savedDevice.rotation, furnitureRoot);
                
                // Saved state is applied before Spawn, so it is already in place when the object
                // goes out over the network.
                go.GetComponent<Furniture>().SetSavedDevice(savedDevice);
                
                go.GetComponent<InteractiveObject>().typeId.Value = savedDevice.id;
                
                var netObject = go.GetComponent<NetworkObject>();
                // While clients are still connecting and the setting is on, spawning is handed to
                // the game's queue instead of happening immediately; the same choice is made in
                // every spawn path here.
                if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
                {
                    Game.Instance.SpawnEnqueue(netObject);
                }
                else
                {
                    netObject.Spawn(); // if this code executed after there are connected clients we have to Spawn object through NetworkManager tunnel
                }
            }
            return;
        }

        // Only the server builds the new-game layout; a key is a spot id in the numbering Awake
        // produced.
        if (IsServer && _newGameFurniture.Count > 0)
        {
            foreach (var placeFurniturePair in _newGameFurniture)
            {
                // Skips unknown spots, spots already taken, and items whose type is not Furniture
                // (Decor entries, for example, are ignored here).
                if (!_furniturePlaces.ContainsKey(placeFurniturePair.Key) || _occupiedFurniturePlaces.Contains(placeFurniturePair.Key) ||
                    placeFurniturePair.Value.type != ItemData.Type.Furniture)
                {
                    continue;
                }

                var furniturePlace = _furniturePlaces[placeFurniturePair.Key];

                if (_debugLog)
                {
                    Debug.Log($"FurnitureManager.OnNetworkSpawn itemDataId={placeFurniturePair.Value.id}, pos={furniturePlace.transform.position}, rot={furniturePlace.transform.rotation}");
                }
                
                var netObject = Instantiate(placeFurniturePair.Value.netPrefab, furniturePlace.transform.position, furniturePlace.transform.rotation, furnitureRoot).GetComponent<NetworkObject>();
                // placeId is set before spawning, so when the object is registered through Add the
                // spot is marked as occupied.
                netObject.GetComponent<Furniture>().placeId = placeFurniturePair.Key;

                if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
                {
                    Game.Instance.SpawnEnqueue(netObject);
                }
                else
                {
                    netObject.Spawn(); // if this code executed after there are connected clients we have to Spawn object through NetworkManager tunnel
                }
            }
        }
    }
    
    /// <summary>
    /// Steps the counter forward until it reaches an id not in use. Reaching ushort.MaxValue wraps
    /// it to 1, so 0 and 65535 are never returned. For example, if the counter is 65534 and 1 is
    /// taken, the next calls go 65535 to 1 (taken) to 2.
    /// </summary>
    public ushort GenId()
    {
        do
        {
            _idIterator++;
            if (_idIterator == ushort.MaxValue)
            {
                _idIterator = _idIteratorMin; // id==0 consider as unset
            }
        } while (furniture.ContainsKey(_idIterator));

        return _idIterator;
    }
    
    /// <summary>
    /// Registers furniture under its networked id, generating an id first if it is still 0; a
    /// duplicate id is only logged and the object is not stored.
    /// </summary>
    public void Add(Furniture f)
    {
        var id = f.id.Value;
        if (id == 0)
        {
            id = GenId();
            f.id.Value = id;
        }
        
        if (!furniture.ContainsKey(id))
        {
            if (_debugLog)
            {
                Debug.Log($"FurnitureManager.Add id={id}, type={f.itemData.id}, name={f.itemData.name}");
            }
            furniture.Add(id, f);

            // placeId 0 means free-standing furniture that holds no spot.
            if (f.placeId > 0 && !_occupiedFurniturePlaces.Contains(f.placeId))
            {
                _occupiedFurniturePlaces.Add(f.placeId);
            }
        }
        else
        {
            if (_debugLog)
            {
                Debug.Log($"FurnitureManager.Add Id already exists id={id}, type={f.itemData.id}, name={f.itemData.name}");
            }
        }
    }
    
    /// <summary>
    /// Frees the furniture's spot if it has one and shows that spot's preview again for the current
    /// spot type, then returns whether the dictionary removal succeeded; an unknown id is logged
    /// and gives false.
    /// </summary>
    public bool Remove(ushort id)
    {
        if (furniture.ContainsKey(id))
        {
            var f = furniture[id];
            if (_debugLog)
            {
                Debug.Log($"FurnitureManager.Remove id={id}, type={f.itemData.id}, name={f.itemData.name}, {_occupiedFurniturePlaces}");
            }

            if (f.placeId > 0 && _occupiedFurniturePlaces.Contains(f.placeId))
            {
                _occupiedFurniturePlaces.Remove(f.placeId);
                // With no placement mode active, _currentFurniturePlaceType is None at this point.
                _furniturePlaces[f.placeId].EnablePreview(_currentFurniturePlaceType);
            }

            if (_debugLog)
            {
                Debug.Log($"- {_occupiedFurniturePlaces.Count}" );
            }

            return furniture.Remove(id);
        }
        
        Debug.Log($"FurnitureManager.Remove No furniture with id={id}");
        return false;
    }
    
    /// <summary>
    /// Unlike Remove, a missing id is logged as an error here.
    /// </summary>
    public bool Get(ushort id, out Furniture f)
    {
        if (furniture.ContainsKey(id))
        {
            f = furniture[id];
            return true;
        }

        Debug.LogError($"FurnitureManager.Get ERROR: No with id={id}");
        f = null;
        return false;
    }

    /// <summary>
    /// Occupied spots are skipped, and only spots whose allowed furniture includes the given type
    /// show a preview.
    /// </summary>
    public void EnableFurniturePlaceholders(FurniturePlaceType furniturePlaceType)
    {
        _currentFurniturePlaceType = furniturePlaceType;
        
        foreach (var furniturePlace in _furniturePlaces.Values)
        {
            if (_occupiedFurniturePlaces.Contains(furniturePlace.id))
            {
                continue;
            }
            
            if (furniturePlace.allowedFurniture.Exists(x => x.furniturePlaceType == furniturePlaceType))
            {
                furniturePlace.EnablePreview(furniturePlaceType);
            }
        }
    }
    
    /// <summary>
    /// Occupied spots are not skipped here, so every matching spot has its preview turned off.
    /// </summary>
    public void DisableFurniturePlaceholders(FurniturePlaceType furniturePlaceType)
    {
        _currentFurniturePlaceType = FurniturePlaceType.None;
        foreach (var furniturePlace in _furniturePlaces.Values)
        {
            if (furniturePlace.allowedFurniture.Exists(x => x.furniturePlaceType == furniturePlaceType))
            {
                furniturePlace.DisablePreview(furniturePlaceType);
            }
        }
    }
    
    /* RPC */
    [ServerRpc(RequireOwnership = false)]
    public void PlaceFurnitureServerRpc(uint itemId, ushort placeId, ServerRpcParams serverRpcParams = default)
    {
        // The container is looked up from the sender id the RPC system supplies, so a client can
        // only spend items from its own container.
        var clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet container))
        {
            Debug.Log($"FurnitureManager.PlaceFurnitureServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }

        if (!container.GetItemById(itemId, out var item, true))
        {
            return;
        }

        if (item.id == 0)
        {
            Debug.LogError($"FurnitureManager.PlaceFurnitureServerRpc 1 itemId={itemId} by clientId={clientId}");
            return;
        }

        // Every check runs before the item is removed, so a missing or taken spot leaves the
        // player's item untouched.
        if (!_furniturePlaces.TryGetValue(placeId, out var box) || _occupiedFurniturePlaces.Contains(placeId))
        {
            Debug.Log($"FurnitureManager.PlaceFurnitureServerRpc place unavailable placeId={placeId} by clientId={clientId}");
            return;
        }
            
        // The prefab is spawned only after the container confirms the removal succeeded.
        if (container.RemoveItemById(itemId))
        {
            if (ItemManager.Instance.GetItemData(item.dataId, out ItemData itemData))
            {
                var pos = box.transform.position;
                var rot = box.transform.rotation;
                var go = Instantiate(itemData.netPrefab, pos, rot);

                var dev = go.GetComponent<Furniture>();
                var id = GenId();
                dev.id.Value = id;
                dev.placeId = placeId;
                // Durability and repair count carry over from the item to the spawned furniture.
                dev.reliability.Value = item.durability;
                dev.repairCount = (byte)item.repairCount;

                // The spot is marked taken right away, so a second request for the same spot is
                // refused from this point on.
                _occupiedFurniturePlaces.Add(placeId);
                
                go.GetComponent<InteractiveObject>().typeId.Value = id;

                var netObject = go.GetComponent<NetworkObject>();
                if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
                {
                    Game.Instance.SpawnEnqueue(netObject);
                }
                else
                {
                    netObject.Spawn(); // if this code executed after there are connected clients we have to Spawn object through NetworkManager tunnel
                }
                
                Game.Instance.InvokeGameEvent(GameEvent.FurniturePlace, itemData.id, 1);

                // A count of 0 is raised to 1, so the count event always includes at least the
                // piece just placed.
                var count = GetFurnitureCount(GameEvent.FurnitureCount, itemData.id);
                if (count == 0)
                {
                    count = 1;
                }
                Game.Instance.InvokeGameEvent(GameEvent.FurnitureCount, itemData.id, count);

                if (_debugLog)
                {
                    Debug.Log($"FurnitureManager.PlaceFurnitureServerRpc {itemData.name}, pos={pos}, count={count}");
                }
            }
            else
            {
                Debug.Log($"FurnitureManager.PlaceFurnitureServerRpc no itemData with id={item.dataId}");
            }
            
        }
        else
        {
            Debug.LogError($"FurnitureManager.PlaceFurnitureServerRpc 2 itemId={itemId} by clientId={clientId}");
        }
    }
    
    [ServerRpc(RequireOwnership = false)]
    public void PlaceFurnitureServerRpc(uint itemId, Vector3 pos, Quaternion rot, ServerRpcParams serverRpcParams = default)
    {
        var clientId = serverRpcParams.Receive.SenderClientId;
        if (!ContainerManager.Instance.GetPlayerContainer(clientId, out ContainerNet container))
        {
            Debug.Log($"FurnitureManager.PlaceFurnitureServerRpc GetPlayerContainer clientId={clientId}");
            return;
        }
        
        // The third argument is false here, while the spot-based overload passes true.
        if (!container.GetItemById(itemId, out var item, false))
        {
            return;
        }

        if (item.id == 0)
        {
            Debug.LogError($"FurnitureManager.PlaceFurnitureServerRpc 1 itemId={itemId} by clientId={clientId}");
            return;
        }
            
        if (container.RemoveItemById(itemId))
        {
            if (ItemManager.Instance.GetItemData(item.dataId, out ItemData itemData))
            {
                var go = Instantiate(itemData.netPrefab, pos, rot);

                var f = go.GetComponent<Furniture>();
                var id = GenId();
                f.id.Value = id;
                // placeId 0 keeps Add and Remove from touching spot occupancy for this piece.
                f.placeId = 0;
                f.reliability.Value = item.durability;
                f.repairCount = (byte)item.repairCount;
                
                go.GetComponent<InteractiveObject>().typeId.Value = id;

                var netObject = go.GetComponent<NetworkObject>();
                if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
                {
                    Game.Instance.SpawnEnqueue(netObject);
                }
                else
                {
                    netObject.Spawn(); // if this code executed after there are connected clients we have to Spawn object through NetworkManager tunnel
                }
                
                Game.Instance.InvokeGameEvent(GameEvent.FurniturePlace, itemData.id, 1);

                var count = GetFurnitureCount(GameEvent.FurnitureCount, itemData.id);
                if (count == 0)
                {
                    count = 1;
                }
                Game.Instance.InvokeGameEvent(GameEvent.FurnitureCount, itemData.id, count);

                
                if (_debugLog)
                {
                    Debug.Log($"FurnitureManager.PlaceFurnitureServerRpc {itemData.name}, pos={pos}, count={count}");
                }
            }
            else
            {
                Debug.Log($"FurnitureManager.PlaceFurnitureServerRpc no itemData with id={item.dataId}");
            }
            
        }
        else
        {
            Debug.LogError($"FurnitureManager.PlaceFurnitureServerRpc 2 itemId={itemId} by clientId={clientId}");
        }
    }

    /// <summary>
    /// Answers only for the FurnitureCount event and returns 0 for any other. obj 0 gives the total
    /// of registered pieces; any other value counts pieces whose item data id matches, so with
    /// three pieces of item 5 and one of item 7, obj 5 gives 3 and obj 0 gives 4.
    /// </summary>
    public int GetFurnitureCount(GameEvent e, uint obj)
    {
        if (e != GameEvent.FurnitureCount)
        {
            return 0;
        }

        if (obj == 0)
        {
            return furniture.Count;
        }

        var counter = 0;
        foreach (var f in furniture.Values)
        {
            if (f.itemData.id == obj)
            {
                counter++;
            }
        }
        return counter;
    }

    /// <summary>
    /// Looks up each piece's item data again through ItemManager and counts those whose type is
    /// Decor; a piece whose id ItemManager does not know is not counted.
    /// </summary>
    public int GetTotalDecorCount()
    {
        var counter = 0;
        foreach (var f in furniture.Values)
        {
            if (ItemManager.Instance.GetItemData(f.itemData.id, out ItemData itemData) && itemData.type == ItemData.Type.Decor)
            {
                counter += 1;
            }
        }
        return counter;
    }

    /// <summary>
    /// Uses spot ids, not furniture ids.
    /// </summary>
    public bool IsPlaceOccupied(ushort id)
    {
        return _occupiedFurniturePlaces.Contains(id);
    }

    public LayerMask raycastLM;
    public Material previewMaterial;
}
