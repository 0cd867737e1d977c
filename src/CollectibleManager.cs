/*
 * Keeps a server-side registry of networked collectibles keyed by a uint id, and spawns them. On
 * Awake it sets up the singleton and swaps any active collectibles placed in the scene for
 * network-spawned copies, but only in a fresh game. A loading server then respawns the saved
 * collectibles with their saved ids. Spawn builds the prefab, copies the item's stats into its
 * override fields, registers it through AddCollectible, and then spawns it at once or queues it.
 * On the server, a coroutine lifts collectibles that fell below a height limit back up every five
 * seconds.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class CollectibleManager : NetworkBehaviour
{
    public static CollectibleManager Instance;
    private bool _debugLog;
    
    /// <summary>
    /// Last id handed out by GenId. Ids stay between 1 and 65534 because GenId wraps before
    /// ushort.MaxValue.
    /// </summary>
    private uint _idIterator = 0; // Server only
    /// <summary>
    /// Only the server fills this, through AddCollectible, so on clients it stays empty and
    /// GetCollectible finds nothing.
    /// </summary>
    public Dictionary<uint, CollectibleNet> collectibles = new();
    
    public CollectibleNet defaultCollPrefab = null;
    public float throwForce = 3f;
    
    // Fall out check
    private WaitForSeconds _fallOutCheckPeriod;
    /// <summary>
    /// A collectible whose Y drops below this value is lifted to _fallOutOverwriteY by
    /// FallOutCheck.
    /// </summary>
    private float _fallOutCheckY = -100f;
    private float _fallOutOverwriteY = 100f;
    
    //===============================================================
    // Initialization
    //===============================================================
    private void Awake()
    {
        // Debug log
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.collectibleManager);
        
        // A second instance logs the error and stops here, so it never scans the scene or loads
        // the save.
        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }
        Instance = this;
        
        collectibles = new Dictionary<uint, CollectibleNet>(); // Just in case
        
        // Collectibles could be placed in scene that dynamically spawn them. Not good for predicting visuals.
        InScenePlacedCollectibles();
        
        // For fall out check
        _fallOutCheckPeriod = new WaitForSeconds(5f);
        
        // This runs after InScenePlacedCollectibles. In a loading game that method skipped the
        // scene copies, so only the saved collectibles end up in the world.
        if (NetworkManager.Singleton.IsServer && SaveManager.Instance.isLoadingGame)
        {
            LoadGame();
        }
    }

    private void Start()
    {
        if (NetworkManager.Singleton.IsServer)
        {
            StartCoroutine(FallOutCheck());
        }
    }

    private void LoadGame()
    {
        var saveData = SaveManager.Instance.saveData;

        if (saveData.collectibles != null && saveData.collectibles.Length > 0)
        {
            foreach (var savedColl in saveData.collectibles)
            {
                if (_debugLog) Debug.Log($"CollectibleManager.LoadGame {savedColl.item}, {savedColl.id}");
                // Passing the saved id keeps ids the same across save and load. AddCollectible
                // ignores an id that is already registered.
                Spawn(savedColl.item, savedColl.pos, savedColl.rot, savedColl.id);
            }
        }
    }
    
    private void InScenePlacedCollectibles()
    {
        if (_debugLog) Debug.Log("CollectibleManager.InScenePlacedCollectibles");
        
        // Inactive collectibles are not found, so they are neither replaced nor destroyed.
        var sceneColls = FindObjectsByType<CollectibleNet>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        if (sceneColls == null || sceneColls.Length == 0) return;
        
        // The stats are copied out first because the scene objects are destroyed below before the
        // copies are spawned.
        List<SavedColl> spawnInScene = new();
        foreach (var c in sceneColls)
        {
            _ = c.itemData;
            var item = new Item(c.itemData);
            item.amount = c.amountOverride;
            item.charge = c.chargeOverride;
            item.durability = c.durabilityOverride;
            item.repairCount = c.repairCountOverride;
            // An id of 0 makes AddCollectible generate a new one.
            var savedColl = new SavedColl(0, item, c.transform.position, c.transform.rotation);
            spawnInScene.Add(savedColl);
        }

        // Destroy scene in-scene collectibles
        foreach (var c in sceneColls)
        {
            // On the server a spawned object is despawned through Netcode. Unspawned objects, and
            // all objects on clients, are destroyed locally.
            if (NetworkManager.Singleton.IsServer)
            {
                var no = c.GetComponent<NetworkObject>();
                if (no.IsSpawned)
                {
                    no.Despawn();
                }
                else
                {
                    Destroy(c.gameObject);
                }
            }
            else
            {
                Destroy(c.gameObject);
            }
        }

        // Spawn sceneColls as network objects only if this is a fresh game. If saved scene loaded skip
        if (NetworkManager.Singleton.IsServer && !SaveManager.Instance.isLoadingGame)
        {
            foreach (var s in spawnInScene)
            {
                Spawn(s.item, s.pos, s.rot, s.id);
            }
        }
    }

    /// <summary>
    /// Starts from the last id and steps forward, skipping ids in use. For example, an iterator at
    /// 65534 steps to 65535, is reset to 1, and returns 1 if that id is free.
    /// </summary>
    private uint GenId()
    {
        while (true)
        {
            _idIterator++;
            if (_idIterator == ushort.MaxValue) _idIterator = 1;
            if (collectibles.ContainsKey(_idIterator) == false && _idIterator != 0) return _idIterator;
        }
    }

    /// <summary>
    /// Runs only on the server, and only once per object thanks to isRegistered. Id 0 gets a fresh
    /// id. A nonzero id already in the map is logged, and the object stays unregistered.
    /// </summary>
    public void AddCollectible(CollectibleNet cn)
    {
        if (NetworkManager.Singleton.IsServer && cn.isRegistered == false)
        {
            var id = cn.id.Value;
            if (id == 0)
            {
                id = GenId();
                cn.id.Value = id;
            }
            else
            {
                if (collectibles.ContainsKey(id)) {
                    Debug.Log($"CollectibleManager.AddCollectible ignoring duplicate id={cn.id.Value}, item={cn.item.Value}");
                    return;
                }
            }

            if (_debugLog) Debug.Log($"CollectibleManager.AddCollectible {cn.id.Value}, {cn.item.Value}");
            
            collectibles.Add(id, cn);
            cn.isRegistered = true;
        }
    }
    
    /// <summary>
    /// Clearing isRegistered lets the same object be added again later.
    /// </summary>
    public void RemoveCollectible(uint id)
    {
        if (NetworkManager.Singleton.IsServer == false)
        {
            Debug.LogError("CollectibleManager.RemoveCollectible Not a server");
            return;
        }
        
        if (collectibles.ContainsKey(id))
        {
            collectibles[id].isRegistered = false;
            collectibles.Remove(id);
        }
        else
        {
            Debug.LogError($"CollectibleManager.RemoveCollectible ERROR: No collectible with id={id}");
        }
    }
    
    /// <summary>
    /// Pass genError as false for lookups where a missing id is expected.
    /// </summary>
    public bool GetCollectible(uint id, out CollectibleNet c, bool genError = true)
    {
        if (collectibles.ContainsKey(id))
        {
            c = collectibles[id];
            return true;
        }
        
        if (genError) Debug.LogError($"CollectibleManager.GetCollectible ERROR: No collectible with id={id}");
        c = null;
        return false;
    }
    
    //===========================================
    // Drop
    //===========================================
    public CollectibleNet Spawn(Item item, Vector3 pos, Quaternion q, uint id = 0)
    {
        if (NetworkManager.Singleton.IsServer == false)
        {
            Debug.LogError("CollectibleManager.Spawn Not a server");
            return null;
        }

        item.id = 0; // server doesn't need instance id. 0 for uniqueness
        item.contId = 0;
        CollectibleNet cn = null;
        // An unknown dataId instantiates nothing, and the method returns null.
        if (ItemManager.Instance.GetItemData(item.dataId, out var itemData))
        {
            if (itemData.collectiblePrefab == null) // If makes no sense for an item that doesn't need to be placed in the scene.
            {
                // The default prefab carries no item data, so the found data is assigned to it
                // here.
                cn = Instantiate(defaultCollPrefab, pos, q);
                cn.itemData = itemData;
            }
            else
            {
                cn = Instantiate(itemData.collectiblePrefab.GetComponent<CollectibleNet>(), pos, q);
            }
            cn.item.Value = item;
            // These mirror the item's stats on the component. They are the same fields
            // InScenePlacedCollectibles reads back.
            cn.amountOverride = item.amount;
            cn.chargeOverride = item.charge;
            cn.durabilityOverride = item.durability;
            cn.repairCountOverride = item.repairCount;
            // The id is set before AddCollectible so a caller-supplied id is kept and GenId is not
            // used.
            if (id != 0) cn.id.Value = id;
            AddCollectible(cn);

            var no = cn.GetComponent<NetworkObject>();
            // While clients are connecting and the spawn queue setting is on, spawning is handed
            // to Game's queue. Otherwise the object is spawned now, with destroyWithScene set to
            // false.
            if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
            {
                Game.Instance.SpawnEnqueue(no);
            }
            else
            {
                no.Spawn(false);
            }
            
            if (_debugLog) Debug.Log($"CollectibleManager.Spawn {itemData.name}, {item}, pos={pos}");
        }
        else
        {
            Debug.Log($"CollectibleManager.Spawn no itemData with id={item.dataId}");
        }

        return cn;
    }
    
    /// <summary>
    /// Spawns like Spawn, then throws the object. For example, throwVector (0,1,1) with throwForce
    /// 3 gives a velocity of (0,3,3). Angular velocity uses one random value in [-3,3] on all three
    /// axes.
    /// </summary>
    public CollectibleNet SpawnWithThrow(Item item, Vector3 pos, Quaternion q, Vector3 throwVector)
    {
        if (NetworkManager.Singleton.IsServer == false)
        {
            Debug.LogError("CollectibleManager.Spawn Not a server");
            return null;
        }
        
        item.id = 0;
        item.contId = 0;
        var cn = Spawn(item, pos, q);
        var rb = cn.GetComponentInChildren<Rigidbody>();
        rb.velocity = throwVector * throwForce;
        float t = Random.Range(-throwForce, throwForce);
        rb.angularVelocity = new Vector3(t, t, t);
        return cn;
    }

    //===============================================================
    // Fallout check
    //===============================================================
    private IEnumerator FallOutCheck()
    {
        while (true)
        {
            // The values are copied because the loop yields mid-pass. Collectibles added or
            // removed meanwhile would otherwise break the dictionary enumeration.
            foreach (var c in new List<CollectibleNet>(collectibles.Values))
            {
                // Destroyed Unity objects compare equal to null, so removed collectibles are
                // skipped.
                if (c == null) continue;
                
                // Teleport if below FallOutY
                var pos = c.transform.position;
                // For example, a collectible at y = -150 is below -100. It is moved to y = 100,
                // keeping its x and z, and its rotation is reset.
                if (pos.y < _fallOutCheckY)
                {
                    // Teleport only switching kinematic and gravity off and reset velocities
                    // Without timeout pocket objects still got some residual velocity 0.001
                    // after second teleport. So I do a timeout of 1 fixed frame before returning
                    // them to normal.
                    if (c.TryGetComponent(out Rigidbody rb))
                    {
                        // Only a Rigidbody on the collectible's own GameObject is handled here,
                        // unlike the child search in SpawnWithThrow.
                        pos.y = _fallOutOverwriteY;
                        rb.isKinematic = true;
                        rb.useGravity = false;
                        rb.velocity = Vector3.zero;
                        rb.position = pos;
                        rb.rotation = Quaternion.identity;
                        // Each teleport waits one physics step, so a pass with several fallen
                        // collectibles spans that many fixed frames.
                        yield return new WaitForFixedUpdate();
                        rb.isKinematic = false;
                        rb.useGravity = true;
                    }
                }
            }

            // Waits five seconds, cached in Awake, between passes.
            yield return _fallOutCheckPeriod;
        }
    }
}
