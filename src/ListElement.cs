/*
 * Drives one reusable list row made of an icon, a name, optional property text, status icons and
 * optional callbacks keyed by a stored id. Callers fill it through either Set overload, then
 * attach a use callback, fired by a pointer click or gamepad A while selected, and a select
 * callback, fired when the event system selects the row. OnDisable drops the callbacks, selection,
 * text colour, icon alpha and lock so a pooled row starts without leftover state. A countdown
 * timer icon runs as a coroutine hosted on PlayerUI.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Object = UnityEngine.Object;

public class ListElement : MonoBehaviour, IPointerClickHandler, ISelectHandler, IDeselectHandler
{
    [SerializeField] private Image _backgroundImage;
    [SerializeField] private Image _icon;
    [SerializeField] private Image _lockedIcon;
    [SerializeField] private TextMeshProUGUI _name;
    [SerializeField] private TextMeshProUGUI _property;
    [SerializeField] private Image _checkIcon;
    [SerializeField] private Image _timerIcon;
    [SerializeField] private Image _followIcon;
    [SerializeField] private Image _newIcon;
    [SerializeField] private GameObject selectedGO;
    /// <summary>
    /// Set only in its declaration and not read here.
    /// </summary>
    public bool active = true;
    public bool isSelectable = true;
    public bool selected;
    /// <summary>
    /// Background tint for rows that are not yet opened.
    /// </summary>
    [SerializeField] private Color lockedColor;
    private bool useUseCallback;
    private Action<ushort> _onUse;
    private bool useSelectCallback;
    private Action<ushort> _onSelect;
    /// <summary>
    /// Shared by both callbacks, so the id from whichever of SetSelectCallback or SetUseCallback
    /// ran last is the one passed.
    /// </summary>
    private ushort _id;
    public Selectable selectable;
    private Coroutine _timerCoroutine;
    private bool _isTimerActive;
    private Color _textColor = Color.white;

    private void Awake()
    {
        selectable = GetComponent<Selectable>();
    }

    private void OnEnable()
    {
        selectable.interactable = isSelectable;
        _backgroundImage.color = Color.white;
    }

    private void OnDisable()
    {
        RemoveSelectCallback();
        RemoveUseCallback();
        SetSelected(false);
        // Restores the default white text colour.
        SetTextColor(_textColor);
        SetIconAlpha(1);
        SetLocked(false);
    }

    public void Set(Sprite sprite, string name, string property, bool isOpened = true)
    {
        _icon.sprite = sprite;

        // Unopened rows hide the real name and show the locked icon.
        _name.text = isOpened ? name : "? ? ?";
        _checkIcon.gameObject.SetActive(false);
        _timerIcon.gameObject.SetActive(false);
        _followIcon.gameObject.SetActive(false);
        _newIcon.gameObject.SetActive(false);
        _lockedIcon.gameObject.SetActive(!isOpened);

        if (property != "")
        {
            if (!_property.gameObject.activeSelf) _property.gameObject.SetActive(true);
            _property.text = property;
            // Reserves a wider right margin (140) for the property text than when it is hidden
            // (20).
            _name.rectTransform.SetRight(140);
            // When a property is shown, the background is tinted for unopened rows only and
            // otherwise keeps its current colour.
            if (!isOpened)
                _backgroundImage.color = lockedColor;
        }
        else
        {
            _property.gameObject.SetActive(false);
            _name.rectTransform.SetRight(20);
            _backgroundImage.color = !isOpened ? lockedColor : Color.white;
        }
    }

    public void Set(Sprite sprite, string name, bool check)
    {
        _icon.sprite = sprite;

        _name.text = name;
        _property.gameObject.SetActive(false);
        _timerIcon.gameObject.SetActive(false);
        _followIcon.gameObject.SetActive(false);
        _newIcon.gameObject.SetActive(false);
        _lockedIcon.gameObject.SetActive(false);
        _checkIcon.gameObject.SetActive(check);
    }

    public void SetFollow(bool v)
    {
        _followIcon.gameObject.SetActive(v);
    }

    public void SetNew(bool v)
    {
        _newIcon.gameObject.SetActive(v);
    }

    public void SetLocked(bool v)
    {
        _lockedIcon.gameObject.SetActive(v);
    }

    public void SetAutoTimer(ushort t, ushort max)
    {
        // Does nothing for an inactive row, so no timer starts.
        if (!gameObject.activeSelf) return;
        if (max > 0)
        {
            // Stops a timer still running on this row before starting another, so two countdowns
            // never share the icon.
            if (_isTimerActive) PlayerUI.Instance.StopCoroutine(_timerCoroutine);
            // Hosted on PlayerUI, which is why it is stopped there rather than on this row.
            _timerCoroutine = PlayerUI.Instance.StartCoroutine(AutoTimerC(t, max));
        }
        else
        {
            _timerIcon.gameObject.SetActive(false);
        }
    }

    private IEnumerator AutoTimerC(ushort t, ushort max)
    {
        _timerIcon.gameObject.SetActive(true);
        _isTimerActive = true;
        // Counts down from max - t, one step per second; t 2 and max 10 gives fills of 0.8, 0.7
        // down to 0.1, then the icon hides after 8 seconds. When t is at least max, the icon hides
        // at once.
        int timer = max - t;
        bool run = timer > 0;
        while (run)
        {
            _timerIcon.fillAmount = (1f * timer) / max;
            yield return new WaitForSeconds(1);
            if (--timer <= 0) run = false;
        }

        _isTimerActive = false;
        _timerIcon.gameObject.SetActive(false);
    }

    public void SetSelectCallback(Action<ushort> action, ushort id)
    {
        // Giving a row a select callback also makes it interactable, and removing the callback
        // makes it non-interactable again.
        selectable.interactable = isSelectable = true;
        _onSelect = action;
        _id = id;
        useSelectCallback = true;
    }

    public void RemoveSelectCallback()
    {
        selectable.interactable = isSelectable = false;
        useSelectCallback = false;
    }

    public void SetUseCallback(Action<ushort> action, ushort id)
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
        // Any click clears the new marker, with or without a use callback.
        SetNew(false);
    }

    public void SetSelectable(bool s)
    {
        selectable.interactable = isSelectable = s;
    }

    public void SetSelected(bool s)
    {
        // Skips repeat calls so the highlight object is toggled only on real changes.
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

    public void Update()
    {
        // Gamepad A on the selected row fires the use callback, matching a pointer click.
        if (useUseCallback && selected && PlayerInput.Instance.isGamepadActive && Input.GetButtonDown("A"))
        {
            _onUse?.Invoke(_id);
        }
    }

    public void SetTextColor(Color c)
    {
        _name.color = c;
        _property.color = c;
    }

    public void SetIconAlpha(float f)
    {
        Color c = _icon.color;
        c.a = f;
        _icon.color = c;
    }
}
