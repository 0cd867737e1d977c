/*
 * Tracks whether the player is using a gamepad or the mouse, flipping a shared flag and notifying
 * listeners only when it changes, and offers one-shot readers for the d-pad and left stick. Update
 * switches to gamepad on any joystick button or on an axis past the threshold, and back to mouse
 * on a mouse click or mouse movement. The Get...Down methods edge-detect an axis: each returns
 * true once when the axis crosses the threshold and then false until it comes back inside it. Each
 * of them also forces gamepad mode on.
 */
using System;
using UnityEngine;

public class Gamepad : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before this component wakes and after
    /// it is destroyed.
    /// </summary>
    public static Gamepad Instance;

    public Action<bool> onGamepadActive;
    public bool isGamepadActive { get; private set; }

    /// <summary>
    /// Axis magnitude that counts as pressed. The comparisons are strict, so 0.6 passes and exactly
    /// 0.5 does not.
    /// </summary>
    float stickDead = 0.5f;
    /// <summary>
    /// Latch flags for the edge-detecting getters. Each is true while its direction has been
    /// reported and not yet released.
    /// </summary>
    bool isDpadLeftDown;
    bool isDpadRightDown;
    bool isDpadUpDown;
    bool isDpadDownDown;
    bool isLSLeftDown;
    bool isLSRightDown;
    bool isLSUpDown;
    bool isLSDownDown;

    void SetGamepadActive(bool v)
    {
        // Returning early when nothing changes keeps the Master flag write and the event from
        // repeating every frame.
        if (isGamepadActive == v) return;

        isGamepadActive = v;
        Master.Instance.isGamepadActive = v;

        onGamepadActive?.Invoke(v);
    }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Update()
    {
        // When mouse and controller input happen in the same frame, mouse input wins that frame
        // because the controller check is skipped.
        if (isGamepadActive && IsMouseKeyboard())
        {
            SetGamepadActive(false);
        }
        else if (IsControlerInput())
        {
            SetGamepadActive(true);
        }
    }

    bool IsMouseKeyboard()
    {
        // Only mouse buttons and the MouseX/MouseY axes count here. Keyboard keys do not switch
        // away from gamepad mode.
        if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1) || Input.GetKeyDown(KeyCode.Mouse2))
        {
            return true;
        }

        if (Input.GetAxis("MouseX") != 0 || Input.GetAxis("MouseY") != 0)
        {
            return true;
        }

        return false;
    }

    bool IsControlerInput()
    {
        #region BUTTONS

        // Buttons use GetKey, so a held button keeps reporting gamepad input every frame, not just
        // on the press.
        if (Input.GetKey(KeyCode.Joystick1Button0) ||
            Input.GetKey(KeyCode.Joystick1Button1) ||
            Input.GetKey(KeyCode.Joystick1Button2) ||
            Input.GetKey(KeyCode.Joystick1Button3) ||
            Input.GetKey(KeyCode.Joystick1Button4) ||
            Input.GetKey(KeyCode.Joystick1Button5) ||
            Input.GetKey(KeyCode.Joystick1Button6) ||
            Input.GetKey(KeyCode.Joystick1Button7) ||
            Input.GetKey(KeyCode.Joystick1Button8) ||
            Input.GetKey(KeyCode.Joystick1Button9) ||
            Input.GetKey(KeyCode.Joystick1Button10) ||
            Input.GetKey(KeyCode.Joystick1Button11) ||
            Input.GetKey(KeyCode.Joystick1Button12) ||
            Input.GetKey(KeyCode.Joystick1Button13) ||
            Input.GetKey(KeyCode.Joystick1Button14) ||
            Input.GetKey(KeyCode.Joystick1Button15) ||
            Input.GetKey(KeyCode.Joystick1Button16) ||
            Input.GetKey(KeyCode.Joystick1Button17) ||
            Input.GetKey(KeyCode.Joystick1Button18) ||
            Input.GetKey(KeyCode.Joystick1Button19))
        {
            return true;
        }
        #endregion

        #region AXIS

        // The right stick and triggers count too. The absolute value is used, so either sign past
        // the threshold qualifies.
        if (Mathf.Abs(Input.GetAxis("DpadHorizontal")) > stickDead ||
            Mathf.Abs(Input.GetAxis("DpadVertical")) > stickDead ||
            Mathf.Abs(Input.GetAxis("LeftHorizontal")) > stickDead ||
            Mathf.Abs(Input.GetAxis("LeftVertical")) > stickDead ||
            Mathf.Abs(Input.GetAxis("RightHorizontal")) > stickDead ||
            Mathf.Abs(Input.GetAxis("RightVertical")) > stickDead ||
            Mathf.Abs(Input.GetAxis("LeftTrigger")) > stickDead ||
            Mathf.Abs(Input.GetAxis("RightTrigger")) > stickDead)
        {
            return true;
        }
        #endregion

        return false;
    }


    public bool GetDpadUpDown()
    {
        // Example: an axis at 0.8 on the first call returns true and sets the up latch. Later
        // calls return false until the axis drops to 0.5 or below, which clears the latch.
        if (Input.GetAxis("DpadVertical") > stickDead)
        {
            SetGamepadActive(true);

            if (!isDpadUpDown)
            {
                isDpadUpDown = true;
                // Clearing the opposite latch lets a quick flip from up to down report down right
                // away.
                isDpadDownDown = false;
                return true;
            }
        }
        else
        {
            // The latch clears only when this method is polled while the input is released, so
            // callers need to keep calling it every frame.
            isDpadUpDown = false;
        }

        return false;
    }

    public bool GetDpadDownDown()
    {
        if (Input.GetAxis("DpadVertical") < -stickDead)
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

    public bool GetDpadLeftDown()
    {
        if (Input.GetAxis("DpadHorizontal") < -stickDead)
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
        if (Input.GetAxis("DpadHorizontal") > stickDead)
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

    public bool GetLSUpDown()
    {
        if (Input.GetAxis("LeftVertical") > stickDead)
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
        if (Input.GetAxis("LeftVertical") < -stickDead)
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

    public bool GetLSLeftDown()
    {
        if (Input.GetAxis("LeftHorizontal") < -stickDead)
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
        if (Input.GetAxis("LeftHorizontal") > stickDead)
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
}
