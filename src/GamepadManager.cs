/*
 * Keeps one persistent instance that loads gamepad presets from JSON files and turns a shared
 * gamepad-active flag on when joystick input appears. Awake reads the debug-log setting, claims or
 * gives up the singleton slot, and fills the preset table keyed by file name without its
 * extension. OnGUI only ever turns gamepad mode on, and nothing in this class turns it back off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GamepadManager : MonoBehaviour
{
    public static GamepadManager Instance;

    public bool isGamepadActive { get; private set; }

    private float detectAxisThreshold = 0.5f;

    private string _dir = "/gamepad/";
    private bool _debugLog;

    public Dictionary<string, GamepadPreset> presets;

    public Action<bool> onGamepadActive;

    void Awake()
    {
        // Reads DebugLog.Instance, so that object must already exist when this Awake runs.
        _debugLog = !DebugLog.Instance.logNothing && (DebugLog.Instance.logAll || DebugLog.Instance.gamepad);

        if (Instance == null)
        {
            Instance = this;
            // The first instance survives scene loads, and a later copy destroys its own game
            // object.
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        presets = new Dictionary<string, GamepadPreset>();
        UpdPresets();
    }

    private void OnGUI()
    {
        if (!isGamepadActive && IsControlerInput())
        {
            SetGamepadActive(true);
        }
    }

    public void UpdPresets()
    {
        if (_debugLog)
        {
            Debug.Log($"GamepadManager.UpdPresets");
        }

        // Presets live in a gamepad subfolder of the application data folder. The folder is
        // created on first run so GetFiles has a directory to scan.
        if (!Directory.Exists(Application.dataPath + _dir))
        {
            Directory.CreateDirectory(Application.dataPath + _dir);
        }

        var ext = "*.json";
        var files = Directory.GetFiles(Application.dataPath + _dir, ext);
        var titles = new string[files.Length];
        // Reloading clears earlier presets, so a file removed from disk disappears from the table.
        presets.Clear();

        for (int i = 0; i < files.Length; i++)
        {
            var name = Path.GetFileName(files[i]);
            // Cuts the extension. ext is 6 characters, so the length minus 5 drops ".json":
            // "pad.json" (8 characters) keeps 3, giving "pad".
            titles[i] = name.Substring(0, name.Length - ext.Length + 1);

            try
            {
                // A file that fails to read or parse, or whose key is already present, is logged
                // and skipped, and the remaining files still load.
                var preset = JsonUtility.FromJson<GamepadPreset>(File.ReadAllText(files[i]));
                presets.Add(titles[i], preset);
            }
            catch (System.Exception e)
            {
                Debug.LogError($"SaveManager.SaveGameData Message={e.Message}; StackTrace={e.StackTrace}");
                continue;
            }

        }

    }

    void SetGamepadActive(bool v)
    {
        // Skips repeats, so the Master flag write and the event happen only on a real transition.
        if (isGamepadActive == v) return;

        isGamepadActive = v;

        Master.Instance.isGamepadActive = v;

        onGamepadActive?.Invoke(v);
    }

    bool IsControlerInput()
    {
        #region BUTTONS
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

        // Each axis counts when its absolute value exceeds 0.5, so a resting stick near zero does
        // not trigger.
        if (Mathf.Abs(Input.GetAxis("DpadHorizontal")) > detectAxisThreshold ||
            Mathf.Abs(Input.GetAxis("DpadVertical")) > detectAxisThreshold ||
            Mathf.Abs(Input.GetAxis("LeftHorizontal")) > detectAxisThreshold ||
            Mathf.Abs(Input.GetAxis("LeftVertical")) > detectAxisThreshold ||
            Mathf.Abs(Input.GetAxis("RightHorizontal")) > detectAxisThreshold ||
            Mathf.Abs(Input.GetAxis("RightVertical")) > detectAxisThreshold ||
            Mathf.Abs(Input.GetAxis("LeftTrigger")) > detectAxisThreshold ||
            Mathf.Abs(Input.GetAxis("RightTrigger")) > detectAxisThreshold )
        {
            return true;
        }
        #endregion

        return false;
    }
}
