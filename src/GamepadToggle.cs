/*
 * Flips a Toggle from the gamepad: while its object is selected, each new push left or right on
 * the d-pad or left stick inverts isOn. Edge detection in the four Get...Down helpers makes one
 * push count once, however long it is held.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GamepadToggle : MonoBehaviour, ISelectHandler, IEventSystemHandler, IDeselectHandler
{
    Toggle _toggle;
    bool isSelected;

    void Awake()
    {
        _toggle = GetComponent<Toggle>();
    }

    void OnEnable()
    {
        // Reads selection directly, since OnSelect does not arrive for an object that was selected
        // before it was enabled.
        isSelected = EventSystem.current.currentSelectedGameObject == gameObject;
    }

    void Update()
    {
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad)
        {
            if (isSelected)
            {
                // Any direction flips the toggle. Evaluation stops at the first helper that
                // returns true, so the later helpers skip their flag update that frame.
                if (GetDpadRightDown() || GetDpadLeftDown() || GetLSRightDown() || GetLSLeftDown())
                {
                    _toggle.isOn = !_toggle.isOn;
                }
            }
        }
    }

    public void SetSelected(bool s)
    {
        if (s == isSelected) return;
        
        isSelected = s;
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
    /// Returns true only on the frame the axis first passes -0.5, and false while held until the
    /// axis returns inside the threshold. It also clears the opposite flag.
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
