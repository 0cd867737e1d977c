/*
 * Shows the player's active quests as a list and, for the selected quest, its visible tasks,
 * description and money reward, with a control to make that quest the followed one. The list is
 * rebuilt from QuestManager each time the panel is enabled and whenever QuestManager raises a
 * quest change while the panel is active. questOrderLastSeen records each quest's task order when
 * the panel closes, so quests whose order has moved since then are flagged as new. Gamepad users
 * move through _selectables with the d-pad or left stick and follow with the A button; mouse users
 * get followButton.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;
using System;

public class QuestUI : MonoBehaviour
{
    /// <summary>
    /// Set once in Awake: true when the DebugLog settings allow logging for this panel and
    /// logNothing is off.
    /// </summary>
    bool _debugLog;

    /// <summary>
    /// Parents that the quest rows and the task rows are spawned under.
    /// </summary>
    [SerializeField] Transform questListView, taskListView;

    // QUEST INFO 
    ushort selectedQuestId = 0;

    /// <summary>
    /// Quest rows keyed by quest id, so the follow marker and selection can be found again by id.
    /// </summary>
    Dictionary<ushort, ListElement> _questListElements;
    List<ListElement> _taskListElements;
    // FOLLOW 
    [SerializeField] Button followButton;
    TextMeshProUGUI _followButtonText;
    [SerializeField] TextMeshProUGUI questDescription, rewardText;
    GameObject _rewardPanel;
    /// <summary>
    /// Quest id that currently shows the follow marker, so Follow can clear it before marking
    /// another.
    /// </summary>
    ushort _currentFollow = 0;
    /// <summary>
    /// Hint shown in place of followButton when a gamepad is active.
    /// </summary>
    [SerializeField] GameObject _gpHint;

    // DPAD CONTROLS
    [SerializeField] List<Selectable> _selectables;
    /// <summary>
    /// Index into _selectables of the gamepad-highlighted row; it wraps at both ends.
    /// </summary>
    private int _selectedIndex;

    #region BASE

    void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.questUI);
        if (_debugLog) Debug.Log("QuestUI.Awake");
        _questListElements = new Dictionary<ushort, ListElement>();
        _taskListElements = new List<ListElement>();
        _selectables = new List<Selectable>();

        followButton.onClick.AddListener(Follow);
        _followButtonText = followButton.GetComponentInChildren<TextMeshProUGUI>();
        LocalizedString locString = new LocalizedString("UI", "QuestFollow");
        _followButtonText.text = locString.GetLocalizedString();
        // The reward panel is taken to be the parent of rewardText, so showing or hiding it also
        // hides the text.
        _rewardPanel = rewardText.transform.parent.gameObject;
    }

    void Start()
    {
        if (_debugLog) Debug.Log("QuestUI.Start");
        QuestManager.Instance.onQuestsChange += OnQuestsChange;
        QuestManager.Instance.onTasksChange += OnTasksChange;
        QuestManager.Instance.onQuestComplete += OnQuestComplete;
    }

    void OnDestroy()
    {
        QuestManager.Instance.onQuestsChange -= OnQuestsChange;
        QuestManager.Instance.onTasksChange -= OnTasksChange;
        QuestManager.Instance.onQuestComplete -= OnQuestComplete;
    }

    /// <summary>
    /// Quest id to task order as of the last close. A quest with no entry, or whose current order
    /// differs, is shown as new; e.g. quest 5 stored at order 2 and now at order 3 gets the new
    /// marker.
    /// </summary>
    public Dictionary<ushort, byte> questOrderLastSeen = new Dictionary<ushort, byte>();

    void OnEnable()
    {
        if (_debugLog) Debug.Log("QuestUI.OnEnable");
        foreach (var item in _questListElements.Values) PlayerUI.Instance.DespawnListElement(item);
        _questListElements.Clear();
        foreach (var item in _taskListElements) PlayerUI.Instance.DespawnListElement(item);
        _taskListElements.Clear();

        // On the first opening there is nothing stored, so the current orders are recorded up
        // front; otherwise every active quest would be marked new.
        if (questOrderLastSeen.Count == 0)
        {
            foreach (var questId in QuestManager.Instance.activeQuests)
            {
                var order = QuestManager.Instance.GetQuestTaskOrder(questId);
                if (!questOrderLastSeen.ContainsKey(questId)) questOrderLastSeen.Add(questId, order);
                else questOrderLastSeen[questId] = order;
            }
        }
        selectedQuestId = 0;
        // UpdQuests selects the first quest, so the check below then fills the task panel for it;
        // with no quests the description and reward are blanked instead.
        if (QuestManager.Instance.activeQuests.Count > 0) UpdQuests();
        else
        {
            questDescription.text = "";
            _rewardPanel.SetActive(false);
        }
        if (selectedQuestId > 0 && QuestManager.Instance.activeQuests.Contains(selectedQuestId)) UpdTasks(selectedQuestId);
        _currentFollow = QuestManager.Instance.currentQuestId;
        FollowButtonVisibilityUpd();
        // Opening the panel counts as seeing the new quests, so PlayerUI's new-info flags are
        // cleared.
        PlayerUI.Instance.hasNewQuests = false;
        PlayerUI.Instance.RecheckNewInfo();
        PlayerUI.Instance.InfoUI.newSignQuests.SetActive(false);
    }

    void OnDisable()
    {
        if (_debugLog) Debug.Log("QuestUI.OnDisable");
        foreach (var item in _questListElements.Values) PlayerUI.Instance.DespawnListElement(item);
        foreach (var item in _taskListElements) PlayerUI.Instance.DespawnListElement(item);

        // Stores each active quest's order at close time; the next UpdQuests compares against
        // these values for the new markers.
        foreach (var questId in QuestManager.Instance.activeQuests)
        {
            var order = QuestManager.Instance.GetQuestTaskOrder(questId);
            if (!questOrderLastSeen.ContainsKey(questId)) questOrderLastSeen.Add(questId, order);
            else questOrderLastSeen[questId] = order;
        }
    }

    void Update()
    {
        if (PlayerInput.Instance.isGamepadActive) GamepadUpd();
    }

    public void GamepadUpd()
    {
        if (PlayerInput.Instance.isGamepadActive)
        {
            if (_selectables.Count > 0)
            {
                int prvSelected = _selectedIndex;

                if (PlayerInput.Instance.GetDpadDownDown() || PlayerInput.Instance.GetLSDownDown())
                {
                    _selectedIndex++;
                    if (_selectedIndex >= _selectables.Count) _selectedIndex = 0;
                }
                else if (PlayerInput.Instance.GetDpadUpDown() || PlayerInput.Instance.GetLSUpDown())
                {
                    _selectedIndex--;
                    if (_selectedIndex < 0) _selectedIndex = _selectables.Count - 1;
                }
                if (prvSelected != _selectedIndex) _selectables[_selectedIndex].Select();
            }
        }
        // This check does not require isGamepadActive, so it runs whenever this method is called
        // and a quest is selected.
        if (selectedQuestId > 0 && Input.GetButtonDown("A")) Follow();
    }
    #endregion

    #region LOGIC 

    private void UpdQuests()
    {
        foreach (var item in _questListElements.Values) PlayerUI.Instance.DespawnListElement(item);
        _questListElements.Clear();
        _selectables.Clear();
        _selectedIndex = 0;
        selectedQuestId = 0;
        if (QuestManager.Instance.activeQuests.Count == 0) return;
        if (_debugLog) Debug.Log($"QuestUI.UpdQuests activeQuests.Count={QuestManager.Instance.activeQuests.Count}");
        ushort firstSelectedId = 0;
        foreach (var questId in QuestManager.Instance.activeQuests)
        {
            var questData = QuestManager.Instance.GetQuestData(questId);
            byte questOrder = QuestManager.Instance.GetQuestTaskOrder(questId);

            var ale = PlayerUI.Instance.SpawnListElement(questListView.transform);
            LocalizedString ls = new LocalizedString("Quests", questData.title);
            string localized = ls.GetLocalizedString();
            // An empty localization result falls back to the raw title key.
            if (localized == "") localized = questData.title;
            ale.Set(questData.icon, localized, "", true);
            ale.SetSelectCallback(OnQuestClick, questId);
            ale.SetFollow(questId == QuestManager.Instance.currentQuestId);
            ale.SetNew(!questOrderLastSeen.ContainsKey(questId) ||
                (questOrderLastSeen.ContainsKey(questId) && questOrderLastSeen[questId] != questOrder));
            // Only quests with a positive expireTime get a countdown on their row.
            if (questData.expireTime > 0) ale.SetAutoTimer(QuestManager.Instance.GetQuestTimer(questId), questData.expireTime);
            _questListElements.Add(questId, ale);
            _selectables.Add(ale.selectable);
            if (firstSelectedId == 0) firstSelectedId = questId;
            if (_debugLog) Debug.Log($"- questId={questId}, questData.expireTime={questData.expireTime}", ale);
        }
        if (firstSelectedId > 0 && _questListElements.ContainsKey(firstSelectedId))
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(_questListElements[firstSelectedId].gameObject);
            selectedQuestId = firstSelectedId;
        }
    }

    private void UpdTasks(ushort questId)
    {
        foreach (var item in _taskListElements) PlayerUI.Instance.DespawnListElement(item);
        _taskListElements.Clear();
        questDescription.text = "";
        if (questId == 0) return;
        if (_debugLog) Debug.Log($"QuestUI.UpdTasks questId={questId}");
        QuestData questData = QuestManager.Instance.GetQuestData(questId);
        ushort questOrder = QuestManager.Instance.GetQuestTaskOrder(questId);

        for (byte i = 0; i < questData.tasks.Length; i++)
        {
            QuestTask task = questData.tasks[i];
            // Stops at the first task whose order is above the quest's current order; e.g. at
            // order 1 with task orders 0, 1, 2 only the first two are listed. Tasks after that
            // point are not listed even if their order is lower.
            if (task.order > questOrder) break;
            int taskValue = QuestManager.Instance.GetQuestTaskValue(questId, i);

            var ale = PlayerUI.Instance.SpawnListElement(taskListView.transform);
            ale.RemoveSelectCallback();
            string localized = task.name;
            // Quest ids of 1000 and above look up task names in the ItemData table rather than
            // Quests.
            if (questId >= 1000) localized = new LocalizedString("ItemData", task.name).GetLocalizedString();
            else localized = new LocalizedString("Quests", task.name).GetLocalizedString();
            if (localized == "") localized = task.name;
            string valueStr = "";
            if (!task.condition.isCounter)
            {
                // A non-counter task counts as done only when its value equals the condition value
                // exactly.
                bool isDone = taskValue == task.condition.value;
                ale.Set(task.icon, localized, isDone);
            }
            else
            {
                // Counters show progress such as "3/5"; showConditionValueOnly shows just "5", and
                // hideValue shows nothing.
                if (!task.hideValue) valueStr = task.showConditionValueOnly ? task.condition.value.ToString() : $"{taskValue}/{task.condition.value}";
                ale.Set(task.icon, localized, valueStr, true);
            }
            _taskListElements.Add(ale);
            if (_debugLog) Debug.Log($"- questId={questId}, task={i}, _taskListElements={_taskListElements.Count}", ale);
        }

        LocalizedString locString = new LocalizedString("Quests", questData.description);
        string localizedDesc = locString.GetLocalizedString();
        if (localizedDesc == "") localizedDesc = questData.description;
        questDescription.text = localizedDesc;


        LocalizedString locStringR = new LocalizedString("UI", "GenericQuestReward");
        locStringR.Arguments = new object[] { questData.moneyReward };
        rewardText.text = locStringR.GetLocalizedString();
        // The reward text is always set, but its panel is shown only when moneyReward is above
        // zero.
        _rewardPanel.SetActive(questData.moneyReward > 0);
    }

    void OnQuestClick(ushort questId)
    {
        if (selectedQuestId == questId) return;
        selectedQuestId = questId;
        _selectedIndex = _questListElements.ContainsKey(questId) ? _selectables.IndexOf(_questListElements[questId].selectable) : 0;
        UpdTasks(questId);
        FollowButtonVisibilityUpd();
    }

    public void Follow()
    {
        if (selectedQuestId > 0)
        {
            QuestManager.Instance.SetCurrentQuest(selectedQuestId, false);

            if (_currentFollow > 0 && _questListElements.ContainsKey(_currentFollow)) _questListElements[_currentFollow].SetFollow(false);
            if (_questListElements.ContainsKey(selectedQuestId))
            {
                _questListElements[selectedQuestId].SetFollow(true);
                _currentFollow = selectedQuestId;
            }
        }
        FollowButtonVisibilityUpd();
        SoundManager.Instance.Play(SoundEvent.UIButton);
    }

    #endregion

    #region EVENTS 

    void OnQuestsChange(ushort questId)
    {
        // Ignored while hidden, because OnEnable rebuilds everything from QuestManager anyway.
        if (!gameObject.activeInHierarchy) return;
        if (_debugLog) Debug.Log("QuestUI.OnQuestsChange");
        UpdQuests();
        // UpdQuests resets selectedQuestId to the first quest, so the task panel and follow button
        // are refreshed for that new selection.
        UpdTasks(selectedQuestId);
        FollowButtonVisibilityUpd();
    }

    void OnTasksChange()
    {
        if (!gameObject.activeInHierarchy) return;
        if (_debugLog) Debug.Log("QuestUI.OnTasksChange");
        // Only refreshes when the selected quest is still active, so a removed quest's tasks are
        // not rebuilt.
        if (selectedQuestId > 0 && QuestManager.Instance.activeQuests.Contains(selectedQuestId)) UpdTasks(selectedQuestId);
    }

    void OnQuestComplete(ushort questId)
    {
        if (_debugLog) Debug.Log($"QuestUI.OnQuestComplete {questId}");
        if (selectedQuestId == questId)
        {
            selectedQuestId = 0;
            UpdTasks(0);
        }
    }

    public void OnQuestExpire(ushort questId)
    {
    }

    #endregion

    void FollowButtonVisibilityUpd()
    {
        bool isGP = PlayerInput.Instance.isGamepadActive;
        bool isFollow = selectedQuestId == QuestManager.Instance.currentQuestId;
        followButton.gameObject.SetActive(!isGP && !isFollow);
        _gpHint.SetActive(isGP && !isFollow);   
    }
}
