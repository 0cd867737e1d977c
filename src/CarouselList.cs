/*
 * A left/right option picker: options holds the entries, Value indexes them, and the label shows
 * the current entry, localized from the "UI" table when _localize is set. The arrow buttons, and
 * the d-pad or left stick while the picker is selected, move the value with wrap-around. Each
 * change fires onValueChanged.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class CarouselList : MonoBehaviour, ISelectHandler, IEventSystemHandler, IDeselectHandler
{
    [SerializeField] TextMeshProUGUI _labelText;
    public bool selected;
    public List<string> options = new List<string>();
    int _value;
    /// <summary>
    /// Setting Value goes through SetValue, so the label updates and onValueChanged fires.
    /// </summary>
    public int Value
    {
        get => _value;
        set => SetValue(value);
    }

    [SerializeField] bool _localize;
    void Awake()
    {
        // Subscribed once in Awake and removed in OnDestroy, so the label follows locale changes
        // even while the object is disabled.
        if (_localize)
        {
            LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
        }
    }
    void OnEnable()
    {
        // Covers an object that was already selected before it was enabled, for which OnSelect
        // does not arrive.
        selected = EventSystem.current.currentSelectedGameObject == gameObject;

        // Redraws the label and raises onValueChanged again with the current index.
        SetValue(_value);
    }
    void OnDestroy()
    {
        if (_localize)
        {
            LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
        }
    }
    void Update()
    {
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad)
        {
            if (selected)
            {
                if (GetDpadLeftDown() || GetLSLeftDown())
                {
                    OnLeftButton();
                }
                else if (GetDpadRightDown() || GetLSRightDown())
                {
                    OnRightButton();
                }
            }
        }
    }
    public void SetSelected(bool s)
    {
        selected = s;
    }
    public void OnSelect(BaseEventData eventData)
    {
        SetSelected(true);
    }
    public void OnDeselect(BaseEventData eventData)
    {
        SetSelected(false);
    }

	public void OnLeftButton()
	{
		int v = _value;
		// Wraps from the first entry to the last.
		if (v <= 0)
		{
			SetValue(options.Count - 1);
			return;
		}

		SetValue(v - 1);
	}
	public void OnRightButton()
	{
		int v = _value;
		// Wraps from the last entry to the first.
		if (v >= options.Count - 1)
		{
			SetValue(0);
			return;
		}

		SetValue(v + 1);
	}
    void SetValue(int v)
    {
        // An index past the end leaves the value and the label unchanged.
        if (v >= options.Count) return;
        _value = v;

        var str = options[v];
        if (_localize)
        {
            str = LocalizationSettings.StringDatabase.GetLocalizedString("UI", str);
        }
        _labelText.text = str;

        onValueChanged?.Invoke(_value);
    }

	/// <summary>
	/// Edge detection: returns true only on the frame the axis first passes -0.5, and false while
	/// it stays held until it comes back inside the threshold. Pressing this direction also clears
	/// the opposite flag.
	/// </summary>
	public bool GetDpadLeftDown()
    {
        if (Input.GetAxis("DpadHorizontal") < -.5f)
        {
            if (!_isDpadLeftDown)
            {
                _isDpadLeftDown = true;
                _isDpadRightDown = false;
                return true;
            }
        }
        else
        {
            _isDpadLeftDown = false;
        }
        return false;
    }
    public bool GetDpadRightDown()
    {
        if (Input.GetAxis("DpadHorizontal") > .5f)
        {
            if (!_isDpadRightDown)
            {
                _isDpadRightDown = true;
                _isDpadLeftDown = false;
                return true;
            }
        }
        else
        {
            _isDpadRightDown = false;
        }
        return false;
    }
    /// <summary>
    /// Same edge test on the left stick's horizontal axis.
    /// </summary>
    public bool GetLSLeftDown()
    {
        if (Input.GetAxis("LeftHorizontal") < -.5f)
        {
            if (!_isLSLeftDown)
            {
                _isLSLeftDown = true;
                _isLSRightDown = false;
                return true;
            }
        }
        else
        {
            _isLSLeftDown = false;
        }
        return false;
    }
    public bool GetLSRightDown()
    {
        if (Input.GetAxis("LeftHorizontal") > .5f)
        {
            if (!_isLSRightDown)
            {
                _isLSRightDown = true;
                _isLSLeftDown = false;
                return true;
            }
        }
        else
        {
            _isLSRightDown = false;
        }
        return false;
    }

    /// <summary>
    /// Resets to index 0 without firing onValueChanged.
    /// </summary>
    public void ClearOptions()
    {
        options.Clear();
        _labelText.text = "";
        _value = 0;
    }
    void OnSelectedLocaleChanged(Locale obj)
    {
        // Reads the current option's key from the "UI" table again.
        _labelText.text = LocalizationSettings.StringDatabase.GetLocalizedString("UI", this.options[_value]);
    }

    bool _isDpadLeftDown;
    bool _isDpadRightDown;
    bool _isLSLeftDown;
    bool _isLSRightDown;

    public UnityEvent<int> onValueChanged;
}
