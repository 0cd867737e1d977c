/*
 * Drives one row of the food menu, showing a recipe's icon, localized name, money reward and an xp
 * label coloured by variety percent, plus a toggle that puts the recipe on or off the menu.
 * SetItem must run before the row is used, because it fills the row, sets the toggle and records
 * the owning FoodMenuUI. Toggle changes from mouse clicks arrive through OnToggle, and a gamepad A
 * press arrives through Update. Both forward the request to RecipeManager.SetMenuFood. Selection
 * events drive a highlight object and tell FoodMenuUI which recipe is focused.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization;

public class RecipeMenuElement : MonoBehaviour, ISelectHandler, IDeselectHandler {
    private bool _debugLog;

    [SerializeField] private Image _icon;
    [SerializeField] private TextMeshProUGUI _name;
    [SerializeField] private TextMeshProUGUI _reward;
    [SerializeField] private TextMeshProUGUI _variety;

    [SerializeField] private Toggle toggle;
    
    /// <summary>
    /// Last toggle state this row accepted. OnToggle compares against it to tell a user click from
    /// a change the code made itself.
    /// </summary>
    private bool toggleValue;
    private RecipeData _recipeData;
    private ItemData _itemData;
    
    /// <summary>
    /// True only between SetItem and the next OnDisable. While false, OnToggle reverts clicks and
    /// Update ignores the A button.
    /// </summary>
    private bool isSet;

    [SerializeField] private GameObject selectedGO;
    public bool selected;

    public Selectable selectable;

    private FoodMenuUI _foodMenuUI;
    
    void Awake() {
        // Logging is on only when the global switch does not silence everything and either all
        // logging or this element's own flag is enabled.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.recipeMenuElementUI);
        // The listener is added once here, so every later write to toggle.isOn, including the ones
        // in SetItem and SetToggle, also runs OnToggle.
        toggle.onValueChanged.AddListener(OnToggle);
        
        selectable = GetComponent<Selectable>();
    }
    
    /// <summary>
    /// Clearing isSet makes a hidden or recycled row inert until SetItem fills it again. Dropping
    /// the highlight keeps a stale selection from showing when the row returns.
    /// </summary>
    private void OnDisable() {
        isSet = false;
        SetSelected(false);
    }

    public void Update() {
        // Gamepad confirm asks RecipeManager to flip the recipe to the opposite of the toggle's
        // current state. The toggle widget itself is not changed here.
        if (isSet && selected && PlayerInput.Instance.isGamepadActive && Input.GetButtonDown("A")) 
        {
            RecipeManager.Instance.SetMenuFood(_recipeData.id, !toggle.isOn);
        }
    }
    
    public void SetItem(RecipeData recipeData, ItemData itemData, bool isOn, bool isLocked, FoodMenuUI fm, int exp) {
        if(_debugLog) Debug.Log($"RecipeMenuElement.SetItem {recipeData.id}({recipeData.name}), isOn={isOn}");
        _recipeData = recipeData;
        _itemData = itemData;
        _icon.sprite = itemData.icon;

        _name.text = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.name);
        _reward.text = _recipeData.moneyReward.ToString();
        
        // Only the colour follows the variety percent: 30 or less gives red, above 30 up to 70
        // gives yellow, and above 70 stays white. For example, 50 gives yellow. The label shows
        // the exp argument instead.
        float r = RecipeManager.Instance.GetItemVarietyPercent(itemData.id);
        
        _variety.text = $"{exp} xp";
        _variety.color = Color.white;
        if (r <= 30) {
            _variety.color = Color.red;
        } else if (r <= 70) {
            _variety.color = Color.yellow;
        }

        // toggleValue is written before toggle.isOn, so the onValueChanged callback sees equal
        // values and returns without calling RecipeManager.
        toggleValue = isOn;
        if(_debugLog) Debug.Log($"{_recipeData.id}- isOn={isOn}, toggle.isOn={toggle.isOn}, toggleValue={toggleValue}");
        toggle.isOn = toggleValue;
        toggle.interactable = !isLocked;

        isSet = true;

        _foodMenuUI = fm;
    }

    public void SetToggle(bool isOn) {
        toggleValue = isOn;
        toggle.isOn = toggleValue;
    }
    
    public void UpdateVarietyText(int variety) {
        // Replaces the xp text with a localized variety string. Here only 30 or less turns red,
        // with no yellow band.
        LocalizedString s = new LocalizedString("UI", "RecipeMenuElementVariety");
        s.Arguments = new object[] { variety.ToString() };
        _variety.text = s.GetLocalizedString();
        
        _variety.color = variety <= 30 ? Color.red : Color.white;
    }
    
    private void OnToggle(bool isOn) {
        bool canClick = PlayerUI.Instance.CanClick();
        if(_debugLog) Debug.Log($"RecipeMenuElement.OnToggle {_recipeData.id}({_recipeData.name}), isOn={isOn}, canClick={canClick}, toggleValue={toggleValue}");
        // Equal values mean the change came from this class (SetItem, SetToggle or the revert
        // below), so nothing is forwarded.
        if (isOn == toggleValue) { return; }
        if(_debugLog) Debug.Log($"{_recipeData.id}- NO RETURN isOn={isOn}!=toggleValue={toggleValue}, isSet={isSet}, canClick={canClick}");
        if (isSet & canClick) {
            toggleValue = isOn;
            if(_debugLog) Debug.Log($"{_recipeData.id}- toggleValue={toggleValue}");
            RecipeManager.Instance.SetMenuFood(_recipeData.id, isOn);
        } else {
            // Rejected click: puts the toggle back, which re-enters OnToggle with equal values and
            // stops at the early return.
            toggle.isOn = toggleValue;
        }
        // The check sound plays for accepted and rejected changes alike, but only while the row is
        // active in the hierarchy.
        if(gameObject.activeInHierarchy) SoundManager.Instance.Play(SoundEvent.UICheck);
    }

    public void SetSelected(bool s) {
        // Ignoring repeated values avoids redundant SetActive calls from overlapping select,
        // deselect and disable events.
        if (s == selected) return;
        selected = s;
        selectedGO.SetActive(selected);
    }

    public void OnSelect(BaseEventData eventData) {
        SetSelected(true);
        // Relies on SetItem having stored _foodMenuUI and _recipeData before the row can be
        // selected.
        _foodMenuUI.OnElementSelect(_recipeData.id);
    }

    public void OnDeselect(BaseEventData eventData) {
        SetSelected(false);
    }
}
