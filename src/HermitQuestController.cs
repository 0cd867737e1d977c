/*
 * Drives the hermit quest line: on the server it restores the quest giver's saved state, starts
 * the merchant quest once the level and a prior quest allow it, spawns fire, dirt and crates to
 * clear, and fills or unlocks the stove and table places for the furniture stage. Start subscribes
 * to game events only while the finish quest is incomplete and outside the prologue, and every
 * event reruns CheckQuestState, which calls the spawn and furniture steps in sequence. Each
 * spawner subtracts events already counted, so a loaded game spawns only what is left. Two network
 * bools carry the place-marker state to clients, whose callbacks toggle the highlights, and a
 * server RPC lets any client raise the kissed-orc event.
 */
using Unity.Netcode;
using UnityEngine;

public class HermitQuestController : NetworkBehaviour
{
    private bool _debugLog;
    /// <summary>
    /// Set only when Start subscribes on the server, and checked by OnDestroy and OnGameEvent.
    /// </summary>
    private bool _initialized = false;

    [SerializeField] private QuestGiver _questGiver;
    /* main hermit quest */
    [SerializeField] private QuestData previousQuestData;
    [SerializeField] private QuestData merchantQuestData;
    /// <summary>
    /// Level gate for the merchant quest; the default here is 9.
    /// </summary>
    [SerializeField] private ushort _levelDependant = 9;
    [SerializeField] private QuestData _launchQuestData;
    [SerializeField] private QuestData _fireQuestData;
    [SerializeField] private QuestData _cleanQuestData;
    [SerializeField] private QuestData _furnitureQuestData;
    [SerializeField] private QuestData _finishQuestData;
    [SerializeField] private QuestData _talkQuestData;

    /// <summary>
    /// The smoke effect is stopped once the fire quest is completed or has moved past its first
    /// task.
    /// </summary>
    [SerializeField] private ParticleSystem _smokePS;

    [SerializeField] private NetworkObject _firePrefab;
    [SerializeField] private Transform _fireSpawnRoot;
    /// <summary>
    /// Set before spawning, so fires are spawned at most once per controller, even when the
    /// computed count is zero.
    /// </summary>
    private bool _isFireSpawned;

    [SerializeField] private NetworkObject _dirtPrefab;
    [SerializeField] private Transform _dirtSpawnRoot;
    private bool _isDirtSpawned;

    [SerializeField] private NetworkObject _cratePrefab;
    [SerializeField] private Transform _crateSpawnRoot;
    private bool _isCrateSpawned;

    [SerializeField] private ItemData _table;
    [SerializeField] private ItemData _stove;
    [SerializeField] private ItemPlace _stoveIP;
    [SerializeField] private ItemPlace _tableIP;
    [SerializeField] private GameObject _stoveHighlight;
    [SerializeField] private GameObject _tableHighlight;

    /// <summary>
    /// Server-written flags for whether the stove and table places await furniture; every peer
    /// mirrors them through OnStovePlace and OnTablePlace.
    /// </summary>
    private NetworkVariable<bool> _isStovePlaceActive = new NetworkVariable<bool>();
    private NetworkVariable<bool> _isTablePlaceActive = new NetworkVariable<bool>();

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.hermitQuest);
        bool isServer = NetworkManager.Singleton.IsServer;

        // Saved giver state is loaded only while the finish quest is incomplete.
        if (!QuestManager.Instance.completedQuests.Contains(_finishQuestData.id))
        {
            if (SaveManager.Instance.isLoadingGame)
            {
                foreach (SavedQuestGiver qGiver in SaveManager.Instance.saveData.questGivers)
                {
                    if (qGiver.id == _questGiver.id)
                    {
                        if (_debugLog) Debug.Log(string.Format("HerbalistQC.Awake Loading QG with id={0}", _questGiver.id));
                        _questGiver.isActive.Value = qGiver.isActive;
                        _questGiver.questState.Value = qGiver.questState;
                        _questGiver.dialogState.Value = qGiver.dialogState;
                        _questGiver.lineState.Value = qGiver.lineState;
                    }
                }
            }
        }

        // Only the server registers the giver with QuestManager.
        if (!isServer) return;

        QuestManager.Instance.questGivers.Add(_questGiver);
    }

    // Start is called before the first frame update
    void Start()
    {
        if (NetworkManager.Singleton.IsServer)
        {
            // A finished line or the prologue skips the subscription, so _initialized stays false
            // and OnDestroy does nothing.
            if (QuestManager.Instance.completedQuests.Contains(_finishQuestData.id) || Master.Instance.isPrologue)
            {
                if (QuestManager.Instance.activeQuests.Contains(_talkQuestData.id)) QuestManager.Instance.CompleteQuest(_talkQuestData.id, false);
                return;
            }
            Game.Instance.onGameEvent += OnGameEvent;
            _initialized = true;
            // Applies the current quest state at once, which covers loaded games.
            CheckQuestState();
        }
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        _isStovePlaceActive.OnValueChanged += OnStovePlace;
        _isTablePlaceActive.OnValueChanged += OnTablePlace;
        // Clients apply the values already received at spawn, because OnValueChanged reports only
        // later changes; prevValue is ignored, so the same value is passed twice.
        if (!IsServer)
        {
            OnStovePlace(_isStovePlaceActive.Value, _isStovePlaceActive.Value);
            OnTablePlace(_isTablePlaceActive.Value, _isTablePlaceActive.Value);
        }
    }

    private void OnDestroy()
    {
        if (!_initialized) return;
        Game.Instance.onGameEvent -= OnGameEvent;
    }

    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        _isStovePlaceActive.OnValueChanged -= OnStovePlace;
        _isTablePlaceActive.OnValueChanged -= OnTablePlace;
    }

    private void OnStovePlace(bool prevValue, bool newValue)
    {
        // Only the server writes the interactive object's network variable, while every peer
        // updates its local highlight.
        if (IsServer)
        {
            _stoveIP.GetComponent<InteractiveObject>().isActive.Value = newValue;
        }
        _stoveHighlight.SetActive(newValue);
    }

    private void OnTablePlace(bool prevValue, bool newValue)
    {
        if (IsServer)
        {
            _tableIP.GetComponent<InteractiveObject>().isActive.Value = newValue;
        }
        _tableHighlight.SetActive(newValue);
    }

    private void OnGameEvent(GameEvent gameEvent, uint obj, int v)
    {
        // The event type and arguments are ignored, so any event triggers a full recheck.
        if (_initialized) CheckQuestState();
    }

    private void CheckQuestState()
    {
        // switching to the next dialog state by checking Quest states
        bool lockCondition = GameStatus.Instance.level.Value >= _levelDependant;
        bool previousCondition = QuestManager.Instance.completedQuests.Contains(previousQuestData.id);
        bool isMerchantQuestActive = QuestManager.Instance.completedQuests.Contains(merchantQuestData.id) || QuestManager.Instance.activeQuests.Contains(merchantQuestData.id);
        if (lockCondition && previousCondition && !isMerchantQuestActive)
        {
            QuestManager.Instance.StartQuest(merchantQuestData.id, false);
        }

        // Player has started this quest (accepted from dialog)
        _questGiver.isActive.Value = QuestManager.Instance.activeQuests.Contains(_launchQuestData.id) || QuestManager.Instance.completedQuests.Contains(_launchQuestData.id);

        // Once the line is finished, a leftover talk quest is completed and nothing is spawned or
        // changed, not even the smoke.
        if (QuestManager.Instance.completedQuests.Contains(_finishQuestData.id))
        {
            if (QuestManager.Instance.activeQuests.Contains(_talkQuestData.id)) QuestManager.Instance.CompleteQuest(_talkQuestData.id, false);
            return;
        }

        // Each step below has its own guard, so running them on every event spawns nothing twice.
        SpawnFire();

        SpawnDirt();

        SpawnCrates();

        CheckFurniture();

        // Smoke stops when the fire quest is completed or active beyond task order 0; Stop is
        // called again on later events.
        if (QuestManager.Instance.completedQuests.Contains(_fireQuestData.id) ||
            (QuestManager.Instance.activeQuests.Contains(_fireQuestData.id) && QuestManager.Instance.GetQuestTaskOrder(_fireQuestData.id) > 0))
            _smokePS.Stop();
    }

    private void SpawnFire()
    {
        // Waits until the launch quest is accepted, and the spawn flag stays false until then so a
        // later event can still spawn.
        if (!QuestManager.Instance.activeQuests.Contains(_launchQuestData.id) && !QuestManager.Instance.completedQuests.Contains(_launchQuestData.id))
            return;

        if (_isFireSpawned)
            return;
        else
            _isFireSpawned = true;

        byte taskOrder = 0;
        // The event type is the quest id times 100 plus the task order; for example, quest 42 with
        // task 0 gives 4200, cast to ushort.
        ushort questGameEventType = (ushort)(_fireQuestData.id * 100 + taskOrder);
        int fireCount = _fireQuestData.tasks[taskOrder].condition.value;
        // Subtracts fires already cleared: 6 required with 2 cleared leaves 4, placed at the first
        // 4 children of _fireSpawnRoot.
        fireCount -= Game.Instance.GetGameEventCount(GameEvent.ClearAreaCounter, questGameEventType);
        if (_debugLog) Debug.Log(string.Format("HerbalistQC.SpawnFire fireCount={0}", fireCount));
        for (int i = 0; i < fireCount; i++)
        {
            // The root must have at least fireCount children.
            Transform t = _fireSpawnRoot.GetChild(i);
            NetworkObject fire = Instantiate(_firePrefab, t.position, t.rotation);
            if (fire.TryGetComponent<Mess>(out Mess m))
            {
                m.gameEventObjectType = questGameEventType;
                m.invokeManager = false;
            }
            // While clients are still connecting and the app setting allows it, objects go through
            // Game's spawn queue rather than spawning at once.
            if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
            {
                Game.Instance.SpawnEnqueue(fire);
            }
            else fire.Spawn();
        }
    }

    private void SpawnDirt()
    {
        if (!QuestManager.Instance.activeQuests.Contains(_launchQuestData.id) && !QuestManager.Instance.completedQuests.Contains(_launchQuestData.id))
            return;

        if (_isDirtSpawned)
            return;
        else
            _isDirtSpawned = true;

        byte taskOrder = 0;
        // Dirt uses task order 0 of the clean quest and is counted through ClearAreaCounter
        // events.
        ushort questGameEventType = (ushort)(_cleanQuestData.id * 100 + taskOrder);
        int dirtCount = _cleanQuestData.tasks[taskOrder].condition.value;
        dirtCount -= Game.Instance.GetGameEventCount(GameEvent.ClearAreaCounter, questGameEventType);
        if (_debugLog) Debug.Log(string.Format("HerbalistQC.SpawnDirt dirtCount={0}", dirtCount));
        for (int i = 0; i < dirtCount; i++)
        {
            Transform t = _dirtSpawnRoot.GetChild(i);
            NetworkObject dirt = Instantiate(_dirtPrefab, t.position, t.rotation);
            if (dirt.TryGetComponent<Mess>(out Mess m))
            {
                m.gameEventObjectType = questGameEventType;
                m.invokeManager = false;
            }
            if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
            {
                Game.Instance.SpawnEnqueue(dirt);
            }
            else dirt.Spawn();
        }
    }

    private void SpawnCrates()
    {
        if (!QuestManager.Instance.activeQuests.Contains(_launchQuestData.id) && !QuestManager.Instance.completedQuests.Contains(_launchQuestData.id))
            return;

        if (_isCrateSpawned)
            return;
        else
            _isCrateSpawned = true;

        // Crates are task order 1 of the clean quest and are counted through
        // VulnerableDeathCounter, so each tagged crate destroyed lowers the count spawned on a
        // reload.
        byte taskOrder = 1;
        ushort questGameEventType = (ushort)(_cleanQuestData.id * 100 + taskOrder);
        int crateCount = _cleanQuestData.tasks[taskOrder].condition.value;
        crateCount -= Game.Instance.GetGameEventCount(GameEvent.VulnerableDeathCounter, questGameEventType);
        if (_debugLog) Debug.Log(string.Format("HerbalistQC.SpawnCrates crateCount={0}", crateCount));
        for (int i = 0; i < crateCount; i++)
        {
            Transform t = _crateSpawnRoot.GetChild(i);
            NetworkObject crate = Instantiate(_cratePrefab, t.position, t.rotation);
            if (crate.TryGetComponent<Vulnerable>(out Vulnerable v))
            {
                v.gameEventObjectType = questGameEventType;
            }
            if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
            {
                Game.Instance.SpawnEnqueue(crate);
            }
            else crate.Spawn();
        }
    }

    /// <summary>
    /// Runs on every check. While furniture task order 0 is active, it turns on the markers for
    /// empty places and resolves each place from its task value. Once that order is complete, it
    /// fills any empty place and turns both markers off.
    /// </summary>
    private void CheckFurniture()
    {
        if (!QuestManager.Instance.activeQuests.Contains(_launchQuestData.id) && !QuestManager.Instance.completedQuests.Contains(_launchQuestData.id))
            return;

        byte taskOrderStove = 0;
        byte taskOrderTable = 1;

        if (QuestManager.Instance.IsQuestOrderActive(_furnitureQuestData.id, 0))
        {
            // The code treats dataId 0 as an empty place, and only empty places get their marker
            // turned on.
            if (!_isStovePlaceActive.Value && _stoveIP.item.Value.dataId == 0)
            {
                _isStovePlaceActive.Value = true;
            }
            if (!_isTablePlaceActive.Value && _tableIP.item.Value.dataId == 0)
            {
                _isTablePlaceActive.Value = true;
            }
            if (_debugLog) Debug.Log((QuestManager.Instance.GetQuestTaskValue(_furnitureQuestData.id, taskOrderStove) == 0) + " | " + (_stoveIP.item.Value.dataId == 0));
            // A task value of 0 leaves the stove place interactive. A nonzero value fills an empty
            // place with a stove item and locks it, and an already filled place is just locked;
            // either way its marker is turned off.
            if (QuestManager.Instance.GetQuestTaskValue(_furnitureQuestData.id, taskOrderStove) == 0)
            {
                _stoveIP.inactive.Value = false;
            }
            else if (_stoveIP.item.Value.dataId == 0)
            {
                Item item = new Item(_stove);
                item.id = 123;
                _stoveIP.item.Value = item;
                _stoveIP.inactive.Value = true;
                _isStovePlaceActive.Value = false;
            }
            else
            {
                _stoveIP.inactive.Value = true;
                _isStovePlaceActive.Value = false;
            }

            // The table follows the same rule for a zero value or an empty place, but a filled
            // table place is left as it is.
            if (QuestManager.Instance.GetQuestTaskValue(_furnitureQuestData.id, taskOrderTable) == 0)
            {
                _tableIP.inactive.Value = false;
            }
            else if (_tableIP.item.Value.dataId == 0)
            {
                Item item = new Item(_table);
                item.id = 123;
                _tableIP.item.Value = item;
                _tableIP.inactive.Value = true;
                _isTablePlaceActive.Value = false;
            }

            return;
        }
        else if (QuestManager.Instance.IsQuestOrderComplete(_furnitureQuestData.id, 0))
        {
            if (_stoveIP.item.Value.dataId == 0)
            {
                Item item = new Item(_stove);
                item.id = 123;
                _stoveIP.item.Value = item;
                _stoveIP.inactive.Value = true;
            }

            if (_tableIP.item.Value.dataId == 0)
            {
                Item item = new Item(_table);
                item.id = 123;
                _tableIP.item.Value = item;
                _tableIP.inactive.Value = true;
            }
            // Both markers are cleared whatever the places now hold.
            _isStovePlaceActive.Value = false;
            _isTablePlaceActive.Value = false;
        }
    }

    /// <summary>
    /// RequireOwnership false lets any client call this RPC; on the server it raises KissedTowerOrc
    /// with zero as both object and value.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void SendKissedOrcEventServerRpc()
    {
        Game.Instance.InvokeGameEvent(GameEvent.KissedTowerOrc, 0, 0);
    }
}
