/*
 * Drives a farm quest chain on the server from saved quest progress. Awake restores the scene from
 * what QuestManager already holds: quest giver activation, whether the vulnerable group is
 * cleared, how many may stay alive, and whether the garden can be used. Start then subscribes to
 * Game.onGameEvent and calls CheckQuestState. CheckQuestState runs again on every game event. It
 * auto-starts the merchant quest, keeps the quest giver, garden and vulnerable group in step with
 * the cleanup quest, and spawns barley seeds once the wild-seeds quest is active. When the finish
 * quest is already complete, the controller closes the talk quest and stays idle.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using Unity.Netcode;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

public class FarmQuestController : MonoBehaviour
{
    /// <summary>
    /// Assigned by the first instance to run Awake; a later duplicate logs an error and skips all
    /// of its own setup, so the field keeps pointing at the first one.
    /// </summary>
    public static FarmQuestController Instance;
    
    private bool _debugLog = false;
    
    /// <summary>
    /// Minimum GameStatus level, compared with &gt;=, that CheckQuestState needs before it
    /// auto-starts the merchant quest.
    /// </summary>
    [SerializeField] private ushort levelDependant = 2;
    
    [SerializeField] private QuestGiver questGiver;
    [SerializeField] private QuestData previousQuestData;
    [SerializeField] private QuestData merchantQuestData;
    [SerializeField] private QuestData launchQuestData;
    [SerializeField] private QuestData finishQuestData;
    [SerializeField] private QuestData _talkQuestData;
    [SerializeField] private Transform destructiblesRoot;

    [SerializeField] private QuestData wildSeedsQuestData;
    [SerializeField] private QuestData cleanGardenQuestData;
    [SerializeField] private List<Transform> seedsSpawnPoints;
    [SerializeField] private List<Mess> messItems;
    [SerializeField] private GameObject seedPrefab;
    [SerializeField] private VulnerableGroup vulnerableGroup;

    /// <summary>
    /// Set only by SpawnBarleySeeds, so CheckQuestState spawns the seeds at most once per
    /// controller; it is not rebuilt from saved progress, so a reload with the quest active spawns
    /// them again.
    /// </summary>
    private bool _isBarleySeedsSpawned = false;
    private bool _isTrashVulnerable = false;
    
    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.farmQuest);

        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }

        Instance = this;

        if (_debugLog) Debug.Log($"FarmQuestController.Awake act: {QuestManager.Instance.activeQuests.Contains(cleanGardenQuestData.id)}-{QuestManager.Instance.GetQuestTaskOrder(cleanGardenQuestData.id)}, complete: {QuestManager.Instance.completedQuests.Contains(cleanGardenQuestData.id)}");

        // Clients stop here; all quest-driven restoration below runs only on the server.
        if (!NetworkManager.Singleton.IsServer) return;
        
        //init
        if (QuestManager.Instance.activeQuests.Contains(launchQuestData.id) ||
            QuestManager.Instance.completedQuests.Contains(launchQuestData.id))
        {
            questGiver.initActive = true;
        }

        if (QuestManager.Instance.completedQuests.Contains(finishQuestData.id))
        {
            // A completed finish quest means the whole chain is done, so the group is marked
            // cleared and none of the later branches run.
            vulnerableGroup.allDead = true;

            if (QuestManager.Instance.activeQuests.Contains(_talkQuestData.id))
            {
                QuestManager.Instance.CompleteQuest(_talkQuestData.id, false);
            }
            
            return;
        }
        
        // Cleanup quest still on its first task: the remaining kill count becomes the group's
        // alive cap. For example, a target of 10 with 3 already done gives maxAliveCount 7. The
        // cast to byte keeps only the low 8 bits of the difference.
        if (QuestManager.Instance.activeQuests.Contains(cleanGardenQuestData.id) && QuestManager.Instance.GetQuestTaskOrder(cleanGardenQuestData.id) == 0)
        {
            vulnerableGroup.maxAliveCount = (byte)(cleanGardenQuestData.tasks[0].condition.value - QuestManager.Instance.GetQuestTaskValue(cleanGardenQuestData.id, 0));
            vulnerableGroup.SetInvinsible(false);
            GardenManager.Instance.SetInteractive(false);
        }
        else if (QuestManager.Instance.completedQuests.Contains(cleanGardenQuestData.id) ||
                 QuestManager.Instance.activeQuests.Contains(cleanGardenQuestData.id) &&
                 QuestManager.Instance.GetQuestTaskOrder(cleanGardenQuestData.id) > 0)
        {
            // Cleanup past its first task, or finished, so nothing in the group should come back.
            vulnerableGroup.allDead = true;
        }
        
        //end: init
    }

    private bool _initialized;
    
    private void Start()
    {
        // Server only; on clients _initialized stays false, so OnGameEvent and OnDestroy do
        // nothing there.
        if (!NetworkManager.Singleton.IsServer) return;
        
        // Same early exit as in Awake. Returning before the subscription leaves _initialized
        // false, so OnDestroy will not try to unsubscribe.
        if (QuestManager.Instance.completedQuests.Contains(finishQuestData.id))
        {
            if (QuestManager.Instance.activeQuests.Contains(_talkQuestData.id))
            {
                QuestManager.Instance.CompleteQuest(_talkQuestData.id, false);
            }
            
            return;
        }
        
        Game.Instance.onGameEvent += OnGameEvent;
        _initialized = true;
        
        // Runs once right away so the state is correct before the first game event arrives.
        CheckQuestState();
    }

    private void OnDestroy()
    {
        if (!_initialized) return;
        
        Game.Instance.onGameEvent -= OnGameEvent;
    }

    private void OnGameEvent(GameEvent gameEvent, uint o, int v)
    {
        // Every event type and both payload values are ignored; any event simply triggers a full
        // re-check.
        if (!_initialized) return;

        CheckQuestState();
    }

    private void CheckQuestState()
    {
        if (_debugLog) Debug.Log($"FarmQuestController.CheckQuestState");

        var isLevelReady = GameStatus.Instance.level.Value >= levelDependant;
        var isPreviousComplete = QuestManager.Instance.completedQuests.Contains(previousQuestData.id);
        var isMerchantStarted = QuestManager.Instance.completedQuests.Contains(merchantQuestData.id) || QuestManager.Instance.activeQuests.Contains(merchantQuestData.id);
        // Starts the merchant quest once, when the level is high enough and the previous quest is
        // done. The isMerchantStarted check stops it from restarting after it is active or
        // completed.
        if (isLevelReady &&
            isPreviousComplete &&
            !isMerchantStarted)
        {
            QuestManager.Instance.StartQuest(merchantQuestData.id, false);
        }

        // Recomputed on every check, so the quest giver turns on as soon as the launch quest is
        // active or completed.
        questGiver.isActive.Value = QuestManager.Instance.activeQuests.Contains(launchQuestData.id) || QuestManager.Instance.completedQuests.Contains(launchQuestData.id);

        // While the cleanup quest is on its first task the garden stays non-interactive; once
        // the task order moves past it, the garden becomes interactive.
        if (QuestManager.Instance.activeQuests.Contains(cleanGardenQuestData.id) && QuestManager.Instance.GetQuestTaskOrder(cleanGardenQuestData.id) == 0)
        {
            vulnerableGroup.SetInvinsible(false);
            GardenManager.Instance.SetInteractive(false);
        }
        else if (QuestManager.Instance.completedQuests.Contains(cleanGardenQuestData.id) ||
                 QuestManager.Instance.activeQuests.Contains(cleanGardenQuestData.id) &&
                 QuestManager.Instance.GetQuestTaskOrder(cleanGardenQuestData.id) > 0)
        {
            GardenManager.Instance.SetInteractive(true);
        }
        
        // The flag is checked before the quest so a repeat event does not spawn a second set.
        if (!_isBarleySeedsSpawned && QuestManager.Instance.activeQuests.Contains(wildSeedsQuestData.id))
        {
            SpawnBarleySeeds();
        }
    }

    /// <summary>
    /// Puts one seed prefab at each spawn point. The flag is set after the loop, and the method is
    /// public, so a caller outside CheckQuestState also suppresses the automatic spawn.
    /// </summary>
    public void SpawnBarleySeeds()
    {
        foreach (var point in seedsSpawnPoints)
        {
            var seedNet = Instantiate(seedPrefab, point.position, quaternion.identity)
                .GetComponent<NetworkObject>();
            // While clients are still connecting and the spawn queue setting is on, the network
            // spawn goes through Game's queue; otherwise it spawns immediately.
            if (Master.Instance.HasConnectingClients() && AppSettingsManager.Instance.appSettings.system.useSpawnQueue)
            {
                Game.Instance.SpawnEnqueue(seedNet);
            }
            else
            {
                seedNet.Spawn();
            }
        }

        _isBarleySeedsSpawned = true;
    }
}
