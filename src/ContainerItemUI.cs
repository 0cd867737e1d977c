/*
 * Shows one item in a container slot as an icon, an amount or charge label and a durability bar,
 * and turns pointer input on it into game actions. Dragging lifts the widget onto the PlayerUI
 * root so it follows the mouse, and on release it snaps back to the home parent and position saved
 * by Start or SetPos. If no drop target cleared dropping first, the item is dropped into the
 * world. Sorting uses the same lift-and-restore path through OnBeginSort, OnSort and OnEndSort.
 * Hover is forwarded to PlayerUI, and clicks go to ItemManager or to the owning ContainerUI.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Serialization;

public class ContainerItemUI : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler,
    IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    private bool _debugLog;

    private RectTransform _rectTransform;
    /// <summary>
    /// Home local position, captured by Start and SetPos, which OnEndDrag, OnEndSort and Reset
    /// restore.
    /// </summary>
    private Vector3 _pos;
    private Transform _parent;
    /// <summary>
    /// Added to the pointer while sorting so the lifted widget sits 20 units right of and above the
    /// cursor rather than under it.
    /// </summary>
    private readonly Vector2 _sortPosOffset = new Vector2(20, 20);

    private TextMeshProUGUI _text;
    [SerializeField] private RectTransform _durabilityRT;

    private bool _initialized;
    /// <summary>
    /// Set only by SetPos, so Reset does nothing for a widget that was never placed in a grid.
    /// </summary>
    private bool _isSet;

    [SerializeField] private Image _image;

    private bool _dragging;
    /// <summary>
    /// Set in OnBeginDrag and cleared by a drop target's OnDrop; when still true in OnEndDrag the
    /// item is dropped into the world.
    /// </summary>
    public bool dropping;

    public uint itemId;
    public Item item;
    public ItemData itemData;
    public ushort place;
    public ContainerUI contUI;

    public bool hasAction;
    public string actionDescription;

    private bool _sorting;

    [SerializeField] private GameObject sellHover;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.storageItemUI);
        
        if (!_initialized)
        {
            Init();
        }
    }

    private void Start()
    {
        if (_debugLog)
            Debug.Log($"{nameof(ContainerItemUI)}.{nameof(Start)} itemId={itemId}, pos={_rectTransform.localPosition}", this);

        // Saves the home parent and position in case SetPos has not run yet; SetPos overwrites
        // both when it does.
        _parent = transform.parent;
        _pos = _rectTransform.localPosition;
    }

    private void OnEnable()
    {
        CheckOnHover();
    }

    private void Init()
    {
        _rectTransform = GetComponent<RectTransform>();
        _text = GetComponentInChildren<TextMeshProUGUI>();

        _initialized = true;
    }

    public void Set(Item item, ContainerUI c)
    {
        if (!_initialized) Init();

        itemId = item.id;
        this.item = item;
        contUI = c;

        // Without matching item data the widget keeps its previous icon and labels, because Upd is
        // skipped.
        if (ItemManager.Instance.GetItemData(this.item.dataId, out ItemData d))
        {
            itemData = d;
            Upd();
        }
        else
        {
            Debug.Log($"{nameof(ContainerItemUI)}.{nameof(Set)} no itemData with id={this.item.dataId}");
        }
    }

    public void SetPos(float x, float y)
    {
        if (_debugLog)
            Debug.Log($"{nameof(ContainerItemUI)}.{nameof(SetPos)} itemId={itemId}, {_pos}", this);

        if (!_initialized) Init();

        _rectTransform.anchoredPosition = new Vector2(x, y);
        _pos = _rectTransform.localPosition;
        _parent = transform.parent;
        _isSet = true;
    }

    public void Upd()
    {
        if (!_initialized) Init();

        _image.sprite = itemData.icon;
        CheckOnHover();

        // Stackable items show their amount; single items with a charge show it as, for example,
        // "3/10"; other items hide the label.
        if (itemData.maxStack != 1)
        {
            _text.gameObject.SetActive(true);
            _text.text = item.amount.ToString();
        }
        else if (itemData.maxCharge != 0)
        {
            _text.gameObject.SetActive(true);
            _text.text = $"{item.charge}/{itemData.maxCharge}";
        }
        else
        {
            _text.gameObject.SetActive(false);
        }

        if (itemData.durability > 0)
        {
            _durabilityRT.transform.parent.gameObject.SetActive(true);
            // The bar is scaled from a full width of 56, so durability 30 of a maximum 60 gives a
            // width of 28.
            _durabilityRT.sizeDelta = new Vector2(56f * item.durability / itemData.durability, _durabilityRT.sizeDelta.y);
        }
        else
        {
            _durabilityRT.transform.parent.gameObject.SetActive(false);
        }
    }

    private void CheckOnHover()
    {
        // itemData is still null before the first Set, for example when OnEnable runs on a freshly
        // spawned widget.
        if (itemData == null) return;
        // The overlay appears only while the player is in a shop and only for items marked as not
        // sellable.
        bool enable = PlayerInventory.Instance.state == PlayerInventory.State.Shop && itemData.playerCantSell;
        sellHover.SetActive(enable);
    }

    public void SetAction(string s)
    {
        actionDescription = s;
        hasAction = s != "";
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Reparenting to the PlayerUI root makes the widget draw above every container while it
        // follows the mouse.
        transform.SetParent(PlayerUI.Instance.transform);
        transform.position = Input.mousePosition;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (_debugLog)
            Debug.Log($"{nameof(ContainerItemUI)}.{nameof(OnBeginDrag)} itemId={itemId}", this);

        // Turning off raycasts on the dragged image lets the pointer reach the drop target
        // underneath it.
        _image.raycastTarget = false;
        // Drops into the world are allowed only if neither the item nor the source container
        // forbids them.
        dropping = !itemData.playerCantDrop && !contUI.restrictDropItems;
        _dragging = true;
        SoundManager.Instance.Play(SoundEvent.ButtonPlus);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Drop targets call this method directly as well, so it can also run for a widget that
        // OnBeginDrag never started.
        if (!_dragging) return;

        if (_debugLog)
            Debug.Log($"{nameof(ContainerItemUI)}.{nameof(OnEndDrag)} itemId={itemId}", this);

        // Reparents with worldPositionStays false so the saved local position puts the widget back
        // in its cell.
        transform.SetParent(_parent, false);
        _rectTransform.localPosition = _pos;
        if (_debugLog)
            Debug.Log($"- {_rectTransform.localPosition}={_pos}");

        _image.raycastTarget = true;

        // Unity delivers the drop event before end-drag, so a ContainerUI or CookingPotUI under
        // the pointer has already set this to false.
        if (dropping)
        {
            var p = PlayerInventory.Instance.GetDropPos();
            ContainerManager.Instance.OnItemDrop(itemId, p, PlayerMovement.Instance.transform.rotation);
        }
        else
        {
            SoundManager.Instance.Play(SoundEvent.ButtonMinus);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        PlayerUI.Instance.OnItemMouseOver(item, itemData, _rectTransform.position);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        PlayerUI.Instance.OnItemMouseOut();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Right click uses the item, a left double click and a middle click are forwarded to the
        // owning ContainerUI, and a single left click does nothing.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            ItemManager.Instance.OnItemUse(itemId, itemData);
        }
        else if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (eventData.clickCount == 2)
                contUI.OnItemDoubleClick(item);
        }
        else if(eventData.button == PointerEventData.InputButton.Middle)
        {
            contUI.OnItemMMBClick(item);
        }
    }

    public void OnSort(Vector2 pos)
    {
        transform.SetParent(PlayerUI.Instance.transform);
        transform.position = pos + _sortPosOffset;
    }

    public void OnBeginSort()
    {
        if (_debugLog)
            Debug.Log($"{nameof(ContainerItemUI)}.{nameof(OnBeginSort)} _sorting={_sorting}", this);

        _image.raycastTarget = false;
        _sorting = true;
    }

    public void OnEndSort()
    {
        if (_debugLog)
            Debug.Log($"{nameof(ContainerItemUI)}.{nameof(OnEndSort)} _sorting={_sorting}", this);

        // Skips restoring a widget that OnBeginSort never lifted.
        if (!_sorting) return;

        transform.SetParent(_parent);
        _rectTransform.localPosition = _pos;
        _image.raycastTarget = true;
    }

    public void Reset(Transform parent)
    {
        // Called by ContainerUI.OnDisable to pull widgets back if they were left on the PlayerUI
        // root mid-drag or mid-sort, and to clear their drag and sort flags.
        if (!_isSet) return;

        _sorting = false;
        _dragging = false;
        dropping = false;
        transform.SetParent(parent, false);
        _rectTransform.localPosition = _pos;
        _image.raycastTarget = true;
    }
}
