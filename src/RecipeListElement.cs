/*
 * Drives one selectable recipe row, with its icon, name, an optional property text and a locked
 * icon. It forwards selection and use to callbacks registered with an id. Selection comes from the
 * EventSystem and sets a highlight; use comes from a pointer click, or from the A button while the
 * row is selected and a gamepad is active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RecipeListElement : MonoBehaviour, IPointerClickHandler, ISelectHandler, IDeselectHandler
{
    [SerializeField] Image _icon;
    [SerializeField] Image _lockedIcon;
    [SerializeField] TextMeshProUGUI _name, _property;
    [SerializeField] GameObject selectedGO;
    public bool active = true;
    public bool selected = false;

    /// <summary>
    /// Each callback only fires while its flag is set; the Remove methods just clear the flag.
    /// </summary>
    bool useUseCallback = false;
    System.Action<ushort> _onUse;
    bool useSelectCallback = false;
    System.Action<ushort> _onSelect;
    ushort _id;
    [SerializeField] Selectable selectable;

    private void Awake()
    {
        selectable = GetComponent<Selectable>();
    }

    private void OnEnable()
    {
        selectable.interactable = true;
    }

    private void OnDisable()
    {
        useUseCallback = useSelectCallback = false;
        SetSelected(false);
    }

    public void Update()
    {
        if (useUseCallback && selected && PlayerInput.Instance.isGamepadActive && Input.GetButtonDown("A")) _onUse?.Invoke(_id); 
    }

    public void Set(Sprite sprite, string name, string property, bool isOpened = true)
    {
        _icon.sprite = sprite;
        _name.text = name;
        _lockedIcon.gameObject.SetActive(!isOpened);
        // With a property, the name's rect right is set to 140 to leave room for it; without one,
        // the property is hidden and the right goes back to 20.
        if (property != "")
        {
            if (!_property.gameObject.activeSelf) _property.gameObject.SetActive(true);
            _property.text = property;
            _name.rectTransform.SetRight(140);
        }
        else
        {
            _property.gameObject.SetActive(false);
            _name.rectTransform.SetRight(20);
        }
    }

    public void SetSelectCallback(System.Action<ushort> action, ushort id)
    {
        _onSelect = action;
        _id = id;
        useSelectCallback = true;
    }

    public void RemoveSelectCallback()
    {
        useSelectCallback = false;
    }

    public void SetUseCallback(System.Action<ushort> action, ushort id)
    {
        _onUse = action;
        _id = id;
        useUseCallback = true;
    }

    public void RemoveUseCallback()
    {
        useUseCallback = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (useUseCallback) _onUse?.Invoke(_id);
    }

    public void SetSelected(bool s)
    {
        if (s == selected) return;
        selected = s;
        selectedGO.SetActive(selected);
    }

    public void OnSelect(BaseEventData eventData)
    {
        SetSelected(true);
        if (useSelectCallback) _onSelect?.Invoke(_id);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        SetSelected(false);
    }
}
