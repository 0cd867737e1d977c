/*
 * Drives the cooking screen for the cooking device held by PlayerInventory: a list of open
 * recipes, then a panel with the chosen recipe's ingredients by stage, amount buttons and the
 * player's inventory to take items from. Buttons, gamepad presses and double clicks do not change
 * the screen directly; they send requests to the CookingDevice. The screen is redrawn when the
 * device's networked state, item list and amount change. OnCDState maps the device's state byte
 * onto the local State, and OnState swaps panels and spawns or despawns list elements through
 * PlayerUI. Handlers are attached in OnEnable and detached in OnDisable, so each opening binds to
 * exactly one device.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class CookUI : MonoBehaviour
{
    private bool _debugLog;
    #region containers
    public ContainerUI invBP;
    [SerializeField] private RectTransform RecipeListPanel;
    [SerializeField] private RectTransform CookPanel;
    #endregion

    #region recipe list
    [SerializeField] private Transform recipeListView;
    /// <summary>
    /// Recipe rows keyed by recipe id; they exist only while the recipe list is shown and are
    /// despawned on leaving that state or on disable.
    /// </summary>
    private Dictionary<ushort, ListElement> _recipeListElements;
    #endregion
    
    #region cook items
    [SerializeField] private Transform itemListView;
    /// <summary>
    /// Ingredient rows for the chosen recipe, rebuilt from scratch by each UpdItems call.
    /// </summary>
    private List<ListElement> _itemListElements;
    #endregion

    
    [SerializeField] private Button craftButton;
    [SerializeField] private Button clearButton;
    private TextMeshProUGUI _clearButtonText;

    [SerializeField] private Button less;
    [SerializeField] private Button more;
    private int _localItemCount;
    
    /// <summary>
    /// Mirrors the device's state byte: OnCDState maps 0, 1 and 2 onto these values in the same
    /// order.
    /// </summary>
    public enum State : byte
    {
        RecipeList = 0,
        Loading = 1,
        Loaded = 2
    }

    [SerializeField] private CookingPotUI cookingPotUI;
    private CookingDevice _cookingDevice;
    private List<RecipeData> _recipes;
    
    /// <summary>
    /// Registers listeners and creates the lists once per component lifetime. Because _selectables
    /// is assigned a new list here, anything set on that serialized field in the inspector is
    /// discarded.
    /// </summary>
    private void Awake()
    {
        _debugLog = DebugLog.Instance.cookUI;
        _recipes = new List<RecipeData>();
        _recipeListElements = new Dictionary<ushort, ListElement>();
        _itemListElements = new List<ListElement>();
        _selectables = new List<Selectable>();
        craftButton.onClick.AddListener(Craft);
        clearButton.onClick.AddListener(Clear);
        _clearButtonText = clearButton.GetComponentInChildren<TextMeshProUGUI>();
        cookingPotUI.onItemDrop += OnItemDrop;
        less.onClick.AddListener(AmountLess);
        more.onClick.AddListener(AmountMore);
        _eventSystem = EventSystem.current;
        _hrs = new List<GameObject>();
    }

    private void Start()
    {
        // Binds the inventory panel once at start; OnState binds it again on entering Loading or
        // Loaded.
        invBP.SetContainer(PlayerInventory.Instance.inventory, false);
    }

    /// <summary>
    /// SetCookingDevice subscribes to the device's network variables. OnCDState is then called by
    /// hand with the current value, because OnValueChanged only reports later changes and the
    /// screen would otherwise start in whatever state it was left in.
    /// </summary>
    private void OnEnable()
    {
        SetCookingDevice(PlayerInventory.Instance.cookingDevice);
        OnCDState(_cookingDevice.state.Value, _cookingDevice.state.Value);
        invBP.onItemDoubleClick += OnItemDoubleClick;
        SoundManager.Instance.Play(SoundEvent.CookOpen);
    }
    
    /// <summary>
    /// Returns every pooled row and removes the same handlers that SetCookingDevice and OnEnable
    /// added. Without this, each reopening would add a second copy of every handler, and callbacks
    /// would keep reaching a hidden screen.
    /// </summary>
    private void OnDisable()
    {
        if (_recipeListElements.Count > 0)
        {
            foreach (var listElement in _recipeListElements.Values)
            {
                PlayerUI.Instance.DespawnListElement(listElement);
            }
            _recipeListElements.Clear();
        }
        if (_itemListElements.Count > 0)
        {
            foreach (var listElement in _itemListElements)
            {
                PlayerUI.Instance.DespawnListElement(listElement);
            }
            _itemListElements.Clear();
        }
        _cookingDevice.state.OnValueChanged -= OnCDState;
        _cookingDevice.items.OnListChanged -= OnItems;
        _cookingDevice.itemAmount.OnValueChanged -= OnItemAmountChanged;
        invBP.onItemDoubleClick -= OnItemDoubleClick;
        selectedFrame.gameObject.SetActive(false);
        SoundManager.Instance.Play(SoundEvent.CookClose);
    }
    
    /// <summary>
    /// Gamepad navigation is polled every frame, but only while the gamepad is the active input.
    /// </summary>
    private void Update()
    {
        if (PlayerInput.Instance.isGamepadActive)
        {
            GamepadUpd();
        }
    }

    public State state;
    public ListElement selectedRecipeListElement;
    private RecipeData _selectedRecipeData;
    
    /// <summary>
    /// Keeps the public state field and the visible panels in step; the state field is what OnItems
    /// and OnItemAmountChanged check before redrawing.
    /// </summary>
    private void SetState(State s)
    {
        state = s;
        OnState(s);
    }
    
    /// <summary>
    /// Alpha applied to the gamepad cook prompt icon and text whenever crafting is unavailable.
    /// </summary>
    private float _inactiveTransparency = 0.25f;

    private void OnState(State s)
    {
        if (s == State.RecipeList)
        {
            RecipeListPanel.gameObject.SetActive(true);
            CookPanel.gameObject.SetActive(false);
            craftButton.interactable = false;
            
            var color = _gButtonCookIcon.color;
            color.a = _inactiveTransparency;
            _gButtonCookIcon.color = color;
            _gButtonCookText.color = color;

            // Ingredient rows from a previous recipe are returned to the pool before the recipe
            // list is rebuilt.
            if (_itemListElements.Count > 0)
            {
                foreach (var listElement in _itemListElements)
                {
                    PlayerUI.Instance.DespawnListElement(listElement);
                }
                _itemListElements.Clear();
            }
            
            UpdRecipes();
            less.interactable = false;
            more.interactable = false;

            selectedFrame.gameObject.SetActive(false);
            // Matches UpdRecipes, which selects the first recipe, so gamepad navigation starts
            // from that row.
            _selectedIndex = 0;
        }
        else if (s == State.Loaded)
        {
            RecipeListPanel.gameObject.SetActive(false);
            CookPanel.gameObject.SetActive(true);
            
            if (_recipeListElements.Count > 0)
            {
                foreach (var listElement in _recipeListElements.Values)
                {
                    PlayerUI.Instance.DespawnListElement(listElement);
                }
                _recipeListElements.Clear();
            }
            
            SetRecipe(_cookingDevice.currentRecipe);
            UpdItems();
            
            craftButton.interactable = true;

            var color = _gButtonCookIcon.color;
            color.a = 1f;
            _gButtonCookIcon.color = color;
            _gButtonCookText.color = color;
            
            // Amounts can only change before cooking starts (stage 0). Example: recipe itemAmount
            // 3 and current amount 1 gives less disabled and more enabled; at amount 3 it is the
            // other way round.
            if (_cookingDevice.cookingStage.Value == 0)
            {
                less.interactable = _cookingDevice.itemAmount.Value > 1;
                more.interactable = _cookingDevice.itemAmount.Value < _selectedRecipeData.itemAmount;
            }
            else
            {
                less.interactable = false;
                more.interactable = false;
            }
            
            invBP.SetContainer(PlayerInventory.Instance.inventory, false);
            selectedFrame.gameObject.SetActive(PlayerInput.Instance.isGamepadActive);
        }
        else if (s == State.Loading)
        {
            // Loading leaves the craft button as OnCDState set it (disabled). The amount buttons
            // are forced off only once a stage has begun; otherwise they keep the values UpdItems
            // just set.
            RecipeListPanel.gameObject.SetActive(false);
            CookPanel.gameObject.SetActive(true);
            
            if (_recipeListElements.Count > 0)
            {
                foreach (var listElement in _recipeListElements.Values)
                {
                    PlayerUI.Instance.DespawnListElement(listElement);
                }
                _recipeListElements.Clear();
            }
            
            SetRecipe(_cookingDevice.currentRecipe);
            UpdItems();

            if (_cookingDevice.cookingStage.Value > 0)
            {
                less.interactable = false;
                more.interactable = false;
            }

            invBP.SetContainer(PlayerInventory.Instance.inventory, false);
            selectedFrame.gameObject.SetActive(PlayerInput.Instance.isGamepadActive);
        }
    }

    /// <summary>
    /// Stores the device, subscribes to its network variables and keeps only the recipes
    /// RecipeManager reports as open, in the device's order. It also fills the header with the
    /// localized device title and reliability.
    /// </summary>
    private void SetCookingDevice(CookingDevice cd)
    {
        if (_debugLog) Debug.Log($"CookUI.SetCookingDevice {cd.name}");

        _cookingDevice = cd;
        _cookingDevice.items.OnListChanged += OnItems;
        _cookingDevice.state.OnValueChanged += OnCDState;
        _cookingDevice.itemAmount.OnValueChanged += OnItemAmountChanged;
        
        _recipes.Clear();
        
        if (_debugLog) Debug.Log($"- device recipes={_cookingDevice.recipes.Length}");
            
        for (var index = 0; index < _cookingDevice.recipes.Length; index++)
        {
            if (_debugLog) Debug.Log($"- recipe {_cookingDevice.recipes[index].id} open={RecipeManager.Instance.IsRecipeOpen(_cookingDevice.recipes[index].id)}");
            
            if (RecipeManager.Instance.IsRecipeOpen(_cookingDevice.recipes[index].id))
            {
                _recipes.Add(_cookingDevice.recipes[index]);
            }
        }

        var interactiveTitle = LocalizationSettings.StringDatabase.GetLocalizedString("Interactive", _cookingDevice.interactive.ObjectTitle);
        _deviceNameText.text = interactiveTitle;

        // Maps the reliability ratio from 0..1 onto -1..1. Example: reliability 75 of max 100
        // gives 0.75, then 0.5, shown as "50/100" with the bar half full.
        var reliab = (float)_cookingDevice.furniture.reliability.Value / _cookingDevice.furniture.reliabilityMax;
        reliab = 2 * reliab - 1;
        _reliabilityText.text = $"{Mathf.CeilToInt(100 * reliab)}/100";
        _reliabilityImage.fillAmount = reliab;
    }

    /// <summary>
    /// Rebuilds one selectable row per open recipe and refills _selectables in the same order, so
    /// gamepad indices match row order. Recipe ids must be unique, since Dictionary.Add throws on a
    /// duplicate key.
    /// </summary>
    private void UpdRecipes()
    {
        if (_recipeListElements.Count > 0)
        {
            foreach (var listElement in _recipeListElements.Values)
            {
                PlayerUI.Instance.DespawnListElement(listElement);
            }
            _recipeListElements.Clear();
        }
        _selectables.Clear();
        
        for (int i = 0; i < _recipes.Count; i++)
        {
            var rd = _recipes[i];
            var element = PlayerUI.Instance.SpawnListElement(recipeListView);
            var itemData = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", rd.itemData.name);
            element.Set(rd.itemData.icon, itemData, "", true);
            element.SetUseCallback(OnRecipeClick, rd.id);
            element.SetSelectable(true);
            _recipeListElements.Add(rd.id, element);
            _selectables.Add(element.selectable);
        }

        if (_selectables.Count > 0)
        {
            _selectables[0].Select();
        }
        // The empty placeholder is shown only when no recipe is open.
        _emptyGO.SetActive(_recipeListElements.Count == 0);
    }
    
    /// <summary>
    /// Server RPCs
    /// </summary>
    
    private void OnRecipeClick(ushort id)
    {
        if (_debugLog) Debug.Log($"CookUI.OnRecipeClick {id}");
        _cookingDevice.SetRecipeServerRpc(id);
        SoundManager.Instance.Play(SoundEvent.UIClick);
    }
    
    /// <summary>
    /// Shows the recipe with a placeholder count of "1"; UpdItems overwrites it with the real
    /// amount.
    /// </summary>
    private void SetRecipe(RecipeData rd)
    {
        _selectedRecipeData = rd;
        var itemData = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", rd.itemData.name);
        selectedRecipeListElement.Set(rd.itemData.icon, itemData, "1", true);
    }
    
    /// <summary>
    /// The local selection is dropped right away, but the panel returns to the recipe list only
    /// after the server changes the device state.
    /// </summary>
    private void Clear()
    {
        _selectedRecipeData = null;
        _cookingDevice.ClearServerRpc();
        SoundManager.Instance.Play(SoundEvent.UIClick);
    }

    /// <summary>
    /// The button and gamepad prompt stay dimmed until OnState(Loaded) runs again and re-enables
    /// them.
    /// </summary>
    private void Craft()
    {
        _cookingDevice.Cook();
        craftButton.interactable = false;
        
        var color = _gButtonCookIcon.color;
        color.a = _inactiveTransparency;
        _gButtonCookIcon.color = color;
        _gButtonCookText.color = color;
        SoundManager.Instance.Play(SoundEvent.UIClick);
    }
    
    /// <summary>
    /// Network Vars callbacks
    /// </summary>
    
    private void OnCDState(byte prvState, byte newState)
    {
        if (_debugLog) Debug.Log($"CookUI.OnCDState {newState}");
        
        craftButton.interactable = false;
        
        var color = _gButtonCookIcon.color;
        color.a = _inactiveTransparency;
        _gButtonCookIcon.color = color;
        _gButtonCookText.color = color;
        
        if (newState == 0)
        {
            SetState(State.RecipeList);
        }
        else if (newState == 1)
        {
            SetState(State.Loading);
        }
        else if (newState == 2)
        {
            SetState(State.Loaded);
        }
        else
        {
            PlayerInventory.Instance.SetState(PlayerInventory.State.Play);
        }
    }

    private void OnItemDrop(uint itemId)
    {
        _cookingDevice.OnItemDrop(itemId);
    }
    
    /// <summary>
    /// Item changes are ignored while the recipe list is shown, because no recipe is loaded to
    /// compare them with. The add sound plays for every list event, even when UpdItems skips a
    /// repeat in the same frame.
    /// </summary>
    private void OnItems(NetworkListEvent<Item> changeEvent)
    {
        if (state == State.RecipeList) return;
        
        UpdItems();
        
        SoundManager.Instance.Play(SoundEvent.CookAddItem);
    }

    /// <summary>
    /// Frame number of the last full UpdItems pass; it lets UpdItems run at most once per frame.
    /// </summary>
    private int _lastFrameUpdItems;

    /// <summary>
    /// Builds the ingredient list in three parts: stages before the current one, greyed and shown
    /// as done; the current stage from the device's actual items; and later stages, greyed with
    /// zero cooked. Separators go between the parts. It also sets the amount buttons, the recipe
    /// header count and the clear button label.
    /// </summary>
    private void UpdItems()
    {
        // fucking unity fires OnValueChanged events several times, so we need to 
        // make sure we do something only on the 1st call of the UpdItems
        if (Time.frameCount == _lastFrameUpdItems) return;
        _lastFrameUpdItems = Time.frameCount;
        
        if (_cookingDevice == null)
        {
            Debug.LogError($"CookUI.UpdItems _cookingDevice is null");
        }

        if (_cookingDevice.currentRecipe == null)
        {
            Debug.LogError($"CookUI.UpdItems _cookingDevice.currentRecipe is null");
        }
        
        if (_debugLog) Debug.Log($"CookUI.UpdItems recipe={_cookingDevice.currentRecipeId.Value}[{_cookingDevice.currentRecipe.name}], amount={_cookingDevice.itemAmount.Value}");
        
        _selectedRecipeData = _cookingDevice.currentRecipe;

        less.interactable = _cookingDevice.itemAmount.Value > 1;
        more.interactable = _cookingDevice.itemAmount.Value < _selectedRecipeData.itemAmount;
                
        var recipeTitle = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", _selectedRecipeData.itemData.name); 
        selectedRecipeListElement.Set(
            _selectedRecipeData.itemData.icon, 
            recipeTitle, 
            $"{_cookingDevice.itemAmount.Value}",
            true);
        
        if (_debugLog) Debug.Log($"- ileCount={_itemListElements.Count}, childCount={itemListView.childCount}");
        
        if (_itemListElements.Count > 0)
        {
            foreach (var listElement in _itemListElements)
            {
                PlayerUI.Instance.DespawnListElement(listElement);
            }
            _itemListElements.Clear();
        }

        if (_debugLog) Debug.Log($"- itemsCount={_cookingDevice.items.Count}, childCount={itemListView.childCount}");
        // Clearing counts as "Back" only at stage 0 with no item amount above zero; otherwise the
        // label reads "Waste".
        var canBeCleared = _cookingDevice.cookingStage.Value == 0;

        // Separator objects are created with Instantiate rather than pooled, so they are destroyed
        // and recreated on every rebuild.
        foreach (var go in _hrs)
        {
            Destroy(go);
        }
        _hrs.Clear();

        if (_cookingDevice.cookingStage.Value > 0)
        {
            // Finished stages show cooked equal to required. Example: 2 per unit times amount 3
            // shows "6/6".
            for (int s = 0; s < _cookingDevice.cookingStage.Value; s++)
            {
                foreach (var kv in _selectedRecipeData.ingredientsByStages[s])
                {
                    var itemData = kv.Key;
                    var toCook = (ushort) (kv.Value * _cookingDevice.itemAmount.Value);
                    var cooked = (uint) toCook;

                    var element = PlayerUI.Instance.SpawnListElement(itemListView);
                    var itemDataName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.name); 
                    element.Set(itemData.icon, itemDataName, $"{cooked}/{toCook}", true);
                    element.selectable.interactable = false;
                    element.SetTextColor(Color.grey);
                    element.SetIconAlpha(0.5f);
                    _itemListElements.Add(element);
                        
                    if (_debugLog) Debug.Log($"-- itemData={itemData.name}, childCount={itemListView.childCount}");
                }
            }

            var hr = Instantiate(_hrPrefab);
            hr.transform.SetParent(itemListView, false);
            _hrs.Add(hr);
        }
        
        for (int i = 0; i < _cookingDevice.items.Count; i++)
        {
            var item = _cookingDevice.items[i];
            if (ItemManager.Instance.GetItemData(item.dataId, out var itemData))
            {
                // Required amount for a current-stage item is the stage's per-unit value for that
                // item times the chosen amount; cooked is the amount the device currently holds.
                var toCook = (ushort) (_selectedRecipeData.ingredientsByStages[_cookingDevice.cookingStage.Value][itemData] * _cookingDevice.itemAmount.Value);
                var cooked = item.amount;

                var element = PlayerUI.Instance.SpawnListElement(itemListView);
                var itemDataName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.name); 
                element.Set(itemData.icon, itemDataName, $"{cooked}/{toCook}", true);
                element.selectable.interactable = false;
                _itemListElements.Add(element);
                        
                if (_debugLog) Debug.Log($"-- item={item}, childCount={itemListView.childCount}");
            }
            else
            {
                Debug.Log($"CookUI.UpdItems no itemData with id={item.dataId}");
            }

            if (canBeCleared && item.amount > 0)
            {
                canBeCleared = false;
            }
        }
        
        // Upcoming stages are listed only if some exist past the current one. Example: 3 stages at
        // stage 1 adds one separator, then the rows for stage 2 only.
        if (_selectedRecipeData.ingredientsByStages.Length > 0 &&
            _cookingDevice.cookingStage.Value < _selectedRecipeData.ingredientsByStages.Length - 1)
        {
            var hr = Instantiate(_hrPrefab);
            hr.transform.SetParent(itemListView, false);
            _hrs.Add(hr);
            
            for (int s = _cookingDevice.cookingStage.Value + 1; s < _selectedRecipeData.ingredientsByStages.Length; s++)
            {
                foreach (var kv in _selectedRecipeData.ingredientsByStages[s])
                {
                    var itemData = kv.Key;
                    var toCook = (ushort) (kv.Value * _cookingDevice.itemAmount.Value);
                    var cooked = (uint) 0;

                    var element = PlayerUI.Instance.SpawnListElement(itemListView);
                    var itemDataName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.name); 
                    element.Set(itemData.icon, itemDataName, $"{cooked}/{toCook}", true);
                    element.selectable.interactable = false;
                    element.SetTextColor(Color.grey);
                    element.SetIconAlpha(0.5f);
                    _itemListElements.Add(element);
                        
                    if (_debugLog) Debug.Log($"-- itemData={itemData.name}, childCount={itemListView.childCount}");
                }
            }
        }

        var t = LocalizationSettings.StringDatabase.GetLocalizedString("UI", canBeCleared ? "Back" : "Waste"); 
        _clearButtonText.text = t;
        _clearText.text = t;
    }

    /// <summary>
    /// The request goes to the server only above 1, so the amount never drops below 1. The
    /// displayed count updates when itemAmount changes and OnItemAmountChanged runs.
    /// </summary>
    private void AmountLess()
    {
        if (_localItemCount > 1) _localItemCount--;
        
        if (_cookingDevice.itemAmount.Value > 1)
        {
            _cookingDevice.SetItemAmountServerRpc((byte)(_cookingDevice.itemAmount.Value - 1));
        }

        SoundManager.Instance.Play(SoundEvent.UIClick);
    }
    
    /// <summary>
    /// Capped at the recipe's itemAmount; as with AmountLess, the change shows up only after the
    /// server updates itemAmount.
    /// </summary>
    private void AmountMore()
    {
        if (_localItemCount < _selectedRecipeData.itemAmount) _localItemCount++;
        
        if (_cookingDevice.itemAmount.Value < _selectedRecipeData.itemAmount)
        {
            _cookingDevice.SetItemAmountServerRpc((byte)(_cookingDevice.itemAmount.Value + 1));
        }
        
        SoundManager.Instance.Play(SoundEvent.UIClick);
    }

    /// <summary>
    /// Ignored on the recipe list for the same reason as OnItems.
    /// </summary>
    private void OnItemAmountChanged(byte previousValue, byte newValue)
    {
        if (state == State.RecipeList) return;
        
        _localItemCount = newValue;
        
        UpdItems();
    }

/// <summary>
/// GAMEPAD
/// </summary>
    
    [SerializeField] private Image _gButtonCookIcon;
    [SerializeField] private TextMeshProUGUI _gButtonCookText;
    private EventSystem _eventSystem;

    #region old rec level
    [SerializeField] private GameObject _emptyGO;
    [SerializeField] private GameObject _hrPrefab;
    private List<GameObject> _hrs;
    #endregion
    
    [SerializeField] private TextMeshProUGUI _deviceNameText;
    [SerializeField] private TextMeshProUGUI _reliabilityText;
    [SerializeField] private Image _reliabilityImage;
    
    /// <summary>
    /// gamepad code
    /// </summary>
    [SerializeField] private List<Selectable> _selectables;
    
    /// <summary>
    /// Index into _selectables for the recipe list; wraps at both ends.
    /// </summary>
    private int _selectedIndex;
    /// <summary>
    /// In the recipe list, up and down step through the rows with wraparound; for example, with 4
    /// recipes, up from row 0 goes to row 3. In the cooking panels, the d-pad moves a frame over
    /// the inventory grid, and the face and shoulder buttons drop, craft, clear and change the
    /// amount.
    /// </summary>
    public void GamepadUpd()
    {
        if (state == State.RecipeList)
        {
            if (_selectables.Count > 0)
            {
                var prevSelected = _selectedIndex;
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
                
                // Select is called only when the index actually moved, so the event system is not
                // re-selecting every frame.
                if (prevSelected != _selectedIndex)
                {
                    _selectables[_selectedIndex].Select();
                }
            }
        }
        else if (state == State.Loading || state == State.Loaded)
        {
            var c = invBP;

            // The inventory slot is a row-major index. Example: with width 6, slot 13 is column 1,
            // row 2; pressing right gives column 2, which is slot 14.
            var selectedX = _selected % c.size.x;
            var selectedY = _selected / c.size.x;
                
            if (PlayerInput.Instance.GetDpadRightDown() || PlayerInput.Instance.GetLSRightDown())
            {
                selectedX++;
                if (selectedX >= c.size.x) selectedX = 0;
            }
            else if (PlayerInput.Instance.GetDpadLeftDown() || PlayerInput.Instance.GetLSLeftDown())
            {
                selectedX--;
                if (selectedX < 0) selectedX = c.size.x - 1;
            }
            if (PlayerInput.Instance.GetDpadDownDown() || PlayerInput.Instance.GetLSDownDown())
            {
                selectedY++;
                if (selectedY >= c.size.y) selectedY = 0;
            }
            else if (PlayerInput.Instance.GetDpadUpDown() || PlayerInput.Instance.GetLSUpDown())
            {
                selectedY--;
                if (selectedY < 0) selectedY = c.size.y - 1;
            }
                
            _selected = selectedY * c.size.x + selectedX;
                
            // Set menu @selected position
            Vector2 position = new Vector2(selectedX*88+20, -1*selectedY*88-20);
            selectedFrame.SetParent(c.rectTransform);
            selectedFrame.anchoredPosition = position;

            // The tooltip is refreshed only when the slot changes, not every frame.
            if (_selectedPrv != _selected)
            {
                _selectedPrv = _selected;
                OnSelected(c, _selected);
            }

            if (_isItemSelected)
            {
                if (Input.GetButtonDown("A"))
                {
                    _cookingDevice.OnItemDrop(_itemSelected.id);
                }
            }

            // Crafting from the gamepad is allowed only in Loaded, matching the craft button's
            // enabled state.
            if (state == State.Loaded)
            {
                if (Input.GetButtonDown("X"))
                {
                    Craft();
                }
            }
            
            if (Input.GetButtonDown("Y"))
            {
                Clear();
            }
            
            if (Input.GetButtonDown("R1"))
            {
                AmountMore();
            }
            else if (Input.GetButtonDown("L1"))
            {
                AmountLess();
            }
        }
    }
    
    /// <summary>
    /// Gamepad brings
    /// </summary>
    [SerializeField] private RectTransform selectedFrame;
    [SerializeField] private TextMeshProUGUI _clearText;
    private int _selectedPrv;
    /// <summary>
    /// Row-major inventory slot under the gamepad frame; _selectedPrv holds the last slot passed to
    /// OnSelected.
    /// </summary>
    private int _selected;
    private bool _isItemSelected;
    private Item _itemSelected;
    private ItemData _itemDataSelected;
        
    /// <summary>
    /// Reads the item at the slot; an id of 0 means an empty slot and hides the tooltip. An item is
    /// marked selectable for the A button only when its data is found, and its tooltip is then
    /// shown at the frame.
    /// </summary>
    private void OnSelected(ContainerUI containerUI, int order)
    {
        _itemSelected = containerUI.container.GetItemByPlace((ushort) order);
        _isItemSelected = false;
        if (_itemSelected.id > 0)
        {
            if (ItemManager.Instance.GetItemData(_itemSelected.dataId, out var itemData))
            {
                _itemDataSelected = itemData;
                _isItemSelected = true;
                PlayerUI.Instance.OnItemMouseOver(_itemSelected, _itemDataSelected, selectedFrame.position);
            }
            else
            {
                Debug.Log($"CookUI.OnSelected no itemData with id={_itemSelected.dataId}");
            }
        }
        else
        {
            PlayerUI.Instance.OnItemMouseOut();
        }

    }
    
    /// <summary>
    /// Takes the same path as dragging onto the pot: the item id goes to the device's OnItemDrop.
    /// </summary>
    private void OnItemDoubleClick(Item item)
    {
        _cookingDevice.OnItemDrop(item.id);
    }
}
