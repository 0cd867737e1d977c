/*
 * On the server, restores two quest-linked object groups (stumps and nests) from saved quest
 * progress in Awake, then re-evaluates the quest chain on every game event from Start onward. Each
 * check starts the merchant quest once level and prerequisite allow, syncs the quest giver's
 * active flag, makes a group vulnerable when its quest sits on task 0, spawns hornets for the nest
 * task and releases them when it completes, and adds a chicken to the paddock when the breed quest
 * finishes. One-shot flags shared between Awake and CheckQuestState keep each action from
 * repeating. When the finish quest is done or the game is in prologue, both groups are marked dead
 * and no events are subscribed.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;

public class BreedingQuestController : MonoBehaviour
{
    /// <summary>
    /// A duplicate logs an error in Awake and leaves this reference pointing at the first instance.
    /// </summary>
    public static BreedingQuestController Instance;
    private static bool _debugLog;

    [SerializeField] private QuestGiver questGiver;
    /// <summary>
    /// Compared with GameStatus level using &gt;=, so with the default 5 the giver is enabled from
    /// level 5 upward.
    /// </summary>
    [SerializeField] private ushort levelDependant = 5;
    [SerializeField] private QuestData previousQuestData;
    [SerializeField] private QuestData merchantQuestData;
    [SerializeField] private QuestData launchQuestData;
    [SerializeField] private QuestData cleanQuestData;
    [SerializeField] private QuestData breedQuestData;
    [SerializeField] private QuestData nestQuestData;
    [SerializeField] private QuestData finishQuestData;
    [SerializeField] private QuestData _talkQuestData;
    [SerializeField] private List<NetworkObject> enemyPrefabs = new List<NetworkObject>();
    [SerializeField] private Transform[] nestEnemiesSpawnPositions;
    private bool isEnemiesSpawned;
    private bool _isTrashVulnerable;
    
    /// <summary>
    /// Ids of hornets created by SpawnEnemies, kept so they can be handed back to SpawnManager when
    /// the nest task completes; allocated only at the end of Awake's server path.
    /// </summary>
    private List<ushort> enemiesSpawned;
    
    public VulnerableGroup stumpVG;
    public VulnerableGroup nestVG;
    private bool _initialized;
    private bool _isHornetNestsVulnerable;

    void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.breedingQuest);

        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }

        Instance = this;

        if (_debugLog) Debug.Log("BreedingQuestController.Awake");

        // Quest progress is read and changed only by the server; clients keep the scene defaults.
        if (!NetworkManager.Singleton.IsServer) return;
        
        if (GameStatus.Instance.level.Value >= levelDependant)
        {
            questGiver.initActive = true;
        }
        
        // Finished chain or prologue: both groups count as cleared and nothing else is restored.
        if (QuestManager.Instance.completedQuests.Contains(finishQuestData.id) || Master.Instance.isPrologue)
        {
            stumpVG.allDead = true;
            nestVG.allDead = true;
            if (QuestManager.Instance.activeQuests.Contains(_talkQuestData.id ))
            {
                QuestManager.Instance.CompleteQuest(_talkQuestData.id, false); // in case the player was told to return
            } 
            
            if (_debugLog)
            {
                Debug.Log("- complete");
            }

            return;
        }
        
        // Trash pile
        // load from saved
        if (QuestManager.Instance.activeQuests.Contains(cleanQuestData.id)
             && QuestManager.Instance.GetQuestTaskOrder(cleanQuestData.id) == 0)
        {
            // Remaining stumps equal the task target minus saved progress, e.g. target 5 with 2
            // broken gives 3; the result is cast to byte.
            stumpVG.maxAliveCount = (byte)( cleanQuestData.tasks[0].condition.value - 
                                           QuestManager.Instance.GetQuestTaskValue(cleanQuestData.id, 0));
            stumpVG.SetInvinsible(false);
            // Setting the flag here keeps CheckQuestState from unlocking the group a second time.
            _isTrashVulnerable = true;
            
            if (_debugLog)
            {
                Debug.Log($"- Q:Clean, T:0(Break wood), count={stumpVG.maxAliveCount}");
            }
            
        } 
        else if (QuestManager.Instance.completedQuests.Contains(cleanQuestData.id)
            || (QuestManager.Instance.activeQuests.Contains(cleanQuestData.id)
                && QuestManager.Instance.GetQuestTaskOrder(cleanQuestData.id) > 0))
        {
            // Task 0 already passed, so every stump counts as broken.
            stumpVG.allDead = true;
            if (_debugLog)
            {
                Debug.Log("- Q:Clean, T:0(Break wood), complete");
            }
        }
        
        // Hornet nests
        // load from saved
        if (QuestManager.Instance.activeQuests.Contains(nestQuestData.id)
            && QuestManager.Instance.GetQuestTaskOrder(nestQuestData.id) == 0)
        {
            // Marked vulnerable from the save, so CheckQuestState's SetReadyToFire loop will not
            // run for this load.
            _isHornetNestsVulnerable = true;
            
            // fill nest object group max alive count to match the quests task condition
            nestVG.maxAliveCount = (byte)(nestQuestData.tasks[0].condition.value - 
                                                QuestManager.Instance.GetQuestTaskValue(nestQuestData.id, 0));
            
            if (_debugLog)
            {
                Debug.Log($"- Q:Nests, T:0(Destroy), count={nestVG.maxAliveCount}");
            }
            
        } 
        else if (QuestManager.Instance.completedQuests.Contains(nestQuestData.id)
                 || (QuestManager.Instance.activeQuests.Contains(nestQuestData.id)
                     && QuestManager.Instance.GetQuestTaskOrder(nestQuestData.id) > 0))
        {
            // Nest task 0 already passed, so the nests count as destroyed.
            nestVG.allDead = true;
            if (_debugLog)
            {
                Debug.Log("- Q:Nests, T:0(Destroy), complete");
            }
        }

        enemiesSpawned = new List<ushort>();

    }

    void Start()
    {
        if (!NetworkManager.Singleton.IsServer) return;
        
        // Repeats Awake's completion check; returning here leaves _initialized false, so OnDestroy
        // skips the unsubscribe.
        if (QuestManager.Instance.completedQuests.Contains(finishQuestData.id) || Master.Instance.isPrologue)
        {
            if (QuestManager.Instance.activeQuests.Contains( _talkQuestData.id ))
            {
                QuestManager.Instance.CompleteQuest(_talkQuestData.id, false); // in case the player was told to return
            } 
            return;
        }
        
        Game.Instance.onGameEvent += OnGameEvent;
        
        _initialized = true;
        
        // Runs once with an Undefined event so the saved state is applied immediately; the chicken
        // branch cannot fire from this call.
        CheckQuestState(GameEvent.Undefined, 0, 0);
    }

    void OnDestroy()
    {
        // Only an instance that subscribed in Start unsubscribes.
        if(!_initialized) return;
        Game.Instance.onGameEvent -= OnGameEvent;
    }

    private void OnGameEvent(GameEvent gameEvent, uint obj, int v)
    {
        if (!_initialized) return;
        CheckQuestState(gameEvent, obj, v);
    }

    /// <summary>
    /// Called from Start and from every game event, so each branch is guarded to act at most once
    /// or only while its condition holds.
    /// </summary>
    void CheckQuestState(GameEvent gameEvent, uint obj, int value)
    {
        bool isLevelOk = GameStatus.Instance.level.Value >= levelDependant;
        bool isPrvQuestCompleted = QuestManager.Instance.completedQuests.Contains(previousQuestData.id);
        bool isMerchQuestActivated = QuestManager.Instance.completedQuests.Contains(merchantQuestData.id) 
                                        || QuestManager.Instance.activeQuests.Contains(merchantQuestData.id);
        
        // The activated check means the merchant quest is started once, after which it is in the
        // active or completed set.
        if (isLevelOk && isPrvQuestCompleted && !isMerchQuestActivated)
        {
            // when prev quest is finished start the merchant quest
            QuestManager.Instance.StartQuest(merchantQuestData.id, false);
        }
        
        if (_debugLog) Debug.Log($"BreedingQuestController.CheckQuestState isLevelOk={isLevelOk}, isPrvQuestCompleted={isPrvQuestCompleted}, isMerchQuestActivated={isMerchQuestActivated}");

        // Recomputed on each call, so the giver follows the launch quest whether it was just
        // started or loaded as complete.
        questGiver.isActive.Value =
            QuestManager.Instance.activeQuests.Contains(launchQuestData.id)
            || QuestManager.Instance.completedQuests.Contains(launchQuestData.id);

        // Quest Q:Clean
        if (!_isTrashVulnerable
            && QuestManager.Instance.activeQuests.Contains(cleanQuestData.id)
            && QuestManager.Instance.GetQuestTaskOrder(cleanQuestData.id) == 0)
        {
            stumpVG.SetInvinsible(false);
            _isTrashVulnerable = true;
            
            if (_debugLog)
            {
                Debug.Log($"- Q:Clean, T:0(Break wood), count={stumpVG.maxAliveCount}, isTrashVulnerable");
            }
        }
        
        if (!_isHornetNestsVulnerable
            && QuestManager.Instance.activeQuests.Contains(nestQuestData.id)
            && QuestManager.Instance.GetQuestTaskOrder(nestQuestData.id) == 0)
        {
            // Every nest in the group is armed once when the nest quest reaches task 0 during
            // play.
            var nests = nestVG.GetVulnerables();

            foreach (var nest in nests)
            {
                if (nest.TryGetComponent(out HornetNest hornetNest))
                {
                    hornetNest.SetReadyToFire();
                }
            }
            
            _isHornetNestsVulnerable = true;
            
            if (_debugLog)
            {
                Debug.Log($"- Q:Nests, T:0(Destroy), count={nestVG.maxAliveCount}, isHornetNestsVulnerable");
            }
        }
        
        // Enemies are spawned once per controller while nest task 0 is the active order.
        if (!isEnemiesSpawned && QuestManager.Instance.IsQuestOrderActive(nestQuestData.id, 0))
        {
            SpawnEnemies();
            isEnemiesSpawned = true;

            if (_debugLog)
            {
                Debug.Log($"- Q:Nests, T:0(Destroy), enemiesSpawned");
            }
        }
        else if (isEnemiesSpawned 
                 && enemiesSpawned.Count > 0 
                 && QuestManager.Instance.IsQuestOrderComplete(nestQuestData.id, 0))
        {
            // Returns each spawned hornet to SpawnManager once the nest task is complete; clearing
            // the list makes the Count check stop this branch on later events.
            foreach (var enemyId in enemiesSpawned)
            {
                SpawnManager.Instance.ReleaseManuallySpawned(enemyId);
            }
            enemiesSpawned.Clear();
        }
        

        // A chicken is spawned on every QuestFinish event whose id matches the breed quest.
        if (gameEvent == GameEvent.QuestFinish && obj == breedQuestData.id)
        {
            Paddock.Instance.SpawnAnimal(PaddockAnimal.Type.Chicken);
        }
    }
    
    private void SpawnEnemies()
    {
        // One spawn attempt per position, each with a 50/50 chance of a plain or ranged hornet and
        // a random integer yaw of 0 to 359 degrees.
        for (int i = 0; i < nestEnemiesSpawnPositions.Length; i++)
        {
            if (SpawnManager.Instance.ManualSpawn(
                    Random.value < 0.5f ? Spawnable.Type.Hornet : Spawnable.Type.RangedHornet,
                    nestEnemiesSpawnPositions[i].position,
                    Quaternion.Euler(0, Random.Range(0, 360), 0),
                    out Spawnable spawnable,
                    false))
            {
                // Only successful spawns are recorded, so failed positions are never released.
                enemiesSpawned.Add(spawnable.id.Value);
            }
        }
    }
    
    
}
