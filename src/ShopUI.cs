/*
 * Runs the shop window, which has four tabs (grocery, consumables, furniture, sell). Each time the
 * window is enabled, Refresh rebuilds the item list from ItemManager data, drawing ShopItemUI
 * entries from a reusable pool. Tabs switch through SetState, which updates panels, button colours
 * and the underline. On gamepad it also gathers the tab's selectable entries for grid navigation
 * in GamepadUpdBuy. A "last seen" id list decides which entries carry a "new" badge, and money
 * changes from GameStatus refresh both the balance text and every entry's buy button.
 */
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class ShopUI : MonoBehaviour
{
    public enum State : byte {
        Grocery,
        Consumables,
        Furniture,
        Sell
    }

    /// <summary>
    /// Item ids the player has already had on offer. An available item missing from this list is
    /// shown as new.
    /// </summary>
    private List<ushort> _shopItemsLastSeen = new List<ushort>();
    
    public static ShopUI Instance;

    private bool _debugLog;
    
    /// <summary>
    /// statePanels, stateButtons and stateButtonTexts are indexed by the State value, so each needs
    /// at least four elements in State order.
    /// </summary>
    [SerializeField] private RectTransform[] statePanels;
    [SerializeField] private Button[] stateButtons;
    [SerializeField] private TextMeshProUGUI[] stateButtonTexts;

    [SerializeField] private Color buttonFontColor;
    [SerializeField] private Color buttonSelFontColor;
    
    [SerializeField] private RectTransform selUnderline;

    [SerializeField] private ShopItemUI shopItemUI;
    /// <summary>
    /// Every entry ever instantiated. Inactive ones are free for reuse, and entries are never
    /// destroyed here.
    /// </summary>
    private List<ShopItemUI> shopItemUIPool;

    public ContainerUI invBP;
    
    [SerializeField] private RectTransform groceryCont;
    [SerializeField] private RectTransform consumablesCont;
    [SerializeField] private RectTransform furnitureCont;
    [SerializeField] private RectTransform decorCont;

    private RectTransform _currentCont;

    [SerializeField] private TextMeshProUGUI moneyText;
    
    public State state;
    private int _selectedPrv;
    private int _selected;
    
    private bool _isItemSelected;
    private Item _itemSelected;
    private ItemData _itemDataSelected;
    
    private ShopItemUI _selectedShopItemUI;

    private List<Selectable> _selectables;
    /// <summary>
    /// Position in _selectables, read as a 4-wide grid by GamepadUpdBuy.
    /// </summary>
    private int _selectedIndex;
    private EventSystem eventSystem;
    
    /// <summary>
    /// While a container item drag-sort is in progress, this records the item so that OnDisable can
    /// end the sort cleanly.
    /// </summary>
    private bool _sorting;
    private ContainerItemUI _itemSorting;

    private List<ItemData> availableItems;
    private List<ItemData> lockedItems;
    
    [SerializeField] private Transform shopItemPool;
    
    [SerializeField] private GameObject _gpHint;
    [SerializeField] private GameObject _gpHintBuy;

    public void SetState(State s) {
        state = s;
        OnState(state);
    }

    public void SetState(int s) {
        // The int overload serves the button listeners and the bumper cycling. Values past Sell
        // are not range-checked before indexing the arrays.
        state = (State)(byte)s;
        OnState(state);
    }

    private void OnState(State s) {
        // Move selection line
        Vector3 p = selUnderline.position;
        // Snaps the underline to the first tab's x before moving it to the chosen tab, keeping its
        // own y.
        p.x = stateButtons[0].transform.position.x;
        selUnderline.position = p;

        // Change current tab's color
        for(byte i = 0; i < statePanels.Length; i++) {
            statePanels[i].gameObject.SetActive(false);
            stateButtons[i].interactable = true;
            stateButtonTexts[i].color = buttonFontColor;
        }
        // After every tab is reset, the chosen tab's button is made non-interactable so it cannot
        // be clicked again.
        byte key = (byte)s;
        statePanels[key].gameObject.SetActive(true);
        stateButtons[key].interactable = false;
        stateButtonTexts[key].color = buttonSelFontColor;

        p.x = stateButtons[key].transform.position.x;
        selUnderline.position = p;
        
        SoundManager.Instance.Play(SoundEvent.Page);
        
        // With mouse input, only the visuals change. The selectable list and gamepad hint are left
        // untouched.
        if (!PlayerInput.Instance.isGamepadActive) return;
        
        if (state == State.Grocery) _currentCont = groceryCont;
        if (state == State.Consumables) _currentCont = consumablesCont;
        if (state == State.Furniture) _currentCont = furnitureCont;
        
        // The Sell tab has no grid, so _selectables keeps the previous tab's entries. Sell input
        // goes to GamepadUpdSell instead.
        if (state != State.Sell)
        {
            _selectables.Clear();
            // Only direct children of the container that carry a Selectable are collected, in
            // hierarchy order, which defines the grid layout.
            foreach (Transform tr in _currentCont)
            {
                if (tr.TryGetComponent(out Selectable selectable))
                {
                    _selectables.Add(selectable);
                }
            }
            // Focus starts on the first entry. With an empty tab the index is still reset to 0,
            // and later moves find nothing to select.
            if (_selectables.Count >0) _selectables[0].Select();
            _selectedIndex = 0;
        }
        
        _gpHintBuy.SetActive(PlayerInput.Instance.isGamepadActive && state != State.Sell);
    }

    void Awake() {
        // Unlike the other classes, this reads only the shopUI flag, without the logNothing or
        // logAll checks.
        _debugLog = DebugLog.Instance.shopUI;
        
        Instance = this;
        
        for (byte i = 0; i < statePanels.Length; i++) {
            // Copies the loop byte into a fresh local so each lambda captures its own tab index.
            int stateKey = i;
            stateButtons[i].onClick.AddListener(()=> { SetState(stateKey); });
        }

        shopItemUIPool = new List<ShopItemUI>();

        eventSystem = EventSystem.current;
        
        availableItems = new List<ItemData>(); 
        lockedItems = new List<ItemData>();
        _selectables = new List<Selectable>();
    }

    void Start() {
        Vector3 p = selUnderline.position;
        p.x = stateButtons[0].transform.position.x;
        selUnderline.position = p;

        // Subscribed in Start and removed in OnDestroy, so balance updates keep arriving while the
        // window is hidden.
        GameStatus.Instance.money.OnValueChanged += OnMoney;
        invBP.SetContainer(PlayerInventory.Instance.inventory, false);
    }

    void OnDestroy() {
        GameStatus.Instance.money.OnValueChanged -= OnMoney;
    }

    private void OnEnable() {
        // Refresh runs before SetState, so OnState gathers selectables from freshly populated
        // containers. Clearing the EventSystem selection first drops focus left on a pooled entry.
        Refresh();
        eventSystem.SetSelectedGameObject(null);
        _currentCont = groceryCont;
        SetState(State.Grocery);
        _gpHint.SetActive(PlayerInput.Instance.isGamepadActive);
        _gpHintBuy.SetActive(PlayerInput.Instance.isGamepadActive && state != State.Sell);
        SoundManager.Instance.Play(SoundEvent.ShopOpen);
        
    }

    private void OnDisable() {
        // Closing mid-drag ends the sort, so the dragged item is not left in its sorting state.
        if (_sorting) {
            _itemSorting.OnEndSort();
            _sorting = false;
        }
        
        // Everything offered during this visit is marked as seen, so the "new" badge shows for one
        // shop opening only.
        foreach (ItemData itemData in availableItems) {
            if (!_shopItemsLastSeen.Contains(itemData.id)) {
                _shopItemsLastSeen.Add(itemData.id);
            }
        }

        SoundManager.Instance.Play(SoundEvent.ShopClose);
    }

    void Update() {
        if (PlayerInput.Instance.isGamepadActive) {
            if (Input.GetButtonDown("R1")) {
                // The bumpers cycle through tabs with wrap-around. R1 from Sell returns to
                // Grocery, and L1 from Grocery goes to Sell.
                int s = (byte)state;
                s++;
                if (s>((int)State.Sell)) s = 0;
                SetState(s);
            }
            else if (Input.GetButtonDown("L1")) {
                int s = (byte)state;
                s--;
                if (s<0) s = ((int)State.Sell);
                SetState(s);
            }

            if (state == State.Sell) {
                GamepadUpdSell();
            }
            else {
                GamepadUpdBuy();
            }
        }
    }

    public void GamepadUpdSell() {
        
    }

    public void GamepadUpdBuy() {
        int hCount = 4;
        // Number of rows, rounded up. For example, 10 entries give 3 rows.
        int vCount = Mathf.CeilToInt((1f*_selectables.Count)/hCount);

        int x = _selectedIndex % hCount;
        int y = _selectedIndex / hCount;
        
        // At most one direction is applied per frame, with vertical taking priority, and each move
        // is clamped to the grid bounds.
        if ((PlayerInput.Instance.GetDpadUpDown() || PlayerInput.Instance.GetLSUpDown()) && y>0) {
            y--;
        }
        else if ((PlayerInput.Instance.GetDpadDownDown() || PlayerInput.Instance.GetLSDownDown()) && y<vCount-1) {
            y++;
        }
        else if ((PlayerInput.Instance.GetDpadLeftDown() || PlayerInput.Instance.GetLSLeftDown()) && x>0) {
            x--;
        }
        else if ((PlayerInput.Instance.GetDpadRightDown() || PlayerInput.Instance.GetLSRightDown()) && x<hCount-1) {
            x++;
        }
        
        // A move onto an empty cell in a partial last row is ignored. With 10 entries at index 9
        // (x 1, y 2), pressing right gives index 10, so focus stays at 9.
        int index = y * hCount + x;
        if (index < _selectables.Count)
        {
            _selectedIndex = index;
            _selectables[_selectedIndex].Select();
        }
    }
    
    public ShopItemUI SpawnShopItemUI(Transform parent) {
        // Reuses the first inactive pooled entry and reparents it without keeping world position,
        // so it takes the new container's layout.
        foreach (var shopItemUI in shopItemUIPool) {
            if (!shopItemUI.gameObject.activeSelf) {
                shopItemUI.gameObject.SetActive(true);
                shopItemUI.transform.SetParent(parent, false);
                
                return shopItemUI;
            }
        }

        // No free entry was found, so the pool grows by one clone of the template.
        ShopItemUI newSui = Instantiate(shopItemUI, parent, false);
        shopItemUIPool.Add(newSui);
        return newSui;
    }
    
    public void DespawnShopItemUI(ShopItemUI le) {
        // Inactive entries are parked under shopItemPool, which takes them out of the tab
        // containers and their layout.
        le.transform.SetParent(shopItemPool);
        le.gameObject.SetActive(false);
    }
    
    private void Refresh() {
        foreach (ShopItemUI shopItemUI in shopItemUIPool) {
            DespawnShopItemUI(shopItemUI);
        }
        
        bool isSelSet = false;
        
        // Rebuilds availableItems and lockedItems from current level and quest state before any
        // entries are spawned.
        SortItems();

        // On the first refresh the seen list is seeded with everything currently available, so
        // nothing shows as new at first. Only items unlocked later get the badge.
        if (_shopItemsLastSeen.Count == 0) {
            foreach (ItemData itemData in availableItems) {
                if (!_shopItemsLastSeen.Contains(itemData.id)) {
                    _shopItemsLastSeen.Add(itemData.id);
                }
            }
        }
        
        foreach (ItemData itemData in availableItems) {
            // Types other than Food, Furniture and Decor all land in the consumables container.
            RectTransform parent = consumablesCont;
            if (itemData.type == ItemData.Type.Food) parent = groceryCont;
            if (itemData.type == ItemData.Type.Furniture) parent = furnitureCont;
            if (itemData.type == ItemData.Type.Decor) parent = decorCont;
            
            ShopItemUI item = SpawnShopItemUI(parent);
            item.SetItemData(itemData, !_shopItemsLastSeen.Contains(itemData.id));
            if (!isSelSet) isSelSet = true;
        }

        // Locked items are spawned after the available ones, so they sit at the end of each
        // container and never get a "new" badge.
        foreach (ItemData itemData in lockedItems) {
            
            RectTransform parent = consumablesCont;
            if (itemData.type == ItemData.Type.Food) parent = groceryCont;
            if (itemData.type == ItemData.Type.Furniture) parent = furnitureCont;
            if (itemData.type == ItemData.Type.Decor) parent = decorCont;
            
            ShopItemUI item = SpawnShopItemUI(parent);
            item.SetItemData(itemData);
            
            if (!isSelSet) isSelSet = true;
        }
        
        moneyText.text = GameStatus.Instance.money.Value.ToString();
    }

    private void OnMoney(ulong p, ulong n) {
        moneyText.text = GameStatus.Instance.money.Value.ToString();
        // Re-evaluates affordability on every pooled entry, including inactive ones.
        foreach (ShopItemUI shopItemUI in shopItemUIPool) {
            shopItemUI.Upd();
        }
    }

    private void SortItems() {
        availableItems.Clear();
        lockedItems.Clear();

        foreach (var itemData in ItemManager.Instance.itemDataHub.itemData)
        {
            // Items not flagged for the shop are skipped entirely.
            if (!itemData.shopItem) continue;

            bool hasMinLevel = itemData.levelDependant > 0 && GameStatus.Instance.level.Value < itemData.levelDependant;
            bool hasQuestDependency = itemData.questDependant > 0 &&
                                      (!QuestManager.Instance.completedQuests.Contains(itemData.questDependant) && 
                                       !QuestManager.Instance.activeQuests.Contains(itemData.questDependant));
            // Uses the same level and quest test as ShopItemUI.SetItemData, so the split here
            // matches each entry's locked look.
            if (hasMinLevel || hasQuestDependency) {
                lockedItems.Add(itemData);
            } else {
                availableItems.Add(itemData);
            }
        }
    }
}
