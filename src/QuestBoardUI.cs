/*
 * Shows a board of generic quests that are not yet active, with the selected quest's tasks,
 * description and money reward, and lets the player take that quest through a server RPC. On
 * enable it despawns the rows of the previous opening, resets the selection, then rebuilds the
 * quest list, which selects the first listed quest, and then that quest's task rows. Clicking a
 * row goes through OnQuestClick to rebuild only the tasks, while QuestManager's expiry and
 * quest-start events rebuild both lists when the board is active. UpdQuests fills _selectables in
 * the same order as the quest rows, GamepadUpd moves focus through that list, and A calls Follow.
 * The follow button or the gamepad hint shows only while a quest is selected, depending on the
 * input mode.
 */
using System.Collections.Generic;
using DG.Tweening;

using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.EventSystems;
using FMODUnity;

public class QuestBoardUI : MonoBehaviour
{
    private bool _debugLog;
    
    [SerializeField]
    private Transform questListView;
    [SerializeField]
    private Transform taskListView;
    [SerializeField]
    private List<GameObject> spiderElements = new List<GameObject>();

    // quest
    private ushort selectedQuestId;
    /// <summary>
    /// Quest rows keyed by quest id, so OnQuestClick can find the row and its selectable from the
    /// id the row passes back.
    /// </summary>
    private Dictionary<ushort, ListElement> _questListElements;
    /// <summary>
    /// Task rows for the selected quest, despawned and refilled by each UpdTasks call.
    /// </summary>
    private List<ListElement> _taskListElements;

    // follow
    [SerializeField]
    private Button followButton;
    private TextMeshProUGUI _followButtonText;
    [SerializeField]
    private TextMeshProUGUI questDescription;
    [SerializeField]
    private TextMeshProUGUI rewardText;
    /// <summary>
    /// Parent of rewardText, hidden when the quest has no money reward.
    /// </summary>
    private GameObject _rewardPanel;
    
    // gamepad
    [SerializeField]
    private GameObject _gpHint;
    /// <summary>
    /// Awake replaces any serialized contents with an empty list. Index i then holds the i-th
    /// listed quest row, in the order UpdQuests added it.
    /// </summary>
    [SerializeField]
    private List<Selectable> _selectables;
    /// <summary>
    /// Index into _selectables of the focused row. It is not reset when the list is rebuilt, so
    /// GamepadUpd has to cope with a stale value.
    /// </summary>
    private int _selectedIndex;


    private void Awake()
    {
        // logNothing overrides both logAll and the per-component flag.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.questBoardUI);
        if (_debugLog) Debug.Log("QuestDeskUI.Awake");

        _questListElements = new Dictionary<ushort, ListElement>();
        _taskListElements = new List<ListElement>();
        _selectables = new List<Selectable>();
        followButton.onClick.AddListener(Follow);
        _followButtonText = followButton.GetComponentInChildren<TextMeshProUGUI>();
        // The label is set once here, from the "QuestTake" entry of the "UI" table.
        var localized = new LocalizedString("UI", "QuestTake");
        _followButtonText.text = localized.GetLocalizedString();
        // Requires rewardText to have a parent, which is the panel toggled in UpdTasks and
        // OnQuestStart.
        _rewardPanel = rewardText.transform.parent.gameObject;
    }

    
    /// <summary>
    /// These subscriptions last from Start until OnDestroy, including while the board is disabled,
    /// so both handlers check activeInHierarchy themselves.
    /// </summary>
    private void Start()
    {
        if (_debugLog) Debug.Log("QuestDeskUI.Start");
        
        QuestManager.Instance.onGenericQuestListingExpired += OnGenericQuestExpired;
        QuestManager.Instance.onQuestStart += OnQuestStart;
    }

    
    private void OnDestroy()
    {
        QuestManager.Instance.onGenericQuestListingExpired -= OnGenericQuestExpired;
        QuestManager.Instance.onQuestStart -= OnQuestStart;
    }

    
    private void OnEnable()
    {
        if (_debugLog) Debug.Log($"QuestDeskUI.OnEnable gqCount={QuestManager.Instance.genericQuests.Count}");
        
        // OnDisable despawns rows but does not empty these collections, so they are emptied here
        // before the rebuild.
        foreach (var listElement in _questListElements.Values)
        {
            PlayerUI.Instance.DespawnListElement(listElement);
        }

        _questListElements.Clear();
        
        foreach (var listElement in _taskListElements)
        {
            PlayerUI.Instance.DespawnListElement(listElement);
        }

        _taskListElements.Clear();

        // Resetting before the rebuild keeps the follow button hidden when no quest ends up
        // selected.
        selectedQuestId = 0;
        FollowButtonVisibilityUpd();

        // genericQuests may still hold only quests that are already active. In that case UpdQuests
        // lists none, selects 0 and turns the spiders on itself.
        if (QuestManager.Instance.genericQuests.Count > 0)
        {
            UpdQuests();
            // UpdQuests has just set selectedQuestId to the first listed quest, or to 0.
            UpdTasks(selectedQuestId);
            FollowButtonVisibilityUpd();
        }
        else
        {
            // UpdQuests is skipped here, so the spiders are switched on directly.
            foreach (var spider in spiderElements)
            {
                spider.SetActive(true);
            }
        }
        
        SoundManager.Instance.Play(SoundEvent.QuestBoardOpen);
    }

    
    private void OnDisable()
    {
        if (_debugLog) Debug.Log("QuestDeskUI.OnDisable");
        
        foreach (var listElement in _questListElements.Values)
        {
            PlayerUI.Instance.DespawnListElement(listElement);
        }
        foreach (var listElement in _taskListElements)
        {
            PlayerUI.Instance.DespawnListElement(listElement);
        }
        
        SoundManager.Instance.Play(SoundEvent.QuestBoardClose);
    }


    private void Update()
    {
        if (PlayerInput.Instance.isGamepadActive)
        {
            GamepadUpd();
        }
    }


    /// <summary>
    /// Down wraps from the last row to the first and up from the first to the last. For example,
    /// with 3 rows, down from index 2 gives 3, which wraps to 0. If the list shrank from 6 rows to
    /// 2 while the index was 5, up gives 4, which is out of range and becomes 1.
    /// </summary>
    public void GamepadUpd()
    {
        if (_selectables.Count > 0)
        {
            var lastIndex = _selectedIndex;

            // down
            if (PlayerInput.Instance.GetDpadDownDown() || PlayerInput.Instance.GetLSDownDown())
            {
                _selectedIndex++;
                if (_selectedIndex >= _selectables.Count)
                {
                    _selectedIndex = 0;
                }
            }
            // up
            else if (PlayerInput.Instance.GetDpadUpDown() || PlayerInput.Instance.GetLSUpDown())
            {
                _selectedIndex--;
                if (_selectedIndex < 0 || _selectedIndex >= _selectables.Count)
                {
                    _selectedIndex = _selectables.Count - 1;
                }
            }

            // Select is called only on a change, so focus set by mouse or by UpdQuests is not
            // overridden every frame.
            if (lastIndex != _selectedIndex)
            {
                _selectables[_selectedIndex].Select();
            }
        }

        // accept
        if (selectedQuestId > 0 && Input.GetButtonDown("A"))
        {
            Follow();
        }
    }


    /// <summary>
    /// Rebuilds the quest rows and _selectables from QuestManager and reselects the first listed
    /// quest. Any earlier selection is lost on each call.
    /// </summary>
    private void UpdQuests()
    {
        // destroy children
        foreach (var listElement in _questListElements.Values)
        {
            PlayerUI.Instance.DespawnListElement(listElement);
        }
        _questListElements.Clear();
        _selectables.Clear();
        
        if (QuestManager.Instance.genericQuests.Count == 0)
        {
            selectedQuestId = 0;
            return;
        }

        var firstQuestId = (ushort)0;
        
        if (_debugLog) Debug.Log($"QuestDeskUI.UpdQuests genericQuests.Count={QuestManager.Instance.genericQuests.Count}");
        
        foreach (var pair in QuestManager.Instance.genericQuests)
        {
            // if generic quest is not active
            if (!QuestManager.Instance.activeQuests.Contains(pair.Key))
            {
                var questId = pair.Key;
                var data = pair.Value;

                // spawn
                var listElement = PlayerUI.Instance.SpawnListElement(questListView.transform);
                var localized = new LocalizedString("Quests", data.title);
                listElement.Set(data.icon, localized.GetLocalizedString(), "", true);
                // The row passes questId back to OnQuestClick when it is selected.
                listElement.SetSelectCallback(OnQuestClick, questId);

                _questListElements.Add(questId, listElement);
                _selectables.Add(listElement.selectable);
                
                // 0 means "no quest" in this class, so a quest with id 0 could never become the
                // first selection.
                if (firstQuestId == 0)
                {
                    firstQuestId = questId;
                }
                
                if (_debugLog) Debug.Log($"- questId={questId}, _questListElements={_questListElements.Count}", listElement);
            }
        }

        // spider
        foreach (var spider in spiderElements)
        {
            // The spiders are shown only when every generic quest was filtered out as active.
            spider.SetActive(_questListElements.Count <= 0);
        }
        
        selectedQuestId = firstQuestId;

        // Gives the first row UI focus so the gamepad and keyboard start from it.
        if (selectedQuestId > 0 && _questListElements.ContainsKey(selectedQuestId))
        {
            var gameObject1 = _questListElements[selectedQuestId].gameObject;
            EventSystem.current.SetSelectedGameObject(gameObject1);
        }
    }


    /// <summary>
    /// Clears the task rows and the description. It stops there for id 0, leaving the reward text
    /// and panel as they were.
    /// </summary>
    private void UpdTasks(ushort questId)
    {
        // destroy children
        foreach (var listElement in _taskListElements)
        {
            PlayerUI.Instance.DespawnListElement(listElement);
        }
        _taskListElements.Clear();
        questDescription.text = "";

        if (questId == 0)
        {
            return;
        }

        if (_debugLog) Debug.Log($"QuestDeskUI.UpdTasks questId={questId}");
        
        // quest
        var quest = QuestManager.Instance.GetQuestData(questId);
        
        // task values
        var taskValuesDict = new Dictionary<byte, int>();
        // Each entry in questTaskValues packs questId*10 + taskIndex in x and the progress in y.
        // For example, quest 12 task 3 is 123. Two entries with the same x would make Add throw.
        foreach (var qtv in QuestManager.Instance.questTaskValues)
        {
            for (byte i = 0; i < quest.tasks.Length; i++)
            {
                var qtvId = (questId * 10) + i;
                
                if (qtv.x == qtvId)
                {
                    taskValuesDict.Add(i, qtv.y);
                }
            }
        }
        
        // spawn
        for (byte i = 0; i < quest.tasks.Length; i++)
        {
            var questTask = quest.tasks[i];
            var listElement = PlayerUI.Instance.SpawnListElement(taskListView.transform);
            listElement.RemoveSelectCallback();

            string value = "";

            if (!questTask.hideValue)
            {
                // Shows progress against the target, for example "2/5". A task with no entry shows
                // "0/5".
                value = taskValuesDict.ContainsKey(i) ? $"{taskValuesDict[i]}/{questTask.condition.value}" : $"0/{questTask.condition.value}";
            }

            var taskName = questTask.name;
            // Quest ids of 1000 and above take task names from the "ItemData" table. Lower ids use
            // "Quests".
            if (questId >= 1000)
            {
                taskName = new LocalizedString("ItemData", questTask.name).GetLocalizedString();
            }
            else
            {
                taskName = new LocalizedString("Quests", questTask.name).GetLocalizedString();
            }
            
            listElement.Set(questTask.icon, taskName, value, true);
            
            _taskListElements.Add(listElement);
            
            if (_debugLog) Debug.Log($"- questId={questId}, task={i}, _taskListElements={_taskListElements.Count}", listElement);
        }
        
        // quest text
        var localized1 = new LocalizedString("Quests", quest.description);
        questDescription.text = localized1.GetLocalizedString();
        
        // reward
        var localized2 = new LocalizedString("UI", "GenericQuestReward");
        // The money reward is passed as the format argument of the "GenericQuestReward" string.
        localized2.Arguments = new object[] {quest.moneyReward};
        rewardText.text = localized2.GetLocalizedString();
        _rewardPanel.SetActive(quest.moneyReward > 0);
    }


    /// <summary>
    /// Reselecting the current quest does nothing. A new one moves _selectedIndex to its row so
    /// gamepad navigation continues from the clicked row, or to 0 if the id has no row.
    /// </summary>
    private void OnQuestClick(ushort questId)
    {
        if (selectedQuestId == questId)
        {
            return;
        }
        
        selectedQuestId = questId;
        _selectedIndex = _questListElements.ContainsKey(questId) ? _selectables.IndexOf(_questListElements[questId].selectable) : 0;
        UpdTasks(questId);
        FollowButtonVisibilityUpd();
    }


    /// <summary>
    /// The take sound plays even when no quest is selected and no RPC is sent.
    /// </summary>
    public void Follow()
    {
        if (_debugLog) Debug.Log("QuestDeskUI.Follow");
        
        if (selectedQuestId > 0)
        {
            QuestManager.Instance.TakeGenericQuestServerRpc(selectedQuestId);
        }
        
        SoundManager.Instance.Play(SoundEvent.QuestBoardTake);
    }
    
    
    private void OnGenericQuestExpired(ushort questId)
    {
        // A hidden board ignores the event, because OnEnable rebuilds everything on the next
        // opening.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        
        UpdQuests();
        UpdTasks(selectedQuestId);
    }


    private void OnQuestStart(ushort questId)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Only quest ids of 1000 or more trigger a rebuild. The rebuild drops quests that are now
        // in activeQuests from the list.
        if (questId < 1000)
        {
            return;
        }
        
        UpdQuests();
        UpdTasks(selectedQuestId);
        FollowButtonVisibilityUpd();
        // Needed because UpdTasks(0) returns before touching the reward panel.
        _rewardPanel.SetActive(selectedQuestId > 0);
    }


    private void FollowButtonVisibilityUpd()
    {
        // button visibility
        bool gamepad = PlayerInput.Instance.isGamepadActive;
        // Mouse/keyboard mode shows the button and gamepad mode shows the hint. Both are hidden
        // while selectedQuestId is 0.
        followButton.gameObject.SetActive(!gamepad && selectedQuestId > 0);
        _gpHint.SetActive(gamepad && selectedQuestId > 0);
    }
}
