/*
 * Shows the open tasks of the player's current quest in a fixed set of child list elements. Start
 * subscribes to the quest manager's current-quest event and then requests the current quest. The
 * first update therefore arrives through the same handler as later ones.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class CurrentQuestUI : MonoBehaviour
{
    private bool _debugLog;
    private ListElement[] _currentQuestTasks;

    private void Awake()
    {
        _debugLog =
             !DebugLog.Instance.logNothing &&
            (DebugLog.Instance.logAll ||
             DebugLog.Instance.currentQuestUI);
        
        // The child elements found here are the only task slots, so tasks beyond their count are
        // not shown.
        _currentQuestTasks = GetComponentsInChildren<ListElement>();
    }

    private void Start()
    {
        QuestManager.Instance.onCurrentQuest += OnCurrentQuest;
        QuestManager.Instance.ReqCurrentQuest();
    }

    private void OnDestroy()
    {
        QuestManager.Instance.onCurrentQuest -= OnCurrentQuest;
    }

    private void OnCurrentQuest(ushort questId, byte taskIndex = 0)
    {
        if (_debugLog) Debug.Log($"CurrentQuestUI.OnCurrentQuest {questId}, {taskIndex}, Complete={QuestManager.Instance.completedQuests.Contains(questId)}");

        // No quest id, no completion list yet, or an already completed quest all leave every slot
        // hidden.
        if (questId == 0 ||
            QuestManager.Instance.completedQuests == null ||
            QuestManager.Instance.completedQuests.Contains(questId)
        )
        {
            for (int i = 0; i < _currentQuestTasks.Length; i++)
            {
                _currentQuestTasks[i].gameObject.SetActive(false);
            }
            if (_debugLog) Debug.Log("- No quest");
        }
        else
        {
            // Slots are hidden first so ones left over from a quest with more visible tasks do not
            // stay on screen.
            for (int i = 0; i < _currentQuestTasks.Length; i++)
            {
                _currentQuestTasks[i].gameObject.SetActive(false);
            }
            QuestData qd = QuestManager.Instance.GetQuestData(questId);
            // Only tasks whose order equals the quest's current task order are candidates. Among
            // them, only those whose stored value differs from the condition value are shown.
            byte ti = QuestManager.Instance.GetQuestTaskOrder(questId);
            int k = 0;
            if (_debugLog) Debug.Log($"- tasks.Length={qd.tasks.Length}, currentTaskOrder={ti}");
            for (byte i = 0; i < qd.tasks.Length; i++)
            {
                QuestTask qt = qd.tasks[i];
                if (qt.order == ti)
                {
                    int qtv = QuestManager.Instance.GetQuestTaskValue(questId, i);
                    if (qtv != qt.condition.value)
                    {
                        _currentQuestTasks[k].gameObject.SetActive(true);

                        string reqItemName = qt.name;
                        // Quests with id 1000 or more take task names from the item table, others
                        // from the quest table. An empty localized result falls back to the raw
                        // name.
                        if (questId >= 1000)
                        {
                            reqItemName = new LocalizedString("ItemData", qt.name).GetLocalizedString();
                        }
                        else
                        {
                            reqItemName = new LocalizedString("Quests", qt.name).GetLocalizedString();
                        }
                        if (reqItemName == "") reqItemName = qt.name;

                        string count = "";
                        // Counter tasks show progress such as 2/5, or just 5 with
                        // showConditionValueOnly. Other tasks, and tasks with hideValue set, show
                        // no value text.
                        if (qt.condition.isCounter && !qt.hideValue)
                        {
                            count = qt.showConditionValueOnly ? qt.condition.value.ToString() : $"{qtv}/{qt.condition.value}";
                        }

                        _currentQuestTasks[k].Set(qt.icon, reqItemName, count);
                        if (_debugLog) Debug.Log($"-- task order={qt.order}, name={qt.name}");
                        k++;
                        // k counts filled slots, and the loop stops once every slot is used.
                        if (k >= _currentQuestTasks.Length) break;
                    }
                }
            }
        }
    }
}
