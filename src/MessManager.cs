/*
 * Tracks tavern mess (webs, junk items and destructible objects), gives each one an id, restores
 * them from save data and turns their counts into a cleanliness percentage. Awake clears mess
 * already placed in the scene, builds a prefab table keyed by junk type and, on a server loading a
 * save, copies the saved lists. On the server, OnNetworkSpawn then spawns everything those lists
 * describe, starts a coroutine that adds webs at random intervals and reports cleanliness to
 * GameStatus. Every spawn follows one rule: spawn at once when Master reports no connecting
 * clients, otherwise queue through Game.SpawnEnqueue if the spawn-queue setting is on. Clearing or
 * destroying mess removes its id and reports cleanliness again.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Unity.Netcode;
using System.Collections;
using UnityEngine.AI;
using System.Linq;

/*
    Назначение:
        * Спавнит и задаёт ID предметам мусора:
            - Паутинам
            - Банкам
            - Разбиваемым предметам
*/
public class MessManager : NetworkBehaviour {
    public static MessManager Instance;
    public TavernAreaManager tavernAreaManager;
    [Header("Web Spawn")]
    public bool needSpawnWeb;
    public Mess webPrefab;
    /// <summary>
    /// Bounds in whole seconds for the web timer. Random.Range with ints excludes the maximum, so
    /// the defaults give waits of 60 to 119 seconds.
    /// </summary>
    public int minSpawnTime = 60;
    public int maxSpawnTime = 120;
    /// <summary>
    /// A web's id is its index in this list, so saved web ids only point at the same positions if
    /// AddWebArea rebuilds the list in the same area order.
    /// </summary>
    public List<Vector3> activeWebSpawnPositions = new List<Vector3>();
    public List<WebSpawnPositionsArea> webSpawnPositionsAreas = new List<WebSpawnPositionsArea>();

    public List<GameObject> coollectibleJunk = new();

    /// <summary>
    /// Ids of webs currently present, each an index into activeWebSpawnPositions.
    /// </summary>
    public List<ushort> activeWebs;

    /// <summary>
    /// Starting point for GenJunkId's search for a free junk id; it is not advanced after an id is
    /// handed out.
    /// </summary>
    ushort _messIdIterator = 1;

    [Header("Junk")]
    public Mess[] junkPrefabs;
    /// <summary>
    /// Junk prefabs keyed by their Mess.Type cast to byte; SavedGO.type is looked up here.
    /// </summary>
    Dictionary<byte, Mess> _messPrefabs;
    public List<SavedGO> activeJunk;
    public List<JunkArea> junkAreas = new List<JunkArea>();

    [Header("Destructibles")]
    public GameObject[] destructiblePrefabs;
    /// <summary>
    /// Ids of destructibles already broken; these are skipped at spawn time and subtracted in the
    /// cleanliness count.
    /// </summary>
    public List<ushort> destroyedDestructibles;

    public List<SavedGO> activeDestructibles;
    public List<JunkArea> destructibleAreas = new List<JunkArea>();

    bool debugLog;

    void Awake() {
        // Debug Log
        {
            debugLog = !DebugLog.Instance.logNothing &&
                       (DebugLog.Instance.logAll || DebugLog.Instance.messManager);
            if (debugLog) {
                Debug.Log("MessManager.Awake");
            }
        }
        // ~Debug Log

        if (Instance != null) {
            Debug.LogError("Instance duplicate");
            // A second manager logs an error and stops here, leaving Instance pointing at the
            // first one.
            return;
        }

        Instance = this;
        // Runs before LoadGame, which matters because it resets destroyedDestructibles; loading
        // afterwards lets the saved list replace that empty one.
        DestroyScenePlacedJunk();
        InitializeJunkPrefabs();
        if (NetworkManager.Singleton.IsServer &&
            SaveManager.Instance.isLoadingGame) {
            LoadGame();
        }
    }
    
    public override void OnNetworkSpawn() {
        // Debug Log
        {
            if (debugLog) {
                Debug.Log("MessManager.OnNetworkSpawn");
            }
        }
        // ~Debug Log

        base.OnNetworkSpawn();

        // Only the server spawns mess, runs the web timer and gives the first cleanliness figure.
        if (IsServer) {
            SpawnJunkOnStart();
            StartCoroutine(SpawnWebAfterDelay());
            // Reports the first cleanliness figure after the start-up lists are filled.
            GameStatus.Instance.UpdateTavernCleanliness(GetCleanlinessPercent());
        }
    }
    
    public void AddWebArea(int areaId) {
        // ElementAtOrDefault gives null for a negative or too-large index, so an unknown area id
        // is ignored.
        if (webSpawnPositionsAreas.ElementAtOrDefault(areaId) == null) return;
        for (int i = 0; i < webSpawnPositionsAreas[areaId].webSpawnPositions.Count; i++)
        {
            activeWebSpawnPositions.Add(webSpawnPositionsAreas[areaId].webSpawnPositions[i]);
        }
    }
    
    public void AddJunkArea(int areaId) {
        // Only the junk area index is range-checked; the same index is then used for
        // destructibleAreas.
        if (junkAreas.ElementAtOrDefault(areaId) == null) return;
        for (int i = 0; i < junkAreas[areaId].junkList.Count; i++)
        {
            activeJunk.Add(junkAreas[areaId].junkList[i]);
        }
        // Appends the area's destructibles so they count toward the cleanliness total.
        for (int i = 0; i < destructibleAreas[areaId].junkList.Count; i++)
        {
            activeDestructibles.Add(destructibleAreas[areaId].junkList[i]);
        }
    }

    void LoadGame() {
        SaveData data = SaveManager.Instance.saveData;
        // A null list in the save keeps whatever list the inspector or earlier code set.
        if (data.destroyedDestructibles != null) {
            destroyedDestructibles = new List<ushort>(data.destroyedDestructibles);
        }
        if (data.activeWebs != null) {
            activeWebs = new List<ushort>(data.activeWebs);
        }
        if (data.junk != null) {
            activeJunk = new List<SavedGO>(SaveManager.Instance.saveData.junk);
        }
    }

    void SpawnJunkOnStart() {
        // Spawn Webs
        foreach (ushort webId in activeWebs) {
            // Webs restored at start are parented under the first area's websRoot, whatever area
            // their position came from.
            var mess = Instantiate(webPrefab, activeWebSpawnPositions[webId], Quaternion.identity, webSpawnPositionsAreas[0].websRoot);
            mess.interactiveObject.typeId.Value = webId;
            var networkObject = mess.GetComponent<NetworkObject>();
            // Same spawn rule as everywhere in this class: with no connecting clients, spawn now;
            // otherwise queue only if the app setting asks for it.
            if (!Master.Instance.HasConnectingClients()) {
                networkObject.Spawn();
            } else {
                if (AppSettingsManager.Instance.appSettings.system.useSpawnQueue) {
                    Game.Instance.SpawnEnqueue(networkObject);
                } else {
                    networkObject.Spawn();
                }
            }
        }
        
        // Spawn Destructibles.
        for (int a = 0; a < destructibleAreas.Count; a++)
        {
            foreach (SavedGO sgo in destructibleAreas[a].junkList) {
                if (destroyedDestructibles.Contains(sgo.id))
                    continue;
                // sgo.type indexes the destructiblePrefabs array directly. All instances are
                // parented under the first area's junkRoot.
                GameObject objGO = Instantiate(destructiblePrefabs[sgo.type], sgo.position, sgo.rotation, destructibleAreas[0].junkRoot);
                objGO.transform.localScale = sgo.scale;
                objGO.GetComponent<InteractiveObject>().typeId.Value = sgo.id;
                var vulnerable = objGO.GetComponent<Vulnerable>();
                // The handler records the id when the object dies and removes itself so it runs
                // once.
                vulnerable.onDeath += OnDestructibleDeath;
                var networkObject = objGO.GetComponent<NetworkObject>();
                if (!Master.Instance.HasConnectingClients()) {
                    networkObject.Spawn();
                } else {
                    if (AppSettingsManager.Instance.appSettings.system.useSpawnQueue) {
                        Game.Instance.SpawnEnqueue(networkObject);
                    } else {
                        networkObject.Spawn();
                    }
                }
            }
        }
        
        // Spawn Junk
        foreach (SavedGO sgo in activeJunk) {
            if (debugLog) {
                Debug.Log($"- junk {sgo.type}({_messPrefabs.ContainsKey(sgo.type)}), {sgo.position}, {sgo.rotation}");
            }
            // Saved junk is created from the type table and keeps its saved id, so later clears
            // can find it in activeJunk.
            Component mess = Instantiate(_messPrefabs[sgo.type], sgo.position, sgo.rotation, junkAreas[0].junkRoot);
            mess.transform.localScale = sgo.scale;
            mess.GetComponent<InteractiveObject>().typeId.Value = sgo.id;
            var networkObject = mess.GetComponent<NetworkObject>();
            if (!Master.Instance.HasConnectingClients()) {
                networkObject.Spawn();
            } else {
                if (AppSettingsManager.Instance.appSettings.system.useSpawnQueue) {
                    Game.Instance.SpawnEnqueue(networkObject);
                } else {
                    networkObject.Spawn();
                }
            }
        }
        // Spawns the junk of every area after the last unlocked one. For example, with
        // lastUnlockedTavernAreaId 1 and four areas, areas 2 and 3 are spawned. These items are
        // not added to activeJunk, so they do not lower cleanliness.
        for (int i = tavernAreaManager.lastUnlockedTavernAreaId; i + 1 < junkAreas.Count; i++)
        {
            foreach (SavedGO sgo in junkAreas[i+1].junkList) {
                if (debugLog) {
                    Debug.Log($"- junk {sgo.type}({_messPrefabs.ContainsKey(sgo.type)}), {sgo.position}, {sgo.rotation}");
                }
                Component mess = Instantiate(_messPrefabs[sgo.type], sgo.position, sgo.rotation, junkAreas[0].junkRoot);
                mess.transform.localScale = sgo.scale;
                mess.GetComponent<InteractiveObject>().typeId.Value = sgo.id;
                var networkObject = mess.GetComponent<NetworkObject>();
                if (!Master.Instance.HasConnectingClients()) {
                    networkObject.Spawn();
                } else {
                    if (AppSettingsManager.Instance.appSettings.system.useSpawnQueue) {
                        Game.Instance.SpawnEnqueue(networkObject);
                    } else {
                        networkObject.Spawn();
                    }
                }
            }
        }



    }

    void InitializeJunkPrefabs() {
        _messPrefabs = new Dictionary<byte, Mess>();
        List<byte> assetTypes = new List<byte>();
        foreach (var mess in junkPrefabs) {
            // Dictionary.Add throws on a second prefab with the same type, so each Mess.Type may
            // appear only once in junkPrefabs.
            _messPrefabs.Add((byte)mess.type, mess);
            if (!assetTypes.Contains((byte)mess.type)) {
                assetTypes.Add((byte)mess.type);
            }
        }
    }

    // Scene GameObjects. So must mirror to other player
    // Called only on start game.
    void DestroyScenePlacedJunk() {
        // On the server, spawned network objects are despawned with destroy set to true so clients
        // drop them too; anything unspawned, and everything on a client, is destroyed locally.
        bool isServer = NetworkManager.Singleton.IsServer;
        for (byte i = 0; i < destructibleAreas.Count; i++) {
            foreach (Transform curItem in destructibleAreas[i].junkRoot) {
                if (isServer) {
                    NetworkObject item = curItem.GetComponent<NetworkObject>();
                    if (item.IsSpawned) {
                        item.Despawn(true);
                    } else {
                        Destroy(curItem.gameObject);
                    }
                } else {
                    Destroy(curItem.gameObject);
                }
            }
        }
        // Starts an empty list; LoadGame may replace it afterwards.
        destroyedDestructibles = new List<ushort>();

        for (int i = 0; i < webSpawnPositionsAreas.Count; i++)
        {
            foreach (Transform curItem in webSpawnPositionsAreas[i].websRoot) {
                if (isServer) {
                    NetworkObject item = curItem.GetComponent<NetworkObject>();
                    if (item.IsSpawned) {
                        item.Despawn(true);
                    } else {
                        Destroy(curItem.gameObject);
                    }
                } else {
                    Destroy(curItem.gameObject);
                }
            }
        }

        for (int i = 0; i < junkAreas.Count; i++)
        {
            foreach (Transform curItem in junkAreas[i].junkRoot) {
                if (isServer) {
                    NetworkObject item = curItem.GetComponent<NetworkObject>();
                    if (item.IsSpawned) {
                        item.Despawn(true);
                    } else {
                        Destroy(curItem.gameObject);
                    }
                } else {
                    Destroy(curItem.gameObject);
                }
            }
        }
        
    }

    // 0% - terrible. 100% - perfect clean.
    public int GetCleanlinessPercent() {
        // The mess count at which cleanliness reaches 0 percent.
        const float maxJunk = 32;
        // Counts live junk, live webs and destructibles not yet broken. For example, 4 junk, 2
        // webs, 10 destructibles with 6 broken gives 10; 1 - 10/32 = 0.6875, which truncates to
        // 68. Any total above 32 clamps to 0.
        float totalMess = activeJunk.Count + activeWebs.Count + (activeDestructibles.Count - destroyedDestructibles.Count);
        return Mathf.Clamp((int)((1 - (totalMess / maxJunk)) * 100.0f), 0, 100);
    }

    void OnDestructibleDeath(Vulnerable vulnerable) {
        vulnerable.onDeath -= OnDestructibleDeath;
        ushort typeId = vulnerable.GetComponent<InteractiveObject>().typeId.Value;
        destroyedDestructibles.Add(typeId);
        GameStatus.Instance.UpdateTavernCleanliness(GetCleanlinessPercent());
    }

    IEnumerator SpawnWebAfterDelay() {
        while (needSpawnWeb) {
            // The random wait is drawn again on each pass. The loop ends only after a wait in
            // which needSpawnWeb has become false.
            yield return new WaitForSeconds(Random.Range(minSpawnTime, maxSpawnTime));
            // Tries only while some position has no web.
            if (activeWebs.Count < activeWebSpawnPositions.Count) {
                byte spawnCheck = 0;
                ushort rnd = 0;
                // Draws random position indices until one has no web or ten draws have been made.
                // The web is placed only when the counter is still below ten.
                do {
                    rnd = (ushort)Random.Range(0, activeWebSpawnPositions.Count);
                    spawnCheck++;
                } while (activeWebs.Contains(rnd) && spawnCheck < 10);
                if (spawnCheck < 10) {
                    // Waits frame by frame until no client is connecting before creating the web.
                    while (Master.Instance.HasConnectingClients()) {
                        yield return null;
                    }
                    // Webs added at run time have no parent, unlike those restored at start.
                    var mess = Instantiate(webPrefab, activeWebSpawnPositions[rnd], Quaternion.identity);
                    mess.interactiveObject.typeId.Value = rnd;
                    // The id is recorded and cleanliness reported before the network spawn.
                    activeWebs.Add(rnd);
                    GameStatus.Instance.UpdateTavernCleanliness(GetCleanlinessPercent());
                    var networkObject = mess.GetComponent<NetworkObject>();
                    if (!Master.Instance.HasConnectingClients()) {
                        networkObject.Spawn();
                    } else {
                        if (AppSettingsManager.Instance.appSettings.system.useSpawnQueue) {
                            Game.Instance.SpawnEnqueue(networkObject);
                        } else {
                            networkObject.Spawn();
                        }
                    }
                }
            }
        }
    }

    ushort GenJunkId() {
        // Steps forward from the last id until one is not used by activeJunk, wrapping from
        // ushort.MaxValue back to 1, so ids stay between 1 and 65534.
        while (activeJunk.Exists(j => j.id == _messIdIterator)) {
            _messIdIterator++;
            if (_messIdIterator == ushort.MaxValue) {
                _messIdIterator = 1;
            }
        }

        if (debugLog) {
            Debug.Log("_junkIdIterator == " + _messIdIterator);
        }
        return _messIdIterator;
    }

    public Mess SpawnJunkItem(Mess.Type messType, Vector3 pos) {
        Mess mess = Instantiate(_messPrefabs[(byte)messType], pos, Quaternion.identity);
        var sgo = new SavedGO();
        // SpawnJunkItem adds the new entry to activeJunk before any further GenJunkId call, so the
        // next call moves past this id.
        sgo.id = GenJunkId();
        sgo.type = (byte)messType;
        sgo.position = pos;
        sgo.rotation = Quaternion.identity;
        sgo.scale = Vector3.one;
        activeJunk.Add(sgo);
        mess.interactiveObject.typeId.Value = sgo.id;
        var networkObject = mess.GetComponent<NetworkObject>();
        if (!Master.Instance.HasConnectingClients()) {
            networkObject.Spawn();
        } else {
            if (AppSettingsManager.Instance.appSettings.system.useSpawnQueue) {
                Game.Instance.SpawnEnqueue(networkObject);
            } else {
                networkObject.Spawn();
            }
        }

        GameStatus.Instance.UpdateTavernCleanliness(GetCleanlinessPercent());
        return mess;
    }

    public void SpawnCollectibleJunk(Vector3 pos) {
        // Picks a random prefab; the integer range excludes Count. Collectible junk is not
        // recorded in any list, so it does not affect cleanliness.
        int rnd = Random.Range(0, coollectibleJunk.Count);
        NetworkObject networkObject = Instantiate(coollectibleJunk[rnd], pos, Quaternion.identity).GetComponent<NetworkObject>();
        if (!Master.Instance.HasConnectingClients()) {
            networkObject.Spawn();
        } else {
            if (AppSettingsManager.Instance.appSettings.system.useSpawnQueue) {
                Game.Instance.SpawnEnqueue(networkObject);
            } else {
                networkObject.Spawn();
            }
        }
    }

    public void OnMessCleared(Mess mess) {
        // Webs are matched by id in activeWebs. Effectiveness mess is not tracked, and every other
        // type is matched by id in activeJunk.
        if (mess.type == Mess.Type.Web) {
            ushort id = mess.interactiveObject.typeId.Value;
            if (activeWebs.Contains(id)) {
                activeWebs.Remove(id);
            }
        } else if (mess.type != Mess.Type.Effectiveness) {
            ushort id = mess.interactiveObject.typeId.Value;
            SavedGO item = activeJunk.Find(x => x.id == id);
            if (item != null) {
                activeJunk.Remove(item);
            }
        }

        GameStatus.Instance.UpdateTavernCleanliness(GetCleanlinessPercent());
    }

    [System.Serializable]
    public class JunkArea {
        public Transform junkRoot;
        public List<SavedGO> junkList = new List<SavedGO>();
    }

    [System.Serializable]
    public class SavedGO {
        public ushort id;
        public byte rootId;
        public byte type;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }

    [System.Serializable]
    public class WebSpawnPositionsArea
    {
        public Transform websRoot;
        public List<Vector3> webSpawnPositions = new List<Vector3>();
    }
}
