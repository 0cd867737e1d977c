/*
 * Shows a tabbed recipe browser: each tab lists the recipes of one recipe type, open ones first
 * and locked ones after, and the selected recipe's ingredients are shown as an indented tree.
 * SetState switches tabs, UpdRecipes rebuilds the recipe rows through SortItems, and UpdItems
 * fills the ingredient tree from a pool of IngredientListElement rows. recipesLastSeen holds ids
 * of open recipes already seen, so only newly opened ones get the new marker. Gamepad left/right
 * cycles tabs and up/down moves through the recipe rows.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System.Linq;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class RecipeAdvUI : MonoBehaviour
{
    bool _debugLog;

    [SerializeField] Transform recipeListView, itemListView;

    ushort selectedRecipeId = 0;
    Dictionary<ushort, ListElement> _recipeListElements;

    /// <summary>
    /// Index of the active tab; a recipe's type minus one must equal it for the recipe to be listed
    /// there.
    /// </summary>
    byte _state = 0;
    byte _prvState = 0;
    [SerializeField] Button[] stateButtons;
    TextMeshProUGUI[] stateButtonTexts;
    [SerializeField] Color buttonFontColor, buttonSelFontColor;

    [SerializeField] IngredientListElement rlePrefab;
    /// <summary>
    /// Ingredient rows are reused, never destroyed: inactive ones are free for GetRLE to hand out.
    /// </summary>
    List<IngredientListElement> _rlePool;

    EventSystem _eventSystem;

    /// <summary>
    /// Filled by SortItems for the current tab: open recipes here, not-yet-open ones in
    /// _lockedItems.
    /// </summary>
    List<RecipeData> _availableItems;
    List<RecipeData> _lockedItems;

    [SerializeField] GameObject _gpHint;
    [SerializeField] AutoScrollRect _autoScrollRect;

    // DPAD CONTROLS
    [SerializeField] List<Selectable> _selectables;
    private int _selectedIndex;

    /// <summary>
    /// Ids of open recipes the player has already seen; any open recipe not in it is marked new.
    /// </summary>
    public List<ushort> recipesLastSeen = new List<ushort>();

    #region BASE

    void Awake()
    {
        _debugLog = DebugLog.Instance.recipeUI;

        _recipeListElements = new Dictionary<ushort, ListElement>();
        _selectables = new List<Selectable>();
        stateButtonTexts = new TextMeshProUGUI[stateButtons.Length];
        for (byte i = 0; i < stateButtons.Length; i++)
        {
            stateButtonTexts[i] = stateButtons[i].GetComponentInChildren<TextMeshProUGUI>();
            // Copies the loop variable so each button's listener captures its own tab index.
            byte iCopy = i;
            stateButtons[i].onClick.AddListener(() => SetState(iCopy));
        }
        _rlePool = new List<IngredientListElement>();

        _eventSystem = EventSystem.current;
        
        _availableItems = new List<RecipeData>();
        _lockedItems = new List<RecipeData>();
    }

    void OnEnable()
    {
        if (_debugLog) Debug.Log("RecipeUI.OnEnable");

        // On the first opening every already open recipe is recorded, so nothing is marked new
        // that first time.
        if (recipesLastSeen.Count == 0)
        {
            foreach (var r in RecipeManager.Instance.recipeDataHub.recipeData)
            {
                if (r.showInRecipes && RecipeManager.Instance.IsRecipeOpen(r.id) && !recipesLastSeen.Contains(r.id)) recipesLastSeen.Add(r.id);
            }
        }
        // Always reopens on the first tab.
        SetState(0);

        PlayerUI.Instance.hasNewRecipes = false;
        PlayerUI.Instance.RecheckNewInfo();
        PlayerUI.Instance.InfoUI.newSignRecipes.SetActive(false);
        _gpHint.SetActive(PlayerInput.Instance.isGamepadActive);
        _autoScrollRect.enabled = PlayerInput.Instance.isGamepadActive;
    }

    void OnDisable()
    {
        if (_debugLog) Debug.Log("RecipeUI.OnDisable");
        // Returns the recipe rows to PlayerUI, then records every currently open recipe as seen,
        // so the new markers clear on the next opening.
        foreach (var rle in _recipeListElements) PlayerUI.Instance.DespawnListElement(rle.Value);

        foreach (var r in RecipeManager.Instance.recipeDataHub.recipeData)
        {
            if (r.showInRecipes && RecipeManager.Instance.IsRecipeOpen(r.id) && !recipesLastSeen.Contains(r.id)) recipesLastSeen.Add(r.id);
        }
    }

    void Update()
    {
        if (PlayerInput.Instance.isGamepadActive)
        {
            // Left/right cycles tabs with wrap-around; e.g. with 3 tabs, left from tab 0 goes to
            // tab 2.
            if (PlayerInput.Instance.GetDpadLeftDown() || PlayerInput.Instance.GetLSLeftDown())
            {
                int newIndex = _state;
                newIndex--;
                if (newIndex < 0) newIndex = stateButtons.Length - 1;
                SetState((byte)newIndex);
            }
            else if (PlayerInput.Instance.GetDpadRightDown() || PlayerInput.Instance.GetLSRightDown())
            {
                int newIndex = _state;
                newIndex++;
                if (newIndex >= stateButtons.Length) newIndex = 0;
                SetState((byte)newIndex);
            }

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
    }

    #endregion

    #region LOGIC

    private void SetState(byte s)
    {
        _prvState = _state;
        _state = s;

        stateButtonTexts[_prvState].color = buttonFontColor;
        stateButtons[_prvState].interactable = true;

        stateButtonTexts[_state].color = buttonSelFontColor;
        stateButtons[_state].interactable = false;

        UpdRecipes(s);
        _selectedIndex = 0;
        SoundManager.Instance.Play(SoundEvent.Page);
    }

    private void UpdRecipes(byte s = 0)
    {
        foreach (var rle in _recipeListElements) PlayerUI.Instance.DespawnListElement(rle.Value);
        _recipeListElements.Clear();
        selectedRecipeId = 0;
        _selectables.Clear();

        SortItems(s);

        foreach (var item in _availableItems)
        {
            var rle = PlayerUI.Instance.SpawnListElement(recipeListView);
            string itemName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", item.itemData.name);
            rle.Set(item.itemData.icon, itemName, "");
            rle.SetNew(!recipesLastSeen.Contains(item.id));
            rle.SetSelectCallback(OnRecipeClick, item.id);
            _recipeListElements.Add(item.id, rle);
            if (selectedRecipeId == 0) selectedRecipeId = item.id;
            _selectables.Add(rle.selectable);
        }

        foreach (var item in _lockedItems)
        {
            var rle = PlayerUI.Instance.SpawnListElement(recipeListView);
            string itemName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", item.itemData.name);
            // Locked rows show levelDependant plus one as their label; e.g. 4 is shown as "5", and
            // 0 shows no label.
            rle.Set(item.itemData.icon, itemName, item.levelDependant == 0 ? "" : (item.levelDependant + 1).ToString(), false);
            rle.SetSelectCallback(OnRecipeClick, item.id);
            _recipeListElements.Add(item.id, rle);
            if (selectedRecipeId == 0) selectedRecipeId = item.id;
            _selectables.Add(rle.selectable);
        }

        if (recipeListView.childCount > 0) _eventSystem.SetSelectedGameObject(recipeListView.GetChild(0).gameObject);
        
        UpdItems(selectedRecipeId);
    }

    private bool TryGetRecipeUnlockLevel(int recipeId, out int recipeUnlockLevel)
    {
		RecipeData recipeData = RecipeManager.Instance.GetRecipeDataById((ushort)recipeId);
		
		if (recipeData.levelDependant != 0)
		{
			recipeUnlockLevel = recipeData.levelDependant;

			return true;
		}
		recipeUnlockLevel = 0;

		return false;
    }

    private void UpdItems(ushort recipeId)
    {
        foreach (var rle in _rlePool) rle.gameObject.SetActive(false);
        if (recipeId == 0) return;
        AddRLERecursively(recipeId);
    }

    private void AddRLERecursively(ushort recipeId, byte level = 0)
    {
        var recipeData = RecipeManager.Instance.GetRecipeDataById(recipeId);
        foreach (var q in recipeData.ingredients)
        {
            ItemData pieceData = q.Key;
            var rle = GetRLE(itemListView.transform);
            string pieceName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", pieceData.name);
            rle.Set(pieceData.icon, pieceName, q.Value.ToString(), level);

            RecipeData rd;
            if (RecipeManager.Instance.GetRecipeDataByProductItemDataId(pieceData.id, out rd))
            {
                AddRLERecursively(rd.id, (byte)(level + 1));
            }
        }
    }

    void OnRecipeClick(ushort recipeId)
    {
        if (selectedRecipeId == recipeId) return;
        selectedRecipeId = recipeId;
        _selectedIndex = _recipeListElements.ContainsKey(recipeId) ? _selectables.IndexOf(_recipeListElements[recipeId].selectable) : 0;
        UpdItems(recipeId);
    }

    IngredientListElement GetRLE(Transform t)
    {
        for (int i = 0; i < _rlePool.Count; i++)
        {
            if (!_rlePool[i].gameObject.activeSelf)
            {
                _rlePool[i].gameObject.SetActive(true);
                return _rlePool[i];
            }
        }
        IngredientListElement rle = Instantiate(rlePrefab, t, false);
        _rlePool.Add(rle);
        return rle;
    }

    private void SortItems(byte s = 0)
    {
        _availableItems.Clear();
        _lockedItems.Clear();
        foreach (var r in RecipeManager.Instance.recipeDataHub.recipeData)
        {
            // Type is shifted down by one to match tab indexes, so type 1 lands in tab 0. Type 0
            // wraps to 255 in the byte cast.
            if ((byte)((byte)r.type - 1) == s && r.showInRecipes)
            {
                if (r.isAlchemicalRecipe && !RecipeManager.Instance.secretRecipes.Contains(r.id)) continue;
                if (RecipeManager.Instance.IsRecipeOpen(r.id)) _availableItems.Add(r);
                else _lockedItems.Add(r);
            }
        }

        // Locked recipes are sorted by unlock level, then those with levelDependant of 0 or less
        // are moved behind the rest. E.g. levels [0, 0, 3, 5] become [3, 5, 0, 0]: each such entry
        // is appended and removed from i, and i is stepped back to recheck the shifted slot.
        // movedCount stops the loop before the moved ones.
        _lockedItems = _lockedItems.OrderBy(o => o.levelDependant).ToList();
        int movedCount = 0;
        for (int i = 0; i < _lockedItems.Count - movedCount; i++)
        {
            if (_lockedItems[i].levelDependant <= 0)
            {
                _lockedItems.Insert(_lockedItems.Count, _lockedItems[i]);
                _lockedItems.RemoveAt(i);
                movedCount++;
                i--;
            }
        }
    }


    #endregion
}
