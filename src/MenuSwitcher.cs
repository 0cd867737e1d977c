/*
 * Shows either the keyboard-and-mouse objects or the gamepad objects, depending on whether a
 * gamepad is active, and turns presses of named input buttons into UnityEvents. Start picks where
 * that state comes from: the Gamepad singleton if it exists, otherwise PlayerInput once the local
 * player has spawned, waiting for onLocalPlayerSpawn if it has not. In each case the handler also
 * runs once right away, so the UI matches the current state. OnDestroy removes the subscriptions
 * using the same checks.
 */
#pragma warning disable 0649
using UnityEngine;
using UnityEngine.Events;

// Placed on Screen Root to switch between Gamepad UI and Keyboad & Mouse UI.
public class MenuSwitcher : MonoBehaviour
{
    /// <summary>
    /// Each event fires on the frame its matching input button ("A", "B", "X", "Y", "L1", "R1")
    /// goes down, unless isSuspended is set.
    /// </summary>
    public UnityEvent gpPressA;
    public UnityEvent gpPressB;
    public UnityEvent gpPressX;
    public UnityEvent gpPressY;
    public UnityEvent gpPressL1;
    public UnityEvent gpPressR1;

    [SerializeField] private GameObject[] kmObjects;
    [SerializeField] private GameObject[] gObjects;
    /// <summary>
    /// While true, Update raises none of the button events.
    /// </summary>
    public bool isSuspended;
    public bool isGamepadActive;

    void Start()
    {
        if (Gamepad.Instance != null)
        {
            Gamepad.Instance.onGamepadActive += OnGamepadActive;
            OnGamepadActive(Gamepad.Instance.isGamepadActive);
        }
        else
        {
            // MainMenu button input version
            if (PlayerManager.Instance != null)
            {
                if (PlayerManager.Instance.isLocalPlayerSpawned)
                {
                    PlayerInput.Instance.onGamepadActive += OnGamepadActive;
                    OnGamepadActive(PlayerInput.Instance.isGamepadActive);
                }
                else
                {
                    PlayerManager.Instance.onLocalPlayerSpawn += OnLocalPlayerSpawn;
                }
            }
        }
    }

    void OnDestroy()
    {
        if (Gamepad.Instance != null)
            Gamepad.Instance.onGamepadActive -= OnGamepadActive;
        else
            // MainMenu and Desk button input version
            if (PlayerManager.Instance != null)
            {
                // Both handlers are removed whichever branch Start took; removing a handler that
                // was never added leaves a C# event unchanged.
                PlayerManager.Instance.onLocalPlayerSpawn -= OnLocalPlayerSpawn;
                PlayerInput.Instance.onGamepadActive -= OnGamepadActive;
            }
    }

    private void Update()
    {
        if (isSuspended)
            return;
        // The checks are independent, so several events can fire in the same frame.
        if (Input.GetButtonDown("A"))
        {
            gpPressA?.Invoke();
        }
        if (Input.GetButtonDown("B"))
        {
            gpPressB?.Invoke();
        }
        if (Input.GetButtonDown("X"))
        {
            gpPressX?.Invoke();
        }
        if (Input.GetButtonDown("Y"))
        {
            gpPressY?.Invoke();
        }
        if (Input.GetButtonDown("L1"))
        {
            gpPressL1?.Invoke();
        }
        if (Input.GetButtonDown("R1"))
        {
            gpPressR1?.Invoke();
        }
    }

    private void OnGamepadActive(bool g)
    {
        // True only when g is true and the disableGamepad setting is off; the two object lists
        // below follow g itself.
        isGamepadActive = ! AppSettingsManager.Instance.appSettings.input.disableGamepad & g;
        foreach (var kmObject in kmObjects)
        {
            kmObject.SetActive(!g);
        }
        foreach (var gObject in gObjects)
        {
            gObject.SetActive(g);
        }
    }

    private void OnLocalPlayerSpawn()
    {
        // Unsubscribes first so the PlayerInput subscription is made only once, then syncs the UI
        // to the current state.
        PlayerManager.Instance.onLocalPlayerSpawn -= OnLocalPlayerSpawn;
        PlayerInput.Instance.onGamepadActive += OnGamepadActive;
        OnGamepadActive(PlayerInput.Instance.isGamepadActive);
    }
}
