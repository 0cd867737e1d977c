/*
 * Builds the food menu list from open recipes, filtered by a type tab, and lets the player toggle
 * which recipes are on the shared menu. Opening calls SetState(0), which restyles the tab buttons
 * and calls Upd to rebuild the list from a reusable pool of elements. Tabs change by button clicks
 * or R1/L1. With a gamepad, the d-pad or left stick moves through _selectables. Changes to the
 * networked menu list only refresh the toggles of shown elements, without reordering them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Unity.Netcode;
using TMPro;

public class FoodMenuUI : MonoBehaviour
{
    private bool _debugLog;

    [SerializeField]
    private Transform itemMenuView;
    [SerializeField]
    private RecipeMenuElement recipeMenuElement;

    public List<RecipeMenuElement> itemMEPool;
    private ushort _selected;
    private EventSystem _eventSystem;
    private int _state;
    private int _prvState;
    [SerializeField]
    private Button[] stateButtons;
    private TextMeshProUGUI[] stateButtonTexts;
    [SerializeField]
    private Color buttonFontColor;
    [SerializeField]
    private Color buttonSelFontColor;
    [SerializeField]
    private GameObject _gpHint;
    [SerializeField]
    private AutoScrollRect _autoScrollRect;
    [SerializeField]
    private List<Selectable> _selectables;
    private int _selectedIndex;

    private void Awake()
    {
        _debugLog =
             !DebugLog.Instance.logNothing &&
            (DebugLog.Instance.logAll ||
             DebugLog.Instance.foodMenuUI);

        itemMEPool = new List<RecipeMenuElement>();

        _selectables = new List<Selectable>();

        stateButtonTexts = new TextMeshProUGUI[stateButtons.Length];
        for (int i = 0; i < stateButtons.Length; i++)
        {
            stateButtonTexts[i] = stateButtons[i].GetComponentInChildren<TextMeshProUGUI>();
            // Copying i gives each listener its own tab number. The for variable is shared by all
            // iterations, so capturing it directly would pass its final value.
            int n = i;
            stateButtons[i].onClick.AddListener(() => {
                SetState(n);
            });
        }

        _eventSystem = EventSystem.current;
    }

    private void Start() {
        if (_debugLog) Debug.Log("FoodMenuUI.Start");
        RecipeManager.Instance.menuRecipes.OnListChanged += OnMenuRecipesChanged;
    }

    private void OnDestroy() {
        RecipeManager.Instance.menuRecipes.OnListChanged -= OnMenuRecipesChanged;
    }

    private void Update()
    {
        if (PlayerInput.Instance.isGamepadActive)
        {
            if (Input.GetButtonDown("R1"))
            {
                // R1 and L1 cycle through tabs 0 to 4 and wrap, so R1 on 4 goes to 0 and L1 on 0
                // goes to 4.
                int ns = _state;
                ns++;
                if (ns > 4)
                {
                    ns = 0;
                }
                SetState(ns);
            } else if (Input.GetButtonDown("L1"))
            {
                int ns = _state;
                ns--;
                if (ns < 0)
                {
                    ns = 4;
                }
                SetState(ns);
            }

            if (_selectables.Count > 0)
            {
                // Movement wraps at both ends of _selectables, and Select is called only when the
                // index actually changed.
                int crSelIndex = _selectedIndex;
                if (PlayerInput.Instance.GetDpadDownDown() || PlayerInput.Instance.GetLSDownDown())
                {
                    _selectedIndex++;
                    if (_selectedIndex >= _selectables.Count)
                    {
                        _selectedIndex = 0;
                    }
                } else if (PlayerInput.Instance.GetDpadUpDown() || PlayerInput.Instance.GetLSUpDown())
                {
                    _selectedIndex--;
                    if (_selectedIndex < 0)
                    {
                        _selectedIndex = _selectables.Count - 1;
                    }
                }
                if (crSelIndex != _selectedIndex)
                {
                    _selectables[_selectedIndex].Select();
                }
            }
        }
    }

    public void SetState(int s)
    {
        if (_debugLog) Debug.Log($"FoodMenuUI.SetState {s}");
        // The previous tab is kept so OnState can restore its button. The chosen tab's button gets
        // the selected color and is made non-interactable.
        _prvState = _state;
        _state = s;
        OnState(s);
    }

    private void OnState(int s)
    {
        stateButtonTexts[_prvState].color = buttonFontColor;
        stateButtons[_prvState].interactable = true;

        stateButtonTexts[_state].color = buttonSelFontColor;
        stateButtons[_state].interactable = false;

        Upd(s);
    }

    private void OnMenuRecipesChanged(NetworkListEvent<ushort> changeevent)
    {
        // Only elements currently in _rmes are updated, so the list keeps its order until the next
        // Upd.
        foreach (KeyValuePair<ushort, RecipeMenuElement> kv in _rmes)
        {
            kv.Value.SetToggle(RecipeManager.Instance.menuRecipes.Contains(kv.Key));
        }
    }

    /// <summary>
    /// Maps each shown recipe id to its element and is rebuilt by every Upd.
    /// </summary>
    private Dictionary<ushort, RecipeMenuElement> _rmes = new Dictionary<ushort, RecipeMenuElement>();
    private void Upd(int filter = 0)
    {
        if (_debugLog) Debug.Log($"FoodMenuUI.Upd {filter}");

        bool hasFirst = false;

        // Filter 0 means all open recipes; any other value is cast to RecipeData.Type through
        // byte.
        List<ushort> rids = filter == 0 ? RecipeManager.Instance.GetOpenRecipes() : RecipeManager.Instance.GetOpenRecipes((RecipeData.Type) (byte) filter);
        List<ushort> slist = new List<ushort>();

        _selectables.Clear();
        _selectedIndex = 0;

        // Two passes put recipes already on the menu before the others, each kept in open-recipe
        // order. Open recipes 4, 8 and 12 with 8 on the menu give 8, 4, 12. Recipes without data
        // or with showInMenu off are left out.
        foreach (ushort ri in rids)
        {
            RecipeData rd;
            if (RecipeManager.Instance.GetRecipeDataById(ri, out rd) && rd.showInMenu && RecipeManager.Instance.menuRecipes.Contains(ri))
            {
                slist.Add(ri);
            }
        }
        foreach (ushort ri in rids)
        {
            RecipeData rd;
            if (RecipeManager.Instance.GetRecipeDataById(ri, out rd) && rd.showInMenu && !RecipeManager.Instance.menuRecipes.Contains(ri))
            {
                slist.Add(ri);
            }
        }

        if (_debugLog) Debug.Log($"- sorted openRecipes={rids.Count}, sordedList={slist.Count}");

        // The pool only grows. Elements beyond the current list are moved to the end and hidden
        // instead of destroyed.
        _rmes.Clear();
        while (itemMEPool.Count < slist.Count) itemMEPool.Add(Instantiate(recipeMenuElement));
        for (int i = 0; i < itemMEPool.Count; i++)
        {
            RecipeMenuElement rme = itemMEPool[i];
            if (i < slist.Count)
            {
                ushort rid = slist[i];
                RecipeData recipeData = RecipeManager.Instance.GetRecipeDataById(rid);
                ItemData itemData = recipeData.itemData;
                bool state = RecipeManager.Instance.menuRecipes.Contains(rid);
                int exp = RecipeManager.Instance.GetItemExp(itemData.id);
                rme.SetItem(recipeData, itemData, state, hasFirst, this, exp);
                rme.transform.SetParent(itemMenuView, false);
                rme.gameObject.SetActive(true);
                _rmes.Add(rid, rme);

                _selectables.Add(rme.selectable);

                // The element last reported through OnElementSelect gets focus again.
                // _selectedIndex follows it so gamepad movement continues from there.
                if (rid == _selected)
                {
                    _eventSystem.SetSelectedGameObject(rme.gameObject);
                    _selectedIndex = _rmes.ContainsKey(rid) ? _selectables.IndexOf(_rmes[rid].selectable) : 0;
                }
            }
            else
            {
                rme.transform.SetAsLastSibling();
                rme.gameObject.SetActive(false);
            }
        }

        // Before any element has been selected, focus goes to the first child of the list.
        if (_selected == 0 && itemMenuView.childCount > 0)
        {
            _eventSystem.SetSelectedGameObject(itemMenuView.GetChild(0).gameObject);
        }
    }

    private void OnEnable()
    {
        SetState(0);

        SoundManager.Instance.Play(SoundEvent.FoodMenuOpen);

        // The gamepad hint and auto scrolling are enabled only if a gamepad is active when the
        // menu opens.
        _gpHint.SetActive(PlayerInput.Instance.isGamepadActive);
        _autoScrollRect.enabled = PlayerInput.Instance.isGamepadActive;
    }

    private void OnDisable()
    {
        SoundManager.Instance.Play(SoundEvent.FoodMenuClose);
    }

    public void OnElementSelect(ushort rid)
    {
        // Stored so the next Upd, such as after a tab change, can restore focus to this recipe.
        _selected = rid;
    }
}
