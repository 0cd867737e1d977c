/*
 * Runs a fishing quest chain: toxic dams guarded by turtles, a quest-only catch table, and stones
 * placed on altars. Start restores dams and filled stone places from saved progress. After that,
 * game events call CheckQuestState. It auto-starts the merchant quest and overrides fishing drop
 * chances during the catch quest. It spawns turtles and makes the dams breakable when the dam
 * quest starts, and unlocks the stone places after the dams break. Stone placement is counted by
 * every peer through ItemPlace.onItemAdd, and the third stone clears the water. CheckWaterDirty
 * runs on each event on all peers, before the _initialized check.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class FishingQuestController : MonoBehaviour
{
    public static FishingQuestController Instance;
    
    private bool _debugLog = false;
    
    /// <summary>
    /// Minimum GameStatus level, compared with &gt;=, used by Awake for the quest giver's initial
    /// state and by CheckQuestState for the merchant quest.
    /// </summary>
    [SerializeField] private ushort levelDependant = 5;
    [SerializeField] private QuestGiver questGiver;
    [SerializeField] private QuestData previousQuestData;
    [SerializeField] private QuestData merchantQuestData;
    [SerializeField] private QuestData launchQuestData;
    [SerializeField] private QuestData catchQuestData;
    [SerializeField] private QuestData damQuestData;
    [SerializeField] private QuestData stoneQuestData;
    [SerializeField] private QuestData finishQuestData;
    [SerializeField] private QuestData _talkQuestData;

    [SerializeField] private FishingData fishingData;
    [SerializeField] private NetworkObject enemyPrefab;
    [SerializeField] private ItemData pufferfishItemData;
    [SerializeField] private ItemData junkItemData;
    
    [SerializeField] private ItemData stoneItemData;
    [SerializeField] private ItemPlace[] stonePlaces;

    /// <summary>
    /// Counted separately on each peer by OnStonePut; only the value 3 triggers anything.
    /// </summary>
    private byte _stoneCount = 0;
    [SerializeField] private List<Transform> enemiesDamSpawnPos = new List<Transform>();
    [SerializeField] private List<Transform> enemiesAltarSpawnPos = new List<Transform>();
    /// <summary>
    /// Latch so the dam turtles are spawned once per controller.
    /// </summary>
    private bool isEnemiesSpawned;
    /// <summary>
    /// Latch so the stone places are unlocked only once, when the dam quest reaches task order 1.
    /// </summary>
    private bool allDumsBroken;
    [SerializeField] private List<Vulnerable> damsVulnerable = new List<Vulnerable>();
    
    /// <summary>
    /// Inspector button that runs Prepare.
    /// </summary>
    [InspectorButton(nameof(Prepare))] public bool prepare;

    [SerializeField] private GameObject damPrefab;
    [SerializeField] private GameObject[] dams;
    /// <summary>
    /// Filled by Prepare; damPos and damRot are indexed in parallel and drive SpawnDams.
    /// </summary>
    [SerializeField] private Vector3[] damPos;
    [SerializeField] private Quaternion[] damRot;
    /// <summary>
    /// The ToxicDam components from spawned dams, the target of SetInvulnerability. It is created
    /// only on the server in Awake.
    /// </summary>
    private List<ToxicDam> _toxicDams;

    /// <summary>
    /// Copies each placed dam's position and rotation into damPos and damRot. At runtime Awake
    /// removes the scene dams, so these stored transforms are what SpawnDams uses to place new
    /// ones.
    /// </summary>
    void Prepare()
    {
        damPos = new Vector3[dams.Length];
        damRot = new Quaternion[dams.Length];

        for (int i = 0; i < dams.Length; i++)
        {
            damPos[i] = dams[i].transform.position;
            damRot[i] = dams[i].transform.rotation;
        }
    }
    
    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.fishingQuest);

        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }

        Instance = this;
        
        if (_debugLog) Debug.Log("FishingQuestController.Awake");

        // The dams laid out in the scene are only templates for Prepare. Each one is despawned if
        // already networked, otherwise destroyed, and SpawnDams recreates them from the stored
        // transforms.
        foreach (GameObject dam in dams)
        {
            var damNet = dam.GetComponent<NetworkObject>();
            if (damNet.IsSpawned)
            {
                damNet.Despawn();
            }
            else
            {
                Destroy(dam.gameObject);
            }
        }

        if (!NetworkManager.Singleton.IsServer) return;
        
        // The quest giver's initial state depends only on the level here, not on quest progress.
        if (GameStatus.Instance.level.Value >= levelDependant)
        {
            questGiver.initActive = true;
        }

        _toxicDams = new List<ToxicDam>();
    }

    private bool _initialized;

    private void Start()
    {
        // Runs on every peer. With the chain finished, or in the prologue, the talk quest is
        // closed and no listeners are attached.
        if (QuestManager.Instance.completedQuests.Contains(finishQuestData.id) || Master.Instance.isPrologue)
        {
            if (QuestManager.Instance.activeQuests.Contains(_talkQuestData.id))
            {
                QuestManager.Instance.CompleteQuest(_talkQuestData.id, false);
            }
            
            return;
        }
    
        // Listeners are attached on every peer so clients also count stones, and the water state
        // is checked locally.
        foreach (var itemPlace in stonePlaces)
        {
            itemPlace.onItemAdd += OnStonePut;
        }
        
        Game.Instance.onGameEvent += OnGameEvent;
        
        CheckWaterDirty();
        
        if (!NetworkManager.Singleton.IsServer) return;

        if (_debugLog) Debug.Log($"FishingQuestController.Start");
        
        
        //init
        if (!QuestManager.Instance.activeQuests.Contains(damQuestData.id) || QuestManager.Instance.GetQuestTaskOrder(damQuestData.id) == 0)
        {
            if (!QuestManager.Instance.completedQuests.Contains(damQuestData.id))
                SpawnDams();
        }
        
        // One Item instance is shared by every restored stone place.
        var item = new Item(stoneItemData);
        item.id = 123;
        // Stone quest past task order 1, or completed, means every place was filled, so all are
        // filled and locked.
        if (QuestManager.Instance.activeQuests.Contains(stoneQuestData.id) && QuestManager.Instance.GetQuestTaskOrder(stoneQuestData.id) > 1 || QuestManager.Instance.completedQuests.Contains(stoneQuestData.id))
        {
            for (int i = 0; i < stonePlaces.Length; i++)
            {
                stonePlaces[i].item.Value = item;
                stonePlaces[i].inactive.Value = true;
            }
        }
        else if (QuestManager.Instance.activeQuests.Contains(stoneQuestData.id))
        {
            // Otherwise the progress value of task 1 tells how many places were filled; for
            // example, 2 fills and locks places 0 and 1.
            var v = QuestManager.Instance.GetQuestTaskValue(stoneQuestData.id, 1);
            
            if (_debugLog) Debug.Log($"- stonesSet={v}, item={item}");
            
            for (int i = 0; i < v; i++)
            {
                stonePlaces[i].item.Value = item;
                stonePlaces[i].inactive.Value = true;
            }
        }
        //end: init

        _initialized = true;
        
        // Dams start unbreakable; CheckQuestState lifts this when the dam quest becomes active on
        // task 0.
        SetInvulnerability(true);
        
        CheckQuestState();
    }

    private void SpawnDams()
    {
        // Dams still to destroy: target minus progress on task 0. For example, a target of 3 with
        // 1 done spawns dams at the first 2 stored positions. When the result is zero or less the
        // break never triggers, so every stored position gets a dam.
        var damsLeft = damQuestData.tasks[0].condition.value - QuestManager.Instance.GetQuestTaskValue(damQuestData.id, 0);
        
        var i = 0;
        for (int index = 0; index < damPos.Length; index++)
        {
            var damGo = Instantiate(damPrefab, damPos[index], damRot[index]) as GameObject;
            var damNet = damGo.GetComponent<NetworkObject>();
            // Same spawn-queue choice as elsewhere: queue while clients are connecting and the
            // setting is on, otherwise spawn at once.
            if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
            {
                Game.Instance.SpawnEnqueue(damNet);
            }
            else
            {
                damNet.Spawn();
            }

            _toxicDams.Add(damGo.GetComponentInChildren<ToxicDam>());
            
            i++;

            if (damsLeft > 0 && i >= damsLeft) break;
        }
    }
    
    private void OnDestroy()
    {
        if (!_initialized) return;
        
        Game.Instance.onGameEvent -= OnGameEvent;

        foreach (var itemPlace in stonePlaces)
        {
            itemPlace.onItemAdd -= OnStonePut;
        }
    }

    private void OnGameEvent(GameEvent gameEvent, uint o, int v)
    {
        // Runs on every peer and before the _initialized check, so clients keep the water state
        // updated too.
        CheckWaterDirty();
        
        if (!_initialized) return;

        CheckQuestState();
    }

    private void CheckQuestState()
    {
        var isLevelReady = GameStatus.Instance.level.Value >= levelDependant;
        var isPreviousComplete = QuestManager.Instance.completedQuests.Contains(previousQuestData.id);
        var isMerchantStarted = QuestManager.Instance.completedQuests.Contains(merchantQuestData.id) || QuestManager.Instance.activeQuests.Contains(merchantQuestData.id);
        if (isLevelReady &&
            isPreviousComplete &&
            !isMerchantStarted)
        {
            QuestManager.Instance.StartQuest(merchantQuestData.id, false);
        }
        
        questGiver.isActive.Value = QuestManager.Instance.activeQuests.Contains(launchQuestData.id) || QuestManager.Instance.completedQuests.Contains(launchQuestData.id);

        // During the catch quest every loot entry is forced to zero, then only pufferfish and junk
        // get the configured chances.
        if (QuestManager.Instance.activeQuests.Contains(catchQuestData.id))
        {
            foreach (var lootItem in fishingData.items)
            {
                fishingData.SetDropChance(lootItem.itemData.id, 0f);
            }
            fishingData.SetDropChance(pufferfishItemData.id, pufferfishCatchChance);
            fishingData.SetDropChance(junkItemData.id, junkCatchChance);
        }
        // After the catch quest, the per-item overrides are removed from every loot entry.
        if (QuestManager.Instance.completedQuests.Contains(catchQuestData.id))
        {
            foreach (var lootItem in  fishingData.items)
            {
                fishingData.RemoveDropChance(lootItem.itemData.id);
            }
        }

        // Dam quest active on task 0: spawn the guarding turtles once and make the dams breakable.
        if (!isEnemiesSpawned && QuestManager.Instance.IsQuestOrderActive(damQuestData.id, 0))
        {
            SpawnEnemiesDam();
            isEnemiesSpawned = true;
            SetInvulnerability(false);
        }

        // Task order 1 means the dam task is done, so the stone places open once.
        if (!allDumsBroken && QuestManager.Instance.GetQuestTaskOrder(damQuestData.id) == 1)
        {
            allDumsBroken = true;
            SetStonesInteractive(true);
        }
    }

    private void OnStonePut(Item item)
    {
        // The server spawns a chasing turtle at a random altar point for each stone. Random.Range
        // with int arguments excludes the maximum, so the index is always valid.
        if (NetworkManager.Singleton.IsServer)
        {
            _stoneCount++;
            SpawnEnemy(enemiesAltarSpawnPos[Random.Range(0, enemiesAltarSpawnPos.Count)].position, true);

            if (_stoneCount == 3)
            {
                Debug.Log("SASSY");
                // The third stone shakes around the middle stone place and clears the water.
                ShakeManager.Instance.InvokeShake(stonePlaces[1].transform.position, 20f);
                SetWaterDirty(false);
            }
        }
        else
        {
            // Clients only count, so that their local water state changes on the third stone as
            // well.
            _stoneCount++;
            if (_stoneCount == 3)
            {
                SetWaterDirty(false);
            }
        }
    }

    /// <summary>
    /// Every dam spawn point gets an aggressive turtle that is not forced to chase.
    /// </summary>
    private void SpawnEnemiesDam()
    {
        for (int i = 0; i < enemiesDamSpawnPos.Count; i++)
        {
            SpawnEnemy(enemiesDamSpawnPos[i].position, false, true);
        }
    }

    /// <summary>
    /// Requests a turtle from SpawnManager with a random yaw from 0 to 359, then hands it straight
    /// back with ReleaseManuallySpawned. Chase and aggression are applied only if the spawned
    /// object has a CreatureHostile.
    /// </summary>
    private void SpawnEnemy(Vector3 position, bool needChase, bool isAgressive = false)
    {
        if(SpawnManager.Instance.ManualSpawn(Spawnable.Type.Turtle, position, 
               Quaternion.Euler(0, Random.Range(0,360), 0), 
               out Spawnable spawnable, false))
        {
            SpawnManager.Instance.ReleaseManuallySpawned(spawnable.id.Value);
            if (spawnable.TryGetComponent<CreatureHostile>(out var hostile))
            {
                if (needChase)
                {
                    hostile.ForceChasePlayer();
                }

                if (isAgressive)
                {
                    hostile.SetAggressive();
                }
            }
        }
    }
    
    /// <summary>
    /// A place's inactive value is the inverse of interactive, so true unlocks every stone place.
    /// </summary>
    public void SetStonesInteractive(bool newValue)
    {
        foreach (var stonePlace in stonePlaces)
        {
            stonePlace.inactive.Value = !newValue;
        }
    }

    /// <summary>
    /// Forwards to each tracked ToxicDam. The list holds only dams spawned through SpawnDams.
    /// </summary>
    public void SetInvulnerability(bool newValue)
    {
        foreach (var toxicDamage in _toxicDams)
        {
            toxicDamage.SetInvulnerability(newValue);
        }
    }

    [SerializeField] private float pufferfishCatchChance = 3f;
    [SerializeField] private float junkCatchChance = 3f;

    [SerializeField] private MeshRenderer _waterMeshRenderer;
    [SerializeField] private Color _waterDirty, _shallowClean, _deepClean;
    
    private bool _isWaterDirty = false;
    
    /// <summary>
    /// Water is dirty from the moment the launch quest is active or completed until the dam quest
    /// is completed. This method only ever sets dirty; clearing happens in OnStonePut.
    /// </summary>
    private void CheckWaterDirty()
    {
        if (_debugLog) Debug.Log($"FishingQuestController.CheckWaterDirty");

        if (QuestManager.Instance.activeQuests.Contains(launchQuestData.id) ||
            QuestManager.Instance.completedQuests.Contains(launchQuestData.id))
        {
            if (!QuestManager.Instance.completedQuests.Contains(damQuestData.id))
            {
                SetWaterDirty(true);
            }
        }
    }

    private void SetWaterDirty(bool v)
    {
    }
}
