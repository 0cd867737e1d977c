/*
 * Drives the herbalist quest line on the server: it restores the quest giver's saved state, starts
 * a follow-up merchant quest once the level and a prior quest allow it, and spawns and releases
 * bears for the quest stages. Awake runs on every peer and loads save data, while Start, the
 * game-event subscription and all bear handling run only on the server. Each game event reruns
 * CheckQuestState, which recomputes the giver's active flag and then calls SpawnBears. SpawnBears
 * keeps _questIdBearsSpawned and enemiesSpawned as shared state, so a stage spawns its bears once
 * and releases them when that stage's task order completes.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class HerbalistQuestController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake from the global DebugLog switches; logNothing overrides both logAll and the
    /// herbalistQuest flag.
    /// </summary>
    private bool _debugLog;
    /// <summary>
    /// True only after Start has subscribed to game events, so OnDestroy never removes a handler
    /// that was not added, and no checks run on clients or on a finished quest line.
    /// </summary>
    private bool _initialized = false;

    [SerializeField] private QuestGiver _questGiver;
    /* main herbalist quest */
    [SerializeField] private QuestData previousQuestData;
    [SerializeField] private QuestData merchantQuestData;
    /// <summary>
    /// Minimum GameStatus level for starting merchantQuestData; with the default of 12, level 11
    /// keeps it locked and level 12 unlocks it.
    /// </summary>
    [SerializeField] private ushort _levelDependant = 12;
    [SerializeField] private QuestData _launchQuestData;
    [SerializeField] private QuestData _sell1QuestData;
    [SerializeField] private QuestData _sell2QuestData;
    [SerializeField] private QuestData _sell3QuestData;
    [SerializeField] private QuestData _talkQuestData;

    /// <summary>
    /// Bear spawn transforms indexed by bear number, so bear i uses element i.
    /// </summary>
    [SerializeField] private Transform[] _bearSpawnPoint;
    /// <summary>
    /// Id of the quest whose bears were spawned last, with 0 meaning none yet; it stops repeated
    /// events from respawning a stage and gates the release branches.
    /// </summary>
    private ushort _questIdBearsSpawned = 0;
    /// <summary>
    /// Network ids of the manually spawned bears, released together when their stage completes; it
    /// is allocated only on the server, in Awake.
    /// </summary>
    private List<ushort> enemiesSpawned;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.herbalistQuest);

        bool isServer = NetworkManager.Singleton.IsServer;

        // Once the last sell quest is completed, the saved giver state is not loaded, and a
        // still-active talk quest is completed instead.
        if (QuestManager.Instance.completedQuests.Contains(_sell3QuestData.id))
        {
            if (QuestManager.Instance.activeQuests.Contains(_talkQuestData.id)) QuestManager.Instance.CompleteQuest(_talkQuestData.id, false);
        }
        else
        {
            if (SaveManager.Instance.isLoadingGame)
            {
                foreach (SavedQuestGiver qGiver in SaveManager.Instance.saveData.questGivers)
                {
                    if (qGiver.id == _questGiver.id)
                    {
                        if (_debugLog) Debug.Log(string.Format("HerbalistQC.Awake Loading QG with id={0}", _questGiver.id));
                        // Copies the saved values into the giver's network variables; if several
                        // saved entries share the id, the last one wins.
                        _questGiver.isActive.Value = qGiver.isActive;
                        _questGiver.questState.Value = qGiver.questState;
                        _questGiver.dialogState.Value = qGiver.dialogState;
                        _questGiver.lineState.Value = qGiver.lineState;
                    }
                }
            }
        }

        // Clients stop here, so only the server registers the giver and owns the bear list.
        if (!isServer) return;

        QuestManager.Instance.questGivers.Add(_questGiver);
        enemiesSpawned = new();
    }

    void Start()
    {
        if (!NetworkManager.Singleton.IsServer) return;

        // When the line is finished or the game is in the prologue, the controller never
        // subscribes, so _initialized stays false and no bears are spawned.
        if (QuestManager.Instance.completedQuests.Contains(_sell3QuestData.id) || Master.Instance.isPrologue)
        {
            if (QuestManager.Instance.activeQuests.Contains(_talkQuestData.id)) QuestManager.Instance.CompleteQuest(_talkQuestData.id, false);
            return;
        }
        Game.Instance.onGameEvent += OnGameEvent;
        _initialized = true;
        // Runs one check right away, so a stage already reached in a loaded game is applied
        // without waiting for an event.
        CheckQuestState(GameEvent.Undefined, 0, 0);
    }

    private void OnDestroy()
    {
        if (!_initialized) return;
        Game.Instance.onGameEvent -= OnGameEvent;
    }

    private void OnGameEvent(GameEvent gameEvent, uint obj, int v)
    {
        if (_initialized) CheckQuestState(gameEvent, obj, v);
    }

    /// <summary>
    /// The event arguments are not used by the check, so every event causes a full re-evaluation.
    /// </summary>
    private void CheckQuestState(GameEvent gameEvent, uint obj, int v)
    {
        // switching to the next dialog state by checking Quest states
        bool lockCondition = GameStatus.Instance.level.Value >= _levelDependant;
        bool previousCondition = QuestManager.Instance.completedQuests.Contains(previousQuestData.id);
        bool isMerchantQuestActive = QuestManager.Instance.completedQuests.Contains(merchantQuestData.id) || QuestManager.Instance.activeQuests.Contains(merchantQuestData.id);
        // The merchant quest starts at most once, because after it is active or completed
        // isMerchantQuestActive stays true.
        if (lockCondition && previousCondition && !isMerchantQuestActive)
        {
            QuestManager.Instance.StartQuest(merchantQuestData.id, false);
        }

        // Player has started this quest (accepted from dialog)
        _questGiver.isActive.Value = QuestManager.Instance.activeQuests.Contains(_launchQuestData.id) || QuestManager.Instance.completedQuests.Contains(_launchQuestData.id);

        // spawn brava
        SpawnBears();
    }

    /// <summary>
    /// Handles four stages in sequence: task order 0 of the launch quest and task order 1 of each
    /// sell quest. An active order spawns bears once, and a completed order releases the tracked
    /// bears only if this controller spawned them for that quest.
    /// </summary>
    private void SpawnBears()
    {
        // looking for iteration of _launchQuestData and spawn corresponding count of bears
        if (QuestManager.Instance.IsQuestOrderActive(_launchQuestData.id, 0))
        {
            // Returning here also skips the sell-stage checks below for this call.
            if (_questIdBearsSpawned == _launchQuestData.id) return;
            _questIdBearsSpawned = _launchQuestData.id;
            // Spawns only the bears still needed: with a condition of 5 and a task value of 2,
            // three bears are spawned.
            int bearCount = _launchQuestData.tasks[0].condition.value - QuestManager.Instance.GetQuestTaskValue(_launchQuestData.id, 0);
            if (_debugLog) Debug.Log(string.Format("HerbalistQC.SpawnBears 0 bearCount={0}", bearCount));
            for (int i = 0; i < bearCount; i++)
            {
                Spawnable spawnable;
                // A failed spawn is skipped and not retried, so fewer bears than bearCount may
                // exist.
                if (SpawnManager.Instance.ManualSpawn(Spawnable.Type.Bear, _bearSpawnPoint[i].position, _bearSpawnPoint[i].rotation, out spawnable, false))
                {
                    enemiesSpawned.Add(spawnable.id.Value);
                    // Gives the bear the launch quest id as its game-event object type.
                    spawnable.GetComponent<Vulnerable>().gameEventObjectType = _launchQuestData.id;
                    if (_debugLog) Debug.Log(string.Format("- bear {0}", i), spawnable.gameObject);
                }
            }            
        }
        else if (QuestManager.Instance.IsQuestOrderComplete(_launchQuestData.id, 0) && _questIdBearsSpawned == _launchQuestData.id)
        {
            // Releases every tracked bear and empties the list, ready for the next stage.
            foreach (ushort id in enemiesSpawned) SpawnManager.Instance.ReleaseManuallySpawned(id);
            enemiesSpawned.Clear();
        }

        if (QuestManager.Instance.IsQuestOrderActive(_sell1QuestData.id, 1))
        {
            if (_questIdBearsSpawned == _sell1QuestData.id) return;
            _questIdBearsSpawned = _sell1QuestData.id;
            // Half the player count, rounded up: 1 player gives 1 bear, 3 players give 2, and 4
            // players give 2.
            int bearCount = Mathf.CeilToInt((1f * PlayerManager.Instance.players.Count) / 2);
            if (_debugLog) Debug.Log(string.Format("HerbalistQC.SpawnBears 1 count={0}", bearCount));
            for (int i = 0; i < bearCount; i++)
            {
                Spawnable spawnable;
                if (SpawnManager.Instance.ManualSpawn(Spawnable.Type.Bear, _bearSpawnPoint[i].position, _bearSpawnPoint[i].rotation, out spawnable, false))
                {
                    enemiesSpawned.Add(spawnable.id.Value);
                }
            }
        }
        else if (QuestManager.Instance.IsQuestOrderComplete(_sell1QuestData.id, 1) && _questIdBearsSpawned == _sell1QuestData.id)
        {
            foreach (ushort id in enemiesSpawned) SpawnManager.Instance.ReleaseManuallySpawned(id);
            enemiesSpawned.Clear();
        }

        if (QuestManager.Instance.IsQuestOrderActive(_sell2QuestData.id, 1))
        {
            if (_questIdBearsSpawned == _sell2QuestData.id) return;
            _questIdBearsSpawned = _sell2QuestData.id;
            int bearCount = Mathf.CeilToInt((1f * PlayerManager.Instance.players.Count) / 2);
            if (_debugLog) Debug.Log(string.Format("HerbalistQC.SpawnBears 2 count={0}", bearCount));
            for (int i = 0; i < bearCount; i++)
            {
                Spawnable spawnable;
                if (SpawnManager.Instance.ManualSpawn(Spawnable.Type.Bear, _bearSpawnPoint[i].position, _bearSpawnPoint[i].rotation, out spawnable, false))
                {
                    enemiesSpawned.Add(spawnable.id.Value);
                }
            }
        }
        else if (QuestManager.Instance.IsQuestOrderComplete(_sell2QuestData.id, 1) && _questIdBearsSpawned == _sell2QuestData.id)
        {
            foreach (ushort id in enemiesSpawned) SpawnManager.Instance.ReleaseManuallySpawned(id);
            enemiesSpawned.Clear();
        }

        if (QuestManager.Instance.IsQuestOrderActive(_sell3QuestData.id, 1))
        {
            if (_questIdBearsSpawned == _sell3QuestData.id) return;
            _questIdBearsSpawned = _sell3QuestData.id;
            int bearCount = Mathf.CeilToInt((1f * PlayerManager.Instance.players.Count) / 2);
            if (_debugLog) Debug.Log(string.Format("HerbalistQC.SpawnBears 3 count={0}", bearCount));
            for (int i = 0; i < bearCount; i++)
            {
                Spawnable spawnable;
                if (SpawnManager.Instance.ManualSpawn(Spawnable.Type.Bear, _bearSpawnPoint[i].position, _bearSpawnPoint[i].rotation, out spawnable, false))
                {
                    enemiesSpawned.Add(spawnable.id.Value);
                }
            }
        }
        else if (QuestManager.Instance.IsQuestOrderComplete(_sell3QuestData.id, 1) && _questIdBearsSpawned == _sell3QuestData.id)
        {
            foreach (ushort id in enemiesSpawned) SpawnManager.Instance.ReleaseManuallySpawned(id);
            enemiesSpawned.Clear();
        }
    }
}
