/*
 * Runs the coachman carriage questline. Awake restores the quest giver's saved state and clears
 * the scene-placed dirt. On the server, Start then rebuilds the world to match quest progress:
 * fitted wheels, remaining dirt and boar dummies. CheckQuestState runs again on every game event.
 * It may start the merchant quest, show the carriage through the quest giver's active flag, and
 * spawn loose wheels. It also activates wheel sockets and dirt for the fix-and-clean stage and
 * arms the boar trigger area. When the finish quest is complete, the carriage stays hidden, or the
 * coachman's drinking animation is enabled on all clients. Network objects go through the spawn
 * queue when clients are connecting and the settings enable it.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class CoachmanQuestController : NetworkBehaviour
{
    private bool _debugLog;
    private bool _initialized;

    [SerializeField] private QuestGiver _questGiver;
    [SerializeField] private QuestData previousQuestData;
    [SerializeField] private QuestData merchantQuestData;
    [SerializeField] private QuestData _launchQuestData;
    [SerializeField] private QuestData _findWheelsQuestData;
    [SerializeField] private QuestData _fixAndCleanQuestData;
    [SerializeField] private QuestData _horseQuestData;
    [SerializeField] private QuestData _finishQuestData;
    [SerializeField] private QuestData _talkQuestData;
    /// <summary>
    /// Level threshold for both the merchant quest and the carriage questline; default 5.
    /// </summary>
    [SerializeField] private ushort _levelDependant = 5;
    
    [SerializeField] private GameObject _carriageGO;

    [SerializeField] private ItemData _wheelItemData;
    [SerializeField] private CollectibleNet _wheelPrefab;
    [SerializeField] private Transform[] _wheelSpawnPoints;
    /// <summary>
    /// One-shot flag, because CheckQuestState runs on every game event and would otherwise spawn
    /// the loose wheels again.
    /// </summary>
    private bool _isWheelsActive;

    [SerializeField] 
    private List<InteractiveObject> _wheelPlaceIOs;
    private bool _isWheelPlacesActive;
    
    [SerializeField]
    private InteractiveObject _dirtPrefab;
    /// <summary>
    /// Holds scene-placed dirt until Awake removes it; SpawnDirt then clears the list and refills
    /// it with the instances it spawns.
    /// </summary>
    [SerializeField]
    private List<InteractiveObject> _dirtIOs;
    [SerializeField]
    private Vector3[] _dirtPositions;
    [SerializeField]
    private Quaternion[] _dirtRotations;
    private bool _isDirtSpawned;
    private bool _isDirtActive;

    [SerializeField]
    private NetworkObject _boarDummyPrefab;
    [SerializeField]
    private NetworkObject _boarsChainDummyPrefab;
    [SerializeField]
    private Transform _boarSpawnPosition;
    [SerializeField]
    private NetworkObject _boarDummySpawned;
    /// <summary>
    /// 0, 1 or 2 depending on horse quest progress; it decides which dummy SpawnBoars shows.
    /// </summary>
    private int boarCount;
    
    [SerializeField]
    private Animator _coachmanAnimator;
    
    [SerializeField] 
    private List<GameObject> _coachmanDrinkItems = new ();

    [SerializeField]
    private CoachmanQuestTriggerArea _triggerArea;

    [InspectorButton("Prepare")]
    public bool prepare;
    
    /// <summary>
    /// Editor helper that copies each scene dirt's pose into the arrays and marks it inactive at
    /// start; run it again after moving, adding or removing dirt objects.
    /// </summary>
    private void Prepare()
    {
        _dirtPositions = new Vector3[_dirtIOs.Count];
        _dirtRotations = new Quaternion[_dirtIOs.Count];
        for (int i = 0; i < _dirtIOs.Count; i++)
        {
            _dirtPositions[i] = _dirtIOs[i].transform.position;
            _dirtRotations[i] = _dirtIOs[i].transform.rotation;
        }
        
        foreach (var dirtIO in _dirtIOs)
        {
            dirtIO.isActiveInit = false;
        }
    }

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.coachmanQuest);
        var server = NetworkManager.Singleton.IsServer;
        
        // With the questline finished, or in the prologue, only a leftover talk quest is completed
        // and nothing else is set up.
        if (QuestManager.Instance.completedQuests.Contains(_finishQuestData.id) || Master.Instance.isPrologue)
        {
            if (QuestManager.Instance.activeQuests.Contains(_talkQuestData.id))
            {
                QuestManager.Instance.CompleteQuest(_talkQuestData.id);
            }

            return;
        }
        
        // Copies saved state into the quest giver's network variables for each save entry whose id
        // matches; if several entries match, the last one wins.
        if (SaveManager.Instance.isLoadingGame)
        {
            foreach (var saveQC in SaveManager.Instance.saveData.questGivers)
            {
                if (saveQC.id == _questGiver.id)
                {
                    if (_debugLog)
                    {
                        Debug.Log($"CoachmanQC.Awake Loading QG with id={_questGiver.id}");
                    }
                    _questGiver.isActive.Value = saveQC.isActive;
                    _questGiver.questState.Value = saveQC.questState;
                    _questGiver.dialogState.Value = saveQC.dialogState;
                    _questGiver.lineState.Value = saveQC.lineState;
                }
            }
        }
        
        if (server)
        {
            QuestManager.Instance.questGivers.Add(_questGiver);
        }

        // Scene-placed dirt is removed on every peer: the server despawns or destroys it and
        // clients destroy their copies. SpawnDirt supplies the dirt actually used.
        foreach (var mess in _dirtIOs)
        {
            if (server)
            {
                var networkObject = mess.GetComponent<NetworkObject>();
                if (networkObject.IsSpawned)
                {
                    networkObject.Despawn();
                }
                else
                {
                    Destroy(mess.gameObject);
                }
            }
            else
            {
                Destroy(mess.gameObject);
            }
        }
    }

    void Start()
    {
        if (QuestManager.Instance.completedQuests.Contains(_finishQuestData.id) || Master.Instance.isPrologue)
        {
            _carriageGO.SetActive(false);

            if (QuestManager.Instance.activeQuests.Contains(_talkQuestData.id))
            {
                QuestManager.Instance.CompleteQuest(_talkQuestData.id);
            }
            return;
        }

        // Subscribed on every peer so carriage visibility follows the quest giver's flag.
        _questGiver.isActive.OnValueChanged += OnCarriageActive;

        if (NetworkManager.Singleton.IsServer)
        {
            Game.Instance.onGameEvent += OnGameEvent;

            // Progress is rebuilt before _initialized is set and before the first CheckQuestState;
            // SpawnDirt sets _isDirtSpawned, so the later call in CheckQuestState does not spawn
            // dirt twice.
            SpawnPlacedWheels();
            SpawnDirt();
            SpawnBoars();

            _initialized = true;
            CheckQuestState();
        }
        
        // Applies the current value, since OnValueChanged fires only on later changes.
        OnCarriageActive(false, _questGiver.isActive.Value);
    }

    private void OnDestroy()
    {
        _questGiver.isActive.OnValueChanged -= OnCarriageActive;
        
        if (!_initialized)
        {
            return;
        }

        Game.Instance.onGameEvent -= OnGameEvent;
    }

    private void OnGameEvent(GameEvent gameEvent, uint obj, int v)
    {
        if (_initialized)
        {
            CheckQuestState();
        }
    }
    
    private void SpawnPlacedWheels()
    {
        // Nothing is placed until the launch quest has started.
        if (!QuestManager.Instance.activeQuests.Contains(_launchQuestData.id) &&
            !QuestManager.Instance.completedQuests.Contains(_launchQuestData.id))
        {
            return;
        }
        
        if (_debugLog)
        {
            Debug.Log($"CoachmanQC.SpawnPlacedWheels");
        }

        Item item = new Item(_wheelItemData);
        item.id = 123;

        var wheelCount = 0;
        
        // While the fix-and-clean quest is on its first task order, its progress gives the count;
        // once that order is complete, all four sockets are filled. Four requires at least four
        // entries in _wheelPlaceIOs.
        if (QuestManager.Instance.IsQuestOrderActive(_fixAndCleanQuestData.id, 0))
        {
            wheelCount = QuestManager.Instance.GetQuestTaskValue(_fixAndCleanQuestData.id, 0);
        }
        else if (QuestManager.Instance.IsQuestOrderComplete(_fixAndCleanQuestData.id, 0))
        {
            wheelCount = 4;
        }
        
        if (_debugLog)
        {
            Debug.Log($"- wheelCount={wheelCount}");
        }
        
        // With a count of 2, sockets 0 and 1 get the wheel item and are deactivated, so they can't
        // be used again.
        for (var i = 0; i < wheelCount; i++)
        {
            InteractiveObject itemPlaceIO = _wheelPlaceIOs[i];
            itemPlaceIO.isActive.Value = false;
            itemPlaceIO.GetComponent<ItemPlace>().item.Value = item;
        }
    }
    
    private void SpawnDirt()
    {
        if (_isDirtSpawned)
        {
            return;
        }
        
        if (!QuestManager.Instance.activeQuests.Contains(_launchQuestData.id) &&
            !QuestManager.Instance.completedQuests.Contains(_launchQuestData.id))
        {
            return;
        }

        // No dirt is spawned once the fix-and-clean quest is complete or has moved past its first
        // task order.
        if (QuestManager.Instance.completedQuests.Contains(_fixAndCleanQuestData.id) ||
            (QuestManager.Instance.activeQuests.Contains(_fixAndCleanQuestData.id) &&
             QuestManager.Instance.GetQuestTaskOrder(_fixAndCleanQuestData.id) > 0))
        {
            return;
        }
        
        if (_debugLog)
        {
            Debug.Log($"CoachmanQC.SpawnDirt");
        }

        // Drops the references to scene dirt that Awake removed.
        _dirtIOs.Clear();

        // Remaining dirt is the target of task 1 minus its progress; with a target of 5 and 2
        // cleaned, 3 are spawned at the first three stored poses.
        var dirtCount = _fixAndCleanQuestData.tasks[1].condition.value - QuestManager.Instance.GetQuestTaskValue(_fixAndCleanQuestData.id, 1);
        for (int i = 0; i < dirtCount; i++)
        {
            var dirt = Instantiate(_dirtPrefab, _dirtPositions[i], _dirtRotations[i]);
            dirt.isActiveInit = false;
            dirt.GetComponent<Mess>().gameEventObjectType = _fixAndCleanQuestData.id;
            _dirtIOs.Add(dirt);
            var dirtCO = dirt.GetComponent<NetworkObject>();
            
            // Uses the spawn queue only while clients are connecting and the setting allows it;
            // otherwise the object spawns immediately.
            if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
            {
                Game.Instance.SpawnEnqueue(dirtCO);
            }
            else
            {
                dirtCO.Spawn();
            }
        }

        _isDirtSpawned = true;
    }
    
    /// <summary>
    /// Public so the trigger area can call it after each boar is delivered; each call rebuilds the
    /// dummy for the current count.
    /// </summary>
    public void SpawnBoars()
    {
        if (!QuestManager.Instance.activeQuests.Contains(_launchQuestData.id) &&
            !QuestManager.Instance.completedQuests.Contains(_launchQuestData.id))
        {
            return;
        }
        
        if (_debugLog)
        {
            Debug.Log($"CoachmanQC.SpawnBoars");
        }

        // While the horse quest is on task order 0, its progress gives the count; a completed
        // quest counts as 2; any other case is 0 and spawns nothing.
        boarCount = 0;
        if (QuestManager.Instance.activeQuests.Contains(_horseQuestData.id) &&
            QuestManager.Instance.GetQuestTaskOrder(_horseQuestData.id) == 0)
        {
            boarCount = QuestManager.Instance.GetQuestTaskValue(_horseQuestData.id, 0);
        }
        else if (QuestManager.Instance.completedQuests.Contains(_horseQuestData.id))
        {
            boarCount = 2;
        }
        
        if (_debugLog)
        {
            Debug.Log($"- boarCount={boarCount}");
        }

        // One boar shows a single dummy at the boar spawn point.
        if (boarCount == 1)
        {
            var boarNet = Instantiate(_boarDummyPrefab, _boarSpawnPosition.position, _boarSpawnPosition.rotation);
            if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
            {
                Game.Instance.SpawnEnqueue(boarNet);
            }
            else
            {
                boarNet.Spawn();
            }
            
            _boarDummySpawned = boarNet;
        }
        else if (boarCount == 2)
        {
            // Two boars replace the single dummy with the chained pair, spawned at this
            // controller's position.
            if (_boarDummySpawned != null)
            {
                _boarDummySpawned.Despawn();
            }
            
            var boarNet = Instantiate(_boarsChainDummyPrefab, transform.position, transform.rotation);
            
            if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
            {
                Game.Instance.SpawnEnqueue(boarNet);
            }
            else
            {
                boarNet.Spawn();
            }
        }
    }

    private void CheckQuestState()
    {
        var isPrevCheckOpen = GameStatus.Instance.level.Value >= _levelDependant;
        var isPrevQuestFinished =
            QuestManager.Instance.completedQuests.Contains(previousQuestData.id);
        
        var isMerchantQuestFinished =
            QuestManager.Instance.completedQuests.Contains(merchantQuestData.id) ||
            QuestManager.Instance.activeQuests.Contains(merchantQuestData.id);

        if (isPrevCheckOpen && isPrevQuestFinished && !isMerchantQuestFinished)
        {
            QuestManager.Instance.StartQuest(merchantQuestData.id);
        }
        
        // The questline runs only from the level threshold on and until the finish quest is
        // complete; otherwise the else branch below wraps up and returns.
        if (GameStatus.Instance.level.Value >= _levelDependant &&
            !QuestManager.Instance.completedQuests.Contains(_finishQuestData.id))
        {
            // The carriage is visible only once the launch quest has been started or completed.
            _questGiver.isActive.Value = QuestManager.Instance.activeQuests.Contains(_launchQuestData.id)
                                         || QuestManager.Instance.completedQuests.Contains(_launchQuestData.id);
            
            if (QuestManager.Instance.activeQuests.Contains(_launchQuestData.id) &&
                !QuestManager.Instance.completedQuests.Contains(_launchQuestData.id))
            {
                // Guarded inside SpawnDirt by _isDirtSpawned and by the fix-and-clean stage
                // checks.
                SpawnDirt();
            }
        }
        else
        {
            if (QuestManager.Instance.activeQuests.Contains(_talkQuestData.id))
            {
                QuestManager.Instance.CompleteQuest(_talkQuestData.id);
            }
            
            if (QuestManager.Instance.completedQuests.Contains(_finishQuestData.id)
                && !_coachmanAnimator.GetBool("Can Drink"))
            {
                EnableDrinkAnimationClientRpc();
            }

            return;
        }
        
        //  колеса
        if (QuestManager.Instance.activeQuests.Contains(_findWheelsQuestData.id) &&
            QuestManager.Instance.GetQuestTaskOrder(_findWheelsQuestData.id) == 0 && !_isWheelsActive)
        {
            _isWheelsActive = true;
            // Spawns only the wheels still missing; with 4 needed and 1 found, three appear at the
            // first three spawn points.
            var wheelCount = _findWheelsQuestData.tasks[0].condition.value - QuestManager.Instance.GetQuestTaskValue(_findWheelsQuestData.id, 0);
            for (int i = 0; i < wheelCount; i++)
            {
                var wheel = Instantiate(_wheelPrefab, _wheelSpawnPoints[i].position, _wheelSpawnPoints[i].rotation);
                var wheelNetwork = wheel.GetComponent<NetworkObject>();

                if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
                {
                    Game.Instance.SpawnEnqueue(wheelNetwork);
                }
                else
                {
                    wheelNetwork.Spawn();
                }
            }
            
            Debug.Log($"CoachmanQC.CheckQuestState Activate wheels");
        }

        //  гнезда для колёс
        if (QuestManager.Instance.activeQuests.Contains(_fixAndCleanQuestData.id) &&
            QuestManager.Instance.GetQuestTaskOrder(_fixAndCleanQuestData.id) == 0 && !_isWheelPlacesActive
            && _wheelPlaceIOs.Count > 0)
        {
            foreach (var itemPlaceIO in _wheelPlaceIOs)
            {
                itemPlaceIO.isActive.Value = true;
            }
            _isWheelPlacesActive = true;
            Debug.Log($"CoachmanQC.CheckQuestState Activate wheel places");
        }

        //  грязь
        if (QuestManager.Instance.activeQuests.Contains(_fixAndCleanQuestData.id) &&
            QuestManager.Instance.GetQuestTaskOrder(_fixAndCleanQuestData.id) == 0 && !_isDirtActive && _dirtIOs.Count > 0)
        {
            foreach (var dirt in _dirtIOs)
            {
                dirt.isActive.Value = true;
            }
            _isDirtActive = true;
            Debug.Log($"CoachmanQC.CheckQuestState Activate dirt");
        }
        
        //  кабан
        var isTriggerActive = 
            QuestManager.Instance.activeQuests.Contains(_horseQuestData.id) &&
            QuestManager.Instance.GetQuestTaskOrder(_horseQuestData.id) == 0;
        _triggerArea.isTriggerActive.Value = isTriggerActive;
    }
    
    void OnCarriageActive(bool previousvalue, bool newvalue)
    {
        if (_debugLog)
        {
            Debug.Log($"CoachmanQC.OnCarriageActive {newvalue}");
        }
        _carriageGO.SetActive(newvalue);
    }

    /// <summary>
    /// Runs on the clients, the host included, so every view shows the drinking coachman and his
    /// drink items.
    /// </summary>
    [ClientRpc]
    void EnableDrinkAnimationClientRpc()
    {
        _coachmanAnimator.SetBool("Can Drink", true);
        foreach (var item in _coachmanDrinkItems)
        {
            item.SetActive(true);
        }
    }
}
