/*
 * Wraps Unity's legacy Input manager for the player, merging gamepad axes and buttons with
 * rebindable keyboard keys from AppSettingsManager into per-action queries that gameplay code
 * polls. A query that detects gamepad input calls SetGamepadActive(true), and a keyboard or mouse
 * hit calls SetGamepadActive(false). The last-used device is therefore tracked, copied to Master
 * and broadcast through onGamepadActive. Many action queries return false while CanProcessInput
 * fails. Triggers, D-pad and stick directions are axes, so press edges come from per-direction
 * flags that clear when the axis falls back. Fire edges compare against a held state sampled in
 * LateUpdate.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayerInput : MonoBehaviour
{
    /// <summary>
    /// Singleton assigned in OnEnable; a second instance logs errors and leaves Instance unchanged.
    /// </summary>
    public static PlayerInput Instance;

    /// <summary>
    /// Multiplies both look axes in GetMouseOrStickLookAxis, for mouse and stick alike.
    /// </summary>
    public static float LookSensitivity = 1f;
    /// <summary>
    /// Trigger axes count as pressed only above this value, for fire, aim, L2 and R2.
    /// </summary>
    public static float TriggerAxisThreshold = 0.4f;
    public static bool InvertYAxis = false;
    public static bool InvertXAxis = false;

    // -1 -> 1 values
    public const string mouseAxisHorizontal = "MouseX";
    public const string mouseAxisVertical = "MouseY";
    public const string mouseSwitchItem = "MouseScrollWheel";

    public const string gamepadAxisMoveHorizontal = "LeftHorizontal";
    public const string gamepadAxisMoveVertical = "LeftVertical";
    public const string gamepadAxisLookHorizontal = "RightHorizontal";
    public const string gamepadAxisLookVertical = "RightVertical";
    public const string gamepadAxisFire = "RightTrigger";
    public const string gamepadAxisAim = "LeftTrigger";
    public const string gamepadAxisDpadHorizontal = "DpadHorizontal";
    public const string gamepadAxisDpadVertical = "DpadVertical";

    // buttons
    public const string buttonFire = "Fire";
    public const string buttonRun = "R1";
    public const string buttonCrouch = "L1";
    public const string buttonJump = "A";
    public const string buttonUse = "X";
    public const string buttonReload = "Y";
    public const string buttonInventory = "B";
    public const string buttonBack = "B";
    public const string buttonMenu = "Start";
    public const string buttonDrop = "Vertical";
    public const string buttonRemove = "Y";
    public const string buttonLocator = "R3";

    public const string buttonSubmit = "Submit";
    public const string buttonCancel = "Cancel";

    /// <summary>
    /// Fire held state as sampled in the previous LateUpdate; GetFireInputDown and
    /// GetFireInputReleased compare against it.
    /// </summary>
    bool m_FireInputWasHeld;

    /// <summary>
    /// Each direction flag is true from the first frame its axis passes 0.5 until it falls back, so
    /// the matching Get method reports a press once instead of every frame.
    /// </summary>
    bool isDpadLeftDown;
    bool isDpadRightDown;
    bool isDpadUpDown;
    bool isDpadDownDown;
    bool isDpadUpUp;
    bool isDpadDownUp;
    bool isLSLeftDown;
    bool isLSRightDown;
    bool isLSUpDown;
    bool isLSDownDown;
    bool isL2Down;
    bool isR2Down;

    /// <summary>
    /// While true, CanProcessInput fails and most gated actions return false.
    /// </summary>
    public bool holdUse;
    public bool isGamepadActive;

    /// <summary>
    /// Raised by SetGamepadActive with the device state it stored, whenever the requested state
    /// differs from the current one.
    /// </summary>
    public System.Action<bool> onGamepadActive;

    public System.Action<AppSettings.Game> onGameSettingsChanging;
    public System.Action<AppSettings.Game> onGameSettingsApplied;

    public System.Action<AppSettings.Video> onVideoSettingsChanging;
    public System.Action<AppSettings.Video> onVideoSettingsApplied;

    public System.Action<AppSettings.Sound> onSoundSettingsChanging;
    public System.Action<AppSettings.Sound> onSoundSettingsApplied;

    public System.Action<AppSettings.Input> onInputSettingsChanging;
    public System.Action<AppSettings.Input> onInputSettingsApplied;

    private void Awake()
    {
        // The starting device comes from Master, but the disableGamepad setting overrides it.
        isGamepadActive = !AppSettingsManager.Instance.appSettings.input.disableGamepad && Master.Instance.isGamepadActive;
    }

    private void OnEnable()
    {
        if (Instance != null)
        {
            Debug.LogError("PlayerInput");
            Debug.LogError("Instance duplicate");
            return;
        }

        Instance = this;
    }

    void Update()
    {
        // Clearing the D-pad flags here re-arms a press once the pad is near centre, even in
        // frames where no caller polled the edge methods.
        if (isGamepadActive && Mathf.Abs(Input.GetAxis(gamepadAxisDpadHorizontal)) < 0.5f)
        {
            isDpadLeftDown = isDpadRightDown = false;
        }

        if (isGamepadActive && Mathf.Abs(Input.GetAxis(gamepadAxisDpadVertical)) < 0.5f)
        {
            isDpadUpDown = isDpadDownDown = false;
        }

        // Escape switches the tracked device back to keyboard and mouse.
        if (isGamepadActive && Input.GetKeyDown(KeyCode.Escape))
        {
            SetGamepadActive(false);
        }
    }

    private void LateUpdate()
    {
        // Handle fire input being held down
        m_FireInputWasHeld = GetFireInputHeld();
    }

    void SetGamepadActive(bool v)
    {
        // The early return stops repeated calls from re-raising onGamepadActive. With
        // disableGamepad set, a request for true still stores false.
        if (isGamepadActive == v)
        {
            return;
        }

        isGamepadActive = !AppSettingsManager.Instance.appSettings.input.disableGamepad && v;
        Master.Instance.isGamepadActive = isGamepadActive;
        onGamepadActive?.Invoke(isGamepadActive);
    }

    public bool CanProcessInput()
    {
        // Blocks gameplay actions while the inventory state is not at its default value, while use
        // is being held, or while the debug log window is open.
        return PlayerInventory.Instance.state == default && !holdUse && !IngameDebugConsole.DebugLogManager.Instance.IsLogWindowVisible;
    }
    public Vector3 GetMoveInput()
    {
        // Normalizing keeps diagonal keyboard movement from being faster: (1, 0, 1) becomes about
        // (0.707, 0, 0.707). Any non-zero input, including a partly tilted stick, becomes length
        // 1; zero stays zero.
        Vector3 move = new Vector3(GetKeyboardOrStickMoveAxis(gamepadAxisMoveHorizontal), 0, GetKeyboardOrStickMoveAxis(gamepadAxisMoveVertical));
        move.Normalize();
        return move;
    }

    public float GetLookInputsHorizontal()
    {
        return GetMouseOrStickLookAxis(mouseAxisHorizontal, gamepadAxisLookHorizontal);
    }

    public float GetLookInputsVertical()
    {
        // The invertMouseY setting flips the stick's vertical look as well as the mouse's.
        return GetMouseOrStickLookAxis(mouseAxisVertical, gamepadAxisLookVertical, AppSettingsManager.Instance.appSettings.input.invertMouseY);
    }

    public bool GetJumpInputDown()
    {
        if (!CanProcessInput())
        {
            return false;
        }
        // As in the other action queries, the gamepad is checked first and wins when both devices
        // fire in the same frame; disableGamepad skips its check entirely.
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetButtonDown(buttonJump))
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKeyDown(AppSettingsManager.Instance.appSettings.keybinds.jump))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    public bool GetJumpInputHeld()
    {
        if (!CanProcessInput())
        {
            return false;
        }
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetButton(buttonJump))
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKey(AppSettingsManager.Instance.appSettings.keybinds.jump))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    public bool GetFireInputDown()
    {
        // True only in the frame the held state turns on relative to the last LateUpdate sample.
        return GetFireInputHeld() && !m_FireInputWasHeld;
    }
    public bool GetFireInputReleased()
    {
        return !GetFireInputHeld() && m_FireInputWasHeld;
    }
    public bool GetFireInputHeld()
    {
        if (!CanProcessInput())
        {
            return false;
        }
        // Fire is a trigger axis, so holding counts only above TriggerAxisThreshold (0.4 by
        // default).
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetAxis(gamepadAxisFire) > TriggerAxisThreshold)
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKey(AppSettingsManager.Instance.appSettings.keybinds.fire))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    public bool GetAimInputHeld()
    {
        if (!CanProcessInput())
        {
            return false;
        }
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetAxis(gamepadAxisAim) > TriggerAxisThreshold)
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKey(AppSettingsManager.Instance.appSettings.keybinds.aim))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    public bool GetRunInputHeld()
    {
        if (!CanProcessInput())
        {
            return false;
        }
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetButton(buttonRun))
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKey(AppSettingsManager.Instance.appSettings.keybinds.run))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    public bool GetCrouchInputHeld()
    {
        if (!CanProcessInput())
            return false;

        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetButton(buttonCrouch))
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKey(AppSettingsManager.Instance.appSettings.keybinds.crouch))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    public bool GetReloadButtonDown()
    {
        if (!CanProcessInput())
        {
            return false;
        }
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetButtonDown(buttonReload))
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKeyDown(AppSettingsManager.Instance.appSettings.keybinds.reload))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    public bool GetUseInputDown()
    {
        if (!CanProcessInput())
        {
            return false;
        }

        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetButtonDown(buttonUse))
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKeyDown(AppSettingsManager.Instance.appSettings.keybinds.use))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Not gated by CanProcessInput, so it keeps reporting while holdUse is set or the inventory
    /// blocks other actions; the same holds for GetUseInputUp.
    /// </summary>
    public bool GetUseInput()
    {
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetButton(buttonUse))
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKey(AppSettingsManager.Instance.appSettings.keybinds.use))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    public bool GetUseInputUp()
    {
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetButtonUp(buttonUse))
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKeyUp(AppSettingsManager.Instance.appSettings.keybinds.use))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    public bool GetDropInputDown()
    {
        if (!CanProcessInput())
        {
            return false;
        }
        // On a gamepad, drop is the D-pad down edge, reported once per push.
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && GetDpadDownDown())
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKeyDown(AppSettingsManager.Instance.appSettings.keybinds.drop))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Not gated by CanProcessInput, so it still responds while the inventory state is non-default.
    /// </summary>
    public bool GetInventoryInputDown()
    {
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetButtonDown(buttonInventory))
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKeyDown(AppSettingsManager.Instance.appSettings.keybinds.inventory))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns 1 for the next slot, -1 for the previous and 0 for none. A D-pad push reports once;
    /// if it was already reported, the method falls through to the mouse wheel check.
    /// </summary>
    public int GetSwitchSlotInput()
    {
        if (!CanProcessInput())
        {
            return 0;
        }

        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Mathf.Abs(Input.GetAxis(gamepadAxisDpadHorizontal)) > 0.5f)
        {
            SetGamepadActive(true);
            if (GetDpadRightDown())
            {
                return 1;
            }
            if (GetDpadLeftDown())
            {
                return -1;
            }
        }

        if (Input.GetAxis(mouseSwitchItem) != 0f)
        {
            SetGamepadActive(false);
            // Scrolling up (positive axis) returns -1 and scrolling down returns 1.
            return Input.GetAxis(mouseSwitchItem) > 0f ? -1 : 1;
        }

        return 0;
    }

    /// <summary>
    /// Number keys 1 to 9 return 1 to 9 and key 0 returns 10; 0 means no key. The first match in
    /// this order wins.
    /// </summary>
    public byte GetSelectSlotInput()
    {
        if (CanProcessInput())
        {
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                return 1;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                return 2;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                return 3;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                return 4;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                return 5;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                return 6;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                return 7;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha8))
            {
                return 8;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha9))
            {
                return 9;
            }
            else if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                return 10;
            }
        }
        return 0;
    }

    private float GetMouseOrStickLookAxis(string mouseInputName, string stickInputName, bool invert = false)
    {
        // Check if this look input is coming from the gamepad stick
        bool isGamepad = isGamepadActive && Mathf.Abs(Input.GetAxis(stickInputName)) > AppSettingsManager.Instance.appSettings.input.gamepadDeadZone;
        float i = isGamepad ? Input.GetAxis(stickInputName) : Input.GetAxisRaw(mouseInputName);

        if (invert)
        {
            i *= -1f;
        }

        // apply sensitivity multiplier
        i *= LookSensitivity;

        if (isGamepad)
        {
            // apply time and framerate independant multipliers
            i *= Time.deltaTime;
        }
        else
        {
            // if we're not using the gamepad, allow this input change to set active Input type
            if (!Mathf.Approximately(i, 0f))
            {
                SetGamepadActive(false);
            }
            // Mouse raw deltas are already per frame and are only scaled down: a raw 3 becomes
            // 0.03.
            i *= 0.01f;
        }

        return i;
    }

    /// <summary>
    /// The keyboard path covers only the two move axis names; any other name yields 0 unless the
    /// stick is past the dead zone. Forward wins over backward and right over left when both keys
    /// are held.
    /// </summary>
    private float GetKeyboardOrStickMoveAxis(string inputName)
    {
        float i = 0f;

        var gp = isGamepadActive && Mathf.Abs(Input.GetAxis(inputName)) > AppSettingsManager.Instance.appSettings.input.gamepadDeadZone;
        if (gp)
        {
            i = Input.GetAxis(inputName);
        }
        else
        {
            if (inputName == gamepadAxisMoveVertical)
            {
                if (Input.GetKey(AppSettingsManager.Instance.appSettings.keybinds.forward))
                {
                    i = 1f;
                }
                else if (Input.GetKey(AppSettingsManager.Instance.appSettings.keybinds.backward))
                {
                    i = -1f;
                }
            }
            else if (inputName == gamepadAxisMoveHorizontal)
            {
                if (Input.GetKey(AppSettingsManager.Instance.appSettings.keybinds.right))
                {
                    i = 1f;
                }
                else if (Input.GetKey(AppSettingsManager.Instance.appSettings.keybinds.left))
                {
                    i = -1f;
                }
            }
            if (!Mathf.Approximately(i, 0f))
            {
                SetGamepadActive(false);
            }
        }

        return i;
    }

    /// <summary>
    /// Returns true only on the first call after the axis passes -0.5. Clearing the opposite flag
    /// lets a direct flip to the other side also register.
    /// </summary>
    public bool GetDpadLeftDown()
    {
        if (Input.GetAxis(gamepadAxisDpadHorizontal) < -0.5f)
        {
            SetGamepadActive(true);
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

    public bool GetDpadRightDown()
    {
        if (Input.GetAxis(gamepadAxisDpadHorizontal) > 0.5f)
        {
            SetGamepadActive(true);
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

    public bool GetDpadUpDown()
    {
        if (Input.GetAxis(gamepadAxisDpadVertical) > 0.5f)
        {
            SetGamepadActive(true);
            if (!isDpadUpDown)
            {
                isDpadUpDown = true;
                isDpadDownDown = false;
                return true;
            }
        }
        else
        {
            isDpadUpDown = false;
        }
        return false;
    }

    public bool GetDpadDownDown()
    {
        if (Input.GetAxis(gamepadAxisDpadVertical) < -0.5f)
        {
            SetGamepadActive(true);
            if (!isDpadDownDown)
            {
                isDpadDownDown = true;
                isDpadUpDown = false;
                return true;
            }
        }
        else
        {
            isDpadDownDown = false;
        }
        return false;
    }
    /// <summary>
    /// Returns true on the first call that sees the vertical axis below 0.5, then stays false until
    /// a call sees it at or above 0.5 again. Unlike the press methods, it leaves the tracked device
    /// alone.
    /// </summary>
    public bool GetDpadUpUp()
    {
        if (Input.GetAxis(gamepadAxisDpadVertical) < 0.5f)
        {
            if (!isDpadUpUp)
            {
                isDpadUpUp = true;
                isDpadDownUp = false;
                return true;
            }
        }
        else
        {
            isDpadUpUp = false;
        }
        return false;
    }
    /// <summary>
    /// The four stick-direction edges work like the D-pad ones on the move stick axes, treating a
    /// push past 0.5 as a single press.
    /// </summary>
    public bool GetLSLeftDown()
    {
        if (Input.GetAxis(gamepadAxisMoveHorizontal) < -0.5f)
        {
            SetGamepadActive(true);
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

    public bool GetLSRightDown()
    {
        if (Input.GetAxis(gamepadAxisMoveHorizontal) > 0.5f)
        {
            SetGamepadActive(true);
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

    public bool GetLSUpDown()
    {
        if (Input.GetAxis(gamepadAxisMoveVertical) > 0.5f)
        {
            SetGamepadActive(true);
            if (!isLSUpDown)
            {
                isLSUpDown = true;
                isLSDownDown = false;
                return true;
            }
        }
        else
        {
            isLSUpDown = false;
        }
        return false;
    }

    public bool GetLSDownDown()
    {
        if (Input.GetAxis(gamepadAxisMoveVertical) < -0.5f)
        {
            SetGamepadActive(true);
            if (!isLSDownDown)
            {
                isLSDownDown = true;
                isLSUpDown = false;
                return true;
            }
        }
        else
        {
            isLSDownDown = false;
        }
        return false;
    }

    public bool GetRemoveInputDown()
    {
        if (!CanProcessInput())
        {
            return false;
        }
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetButtonDown(buttonRemove))
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKeyDown(AppSettingsManager.Instance.appSettings.keybinds.remove))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    public bool GetRemoveInput()
    {
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetButton(buttonRemove))
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKey(AppSettingsManager.Instance.appSettings.keybinds.remove))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    public bool GetRemoveInputUp()
    {
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetButtonUp(buttonRemove))
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKeyUp(AppSettingsManager.Instance.appSettings.keybinds.remove))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Edge on the aim trigger passing TriggerAxisThreshold. It is not gated by CanProcessInput or
    /// disableGamepad, and the same holds for GetR2Down.
    /// </summary>
    public bool GetL2Down()
    {
        if (Input.GetAxis(gamepadAxisAim) > TriggerAxisThreshold)
        {
            SetGamepadActive(true);
            if (!isL2Down)
            {
                isL2Down = true;
                return true;
            }
        }
        else
        {
            isL2Down = false;
        }
        return false;
    }

    public bool GetR2Down()
    {
        if (Input.GetAxis(gamepadAxisFire) > TriggerAxisThreshold)
        {
            SetGamepadActive(true);
            if (!isR2Down)
            {
                isR2Down = true;
                return true;
            }
        }
        else
        {
            isR2Down = false;
        }
        return false;
    }

    public bool GetLocatorInputDown()
    {
        if (!CanProcessInput())
        {
            return false;
        }
        // The locator gamepad button and keybind follow the same gamepad-first pattern as the
        // other gated actions.
        if (!AppSettingsManager.Instance.appSettings.input.disableGamepad && Input.GetButtonDown(buttonLocator))
        {
            SetGamepadActive(true);
            return true;
        }
        else if (Input.GetKeyDown(AppSettingsManager.Instance.appSettings.keybinds.locator))
        {
            SetGamepadActive(false);
            return true;
        }
        return false;
    }
}
