/*
 * Lets a gamepad change a TMP_Dropdown without opening it. While its object is selected, each new
 * push left or right on the d-pad or left stick moves the dropdown value by one, with wrap-around.
 * Selection is tracked through the EventSystem select and deselect callbacks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;


public class GamepadDD : MonoBehaviour, ISelectHandler, IEventSystemHandler, IDeselectHandler
{
    TMP_Dropdown _dd;
    public bool selected;

    void Awake()
    {
        // Requires a TMP_Dropdown on the same GameObject.
        _dd = GetComponent<TMP_Dropdown>();
    }

    void OnEnable()
    {
        // OnSelect does not arrive for an object that was selected before it was enabled, so the
        // state is read directly.
        selected = EventSystem.current.currentSelectedGameObject == gameObject;
    }

    void Update()
    {
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad)
        {
            if (selected)
            {
                int v = _dd.value;
                // Right is checked first and wins when both directions are pushed in the same
                // frame. Example: with 3 options at index 2, a right push wraps to 0.
                if (GetDpadRightDown() || GetLSRightDown())
                {
                    v++;
                    if (v >= _dd.options.Count)
                    {
                        v = 0;
                    }
                }
                else if (GetDpadLeftDown() || GetLSLeftDown())
                {
                    v--;
                    if (v < 0)
                    {
                        v = _dd.options.Count - 1;
                    }
                }

                // Assigns only on a change, since setting value on a TMP_Dropdown raises its
                // onValueChanged.
                if (v != _dd.value)
                {
                    _dd.value = v;
                }
            }
        }
    }

    public void SetSelected(bool s)
    {
        if (s == selected) return;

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

    #region DPAD
    bool isDpadLeftDown;
    /// <summary>
    /// Returns true only on the frame the d-pad first crosses -0.5; it must come back past the
    /// threshold before it fires again.
    /// </summary>
    public bool GetDpadLeftDown()
    {
        if (Input.GetAxis("DpadHorizontal") < -.5f)
        {
            if (!isDpadLeftDown)
            {
                isDpadLeftDown = true;
                isDpadRightDown = false;
                return true;
            }
        }
        else
        {
            isDpadLeftDown = false;
        }
        return false;
    }

    bool isDpadRightDown;
    public bool GetDpadRightDown()
    {
        if (Input.GetAxis("DpadHorizontal") > .5f)
        {
            if (!isDpadRightDown)
            {
                isDpadRightDown = true;
                isDpadLeftDown = false;
                return true;
            }
        }
        else
        {
            isDpadRightDown = false;
        }
        return false;
    }

    #endregion

    bool isLSLeftDown;
    /// <summary>
    /// Same edge test on the left stick's horizontal axis.
    /// </summary>
    public bool GetLSLeftDown()
    {
        if (Input.GetAxis("LeftHorizontal") < -.5f)
        {
            if (!isLSLeftDown)
            {
                isLSLeftDown = true;
                isLSRightDown = false;
                return true;
            }
        }
        else
        {
            isLSLeftDown = false;
        }
        return false;
    }

    bool isLSRightDown;
    public bool GetLSRightDown()
    {
        if (Input.GetAxis("LeftHorizontal") > .5f)
        {
            if (!isLSRightDown)
            {
                isLSRightDown = true;
                isLSLeftDown = false;
                return true;
            }
        }
        else
        {
            isLSRightDown = false;
        }
        return false;
    }
}
