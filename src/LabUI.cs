/*
 * Runs the lab panel, which lets the local player put inventory items into a networked lab device,
 * then craft from or clear it. OnEnable binds the panel to the local player's lab device and
 * subscribes to its ingredient list and result recipe id, and OnDisable removes those handlers and
 * returns the spawned rows to PlayerUI. Items reach the device by a drop on the cooking pot slot,
 * a double-click in the inventory grid, or gamepad A on the highlighted grid cell. UpdItems
 * rebuilds the whole view from device state, at most once per frame. Crafting and clearing go
 * through the device, and the view refreshes when its network list changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using TMPro;
using Unity.Netcode;

public class LabUI : MonoBehaviour
{
    private bool _debugLog;

    /// <summary>
    /// Inventory grid shown beside the lab; it is also the grid that gamepad navigation moves over.
    /// </summary>
    [SerializeField] public ContainerUI invBP;
    [SerializeField] private CookingPotUI cookingPotUI;
    [SerializeField] private Transform itemListView;
    /// <summary>
    /// Rows spawned from PlayerUI for the current ingredients, despawned and rebuilt on every
    /// refresh.
    /// </summary>
    private List<ListElement> _itemListElements;

    [SerializeField] private ListElement resultListElement;

    [SerializeField] private Button craftButton;
    [SerializeField] private Button clearButton;

    private LabDevice _labDevice;
    private ItemData _resultItemData;

    // GAMEPAD
    private int _selectedPrv;
    /// <summary>
    /// Linear cell index into invBP in row-major order: index = y * size.x + x.
    /// </summary>
    private int _selected;
    private bool _isItemSelected;
    private Item _itemSelected;
    private ItemData _itemDataSelected;
    [SerializeField] private RectTransform selectedFrame;
    [SerializeField] private Sprite _unknownIcon;
    /// <summary>
    /// Placeholder slots that fill the ingredient list up to its capacity and stay after the real
    /// rows.
    /// </summary>
    [SerializeField] private GameObject[] _dummies;
    [SerializeField] private TextMeshProUGUI _clearText;
    [SerializeField] private Image _gButtonCookIcon;
    [SerializeField] private TextMeshProUGUI _gButtonCookText;
    private EventSystem _eventSystem;
    private float _inactiveTransparency = 0.25f;

    private void Awake()
    {
        _debugLog = DebugLog.Instance.labDevice;

        _itemListElements = new List<ListElement>();
        craftButton.onClick.AddListener(Craft);
        clearButton.onClick.AddListener(Clear);
        // Subscribed once in Awake and not removed in OnDisable, so pot drops keep reaching the
        // device whenever the panel object exists.
        cookingPotUI.onItemDrop += OnItemDrop;
        _eventSystem = EventSystem.current;
    }

    private void Start()
    {
        invBP.SetContainer(PlayerInventory.Instance.inventory, false);
    }

    private void OnEnable()
    {
        // The device bound here is the one OnDisable unsubscribes from, so _labDevice must not be
        // swapped while the panel is open.
        SetLabDevice(PlayerInventory.Instance.labDevice);
        invBP.onItemDoubleClick += OnItemDoubleClick;
        SoundManager.Instance.Play(SoundEvent.LabOpen);
    }

    private void OnDisable()
    {
        if (_itemListElements.Count > 0)
        {
            foreach (ListElement li in _itemListElements) PlayerUI.Instance.DespawnListElement(li);
            _itemListElements.Clear();
        }

        // Requires that OnEnable has run and set _labDevice; otherwise this dereferences null.
        _labDevice.ingredientDataIds.OnListChanged -= OnItems;
        _labDevice.resultRecipeDataId.OnValueChanged -= OnResultRecipeDataIdChanged;

        invBP.onItemDoubleClick -= OnItemDoubleClick;

        selectedFrame.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Picks up a rebuild that UpdItems deferred because it had already run in an earlier part
        // of this frame.
        if (_updItemsPending && Time.frameCount != _lastFrameUpdItems) UpdItems();
        selectedFrame.gameObject.SetActive(PlayerInput.Instance.isGamepadActive);
        if (PlayerInput.Instance.isGamepadActive) GamepadUpd();
    }

    private void SetLabDevice(LabDevice ld)
    {
        if (_debugLog) Debug.Log("LabUI.SetCookingDevice " + ld.name);

        _labDevice = ld;

        // Registers handlers before the first UpdItems, so no list change is missed between the
        // first draw and the subscription.
        _labDevice.ingredientDataIds.OnListChanged += OnItems;
        _labDevice.resultRecipeDataId.OnValueChanged += OnResultRecipeDataIdChanged;

        UpdItems();
    }

    private void OnItemDrop(uint itemId)
    {
        _labDevice.OnItemDrop(itemId);
        SoundManager.Instance.Play(SoundEvent.LabItemDrop);
    }

    private void OnItems(NetworkListEvent<ushort> changeEvent)
    {
        UpdItems();
        SoundManager.Instance.Play(SoundEvent.LabAddItem);
    }


    /// <summary>
    /// Both parameters are ignored; the result is read again from the device.
    /// </summary>
    private void OnResultRecipeDataIdChanged(ushort previousvalue, ushort newvalue)
    {
        // The result item is named only when the recipe id is nonzero, is in secretRecipes and its
        // item data resolves; any other case shows the unknown icon with "???".
        if (_labDevice.resultRecipeDataId.Value > 0 &&
            RecipeManager.Instance.secretRecipes.Contains(_labDevice.resultRecipeDataId.Value) &&
            ItemManager.Instance.GetItemData(_labDevice.resultItemDataId.Value, out ItemData itemData))
        {
            string itemName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.name);
            resultListElement.Set(itemData.icon, itemName, "", true);
        }
        else
        {
            resultListElement.Set(_unknownIcon, "???", "", true);
        }
    }

    private int _lastFrameUpdItems;
    private bool _updItemsPending;

    private void UpdItems()
    {
        // Several ingredient-list events can fire in one frame; the list is rebuilt at most once
        // per frame, so the rest are deferred to the next frame.
        if (Time.frameCount == _lastFrameUpdItems) { _updItemsPending = true; return; }
        // Records the frame of this rebuild; any further call in the same frame only sets the
        // pending flag.
        _lastFrameUpdItems = Time.frameCount;
        _updItemsPending = false;
        // Logs the null case but does not return, so the loop below still throws.
        if (_labDevice == null) Debug.LogError("LabUI.UpdItems _labDevice is null");

        if (_itemListElements.Count > 0)
        {
            foreach (ListElement li in _itemListElements) PlayerUI.Instance.DespawnListElement(li);
            _itemListElements.Clear();
        }

        // Ingredient ids with no item data are skipped, so fewer rows than list entries can
        // appear, while the dummies below still count every entry.
        foreach (ushort itemDataId in _labDevice.ingredientDataIds)
        {
            if (ItemManager.Instance.GetItemData(itemDataId, out ItemData itemData))
            {
                ListElement listElement = PlayerUI.Instance.SpawnListElement(itemListView);

                if (_labDevice.ingredientDataIds.Count == 0) listElement.transform.SetAsFirstSibling();

                string itemName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData.name);
                listElement.Set(itemData.icon, itemName, "");
                // Ingredient rows are display only and cannot be focused or clicked.
                listElement.selectable.interactable = false;
                _itemListElements.Add(listElement);
                if (_debugLog)
                    Debug.Log($"-- itemData={itemData.name}, childCount={itemListView.childCount}");
            }
        }

        for (int i = 0; i < _dummies.Length; i++)
        {
            // A dummy is shown only for slots past the ingredient count; with 1 ingredient and 3
            // dummies, dummy 0 is hidden and dummies 1 and 2 are shown.
            bool dAct = i >= _labDevice.ingredientDataIds.Count;
            _dummies[i].SetActive(dAct);
            _dummies[i].transform.SetAsLastSibling();
        }

        // Same result rule as OnResultRecipeDataIdChanged, repeated so a full rebuild also
        // refreshes the result row.
        if (_labDevice.resultRecipeDataId.Value > 0 &&
            RecipeManager.Instance.secretRecipes.Contains(_labDevice.resultRecipeDataId.Value) &&
            ItemManager.Instance.GetItemData(_labDevice.resultItemDataId.Value, out ItemData itemData2))
        {
            string itemName = LocalizationSettings.StringDatabase.GetLocalizedString("ItemData", itemData2.name);
            resultListElement.Set(itemData2.icon, itemName, "", true);
        }
        else
        {
            resultListElement.Set(_unknownIcon, "???", "", true);
        }

        // Crafting needs exactly two ingredients, and clearing needs at least one.
        craftButton.interactable = _labDevice.ingredientDataIds.Count == 2;
        clearButton.interactable = _labDevice.ingredientDataIds.Count > 0;
        Color c = _gButtonCookIcon.color;
        // The gamepad hint icon and text follow the craft button: full alpha when usable,
        // otherwise 0.25.
        c.a = craftButton.interactable ? 1 : _inactiveTransparency;
        _gButtonCookIcon.color = c;
        _gButtonCookText.color = c;
    }

    private void Clear()
    {
        _labDevice.ClearServerRpc();
        SoundManager.Instance.Play(SoundEvent.LabButton);
    }

    private void Craft()
    {
        _labDevice.Cook();
        // Disables crafting at once to block repeat presses; the next UpdItems sets it again from
        // the ingredient count.
        craftButton.interactable = false;
        Color c = _gButtonCookIcon.color;
        c.a = _inactiveTransparency;
        _gButtonCookIcon.color = c;
        _gButtonCookText.color = c;
        SoundManager.Instance.Play(SoundEvent.LabButton);
    }

    public void GamepadUpd()
    {
        ContainerUI cUi = invBP;
        // Splits the index into column and row; with size.x 5 and _selected 7, x is 2 and y is 1.
        int x = _selected % cUi.size.x;
        int y = _selected / cUi.size.x;

        if (PlayerInput.Instance.GetDpadRightDown() || PlayerInput.Instance.GetLSRightDown())
        {
            x++;
            // Moves wrap around the grid edges; a horizontal and a vertical move in the same frame
            // both apply.
            if (x >= cUi.size.x) x = 0;
        }
        else if (PlayerInput.Instance.GetDpadLeftDown() || PlayerInput.Instance.GetLSLeftDown())
        {
            x--;
            if (x < 0) x = cUi.size.x - 1;
        }

        if (PlayerInput.Instance.GetDpadDownDown() || PlayerInput.Instance.GetLSDownDown())
        {
            y++;
            if (y >= cUi.size.y) y = 0;
        }
        else if (PlayerInput.Instance.GetDpadUpDown() || PlayerInput.Instance.GetLSUpDown())
        {
            y--;
            if (y < 0) y = cUi.size.y - 1;
        }

        _selected = y * cUi.size.x + x;

        Vector2 origin = new Vector2(cUi.rectTransform.rect.x, cUi.rectTransform.rect.y);
        // The frame sits at (x * 88 + 20, -y * 88 - 20) inside the grid rect, so cell x 2, y 1
        // lands at (196, -108).
        Vector2 pivot = new Vector2(x * 88 + 20, (-y * 88) - 20);

        selectedFrame.SetParent(cUi.rectTransform);
        selectedFrame.anchoredPosition = pivot;
        // Item lookup and the tooltip run only when the highlighted cell changes, not every frame.
        if (_selectedPrv != _selected)
        {
            _selectedPrv = _selected;
            OnSelected(cUi, _selected);
        }

        // A sends the highlighted item only when OnSelected found item data for it.
        if (_isItemSelected && Input.GetButtonDown("A"))
            _labDevice.OnItemDrop(_itemSelected.id);

        if (_labDevice.ingredientDataIds.Count == 2 && Input.GetButtonDown("X"))
            Craft();

        if (_labDevice.ingredientDataIds.Count > 0 && Input.GetButtonDown("Y"))
            Clear();
    }

    private void OnSelected(ContainerUI containerUI, int order)
    {
        // Reads the item at this grid slot; an id of 0 marks an empty slot, which hides the
        // tooltip.
        _itemSelected = containerUI.container.GetItemByPlace((ushort)order);
        _isItemSelected = false;
        if (_itemSelected.id > 0)
        {
            if (ItemManager.Instance.GetItemData(_itemSelected.dataId, out ItemData itemData))
            {
                _itemDataSelected = itemData;
                _isItemSelected = true;
                PlayerUI.Instance.OnItemMouseOver(_itemSelected, _itemDataSelected, selectedFrame.position);
            }
            else
            {
                Debug.Log("CookUI.OnSelected no itemData with id=" + _itemSelected.dataId);
            }
        }
        else
        {
            PlayerUI.Instance.OnItemMouseOut();
        }
    }

    private void OnItemDoubleClick(Item item)
    {
        _labDevice.OnItemDrop(item.id);
    }
}
