/*
 * Lays out a rectangular window of a networked container as a grid of pooled ContainerItemUI
 * widgets and keeps it in sync. SetContainer subscribes to the container's add, remove, change and
 * value-change events, and each event refreshes one slot through UpdateItem. The visible window
 * covers places offset through offset plus width times height minus one. Drops, sorts and the sort
 * and take-all buttons only send server RPCs. The grid changes when the server's change comes back
 * through those events. The widgets stay at their cells; the drag or sort only snaps them home.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class ContainerUI : MonoBehaviour, IDropHandler
{
    private bool _debugLog;

    public ContainerNet container;
    [SerializeField] private ContainerItemUI invItemImg;
    public Vector2Int size;
    public int offset;
    public RectTransform rectTransform;
    [SerializeField] private RectTransform itemSpawnRoot;

    /// <summary>
    /// A cell is 88 units with a 16-unit border, so a 5 by 4 grid is 5*88+32 = 472 wide and 4*88+32
    /// = 384 high.
    /// </summary>
    private const int k_RectBorder = 16;
    private const int k_RectElement = 88;

    /// <summary>
    /// Widget pool indexed by cell (place minus offset); it grows to fit the grid but never
    /// shrinks.
    /// </summary>
    private List<ContainerItemUI> _containerItemUI = new List<ContainerItemUI>();

    private bool _started;
    /// <summary>
    /// Lets Start fill the grid when SetContainer ran before Start; after Start, SetContainer
    /// refreshes by itself.
    /// </summary>
    private bool _setBeforeStart;
    
    public bool showMoney;
    [SerializeField] private RectTransform moneyRT;
    [SerializeField] private TextMeshProUGUI moneyText;

    public System.Action<Item> onItemDoubleClick;
    public System.Action<Item> onItemMMBClick;

    public bool isShop;

    public bool restrictDropItems;

    private void Awake()
    {
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.storageUI);

        rectTransform = transform as RectTransform;
        if (itemSpawnRoot == null)
            itemSpawnRoot = rectTransform;
    }

    private void Start()
    {
        if (_setBeforeStart)
        {
            UpdateItems();
        }

        _started = true;
    }

    private void OnDisable()
    {
        // Returns any lifted widget to the spawn root so it does not stay drawn on the PlayerUI
        // root after the window closes.
        if (!Master.Instance.isApplicationQuitting)
        {
            foreach (var item in _containerItemUI)
            {
                item.Reset(itemSpawnRoot);
            }
        }
    }

    private void OnValidate()
    {
        rectTransform = transform as RectTransform;
        rectTransform.sizeDelta = new Vector2(k_RectElement * size.x + 2 * k_RectBorder, k_RectElement * size.y + 2 * k_RectBorder);
    }

    public void SetContainer(ContainerNet c, bool forceSize = false)
    {
        // Setting the same container again does nothing, so events are not subscribed twice.
        if (container == c) return;

        if (_debugLog)
            Debug.Log($"{nameof(ContainerUI)}.{nameof(SetContainer)} {c.id.Value}, {size}, {offset}");

        // Unsubscribes from the old container before switching, so its events stop updating this
        // grid.
        if (container != null)
        {
            container.onAdd -= UpdateItem;
            container.onRemove -= UpdateItem;
            container.onChange -= UpdateItem;
            container.onValueChange -= UpdateItem;
            if (container.hasMoney && showMoney)
            {
                container.money.OnValueChanged -= OnMoneyChange;
            }
        }

        container = c;
        // The container's own size is used only when none is set in the inspector or when
        // forceSize is passed.
        if (size == Vector2Int.zero || forceSize) size = c.size.Value;
        PrepareContainer();

        container.onAdd += UpdateItem;
        container.onRemove += UpdateItem;
        container.onChange += UpdateItem;
        container.onValueChange += UpdateItem;
        if (container.hasMoney && showMoney)
        {
            container.money.OnValueChanged += OnMoneyChange;
            // Passes the current value as both old and new to fill the money label right away.
            OnMoneyChange(container.money.Value, container.money.Value); // call to set text
        }

        _setBeforeStart = true;
        if (_started)
        {
            UpdateItems();
        }

        
        if (moneyRT != null)
            moneyRT.gameObject.SetActive(showMoney);
    }

    private void PrepareContainer()
    {
        if (_debugLog)
            Debug.Log($"{nameof(ContainerUI)}.{nameof(PrepareContainer)} {container.id.Value}, {size}");

        int gridSize = size.x * size.y;
        rectTransform = transform as RectTransform;
        rectTransform.sizeDelta = new Vector2(k_RectElement * size.x + 2 * k_RectBorder, k_RectElement * size.y + 2 * k_RectBorder);

        // Existing widgets are reused, and only the shortfall is instantiated under the spawn
        // root.
        while (_containerItemUI.Count < gridSize)
        {
            var go = Instantiate(invItemImg, itemSpawnRoot, false);
            go.gameObject.SetActive(false);
            _containerItemUI.Add(go);
        }

        for (byte i = 0; i < _containerItemUI.Count; i++)
        {
            if (i < gridSize)
            {
                // Cells fill row by row from the top-left, 20 units in from the corner; with a
                // width of 5, cell 7 goes to (2*88+20, -(1*88+20)) = (196, -108).
                var x = i % size.x * k_RectElement + 20;
                var y = i / size.x * k_RectElement + 20;
                _containerItemUI[i].SetPos(x, -y);
                _containerItemUI[i].place = (ushort) (i + offset);
            }

            // All widgets are hidden here, and UpdateItems or UpdateItem shows the occupied ones.
            _containerItemUI[i].gameObject.SetActive(false);
        }
    }

    public void SetAnchoredPosition(Vector2 p)
    {
        rectTransform = transform as RectTransform;
        rectTransform.anchoredPosition = p;
    }

    public Vector2 GetSize()
    {
        return rectTransform.sizeDelta;
    }

    public void OnDrop(PointerEventData eventData)
    {
        var dragItemUI = eventData.pointerDrag.GetComponent<ContainerItemUI>();
        if (dragItemUI == null) return;

        dragItemUI.dropping = false;

        // A release outside the rectangle only clears dropping, so the item snaps back without
        // moving or falling into the world.
        if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition))
        {
            // The null camera suits a screen-space overlay canvas; the result is relative to the
            // rectangle's pivot.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, null, out Vector2 localPosition);

            if (_debugLog)
                Debug.Log($"{nameof(ContainerUI)}.{nameof(OnDrop)} Move item itemId={dragItemUI.itemId}, {eventData.position}, {localPosition}, {GetCellPos(localPosition)}, {GetCellOrder(localPosition)}");

            ushort newPlace = GetCellOrder(localPosition);
            ushort fromContId = dragItemUI.contUI.container.id.Value;
            ushort toContId = container.id.Value;
            if (_debugLog)
                Debug.Log($"{nameof(ContainerUI)}.{nameof(OnDrop)} {dragItemUI.place}!={newPlace} || {fromContId}!={toContId}");
            // No RPC is sent when the item is released on its own cell of the same container.
            if (dragItemUI.place != newPlace || fromContId != toContId)
            {
                ContainerManager.Instance.OnItemDragServerRpc(dragItemUI.itemId, toContId, newPlace);
            }
        }

        // Ends the drag directly so the widget returns home whether or not a move was requested.
        dragItemUI.OnEndDrag(eventData);
    }

    public Vector2Int GetCellPos(Vector2 p)
    {
        Vector2Int result = Vector2Int.zero;
        // Shifting by half the size makes the origin the bottom-left corner when the pivot is
        // centered, so y counts rows upward.
        p += rectTransform.sizeDelta / 2;
        result.x = Mathf.FloorToInt((p.x - k_RectBorder) / k_RectElement);
        // Points in the border or just outside snap to the nearest edge cell instead of going out
        // of range.
        if (result.x < 0) result.x = 0;
        if (result.x >= size.x) result.x = size.x - 1;
        result.y = Mathf.FloorToInt((p.y - k_RectBorder) / k_RectElement);
        if (result.y < 0) result.y = 0;
        if (result.y >= size.y) result.y = size.y - 1;

        return result;
    }

    public ushort GetCellOrder(Vector2 p)
    {
        var pos = GetCellPos(p);
        // Flips the row so place numbers run from the top like PrepareContainer; in a 5 by 4 grid
        // with offset 0, local point (-100, 100) becomes (136, 292), cell (1, 3), and place
        // (4-3-1)*5+1 = 1.
        return (ushort) ((size.y - pos.y - 1) * size.x + pos.x + offset);
    }

    public void UpdateItems()
    {
        if (_debugLog)
            Debug.Log($"{nameof(ContainerUI)}.{nameof(UpdateItems)} {container.id.Value}");

        var gridSize = size.x * size.y;
        for (int j = 0; j < gridSize; j++)
        {
            // Widget j shows the item at place offset plus j.
            var hasItem = container.GetItemByPlace((ushort)(offset + j), out var i);
            if (hasItem)
            {
                _containerItemUI[j].Set(i, this);
                _containerItemUI[j].gameObject.SetActive(true);
            }
            else
            {
                _containerItemUI[j].gameObject.SetActive(false);
            }
        }
    }

    public void UpdateItem(ushort place)
    {
        // Events for places outside this window are ignored; with offset 20 and a 5 by 4 grid only
        // places 20 through 39 are handled.
        if (place < offset || place >= offset + size.x * size.y) return;

        if (_debugLog)
            Debug.Log($"{nameof(ContainerUI)}.{nameof(UpdateItem)} containerId={container.id.Value}, size={size}, offset={offset}, {place}");

        var item = container.GetItemByPlace(place);
        // An item id of 0 marks an empty place.
        if (item.id > 0)
        {
            _containerItemUI[place - offset].gameObject.SetActive(true);
            _containerItemUI[place - offset].Set(item, this);
        }
        else
        {
            _containerItemUI[place - offset].gameObject.SetActive(false);
        }
    }

    private void OnMoneyChange(ulong oldVal, ulong newVal)
    {
        moneyText.text = newVal.ToString();
    }

    private byte _selected;

    public void OnSelect(byte order)
    {
        _selected = order;
    }

    public bool OnBeginSort(byte place, out ContainerItemUI containerItemUI)
    {
        if (_debugLog)
            Debug.Log($"{nameof(ContainerUI)}.{nameof(OnBeginSort)} place={place}");

        _selected = place;
        // The given place is used directly as a widget index, with no offset subtracted.
        containerItemUI = _containerItemUI[place];

        // A cell counts as holding an item only when its widget has a nonzero item id, and only
        // then is it lifted.
        if (containerItemUI.itemId > 0)
        {
            containerItemUI.OnBeginSort();
            SoundManager.Instance.Play(SoundEvent.ButtonPlus);
            return true;
        }

        return false;
    }

    public void OnEndSort(ContainerItemUI containerItemUI, byte place)
    {
        if (_debugLog)
            Debug.Log($"{nameof(ContainerUI)}.{nameof(OnEndSort)} place={place}");

        _selected = place;
        containerItemUI.OnEndSort();

        ushort fromContId = containerItemUI.item.contId;
        ushort toContId = container.id.Value;
        // The RPC is sent only when the target place or container differs from where the item
        // already is.
        if (containerItemUI.place != place || fromContId != toContId)
        {
            ContainerManager.Instance.OnItemDragServerRpc(containerItemUI.itemId, toContId, place);
        }

        SoundManager.Instance.Play(SoundEvent.ButtonMinus);
    }

    public void OnItemDoubleClick(Item item)
    {
        // Nothing happens unless the owner has subscribed to these callbacks.
        onItemDoubleClick?.Invoke(item);
    }

    public void OnItemMMBClick(Item item)
    {
        onItemMMBClick?.Invoke(item);
    }

    public void Sort()
    {
        // The sort itself happens on the server, and the reordered items come back through the
        // container events.
        container.SortServerRpc();
        SoundManager.Instance.Play(SoundEvent.UISort);
    }

    public void TakeAll()
    {
        container.TakeAllServerRpc();
        SoundManager.Instance.Play(SoundEvent.UISort);
    }
}
