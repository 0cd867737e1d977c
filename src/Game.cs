/*
 * Central server-side event hub and session singleton for the play scene. Events raised through
 * InvokeGameEvent on the server are mirrored to clients, turned into UI text and sounds by
 * OnGameEvent, passed to onGameEvent subscribers and, for registered counter events, summed per
 * object and re-raised as counter events carrying the running total. State events are lookup
 * functions that other code queries by event and object, registered on the server in Start after
 * Awake has restored saved counters. The class also holds debug god/noclip network toggles and a
 * queue that defers NetworkObject spawns while clients are connecting.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public partial class Game : NetworkBehaviour
{
    public static Game Instance;

    /// <summary>
    /// Keyed by the input event; each entry names the counter event raised with the running total,
    /// and is filled only on the server in Start.
    /// </summary>
    public Dictionary<GameEvent, CounterGameEvent> counterGameEvents = new Dictionary<GameEvent, CounterGameEvent>();
    /// <summary>
    /// Running totals keyed by (counter event as byte, obj); obj 0 holds the total across all
    /// objects. Restored from the save in Awake and updated in InvokeGameEvent.
    /// </summary>
    public Dictionary<V2ByteUint, int> gameEventCounter = new Dictionary<V2ByteUint, int>();
    /// <summary>
    /// Functions that compute an event's current value for an obj on demand instead of counting
    /// occurrences, read through GetStateGameEventValue.
    /// </summary>
    public Dictionary<GameEvent, System.Func<GameEvent, uint, int>> stateGameEvents = new Dictionary<GameEvent, System.Func<GameEvent, uint, int>>();

    private bool _debugLog;
    private bool _started;

    public System.Action<GameEvent, uint, int> onGameEvent;
    public System.Action<string> onGameEventText;
    public GameEventText gameEventText;
    public ushort startQuestId = 1;

    // Debug
    public bool godModeOnStart;
    [HideInInspector]
    public NetworkVariable<bool> god = new NetworkVariable<bool>();
    [HideInInspector]
    public NetworkVariable<bool> noclip = new NetworkVariable<bool>();
    private Vector3 _defaultGravity;

    public ItemData[] toolItemDatas;

    [SerializeField]
    private QuestData[] _levelUpQuestDatas;

    // Other settings

    [SerializeField]
    private int pathfindingIterationsPerFrame = 400;

    private void Awake()
    {
        _debugLog = (!DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.game));
        if (_debugLog)
            Debug.Log("Game.Awake");

        // A second Game logs and stops here, so the first instance stays the singleton and the
        // duplicate skips counter restore and the rest of setup.
        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }
        Instance = this;

        _defaultGravity = Physics.gravity;

        Master.Instance.SetState(Master.State.GameAwake);

        gameEventText.Init();

        // Saved counters are Vector3Int triples (x = event, y = obj, z = count). Add requires
        // every saved (event, obj) pair to be unique, or it throws.
        if (SaveManager.Instance.isLoadingGame && SaveManager.Instance.saveData.gameEventCounter != null && SaveManager.Instance.saveData.gameEventCounter.Length > 0)
        {
            // Restore gameEventCounter
            foreach (Vector3Int eventCounter in SaveManager.Instance.saveData.gameEventCounter)
            {
                V2ByteUint key = new V2ByteUint((byte)eventCounter.x, (uint)eventCounter.y); // event, obj
                gameEventCounter.Add(key, eventCounter.z); // value
            }
        }

        // Sets the global NavMesh pathfinding budget per frame from the serialized setting.
        UnityEngine.AI.NavMesh.pathfindingIterationsPerFrame = pathfindingIterationsPerFrame;
    }

    private void Start()
    {
        if (_debugLog)
            Debug.Log("Game.Start");

        // Counter and state registration happens only on the server, so before Start, or on
        // clients, counterGameEvents and stateGameEvents stay empty.
        if (IsServer)
            SpecialGameEventsRegister();

        // Checking both sets keeps a loaded game from restarting a start quest that is already
        // running or finished.
        if (IsServer && !QuestManager.Instance.completedQuests.Contains(startQuestId) && !QuestManager.Instance.activeQuests.Contains(startQuestId))
            QuestManager.Instance.StartQuest(startQuestId);

        _started = true;
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        god.OnValueChanged += OnGod;
        noclip.OnValueChanged += OnNoclip;

        // Runs EnableGodModeOnStart 0.5 s after spawn rather than immediately.
        Invoke(nameof(EnableGodModeOnStart), 0.5f); // Hack !!!
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();

        god.OnValueChanged -= OnGod;
        noclip.OnValueChanged -= OnNoclip;
    }

    void Update()
    {
        if (AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
        {
            // Drains every queued spawn in one frame, but only while no client is connecting;
            // anything left stays queued for a later frame.
            while (!IsSpawnHold() && _spawnQueue.TryDequeue(out NetworkObject no))
            {
                no.Spawn();
            }
        }
    }

    public void InvokeGameEvent(GameEvent e)
    {
        InvokeGameEvent(e, 0, 1);
    }

    public void InvokeGameEvent(GameEvent e, uint obj)
    {
        InvokeGameEvent(e, obj, 1);
    }

    public void InvokeGameEvent(GameEvent e, uint obj, int value)
    {
        // Counters and RPCs are authoritative only on the server; a client call is logged and
        // dropped.
        if (!NetworkManager.Singleton.IsServer)
        {
            Debug.LogError("Game.OnGameEvent Client calling server only method");
            return;
        }

        if (_debugLog)
            Debug.Log($"Game.OnGameEvent {e}, {obj}, {value}");

        // Before Start has run, clients are not notified, though the server still handles the
        // event locally below.
        if (_started) // Bad!
            InvokeGameEventClientRpc(e, obj, value);

        OnGameEvent(e, obj, value);

        onGameEvent?.Invoke(e, obj, value);

        // Count continous events
        if (counterGameEvents.ContainsKey(e))
        {
            CounterGameEvent gameEvt = counterGameEvents[e];

            int cValue = gameEvt.useValue ? value : 1;

            V2ByteUint key = new V2ByteUint((byte)gameEvt.outGameEvent, obj);
            if (!gameEventCounter.ContainsKey(key))
                gameEventCounter.Add(key, cValue);
            else
                gameEventCounter[key] += cValue;
            InvokeGameEvent(gameEvt.outGameEvent, obj, gameEventCounter[key]);

            // For each obj counter; obj 0 is this key itself, counted above
            V2ByteUint keyAll = new V2ByteUint((byte)gameEvt.outGameEvent, 0);
            if (obj != 0)
            {
                if (!gameEventCounter.ContainsKey(keyAll))
                    gameEventCounter.Add(keyAll, cValue);
                else
                    gameEventCounter[keyAll] += cValue;
                InvokeGameEvent(gameEvt.outGameEvent, 0, gameEventCounter[keyAll]);
            }

            if (_debugLog)
                Debug.Log($"- counter event={gameEvt.outGameEvent}, c={gameEventCounter[key]}, c0={gameEventCounter[keyAll]}");
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void InvokeGameEventServerRpc(GameEvent e, uint obj, int value)
    {
        InvokeGameEvent(e, obj, value);
    }

    [ClientRpc]
    public void InvokeGameEventClientRpc(GameEvent e, uint obj, int value)
    {
        // On a host this RPC also runs locally, but the server already ran OnGameEvent and
        // onGameEvent in InvokeGameEvent.
        if (IsServer)
            return;

        if (_debugLog)
            Debug.Log($"Game.InvokeGameEventClientRpc {e}, {obj}, {value}");

        OnGameEvent(e, obj, value);

        onGameEvent?.Invoke(e, obj, value);
    }

    public void OnGameEvent(GameEvent gameEvent, uint obj)
    {
        OnGameEvent(gameEvent, obj, 1);
    }

    /// <summary>
    /// Runs on server and clients alike: shows the event's UI text if it has any, plays the
    /// new-quest sound, and on the server schedules a level-up quest check.
    /// </summary>
    public void OnGameEvent(GameEvent gameEvent, uint obj, int value)
    {
        // UI log message
        string text;
        if (gameEventText.TryGetText(gameEvent, obj, value, out text))
            onGameEventText?.Invoke(text);

        // The sound plays only for a QuestStart whose value is 0.
        if (gameEvent == GameEvent.QuestStart && value == 0)
            SoundManager.Instance.Play(SoundEvent.NewQuest);

        // Level up
        if (IsServer && (gameEvent == GameEvent.QuestFinish || (gameEvent == GameEvent.TavernStatus && obj == 1)))
            StartCoroutine(CheckLevelUpQuestsC());
    }

    public bool IsCounterGameEvent(GameEvent e)
    {
        // Matches output (counter) events, not the input keys, by scanning every registered pair.
        return (System.Linq.Enumerable.Any(counterGameEvents.Values, v => v.outGameEvent == e));
    }

    public int GetGameEventCount(GameEvent e, uint obj)
    {
        V2ByteUint key = new V2ByteUint((byte)e, obj);
        if (gameEventCounter.ContainsKey(key))
            return gameEventCounter[key];
        return 0;
    }

    public bool IsStateGameEvent(GameEvent e)
    {
        return stateGameEvents.ContainsKey(e);
    }

    /// <summary>
    /// Returns 0 when no function is registered, which is always the case on a client because
    /// registration happens only on the server.
    /// </summary>
    public int GetStateGameEventValue(GameEvent e, uint obj)
    {
        if (stateGameEvents.ContainsKey(e))
        {
            return stateGameEvents[e].Invoke(e, obj);
        }
        return 0;
    }

    public void Exit()
    {
        if (_debugLog)
            Debug.Log("Game.Exit");

        Master.Instance.isPlaySceneQuitting = true;

        // Disconnects through the first transport manager that exists, in this priority order.
        if (SteamManager.Instance != null)
            SteamManager.Instance.Disconnect();
        else if (UipManager.Instance != null)
            UipManager.Instance.Disconnect();
        else if (UrelayManager.Instance != null)
            UrelayManager.Instance.Disconnect();
    }

    private void EnableGodModeOnStart()
    {
        if (godModeOnStart)
        {
            God();
            AddToolsServerRpc();
        }
    }

    #region Debug

    public void God()
    {
        // Toggling the network variable makes OnGod fire wherever the change is received.
        god.Value = !god.Value;
    }

    private void OnGod(bool previousvalue, bool newvalue)
    {
        Debug.Log($"God {god.Value}");
    }

    public void Noclip()
    {
        noclip.Value = !noclip.Value;
        Debug.Log($"Noclip {noclip.Value}");
    }

    /// <summary>
    /// Gives the calling client's container every tool item, dropped at that player's drop
    /// position. Without RequireOwnership = false, only the owner of this object can call it.
    /// </summary>
    [ServerRpc]
    public void AddToolsServerRpc(ServerRpcParams serverRpcParams = default)
    {
        if (!NetworkManager.IsListening)
            return;

        // Netcode fills in the sender, so tools go to whoever sent the RPC.
        ulong senderId = serverRpcParams.Receive.SenderClientId;

        if (!ContainerManager.Instance.GetPlayerContainer(senderId, out ContainerNet container))
        {
            Debug.Log($"Game.AddToolsServerRpc GetPlayerContainer clientId={senderId}");
            return;
        }

        foreach (ItemData itemData in toolItemDatas)
        {
            Item item = new Item(itemData);
            if (itemData.id == 295 || itemData.id == 291)
                item.amount = 99;
            container.AddNewItem(item, PlayerManager.Instance.GetPlayerDropPos(senderId)); // Drop new item
        }
    }
    #endregion

    #region NetworkVaribles callbacks

    private void OnNoclip(bool previousvalue, bool newvalue)
    {
        // Noclip applies only to the local player, and only once that player exists.
        if (PlayerManager.Instance.isLocalPlayerSpawned)
            PlayerNet.Instance.SetNoclip(newvalue);
    }

    #endregion

    #region Game Events

    /// <summary>
    /// Must run once per session: a second call would throw on the duplicate keys.
    /// </summary>
    private void SpecialGameEventsRegister()
    {
        stateGameEvents.Add(GameEvent.MenuFood, RecipeManager.Instance.GetMenuFood);
        stateGameEvents.Add(GameEvent.TavernStatus, GameStatus.Instance.GetTavernStatus);
        stateGameEvents.Add(GameEvent.AnimalCountInPaddock, Paddock.Instance.GetAnimalCount);
        stateGameEvents.Add(GameEvent.ItemHave, ContainerManager.Instance.GetItemHave);
        stateGameEvents.Add(GameEvent.FurnitureCount, FurnitureManager.Instance.GetFurnitureCount);
        stateGameEvents.Add(GameEvent.QuestActive, QuestManager.Instance.GetQuestStateEvent);
        // QuestActive and QuestCompleted share one handler, which tells them apart by the event it
        // receives.
        stateGameEvents.Add(GameEvent.QuestCompleted, QuestManager.Instance.GetQuestStateEvent);
        stateGameEvents.Add(GameEvent.SimultaneousCustomerCount, CustomersManager.Instance.GetSimultaneousCustomerCount);

        counterGameEvents.Add(GameEvent.ItemCreated, new CounterGameEvent(GameEvent.ItemCreated, GameEvent.ItemCreatedCounter));
        counterGameEvents.Add(GameEvent.CustomerServed, new CounterGameEvent(GameEvent.CustomerServed, GameEvent.CustomerServedCounter));
        counterGameEvents.Add(GameEvent.VulnerableDeath, new CounterGameEvent(GameEvent.VulnerableDeath, GameEvent.VulnerableDeathCounter));
        counterGameEvents.Add(GameEvent.ItemShelfTake, new CounterGameEvent(GameEvent.ItemShelfTake, GameEvent.ItemShelfTakeCounter));
        // Passing true makes this counter add the event's value instead of 1 per occurrence.
        counterGameEvents.Add(GameEvent.ItemShelfPut, new CounterGameEvent(GameEvent.ItemShelfPut, GameEvent.ItemShelfPutCounter, true));
        counterGameEvents.Add(GameEvent.DishwasherWash, new CounterGameEvent(GameEvent.DishwasherWash, GameEvent.DishwasherWashCounter));
        counterGameEvents.Add(GameEvent.DishwasherFill, new CounterGameEvent(GameEvent.DishwasherFill, GameEvent.DishwasherFillCounter, true));
        counterGameEvents.Add(GameEvent.PaddockFeederFill, new CounterGameEvent(GameEvent.PaddockFeederFill, GameEvent.PaddockFeederFillCounter, true));
        counterGameEvents.Add(GameEvent.ClearArea, new CounterGameEvent(GameEvent.ClearArea, GameEvent.ClearAreaCounter));
        counterGameEvents.Add(GameEvent.CustomerEvent, new CounterGameEvent(GameEvent.CustomerEvent, GameEvent.CustomerEventCounter));
        counterGameEvents.Add(GameEvent.EnemyWaveExterminated, new CounterGameEvent(GameEvent.EnemyWaveExterminated, GameEvent.EnemyWaveExterminatedCounter));
        counterGameEvents.Add(GameEvent.BellRing, new CounterGameEvent(GameEvent.BellRing, GameEvent.BellRingCounter));
    }

    #endregion

    #region Spawn

    Queue<NetworkObject> _spawnQueue = new Queue<NetworkObject>();

    /// <summary>
    /// With the queue setting on, the spawn is deferred to Update; otherwise the object spawns at
    /// once.
    /// </summary>
    public void SpawnEnqueue(NetworkObject no)
    {
        if (AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
            _spawnQueue.Enqueue(no);
        else
            no.Spawn();
    }

    /// <summary>
    /// Spawning is held while Master reports clients still connecting.
    /// </summary>
    public bool IsSpawnHold()
    {
        return Master.Instance.HasConnectingClients();
    }
    #endregion

    #region Level up quest games

    IEnumerator CheckLevelUpQuestsC()
    {
        // The delay gives quest state time to settle after the triggering event.
        yield return new WaitForSeconds(10f); // Wait for quest updated
        byte lv = GameStatus.Instance.level.Value;
        // Outside the prologue any level qualifies; in the prologue only levels below
        // prologueLevelCup do. Example: level 2 with a cup of 3 passes, level 3 does not.
        if (!Master.Instance.isPrologue || Master.Instance.isPrologue && lv < GameStatus.Instance.prologueLevelCup)
        {
            // The level is an index into _levelUpQuestDatas, and a quest starts only when no quest
            // is active and that entry exists and is not completed.
            if (QuestManager.Instance.activeQuests.Count == 0 && lv < _levelUpQuestDatas.Length && _levelUpQuestDatas[lv] != null && !QuestManager.Instance.completedQuests.Contains(_levelUpQuestDatas[lv].id))
                QuestManager.Instance.StartQuest(_levelUpQuestDatas[lv].id);
        }
    }

    #endregion
}

/// <summary>
/// Pairs an input event with the counter event raised with its total. useValue counts the event's
/// value instead of 1.
/// </summary>
[System.Serializable]
public class CounterGameEvent
{
    public GameEvent inGameEvent;
    public GameEvent outGameEvent;
    public bool useValue;

    public CounterGameEvent(GameEvent i, GameEvent o, bool useValue = false)
    {
        this.inGameEvent = i;
        this.outGameEvent = o;
        this.useValue = useValue;
    }
}
