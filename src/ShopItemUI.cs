/*
 * Renders one shop entry and handles buying it. SetItemData works out whether the item is locked
 * by player level or by quest state, fills the visuals through Set, and enables the buy button
 * through Upd. It also decides whether a quest-hint arrow should point at the item. Buying goes to
 * ItemManager.Buy from the button, or from the gamepad A button while the entry is selected. Hover
 * forwards the item to PlayerUI for a tooltip and hides the "new" badge.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Serialization;
using System.Linq;

public class ShopItemUI : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler {
    [SerializeField] private Image backImage;
    [SerializeField] private Image icon;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI amount;
    [SerializeField] private TextMeshProUGUI price;
    [SerializeField] private Button buttonBuy;
    private ItemData _itemData;
    [SerializeField] private GameObject buyButtonGroup;
    [SerializeField] private GameObject lockGroup;
    [SerializeField] private TextMeshProUGUI lockLevel;
    /// <summary>
    /// Stored by SetItemData so that OnEnable can skip the quest-arrow check for locked entries.
    /// </summary>
    private bool _isLocked;

    [SerializeField] private GameObject selectedGO;
    public bool selected;

    public Selectable selectable;
    
    [SerializeField] private GameObject newSign;
    
    private RectTransform _rectTransform;
    [SerializeField] private Image _questTaskArrow;
    
    void Awake() {
        buttonBuy.onClick.AddListener(OnBuy);
        _rectTransform = GetComponent<RectTransform>();
        selectable = GetComponent<Selectable>();
    }

    private void OnEnable() {
        // Pooled entries get re-enabled. The null check skips entries that have never been given
        // data.
        if (!_isLocked && _itemData != null) CheckQuestTask();
    }

    private void OnDisable() {
        SetSelected(false);
    }

    public void Update() {
        if (selected && PlayerInput.Instance.isGamepadActive && Input.GetButtonDown("A"))
        {
            // Gamepad confirm calls OnBuy directly rather than going through the button.
            OnBuy();
        }
    }

    public void SetItemData(ItemData itemData, bool isNew = false) {
        _itemData = itemData;
        
        // Stack items are sold as a full stack, so both the amount label and the purchase refer to
        // maxStack units unless buyByOne is set.
        ushort amount = _itemData.buyByOne ? (ushort)1 : _itemData.maxStack;
        
        ushort priceToShow = itemData.GetItemPrice();
        
        // Level-locked when a level requirement exists and the current level is below it. For
        // example, a requirement of 5 locks the item at level 3 and unlocks it at level 5.
        bool hasMinLevel = itemData.levelDependant > 0 && GameStatus.Instance.level.Value < itemData.levelDependant;
        // Quest-locked when the required quest is neither completed nor active, so accepting the
        // quest is enough to unlock the item.
        bool hasQuestDependency = itemData.questDependant > 0 && 
                                  (!QuestManager.Instance.completedQuests.Contains(itemData.questDependant) && 
                                   !QuestManager.Instance.activeQuests.Contains(itemData.questDependant));
        
        _isLocked = hasMinLevel || hasQuestDependency;
        backImage.color = _isLocked ? Color.gray : Color.white;

        string itemName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.name);
        // A quest lock passes level 0, which hides the level number in Set, so only the lock group
        // shows.
        Set(itemData.icon, itemName, priceToShow, amount, _isLocked,(byte)(hasQuestDependency ? 0 : itemData.levelDependant), isNew);
        
        // Set button interactable
        Upd(_isLocked);
        
        if (!_isLocked) CheckQuestTask();
    }
    
    public void Set(Sprite sprite, string name, uint price, ushort amount, bool locked = false, byte lockLevel = 0, bool isNew = false) {
        icon.sprite = sprite;
        title.text = name;
        this.price.text = price.ToString();
        this.amount.text = amount.ToString();
        // The count is shown only for multi-unit purchases, which hides it for buyByOne items.
        this.amount.gameObject.SetActive(amount > 1);

        if (locked)
        {
            // Displays the stored requirement plus one. For example, levelDependant 5 shows "6",
            // and a level of 0 is hidden.
            this.lockLevel.text = (lockLevel+1).ToString();
            this.lockLevel.gameObject.SetActive(lockLevel > 0);
        }

        lockGroup.SetActive(locked);
        buyButtonGroup.SetActive(!locked);

        newSign.SetActive(isNew);
    } 
    
    public void SetSelected(bool s) {
        if (s == selected) return;
        selected = s;
        selectedGO.SetActive(selected);
    }

    public void Upd(bool locked = false) {
        // Enabled only when the entry is unlocked and money is at least the price. The ShopUI
        // money handler calls this on every balance change.
        buttonBuy.interactable = !locked && !(GameStatus.Instance.money.Value < _itemData.GetItemPrice());
    }

    private void OnBuy() {
        ItemManager.Instance.Buy(_itemData.id);
        // A purchase hides the quest arrow right away, without waiting for the quest system to
        // re-check.
        if(_questTaskArrow.gameObject.activeSelf) _questTaskArrow.gameObject.SetActive(false);
    }

    public void OnSelect(BaseEventData eventData) {
        SetSelected(true);
    }

    public void OnDeselect(BaseEventData eventData) {
        SetSelected(false);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        // Sends the entry's world position so PlayerUI can place its tooltip next to it. Hovering
        // also dismisses the "new" badge for this session.
        PlayerUI.Instance.OnItemMouseOver(_itemData, _rectTransform.position);
        newSign.SetActive(false);
    }

    public void OnPointerExit(PointerEventData eventData) {
        PlayerUI.Instance.OnItemMouseOut();
    }
    
    private void CheckQuestTask()
    {
        // Once quest 8 is in the completed set, the arrow stays hidden for every item.
        if (QuestManager.Instance.completedQuests.Contains(8))
        {
            _questTaskArrow.gameObject.SetActive(false);
            return;
        }
        foreach (var id in QuestManager.Instance.activeQuests)
        {
            if (QuestManager.Instance.GetQuestData(id, out var questData))
            {
                // Only tasks in the quest's current order step count. Earlier or later steps are
                // skipped, as are tasks already done.
                var order = QuestManager.Instance.GetQuestTaskOrder(id);
                for (byte i = 0; i < questData.tasks.Length; i++)
                {
                    var task = questData.tasks[i];
                    if (QuestManager.Instance.IsQuestTaskDone(id, i) || task.order != order) continue;
                    // The first matching ItemBuy task for this item id shows the arrow and ends
                    // the search. If no active quest matches, the arrow is hidden below.
                    if (task.condition.gameEvent == GameEvent.ItemBuy && task.condition.objectType == _itemData.id)
                    {
                        _questTaskArrow.gameObject.SetActive(true);
                        return;
                    }
                }
            }
        }
        _questTaskArrow.gameObject.SetActive(false);
    }
}
