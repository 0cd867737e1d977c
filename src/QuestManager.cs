/*
 * Tracks quest progress for a networked game. The server turns game events into task values, stage
 * advances, activations, completions and rewards, and keeps that state in network lists that every
 * peer mirrors. Static quests come from questDataHub with ids below 1000. Generic quests get ids
 * from 1000 up and are built by per-type controllers from GenericQuestRaw entries, which each peer
 * converts into QuestData when the raw list changes. Two event-keyed indexes, _questActConditions
 * and _questEndConditions, decide which quests an event can start or advance; Awake creates or
 * loads the lists that OnNetworkSpawn then subscribes to, and local listeners hear about changes
 * through the Action fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

public partial class QuestManager : NetworkBehaviour
{
    /// <summary>
    /// Set by the first Awake; a second instance logs an error and stops before building any state,
    /// leaving this pointing at the first.
    /// </summary>
    public static QuestManager Instance;

    /// <summary>
    /// Computed in Awake: logNothing turns all logging off; otherwise either logAll or the
    /// questManager flag turns it on.
    /// </summary>
    private bool _debugLog = false;

    /// <summary>
    /// Source of the static quests; Awake copies each entry into _questData by id, keeping the
    /// first entry when two share an id.
    /// </summary>
    public QuestDataHub questDataHub;

    /// <summary>
    /// Static quests only. GetQuestData looks up ids of 1000 and above in genericQuests instead.
    /// </summary>
    private Dictionary<ushort, QuestData> _questData;

    /// <summary>
    /// Ids of finished non-repeatable static quests; InitQuestTasks skips these, and
    /// IsQuestOrderComplete treats every stage of them as done.
    /// </summary>
    public NetworkList<ushort> completedQuests;
    /// <summary>
    /// Quests in progress. Adds and removes drive OnActiveQuestsChanged on every peer, which fires
    /// onQuestStart or onQuestComplete and then onQuestsChange.
    /// </summary>
    public NetworkList<ushort> activeQuests;

    /// <summary>
    /// Server-side index from an event to the quests that event may start, filled in InitQuestTasks
    /// and read by CheckInactiveQuests. Nothing here removes entries, so started or completed
    /// quests stay listed and are filtered by the activeQuests and completedQuests checks instead.
    /// </summary>
    private Dictionary<GameEvent, HashSet<ushort>> _questActConditions;
    /// <summary>
    /// Server-side index from an event to the active quests with a task on it. An emptied set is
    /// removed with its key, so ContainsKey alone tells whether any quest listens. Stages add
    /// entries in OnQuestOrderStart; earlier stages stay until completion or reset.
    /// </summary>
    private Dictionary<GameEvent, HashSet<ushort>> _questEndConditions;

    /// <summary>
    /// printContent is not read anywhere in this class; it carries the attribute that names
    /// LogStatus.
    /// </summary>
    [InspectorButton(nameof(LogStatus))]
    public bool printContent;

    /// <summary>
    /// Dumps the synced lists and both event indexes. Task values are printed decoded from their
    /// packed key, so an entry with x 1203 shows as quest 12, task 3.
    /// </summary>
    public void LogStatus()
    {
        Debug.Log($"QuestManager.LogStatus");
        Debug.Log($"- completed={completedQuests.Count} ({string.Join(", ", completedQuests.ToList())})");
        Debug.Log($"- generic={genericQuestRaw.Count} ({string.Join(", ", genericQuestRaw.ToList().Select(v => v.id).ToList())})");
        Debug.Log($"- active={activeQuests.Count} ({string.Join(", ", activeQuests.ToList())})");
        foreach (Vector2Int v in questTaskValues)
        {
            int questId = v.x / 100;
            int taskIndex = v.x - questId * 100;
            Debug.Log($"- var questId={questId}, task={taskIndex}, value={v.y}");
        }
        Debug.Log($"- _questActConditions[{_questActConditions.Count}]");
        foreach (KeyValuePair<GameEvent, HashSet<ushort>> p in _questActConditions)
        {
            Debug.Log($"-- gameEvent={p.Key}, questCount={p.Value.Count}, questIds=({string.Join(", ", p.Value)})");
        }
        Debug.Log($"- _questEndConditions[{_questEndConditions.Count}]");
        foreach (KeyValuePair<GameEvent, HashSet<ushort>> p in _questEndConditions)
        {
            Debug.Log($"-- gameEvent={p.Key}, questCount={p.Value.Count}, questIds=({string.Join(", ", p.Value)})");
        }
    }

    /// <summary>
    /// Builds every container, then either loads the saved lists or creates empty ones, then
    /// registers conditions for each static quest and each restored generic quest. Controllers and
    /// quest givers are mapped before LoadGame, because LoadGame restores generic quests through
    /// the controllers and writes saved state into the givers.
    /// </summary>
    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.questManager);

        if (_debugLog)
        {
            Debug.Log("QuestManager.Awake");
        }
        if (Instance != null)
        {
            Debug.LogError("Instance duplicate");
            return;
        }
        Instance = this;

        _questData = new Dictionary<ushort, QuestData>();
        _questActConditions = new Dictionary<GameEvent, HashSet<ushort>>();
        _questEndConditions = new Dictionary<GameEvent, HashSet<ushort>>();
        _genericQuestTypeById = new Dictionary<ushort, GenericQuestType>();
        genericQuests = new Dictionary<ushort, QuestData>();
        _genericQuestCreateTime = new Dictionary<ushort, float>();
        // One cached one-second wait shared by both generic-quest coroutines, so no loop pass
        // allocates its own.
        _waitForSecond = new WaitForSeconds(1);
        // questTimer is not part of the save, so after a load the timers restart from 0 when
        // OnNetworkSpawn re-adds them.
        questTimer = new NetworkList<V2Ushort>();

        _genericQuestControllers = new Dictionary<GenericQuestType, IGenericQuestController>();
        // Dictionary.Add throws if two controllers report the same GenericQuestType, and below if
        // two givers share an id.
        foreach (GameObject gObject in genericQuestControllers)
        {
            IGenericQuestController controller = gObject.GetComponent<IGenericQuestController>();
            _genericQuestControllers.Add(controller.GetGenericQuestType(), controller);
        }

        _questGivers = new Dictionary<byte, QuestGiver>();
        foreach (QuestGiver qg in questGivers)
        {
            _questGivers.Add(qg.id, qg);
        }

        // Both branches leave the five saved lists non-null, which OnNetworkSpawn needs in order
        // to subscribe to them.
        if (SaveManager.Instance.isLoadingGame)
        {
            LoadGame();
        }
        else
        {
            activeQuests = new NetworkList<ushort>();
            completedQuests = new NetworkList<ushort>();
            questTaskValues = new NetworkList<Vector2Int>();
            questTaskOrder = new NetworkList<V2Ushort>();
            genericQuestRaw = new NetworkList<GenericQuestRaw>();
        }

        if (_debugLog)
        {
            Debug.Log($"- activeQuests={activeQuests.Count}, completedQuests={completedQuests.Count}");
        }

        // Runs after the lists exist, because InitQuestTasks reads completedQuests and
        // activeQuests. Each add in InitQuestTasks checks Contains first, so generic quests
        // already registered by LoadGame are not listed twice.
        for (int i = 0; i < questDataHub.questData.Length; i++)
        {
            if (!_questData.ContainsKey(questDataHub.questData[i].id))
            {
                _questData.Add(questDataHub.questData[i].id, questDataHub.questData[i]);
            }
            InitQuestTasks(questDataHub.questData[i]);
        }
        foreach (KeyValuePair<ushort, QuestData> p in genericQuests)
        {
            InitQuestTasks(p.Value);
        }
    }

    /// <summary>
    /// Registers a quest's activation conditions and, if it is already active, the events of all
    /// its tasks regardless of stage, so a loaded quest resumes listening. Clients return at once
    /// because only the server evaluates events, and completed quests are skipped.
    /// </summary>
    private void InitQuestTasks(QuestData qd)
    {
        if (!NetworkManager.Singleton.IsServer || completedQuests.Contains(qd.id))
        {
            return;
        }

        if (_debugLog)
        {
            Debug.Log($"QuestManager.InitQuestTasks qd={qd}");
        }
        if (qd.actConditions != null && qd.actConditions.Length > 0)
        {
            for (int i = 0; i < qd.actConditions.Length; i++)
            {
                if (_debugLog)
                {
                    Debug.Log($"- actCond event={qd.actConditions[i].gameEvent}");
                }

                if (!_questActConditions.ContainsKey(qd.actConditions[i].gameEvent))
                {
                    _questActConditions.Add(qd.actConditions[i].gameEvent, new HashSet<ushort>());
                }
                if (!_questActConditions[qd.actConditions[i].gameEvent].Contains(qd.id))
                {
                    _questActConditions[qd.actConditions[i].gameEvent].Add(qd.id);
                }
            }
        }

        // A quest that is not active gets no end conditions yet; OnQuestOrderStart adds them stage
        // by stage once it starts.
        if (!activeQuests.Contains(qd.id))
        {
            return;
        }

        if (qd.tasks.Length > 0)
        {
            for (int i = 0; i < qd.tasks.Length; i++)
            {
                if (_debugLog)
                {
                    Debug.Log($"- endCond event={qd.tasks[i].condition.gameEvent}");
                }
                if (!_questEndConditions.ContainsKey(qd.tasks[i].condition.gameEvent))
                {
                    _questEndConditions.Add(qd.tasks[i].condition.gameEvent, new HashSet<ushort>());
                }
                if (!_questEndConditions[qd.tasks[i].condition.gameEvent].Contains(qd.id))
                {
                    _questEndConditions[qd.tasks[i].condition.gameEvent].Add(qd.id);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the synced lists from the save, then drops the task values and stage entries of
    /// quests that are no longer active. A task value's quest is its key divided by 100, so 1203
    /// belongs to quest 12.
    /// </summary>
    private void LoadGame()
    {
        if (_debugLog)
        {
            Debug.Log("QuestManager.LoadGame");
        }

        completedQuests = new NetworkList<ushort>(SaveManager.Instance.saveData.completedQuests);
        activeQuests = new NetworkList<ushort>(SaveManager.Instance.saveData.activeQuests);
        questTaskValues = new NetworkList<Vector2Int>(SaveManager.Instance.saveData.questTaskValues);
        questTaskOrder = new NetworkList<V2Ushort>(SaveManager.Instance.saveData.questTaskOrder);
        genericQuestRaw = new NetworkList<GenericQuestRaw>(SaveManager.Instance.saveData.genericQuestRaw);

        // Matches are collected first and removed afterwards so the list is not changed while it
        // is being enumerated.
        List<Vector2Int> valuesToRemove = new List<Vector2Int>();
        foreach (Vector2Int v in questTaskValues)
        {
            ushort questId = (ushort)(v.x / 100);
            if (!activeQuests.Contains(questId))
            {
                valuesToRemove.Add(v);
            }
        }
        foreach (Vector2Int v in valuesToRemove)
        {
            questTaskValues.Remove(v);
            if (_debugLog)
            {
                Debug.Log($"- questTaskValues remove v2i={v}");
            }
        }

        List<V2Ushort> orderToRemove = new List<V2Ushort>();
        foreach (V2Ushort v in questTaskOrder)
        {
            if (!activeQuests.Contains(v.x))
            {
                orderToRemove.Add(v);
            }
        }
        foreach (V2Ushort v in orderToRemove)
        {
            questTaskOrder.Remove(v);
            if (_debugLog)
            {
                Debug.Log($"- questTaskOrder remove v2u={v}");
            }
        }

        // Each generic quest needs its QuestData built before InitQuestTasks looks it up by id;
        // the controller then restores its own state from the same raw entry.
        foreach (GenericQuestRaw raw in genericQuestRaw)
        {
            AddGenericQuestData(raw);
            InitQuestTasks(GetQuestData(raw.id));
            _genericQuestControllers[raw.type].RestoreQuest(raw);
            if (_debugLog)
            {
                Debug.Log($"- RestoreQuest id={raw.id}, type={raw.type}, data={raw.data}");
            }
        }

        // Saved givers whose id has no giver in _questGivers are ignored, and lineState restarts
        // at 0 instead of being restored.
        foreach (SavedQuestGiver sqg in SaveManager.Instance.saveData.questGivers)
        {
            if (_questGivers.ContainsKey(sqg.id))
            {
                _questGivers[sqg.id].isActive.Value = sqg.isActive;
                _questGivers[sqg.id].questState.Value = sqg.questState;
                _questGivers[sqg.id].dialogState.Value = sqg.dialogState;
                _questGivers[sqg.id].lineState.Value = 0;
            }
        }
    }

    /// <summary>
    /// Every peer subscribes to the synced lists and builds QuestData for the generic quests
    /// already in genericQuestRaw; AddGenericQuestData skips ids the server built during LoadGame.
    /// Only the server goes on to listen to game events and timers.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        completedQuests.OnListChanged += OnCompletedQuestsChanged;
        activeQuests.OnListChanged += OnActiveQuestsChanged;
        questTaskValues.OnListChanged += OnQuestTaskValuesChanged;
        questTaskOrder.OnListChanged += OnQuestTaskOrder;
        genericQuestRaw.OnListChanged += OnGenericQuestRaw;

        foreach (GenericQuestRaw raw in genericQuestRaw)
        {
            AddGenericQuestData(raw);
        }

        if (!IsServer)
        {
            return;
        }

        Game.Instance.onGameEvent += OnGameEvent;
        questTimer.OnListChanged += OnQuestTimerChanged;
        // Active generic quests with a positive expireTime get a timer again, starting from 0.
        foreach (KeyValuePair<ushort, QuestData> p in genericQuests)
        {
            if (activeQuests.Contains(p.Key) && p.Value.expireTime > 0)
            {
                if (_debugLog)
                {
                    Debug.Log($"- timer set for ={p.Key}");
                }
                questTimer.Add(new V2Ushort(p.Key, 0));
            }
        }
        // Generic quest creation waits until the quest in _lastTutorialQuestId is completed
        // outside the prologue. OnGameEvent repeats this check so creation can begin later in the
        // session, and the flag keeps the coroutines from starting twice.
        if (!Master.Instance.isPrologue && !_genericQuestCoroutinesStarted && completedQuests.Contains(_lastTutorialQuestId))
        {
            StartGenericQuestCoroutines();
        }
    }

    /// <summary>
    /// Removes exactly the handlers OnNetworkSpawn added, with the server-only ones behind the same
    /// IsServer check so both sides stay paired.
    /// </summary>
    public override void OnNetworkDespawn()
    {
        base.OnNetworkDespawn();
        completedQuests.OnListChanged -= OnCompletedQuestsChanged;
        activeQuests.OnListChanged -= OnActiveQuestsChanged;
        questTaskValues.OnListChanged -= OnQuestTaskValuesChanged;
        questTaskOrder.OnListChanged -= OnQuestTaskOrder;
        genericQuestRaw.OnListChanged -= OnGenericQuestRaw;

        if (!IsServer)
        {
            return;
        }

        Game.Instance.onGameEvent -= OnGameEvent;
        questTimer.OnListChanged -= OnQuestTimerChanged;
    }

    // The list handlers run on every peer, the host included, for the changes the server makes.

    /// <summary>
    /// Every reader of completedQuests reads the list itself. A finished quest always leaves
    /// activeQuests too, and that handler tells the listeners.
    /// </summary>
    private void OnCompletedQuestsChanged(NetworkListEvent<ushort> changeEvent)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.OnCompletedQuestsChanged {changeEvent.Type}, questId={changeEvent.Value}");
        }
    }

    /// <summary>
    /// Add means a quest started and Remove or RemoveAt that it finished; onQuestsChange fires for
    /// every change type with the quest id.
    /// </summary>
    private void OnActiveQuestsChanged(NetworkListEvent<ushort> changeEvent)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.OnActiveQuestsChanged {changeEvent.Type}, questId={changeEvent.Value}");
        }
        ushort questId = changeEvent.Value;
        if (changeEvent.Type == NetworkListEvent<ushort>.EventType.Add)
        {
            OnQuestStart(questId);
        }
        else if (changeEvent.Type == NetworkListEvent<ushort>.EventType.Remove || changeEvent.Type == NetworkListEvent<ushort>.EventType.RemoveAt)
        {
            OnQuestFinish(questId);
            // The server moves its current quest on in OnQuestComplete.
            if (!IsServer && currentQuestId == questId)
            {
                SetCurrentQuest(0);
            }
        }
        onQuestsChange?.Invoke(questId);
    }

    private void OnQuestTaskValuesChanged(NetworkListEvent<Vector2Int> changeEvent)
    {
        // x is questId * 100 + taskIndex, y the task value.
        ushort questId = (ushort)(changeEvent.Value.x / 100);
        // Worked: x 1203 gives quest 12 and task 3, so task indices must stay below 100 for the
        // split to hold.
        byte taskIndex = (byte)(changeEvent.Value.x - questId * 100);
        if (_debugLog)
        {
            Debug.Log($"QuestManager.OnQuestTaskValuesChanged {changeEvent.Type}, questId={questId}, task={taskIndex}, value={changeEvent.Value.y}");
        }
        // Removals only refresh listeners through onTasksChange; the current-quest callback runs
        // for new or changed values.
        if (changeEvent.Type == NetworkListEvent<Vector2Int>.EventType.Add || changeEvent.Type == NetworkListEvent<Vector2Int>.EventType.Value)
        {
            OnQuestTaskValue(questId, taskIndex);
        }
        onTasksChange?.Invoke();
    }

    private void OnQuestTaskOrder(NetworkListEvent<V2Ushort> changeEvent)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.OnQuestTaskOrder {changeEvent.Type}, questId={changeEvent.Value.x}, order={changeEvent.Value.y}");
        }
        // A changed entry is a quest moving to its next stage (or back to 0 on a reset).
        if (changeEvent.Type == NetworkListEvent<V2Ushort>.EventType.Value)
        {
            // Add entries appear together with the quest's activation, which OnActiveQuestsChanged
            // already reports.
            OnQuestTask(changeEvent.Value.x, (byte)changeEvent.Value.y);
        }
        onTasksChange?.Invoke();
    }

    /// <summary>
    /// Server only. The timers are ticked and checked in CheckGenericQuestExpire, and the journal
    /// runs its own countdown from GetQuestTimer.
    /// </summary>
    private void OnQuestTimerChanged(NetworkListEvent<V2Ushort> changeEvent)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.OnQuestTimerChanged {changeEvent.Type}, questId={changeEvent.Value.x}, time={changeEvent.Value.y}");
        }
    }

    /// <summary>
    /// Every peer, the server included, builds and drops its generic QuestData here.
    /// </summary>
    private void OnGenericQuestRaw(NetworkListEvent<GenericQuestRaw> changeEvent)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.OnGenericQuestRaw {changeEvent.Type}, id={changeEvent.Value.id}, type={changeEvent.Value.type}");
        }
        // This class only adds and removes raw entries, so other change types are not handled.
        if (changeEvent.Type == NetworkListEvent<GenericQuestRaw>.EventType.Add)
        {
            AddGenericQuestData(changeEvent.Value);
        }
        else if (changeEvent.Type == NetworkListEvent<GenericQuestRaw>.EventType.Remove || changeEvent.Type == NetworkListEvent<GenericQuestRaw>.EventType.RemoveAt)
        {
            RemoveGenericQuestData(changeEvent.Value);
        }
    }

    /// <summary>
    /// Usable on client and server side
    /// </summary>
    public QuestData GetQuestData(ushort id)
    {
        if (id < 1000 && _questData.ContainsKey(id))
        {
            return _questData[id];
        }
        else if (id >= 1000 && genericQuests.ContainsKey(id))
        {
            return genericQuests[id];
        }
        Debug.LogError($"QuestManager.GetQuestData {id}");
        return null;
    }

    /// <summary>
    /// Same lookup, but a miss is reported through the return value as well as logged as an error.
    /// </summary>
    public bool GetQuestData(ushort id, out QuestData questData)
    {
        if (id < 1000 && _questData.ContainsKey(id))
        {
            questData = _questData[id];
            return true;
        }
        else if (id >= 1000 && genericQuests.ContainsKey(id))
        {
            questData = genericQuests[id];
            return true;
        }
        Debug.LogError($"QuestManager.GetQuestData {id}");
        questData = null;
        return false;
    }

    #region Quest progression

    /// <summary>
    /// Server entry point for every game event. Active quests are checked before activation, so the
    /// triggering event itself is not applied to the first stage of a quest it starts.
    /// </summary>
    private void OnGameEvent(GameEvent e, uint obj, int value)
    {
        CheckActiveQuests(e, obj, value);
        CheckInactiveQuests(e, obj, value);
        if (!Master.Instance.isPrologue && !_genericQuestCoroutinesStarted && completedQuests.Contains(_lastTutorialQuestId))
        {
            StartGenericQuestCoroutines();
        }
    }

    /// <summary>
    /// For each quest listening on the event, evaluates only the tasks of its current stage, and
    /// the stage is complete when every one of them is done. A matching task updates its stored
    /// value; the other tasks at that stage count as done only if their stored value already
    /// reaches the target. A stage with no tasks stays complete and advances.
    /// </summary>
    private void CheckActiveQuests(GameEvent e, uint obj, int value)
    {
        // Finished stages are started after the loop, because OnQuestOrderStart adds to and
        // removes from _questEndConditions, and changing a HashSet while a foreach walks it
        // throws.
        List<ushort> orderCompletedQuests = new List<ushort>();
        if (_questEndConditions.ContainsKey(e))
        {
            foreach (ushort key in _questEndConditions[e])
            {
                QuestData questData = GetQuestData(key);
                bool isOrderComplete = true;
                ushort order = GetQuestTaskOrder(key);
                if (_debugLog)
                {
                    Debug.Log($"QuestManager.CheckActiveQuests event={e}, questId={key}, order={order}, taskCount={questData.tasks.Length}");
                }
                for (byte i = 0; i < questData.tasks.Length; i++)
                {
                    bool isTaskDone = false;
                    QuestTask task = questData.tasks[i];
                    if (task.order == order)
                    {
                        GameEventCondition endCondition = task.condition;
                        // Packed key for this task's value: quest 12, task 3 gives 1203.
                        int questTaskIndex = key * 100 + i;
                        if (_debugLog)
                        {
                            Debug.Log($"-- {endCondition}, questTaskIndex={questTaskIndex}");
                        }

                        // A condition objectType of 0 accepts the event for any object.
                        if (endCondition.gameEvent == e && (endCondition.objectType == obj || endCondition.objectType == 0))
                        {
                            if (GetQuestTaskNetworkListIndex(questTaskIndex, out int taskValue, out int taskValueIndex))
                            {
                                if (_debugLog)
                                {
                                    Debug.Log($"-- HaveVar questTaskValuesIndex={taskValueIndex}, taskValue={taskValue}, endCondition.value={endCondition.value}, isCounter={endCondition.isCounter}");
                                }
                                // A counter below its target moves: for events Game classes as
                                // neither counter nor state, the event value is added; for counter
                                // or state events it replaces the stored value. Both are clamped
                                // to the target, so with target 5 a stored 4 plus 3 becomes 5.
                                if (endCondition.isCounter && taskValue < endCondition.value)
                                {
                                    if (!Game.Instance.IsCounterGameEvent(e) && !Game.Instance.IsStateGameEvent(e))
                                    {
                                        taskValue += value;
                                    }
                                    else
                                    {
                                        taskValue = value;
                                    }
                                    if (taskValue > endCondition.value)
                                    {
                                        taskValue = endCondition.value;
                                    }
                                    questTaskValues[taskValueIndex] = new Vector2Int(questTaskIndex, taskValue);
                                    if (_debugLog)
                                    {
                                        Debug.Log($"-- isCounter taskValue={taskValue}");
                                    }
                                }
                                else if (Game.Instance.IsStateGameEvent(e) && !endCondition.isCounter)
                                {
                                    taskValue = value;
                                    questTaskValues[taskValueIndex] = new Vector2Int(questTaskIndex, taskValue);
                                }
                            }
                            else
                            {
                                // First matching event for this task: the event value is the start
                                // value, clamped for counters. A non-counter value is stored only
                                // when it already equals the target, so a wrong value leaves no
                                // entry.
                                taskValue = value;
                                if (endCondition.isCounter && taskValue > endCondition.value)
                                {
                                    taskValue = endCondition.value;
                                }
                                if (endCondition.isCounter || taskValue == endCondition.value)
                                {
                                    questTaskValues.Add(new Vector2Int(questTaskIndex, taskValue));
                                }
                                if (_debugLog)
                                {
                                    Debug.Log($"-- NewVal taskValue={taskValue}, endCondition.value={endCondition.value}");
                                }
                            }
                            // Equality is enough here because counter values are clamped to the
                            // target; the stored-value branch below uses >= instead.
                            isTaskDone = taskValue == endCondition.value;
                            if (_debugLog)
                            {
                                Debug.Log($"-- task taskIndex={i}, taskValue={taskValue}, endCondition.value={endCondition.value}, isTaskDone={isTaskDone}");
                            }
                        }
                        else if (GetQuestTaskNetworkListIndex(questTaskIndex, out int taskValue, out int taskValueIndex))
                        {
                            isTaskDone = (taskValue >= endCondition.value);
                        }
                        // One unfinished task at the stage keeps the whole stage open.
                        isOrderComplete &= isTaskDone;
                    }
                }
                if (_debugLog)
                {
                    Debug.Log($"- isOrderComplete={isOrderComplete}");
                }
                // Writing the new stage into questTaskOrder fires OnQuestTaskOrder on every peer.
                // E.g. finishing stage 0 gives order 1, and OnQuestOrderStart completes the quest
                // if no task has order 1.
                if (isOrderComplete)
                {
                    order++;
                    SetQuestTaskOrder(key, order);
                    orderCompletedQuests.Add(key);
                }
            }
        }
        if (orderCompletedQuests.Count > 0)
        {
            foreach (ushort id in orderCompletedQuests)
            {
                OnQuestOrderStart(id);
            }
        }
    }

    /// <summary>
    /// Linear search by packed key, returning the value and its list index for in-place updates. A
    /// miss returns false with both set to 0, and 0 is also a valid index, so check the result.
    /// </summary>
    public bool GetQuestTaskNetworkListIndex(int questTaskIndex, out int value, out int index)
    {
        for (int i = 0; i < questTaskValues.Count; i++)
        {
            if (questTaskValues[i].x == questTaskIndex)
            {
                value = questTaskValues[i].y;
                index = i;
                return true;
            }
        }
        value = 0;
        index = 0;
        return false;
    }

    /// <summary>
    /// A quest with no entry reads as stage 0, the stage every quest starts at.
    /// </summary>
    public byte GetQuestTaskOrder(ushort questId)
    {
        foreach (V2Ushort v in questTaskOrder)
        {
            if (v.x == questId)
            {
                return (byte)v.y;
            }
        }
        return 0;
    }

    public int GetQuestTaskValue(ushort questId, ushort task)
    {
        // Key example: quest 1005, task 2 gives 100502.
        int questTaskIndex = questId * 100 + task;
        // The loop scans every stored entry. With no stored value, a
        // counter event falls back to the live game count for display.
        for (int i = 0; i < questTaskValues.Count; i++)
        {
            if (questTaskValues[i].x == questTaskIndex)
            {
                return questTaskValues[i].y;
            }
        }
        QuestData questData = GetQuestData(questId);
        if (task < questData.tasks.Length)
        {
            GameEventCondition gec = questData.tasks[task].condition;
            if (Game.Instance.IsCounterGameEvent(gec.gameEvent))
            {
                return Game.Instance.GetGameEventCount(gec.gameEvent, gec.objectType);
            }
        }
        return 0;
    }

    /// <summary>
    /// Only rewrites an existing entry; OnQuestOrderStart creates the entry when the quest
    /// activates.
    /// </summary>
    private void SetQuestTaskOrder(ushort questId, ushort order)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.SetQuestTaskOrder questId={questId}, order={order}");
        }
        for (int i = 0; i < questTaskOrder.Count; i++)
        {
            if (questTaskOrder[i].x == questId)
            {
                questTaskOrder[i] = new V2Ushort(questId, order);
                break;
            }
        }
    }

    /// <summary>
    /// OnQuestOrderStart adds an entry only for a quest not yet active, so each active quest has at
    /// most one entry to remove.
    /// </summary>
    private void RemoveQuestTaskOrder(ushort questId)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.RemoveQuestTaskOrder questId={questId}");
        }
        for (int i = 0; i < questTaskOrder.Count; i++)
        {
            if (questTaskOrder[i].x == questId)
            {
                questTaskOrder.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Tears down a quest and, unless fail is set, grants its rewards. Task values, the stage entry
    /// and the activeQuests entry go first; then end conditions and the timer are dropped, static
    /// non-repeatable quests move to completedQuests, and a next quest starts and becomes current
    /// if it may. fail only skips the rewards.
    /// </summary>
    private void OnQuestComplete(ushort questId, bool fail = false)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.OnQuestComplete questId={questId}, isActive={activeQuests.Contains(questId)}, fail={fail}");
        }
        // Makes a second call for the same quest do nothing.
        if (!activeQuests.Contains(questId))
        {
            return;
        }

        // Without QuestData the task count is unknown, so all 100 possible task indices are
        // scanned.
        int taskCount = 100;
        if (GetQuestData(questId, out QuestData questData))
        {
            taskCount = questData.tasks.Length;
        }
        // Values are collected, then removed by value, so no index shifts while the scan runs.
        List<Vector2Int> valuesToRemove = new List<Vector2Int>();
        for (int i = 0; i < taskCount; i++)
        {
            int questTaskIndex = questId * 100 + i;
            if (GetQuestTaskNetworkListIndex(questTaskIndex, out int taskValue, out int taskValueIndex))
            {
                valuesToRemove.Add(new Vector2Int(questTaskIndex, taskValue));
            }
        }
        foreach (Vector2Int vector2Int in valuesToRemove)
        {
            questTaskValues.Remove(vector2Int);
        }
        RemoveQuestTaskOrder(questId);

        activeQuests.Remove(questId);

        if (GetQuestData(questId, out questData))
        {
            if (!fail && questData.moneyReward > 0)
            {
                GameStatus.Instance.AddMoney(questData.moneyReward);
            }
            if (!fail && questData.expReward > 0)
            {
                GameStatus.Instance.AddExp(questData.expReward);
            }
            for (int i = 0; i < questData.tasks.Length; i++)
            {
                GameEvent gameEvent = questData.tasks[i].condition.gameEvent;
                if (_questEndConditions.ContainsKey(gameEvent) && _questEndConditions[gameEvent].Contains(questId))
                {
                    _questEndConditions[gameEvent].Remove(questId);
                    if (_questEndConditions[gameEvent].Count == 0)
                    {
                        _questEndConditions.Remove(gameEvent);
                    }
                }
            }

            foreach (V2Ushort v in questTimer)
            {
                if (v.x == questId)
                {
                    questTimer.Remove(v);
                    break;
                }
            }

            // Static quests are announced with a QuestFinish game event carrying the quest id as
            // its object; generic quests drop their raw entry through OnGenericQuestComplete
            // instead.
            if (questId < 1000)
            {
                if (!questData.isRepeatable)
                {
                    completedQuests.Add(questId);
                }
                Game.Instance.InvokeGameEvent(GameEvent.QuestFinish, questId, 0);
            }
            else
            {
                OnGenericQuestComplete(questId);
            }

            // A follow-up quest starts only if it is neither completed nor active; otherwise the
            // current quest falls back to the first active one, or 0.
            if (questData.nextQuest != null && !completedQuests.Contains(questData.nextQuest.id) && !activeQuests.Contains(questData.nextQuest.id))
            {
                StartQuest(questData.nextQuest.id);
                SetCurrentQuest(questData.nextQuest.id);
            }
            else
            {
                SetCurrentQuest(0);
            }
        }
    }

    /// <summary>
    /// Clients return at once because only the server writes the synced lists. A quest with no task
    /// at its current stage is completed instead of started.
    /// </summary>
    public void StartQuest(ushort questId, bool setCurrent = false)
    {
        if (!IsServer)
        {
            return;
        }
        OnQuestOrderStart(questId);
        if (setCurrent)
        {
            SetCurrentQuest(questId);
        }
    }

    /// <summary>
    /// Starts each quest listed for this event once all its activation conditions match. A
    /// non-repeatable quest qualifies only if neither active nor completed; a repeatable one
    /// qualifies every time. Each condition is tested against this one event, so every condition
    /// must name it.
    /// </summary>
    private void CheckInactiveQuests(GameEvent e, uint obj, int value)
    {
        if (_questActConditions.ContainsKey(e))
        {
            foreach (ushort key in _questActConditions[e])
            {
                QuestData questData = _questData[key];
                bool canActivate = questData.isRepeatable || (!activeQuests.Contains(questData.id) && !completedQuests.Contains(questData.id));
                for (int i = 0; i < questData.actConditions.Length; i++)
                {
                    GameEventCondition ec = questData.actConditions[i];
                    canActivate = canActivate && ec.gameEvent == e;
                    // As in CheckActiveQuests, objectType 0 matches any object.
                    if (ec.objectType != 0)
                    {
                        canActivate = canActivate && ec.objectType == obj;
                    }
                    if (ec.isCounter)
                    {
                        // For counter conditions, activation requires the event value to be no
                        // less than the condition value.
                        canActivate = canActivate && (value >= ec.value);
                    }
                    else
                    {
                        // Non-counter conditions need the exact value, e.g. a state value of 1.
                        canActivate = canActivate && (ec.value == value);
                    }
                }
                if (canActivate)
                {
                    OnQuestOrderStart(key);
                }
            }
        }
    }

    /// <summary>
    /// Starts the quest's current stage: each task at that stage joins _questEndConditions, and on
    /// the first call the quest joins activeQuests and questTaskOrder and gets a timer if
    /// expireTime is positive. Used both for fresh starts at stage 0 and after CheckActiveQuests
    /// advances the stage.
    /// </summary>
    private void OnQuestOrderStart(ushort questId)
    {
        QuestData questData = GetQuestData(questId);
        ushort order = GetQuestTaskOrder(questId);
        if (_debugLog)
        {
            Debug.Log($"QuestManager.OnQuestOrderStart questId={questId}, order={order}, questData={questData}");
        }
        bool hasMoreTasks = false;
        for (int i = 0; i < questData.tasks.Length; i++)
        {
            QuestTask qt = questData.tasks[i];
            if (qt.order == order)
            {
                if (_debugLog)
                {
                    Debug.Log("- task " + qt.name);
                }
                if (!_questEndConditions.ContainsKey(qt.condition.gameEvent))
                {
                    _questEndConditions.Add(qt.condition.gameEvent, new HashSet<ushort>());
                }
                if (!_questEndConditions[qt.condition.gameEvent].Contains(questData.id))
                {
                    _questEndConditions[qt.condition.gameEvent].Add(questData.id);
                }
                hasMoreTasks = true;
            }
        }

        if (hasMoreTasks)
        {
            if (_debugLog)
            {
                Debug.Log("- hasMoreTasks");
            }
            if (!activeQuests.Contains(questId))
            {
                activeQuests.Add(questId);
                questTaskOrder.Add(new V2Ushort(questId, order));
                if (GetQuestData(questId, out QuestData raw))
                {
                    if (raw.expireTime > 0)
                    {
                        if (_debugLog)
                        {
                            Debug.Log($"- timer set for ={questId}");
                        }
                        questTimer.Add(new V2Ushort(questId, 0));
                    }
                }
            }
            // QuestStart fires at every stage start with the stage as its value, not only on
            // activation.
            Game.Instance.InvokeGameEvent(GameEvent.QuestStart, questId, order);
            // Re-raises counter and state events for the new stage so tasks the game state already
            // satisfies are evaluated right away.
            CheckSpecialGameEvents(questId);
        }
        else
        {
            if (_debugLog)
            {
                Debug.Log("- OnQuestComplete");
            }
            OnQuestComplete(questId);
        }
    }

    /// <summary>
    /// For each task at the current stage that uses a counter or state event, raises that event
    /// with the value Game reports now; tasks on other events wait for the game to raise them.
    /// </summary>
    private void CheckSpecialGameEvents(ushort questId)
    {
        QuestData questData = GetQuestData(questId);
        ushort order = GetQuestTaskOrder(questId);
        if (_debugLog)
        {
            Debug.Log($"QuestManager.CheckSpecialGameEvents questId={questId}, order={order}");
        }
        for (ushort i = 0; i < questData.tasks.Length; i++)
        {
            QuestTask qt = questData.tasks[i];
            if (qt.order == order)
            {
                if (_debugLog)
                {
                    Debug.Log("- task " + qt.name);
                }
                GameEventCondition ec = qt.condition;
                if (Game.Instance.IsCounterGameEvent(ec.gameEvent))
                {
                    int count = Game.Instance.GetGameEventCount(ec.gameEvent, ec.objectType);
                    Game.Instance.InvokeGameEvent(ec.gameEvent, ec.objectType, count);
                }
                else if (Game.Instance.IsStateGameEvent(ec.gameEvent))
                {
                    int value = Game.Instance.GetStateGameEventValue(ec.gameEvent, ec.objectType);
                    Game.Instance.InvokeGameEvent(ec.gameEvent, ec.objectType, value);
                }
            }
        }
    }
    #endregion

    #region Current quest

    /// <summary>
    /// Completes the current quest with rewards; nothing happens when no quest is current or it is
    /// no longer active.
    /// </summary>
    public void CompleteCurrentQuest()
    {
        if (!activeQuests.Contains(currentQuestId))
        {
            return;
        }
        OnQuestComplete(currentQuestId);
    }

    /// <summary>
    /// Same guard as OnQuestComplete; public so other code can finish or fail a quest by id.
    /// </summary>
    public void CompleteQuest(ushort questId, bool fail = false)
    {
        if (!activeQuests.Contains(questId))
        {
            return;
        }
        OnQuestComplete(questId, fail);
    }

    /// <summary>
    /// Fired on every peer when a quest joins activeQuests.
    /// </summary>
    public Action<ushort> onQuestStart;

    /// <summary>
    /// Fired on every peer when a quest leaves activeQuests, whether finished or failed.
    /// </summary>
    public Action<ushort> onQuestComplete;

    /// <summary>
    /// Kept separately on each peer and not synced; 0 means no current quest.
    /// </summary>
    public ushort currentQuestId;
    private ushort currentQuestTaskIndex = 0;
    /// <summary>
    /// Gets the current quest and a byte that is its stage on quest or stage changes, but the task
    /// index on task value changes.
    /// </summary>
    public Action<ushort, byte> onCurrentQuest;
    public Action<ushort> onQuestsChange;
    public Action onTasksChange;

    /// <summary>
    /// An id that is not active becomes 0, and 0 is replaced by the first active quest unless
    /// forced, so forced is the only way to clear the current quest while others remain. E.g. with
    /// active quests 4 and 9, asking for 7 picks 4.
    /// </summary>
    public void SetCurrentQuest(ushort questId, bool forced = false)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.SetCurrentQuest questId={questId}, activeQuests.Contains={activeQuests.Contains(questId)}, activeQuests.Count={activeQuests.Count}");
        }
        if (!activeQuests.Contains(questId))
        {
            questId = 0;
        }

        if (!forced && questId == 0 && activeQuests.Count > 0)
        {
            currentQuestId = activeQuests[0];
        }
        else
        {
            currentQuestId = questId;
        }
        OnCurrentQuest(currentQuestId, GetQuestTaskOrder(currentQuestId));
    }

    private void OnCurrentQuest(ushort questId, byte taskIndex = 0)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.OnCurrentQuest questId={questId}, taskIndex={taskIndex}");
        }
        onCurrentQuest?.Invoke(questId, taskIndex);
    }

    /// <summary>
    /// Re-announces a still-active current quest; otherwise picks the first active quest, or clears
    /// the current quest when none is active.
    /// </summary>
    public void ReqCurrentQuest()
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.ReqCurrentQuest currentQuestId={currentQuestId}, activeQuests.Count={activeQuests.Count}");
        }
        if (currentQuestId == 0 && activeQuests.Count > 0)
        {
            SetCurrentQuest(activeQuests[0]);
        }
        else if (currentQuestId != 0 && activeQuests.Contains(currentQuestId))
        {
            OnCurrentQuest(currentQuestId, GetQuestTaskOrder(currentQuestId));
        }
        else
        {
            SetCurrentQuest(0);
        }
    }

    /// <summary>
    /// Runs on every peer from the activeQuests handler; the first quest to start becomes current
    /// when none is.
    /// </summary>
    public void OnQuestStart(ushort questId)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.OnQuestStart questId={questId}, currentQuestId={currentQuestId}");
        }
        onQuestStart?.Invoke(questId);

        if (currentQuestId == 0)
        {
            SetCurrentQuest(questId);
        }
    }

    public void OnQuestFinish(ushort questId)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.OnQuestFinish questId={questId}, currentQuestId={currentQuestId}");
        }
        onQuestComplete?.Invoke(questId);
    }

    /// <summary>
    /// A stage change can make its quest current when none is, and only the current quest's change
    /// reaches onCurrentQuest.
    /// </summary>
    public void OnQuestTask(ushort questId, byte taskIndex)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.OnQuestTask questId={questId}, taskIndex={taskIndex}, currentQuestId={currentQuestId}");
        }

        if (currentQuestId == 0 && activeQuests.Contains(questId))
        {
            SetCurrentQuest(questId);
        }

        if (currentQuestId == questId)
        {
            OnCurrentQuest(questId, taskIndex);
        }
    }

    /// <summary>
    /// Only value changes of the current quest reach onCurrentQuest, and the byte passed is the
    /// task index.
    /// </summary>
    public void OnQuestTaskValue(ushort questId, byte taskIndex)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.OnQuestTaskValue questId={questId}, taskIndex={taskIndex}, currentQuestId={currentQuestId}");
        }
        if (currentQuestId == questId)
        {
            OnCurrentQuest(questId, taskIndex);
        }
    }

    /// <summary>
    /// Entries are (questId * 100 + taskIndex, value). A task has no entry until its first matching
    /// event, and the done checks treat a missing entry as not done.
    /// </summary>
    public NetworkList<Vector2Int> questTaskValues;
    /// <summary>
    /// One (questId, stage) entry per active quest.
    /// </summary>
    public NetworkList<V2Ushort> questTaskOrder;
    public List<QuestGiver> questGivers;
    /// <summary>
    /// Built in Awake and used by LoadGame to restore saved giver state by id.
    /// </summary>
    private Dictionary<byte, QuestGiver> _questGivers;
    /// <summary>
    /// Fired on the server when a taken quest's timer runs out, before the quest is failed.
    /// </summary>
    public Action<ushort> onQuestExpired;
    /// <summary>
    /// Server-kept (questId, seconds elapsed) pairs for active quests with a positive expireTime,
    /// ticked about once a second by CheckGenericQuestExpire.
    /// </summary>
    public NetworkList<V2Ushort> questTimer;

    /// <summary>
    /// Elapsed seconds for the quest, or 0 when it has no timer.
    /// </summary>
    public ushort GetQuestTimer(ushort questId)
    {
        foreach (V2Ushort p in questTimer)
        {
            if (p.x == questId)
            {
                return p.y;
            }
        }
        return 0;
    }

    /// <summary>
    /// A completed quest counts every stage as complete, an active one only the stages below its
    /// current one. A quest never started, or a repeatable one that finished and so never entered
    /// completedQuests, gives false.
    /// </summary>
    public bool IsQuestOrderComplete(ushort questId, byte order)
    {
        if (completedQuests.Contains(questId))
        {
            return true;
        }
        else if (activeQuests.Contains(questId) && GetQuestTaskOrder(questId) > order)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True only while the quest is active and at exactly this stage.
    /// </summary>
    public bool IsQuestOrderActive(ushort questId, byte order)
    {
        if (activeQuests.Contains(questId) && GetQuestTaskOrder(questId) == order)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sends an active quest back to stage 0: clears its task values, rewrites its stage entry to 0
    /// and replaces its end conditions with those of the stage-0 tasks. The quest stays in
    /// activeQuests and its timer is not touched.
    /// </summary>
    public void ResetActiveQuest(ushort questId)
    {
        if (!activeQuests.Contains(questId))
        {
            return;
        }

        if (_debugLog)
        {
            Debug.Log($"QuestManager.ResetActiveQuest questId={questId}");
        }

        List<Vector2Int> itemsToRemove = new List<Vector2Int>();
        foreach (var item in questTaskValues)
        {
            // Integer division maps every key of this quest to it, e.g. 1203 / 100 = 12.
            if (item.x / 100 == questId)
            {
                itemsToRemove.Add(item);
            }
        }

        foreach (var item in itemsToRemove)
        {
            questTaskValues.Remove(item);
        }

        for (int i = 0; i < questTaskOrder.Count; i++)
        {
            if (questTaskOrder[i].x == questId)
            {
                // A Value change, so each peer's OnQuestTaskOrder reports stage 0.
                questTaskOrder[i] = new V2Ushort(questId, 0);
                break;
            }
        }

        if (GetQuestData(questId, out QuestData questData))
        {
            for (int i = 0; i < questData.tasks.Length; i++)
            {
                GameEvent gameEvent = questData.tasks[i].condition.gameEvent;
                if (_questEndConditions.ContainsKey(gameEvent) && _questEndConditions[gameEvent].Contains(questId))
                {
                    _questEndConditions[gameEvent].Remove(questId);
                    if (_questEndConditions[gameEvent].Count == 0)
                    {
                        _questEndConditions.Remove(gameEvent);
                    }
                }
            }

            for (int i = 0; i < questData.tasks.Length; i++)
            {
                QuestTask qt = questData.tasks[i];
                if (qt.order == 0)
                {
                    if (!_questEndConditions.ContainsKey(qt.condition.gameEvent))
                    {
                        _questEndConditions.Add(qt.condition.gameEvent, new HashSet<ushort>());
                    }
                    if (!_questEndConditions[qt.condition.gameEvent].Contains(questData.id))
                    {
                        _questEndConditions[qt.condition.gameEvent].Add(questData.id);
                    }
                }
            }
        }
    }

    #endregion Current quest

    #region Game events

    /// <summary>
    /// Answers the QuestActive and QuestCompleted state events with 1 or 0 for the given quest; any
    /// other event gives 0.
    /// </summary>
    public int GetQuestStateEvent(GameEvent e, uint questId)
    {
        if (e == GameEvent.QuestActive)
        {
            return activeQuests.Contains((ushort)questId) ? 1 : 0;
        }
        else if (e == GameEvent.QuestCompleted)
        {
            return completedQuests.Contains((ushort)questId) ? 1 : 0;
        }
        return 0;
    }

    /// <summary>
    /// A task is done only once a stored value reaches its target; no stored value, an out-of-range
    /// index or an unknown quest gives false.
    /// </summary>
    public bool IsQuestTaskDone(ushort questId, byte taskIndex)
    {
        bool isTaskDone = false;
        if (GetQuestData(questId, out QuestData questData) && taskIndex < questData.tasks.Length)
        {
            QuestTask task = questData.tasks[taskIndex];
            GameEventCondition endCondition = task.condition;

            int questTaskIndex = questId * 100 + taskIndex;

            if (GetQuestTaskNetworkListIndex(questTaskIndex, out int taskValue, out int taskValueIndex))
            {
                isTaskDone = taskValue >= endCondition.value;
            }
        }
        return isTaskDone;
    }

    #endregion

    #region Generic quests

    [Header("Generic quests")]
    private ushort _idIterator = 1000;
    /// <summary>
    /// Picks the next generic id not in genericQuests. On reaching ushort.MaxValue the counter
    /// wraps to 1000, so ids run from 1000 to 65534; after 65534 the next candidate is 1000.
    /// </summary>
    private ushort GenId()
    {
        do
        {
            _idIterator += 1;
            if (_idIterator == ushort.MaxValue)
            {
                _idIterator = 1000;
            }
        } while (genericQuests.ContainsKey(_idIterator));
        return _idIterator;
    }

    /// <summary>
    /// Seconds between generated quests; GenericQuestGenerator draws a new random wait in this
    /// range after each creation.
    /// </summary>
    public Vector2 genericQuestCreateTimePeriod = new Vector2(300, 600);
    /// <summary>
    /// Seconds an untaken listing stays available before CheckGenericQuestExpire withdraws it.
    /// </summary>
    public float genericQuestExpireTime = 300f;
    /// <summary>
    /// Generation pauses while genericQuestRaw holds this many entries, taken or not.
    /// </summary>
    public byte genericQuestMaxCount = 10;
    public Dictionary<ushort, QuestData> genericQuests;
    /// <summary>
    /// Creation time of listings whose controller can expire them; an entry is removed when the
    /// quest is taken, so only untaken listings age out.
    /// </summary>
    private Dictionary<ushort, float> _genericQuestCreateTime;
    private WaitForSeconds _waitForSecond;
    /// <summary>
    /// Synced generic quest descriptions; the server adds and removes entries, and every peer
    /// builds or drops QuestData from them in OnGenericQuestRaw.
    /// </summary>
    public NetworkList<GenericQuestRaw> genericQuestRaw;
    /// <summary>
    /// Type of each generic quest, used to route expiry and failure to its controller.
    /// </summary>
    private Dictionary<ushort, GenericQuestType> _genericQuestTypeById;
    private byte _lastTutorialQuestId = 7;

    public Action<ushort> onGenericQuestListingExpired;
    public GameObject[] genericQuestControllers;
    /// <summary>
    /// Keyed by the type each controller reports; filled in Awake and by
    /// RegisterGenericQuestController.
    /// </summary>
    public Dictionary<GenericQuestType, IGenericQuestController> _genericQuestControllers;
    private bool _genericQuestCoroutinesStarted;

    private void StartGenericQuestCoroutines()
    {
        StartCoroutine(GenericQuestGenerator());
        StartCoroutine(CheckGenericQuestExpire());

        _genericQuestCoroutinesStarted = true;
    }

    /// <summary>
    /// Builds QuestData through the entry's controller, records its type and, if the controller can
    /// expire it, its creation time. A known id returns early, so the spawn path, LoadGame and the
    /// list handler may all pass the same entry.
    /// </summary>
    private void AddGenericQuestData(GenericQuestRaw raw)
    {
        if (genericQuests.ContainsKey(raw.id))
        {
            return;
        }
        if (_debugLog)
        {
            Debug.Log($"QuestManager.AddGenericQuestData {raw.id}");
        }
        QuestData qd = _genericQuestControllers[raw.type].GetQuestData(raw);

        genericQuests.Add(qd.id, qd);
        _genericQuestTypeById.Add(qd.id, raw.type);
        if (_genericQuestControllers[raw.type].CanExpire())
        {
            _genericQuestCreateTime.Add(qd.id, Time.time);
        }
    }

    /// <summary>
    /// Drops the QuestData and bookkeeping of a removed raw entry, then destroys the QuestData
    /// object.
    /// </summary>
    private void RemoveGenericQuestData(GenericQuestRaw raw)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.RemoveGenericQuestData {raw.id}");
        }
        QuestData qd = genericQuests[raw.id];
        if (genericQuests.ContainsKey(raw.id))
        {
            genericQuests.Remove(raw.id);
        }
        if (_genericQuestTypeById.ContainsKey(raw.id))
        {
            _genericQuestTypeById.Remove(raw.id);
        }
        if (_genericQuestCreateTime.ContainsKey(raw.id))
        {
            _genericQuestCreateTime.Remove(raw.id);
        }

        Destroy(qd);
    }

    /// <summary>
    /// The type's controller must allow creation; it builds the raw entry with a fresh id, and
    /// adding it to genericQuestRaw makes every peer build the QuestData. The quest is only listed
    /// until a player takes it through TakeGenericQuestServerRpc.
    /// </summary>
    public void CreateGenericQuest(GenericQuestType type)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.StartGenericQuest {type}");
        }
        if (_genericQuestControllers[type].CanCreate())
        {
            GenericQuestRaw raw = _genericQuestControllers[type].CreateQuest(GenId());
            genericQuestRaw.Add(raw);
        }
        else
        {
            Debug.Log($"QuestManager.StartGenericQuest can't start {type}");
        }
    }

    /// <summary>
    /// Each second checks whether the random wait has passed, a controller exists and room remains
    /// under genericQuestMaxCount, then creates one quest of a random type and draws a new wait.
    /// Random.Range's int form excludes its upper bound, so three controllers give type 1, 2 or 3.
    /// </summary>
    private IEnumerator GenericQuestGenerator()
    {
        float timer = Time.time;
        float randomTimePeriod = UnityEngine.Random.Range(genericQuestCreateTimePeriod.x, genericQuestCreateTimePeriod.y);
        while (true)
        {
            if (Time.time - timer > randomTimePeriod && _genericQuestControllers.Count > 0 && genericQuestRaw.Count < genericQuestMaxCount)
            {
                timer = Time.time;
                randomTimePeriod = UnityEngine.Random.Range(genericQuestCreateTimePeriod.x, genericQuestCreateTimePeriod.y);
                GenericQuestType type = (GenericQuestType)(byte)UnityEngine.Random.Range(1, _genericQuestControllers.Count + 1);
                CreateGenericQuest(type);
            }
            yield return _waitForSecond;
        }
    }

    /// <summary>
    /// Once a second handles two expiries: untaken listings older than genericQuestExpireTime are
    /// withdrawn without failing anything, and taken quests whose timer reaches expireTime are
    /// failed through OnQuestComplete. Ids are collected in toRemove first because handling them
    /// changes the collections being walked.
    /// </summary>
    private IEnumerator CheckGenericQuestExpire()
    {
        List<ushort> toRemove = new List<ushort>();
        while (true)
        {
            // With nothing to watch it waits one extra second before the scan.
            if (_genericQuestCreateTime.Count == 0 && questTimer.Count == 0)
            {
                yield return _waitForSecond;
            }

            toRemove.Clear();
            foreach (KeyValuePair<ushort, float> p in _genericQuestCreateTime)
            {
                if (Time.time > p.Value + genericQuestExpireTime)
                {
                    toRemove.Add(p.Key);
                }
            }
            foreach (ushort key in toRemove)
            {
                GenericQuestType t = _genericQuestTypeById[key];
                _genericQuestControllers[t].OnExpired(key);
                _genericQuestTypeById.Remove(key);
                onGenericQuestListingExpired?.Invoke(key);
                OnGenericQuestComplete(key);
            }

            toRemove.Clear();
            // Each pass adds one second per timer. With expireTime 3, the stored value goes to 1
            // and then 2, and the third pass reaches 3 and fails the quest.
            for (int i = 0; i < questTimer.Count; i++)
            {
                V2Ushort vec2 = questTimer[i];
                if (GetQuestData(vec2.x, out QuestData questData))
                {
                    vec2.y++;
                    if (vec2.y < questData.expireTime)
                    {
                        questTimer[i] = vec2;
                    }
                    else
                    {
                        toRemove.Add(vec2.x);
                    }
                }
            }
            foreach (ushort questId in toRemove)
            {
                if (_debugLog)
                {
                    Debug.Log($"QuestManager.CheckGenericQuestExpire {questId}");
                }
                onQuestExpired?.Invoke(questId);
                // The type mapping goes before OnQuestComplete, which then removes the raw entry
                // and with it the QuestData on every peer.
                GenericQuestType t = _genericQuestTypeById[questId];
                _genericQuestControllers[t].FailQuest(questId);
                _genericQuestTypeById.Remove(questId);
                OnQuestComplete(questId, true);
            }

            yield return _waitForSecond;
        }
    }

    /// <summary>
    /// Removes the quest's raw entry, which makes every peer drop its QuestData, and tells the
    /// controller the quest is over. Used both for finished quests and for listings that expired
    /// untaken; an id with no raw entry changes nothing.
    /// </summary>
    private void OnGenericQuestComplete(ushort id)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.OnGenericQuestComplete {id}, count={genericQuestRaw.Count}");
        }
        int index = -1;
        for (int i = 0; i < genericQuestRaw.Count; i++)
        {
            if (genericQuestRaw[i].id == id)
            {
                index = i;
                if (_debugLog)
                {
                    Debug.Log($"- found index={i}, raw={genericQuestRaw[i]}");
                }
                break;
            }
        }
        if (index >= 0)
        {
            GenericQuestRaw raw = genericQuestRaw[index];
            genericQuestRaw.RemoveAt(index);
            _genericQuestControllers[raw.type].CompleteQuest(raw.id);
            if (_debugLog)
            {
                Debug.Log($"- removed index={index}, raw={raw}");
            }
        }
        if (_debugLog)
        {
            Debug.Log($"- count={genericQuestRaw.Count}");
        }
    }

    /// <summary>
    /// Any client may call this because ownership is not required, so the id is checked against the
    /// server's generic quests before the quest starts.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void TakeGenericQuestServerRpc(ushort id)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.TakeGenericQuestServerRpc {id}");
        }

        if (!genericQuests.ContainsKey(id) || !_genericQuestTypeById.ContainsKey(id) || activeQuests.Contains(id))
        {
            Debug.LogWarning($"QuestManager.TakeGenericQuestServerRpc id={id} is not an available generic quest");
            return;
        }

        StartQuest(id);
        // Taking the quest stops the listing clock, so CheckGenericQuestExpire no longer withdraws
        // it; a quest with its own expireTime is timed through questTimer from here on.
        if (_genericQuestControllers[_genericQuestTypeById[id]].CanExpire())
        {
            if (_genericQuestCreateTime.ContainsKey(id))
            {
                _genericQuestCreateTime.Remove(id);
            }
            else
            {
                Debug.LogError($"QuestManager.TakeGenericQuestServerRpc no id={id} in _genericQuestCreateTime");
            }
        }
    }

    /// <summary>
    /// Adds a controller at run time; Dictionary.Add throws if the type already has one, including
    /// one mapped in Awake.
    /// </summary>
    public void RegisterGenericQuestController(GenericQuestType type, IGenericQuestController controller)
    {
        if (_debugLog)
        {
            Debug.Log($"QuestManager.RegisterGenericQuestController {type}, isNull={_genericQuestControllers == null}");
        }
        _genericQuestControllers.Add(type, controller);
    }

    #endregion
}
