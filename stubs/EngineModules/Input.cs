// Stand-in for the engine's input (UnityEngine.Input, KeyCode): answers from the keys, buttons and axes that
// the host or a test presses through Press / Release / PressButton / ReleaseButton / SetAxis / mousePosition.
// A press is "down" for the frame after it (GetKeyDown / GetButtonDown), a release "up" likewise.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum KeyCode {
        None = 0, Tab = 9, Return = 13, Escape = 27, Space = 32, Comma = 44, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        BackQuote = 96, A = 97, C = 99, D = 100, E = 101, G = 103, R = 114, S = 115, T = 116, V = 118, W = 119, X = 120,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, Home = 278, End = 279,
        F1 = 282, F2 = 283, F3 = 284, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        LeftShift = 304, LeftControl = 306, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
        Joystick1Button0 = 350, Joystick1Button1 = 351, Joystick1Button2 = 352, Joystick1Button3 = 353, Joystick1Button4 = 354,
        Joystick1Button5 = 355, Joystick1Button6 = 356, Joystick1Button7 = 357, Joystick1Button8 = 358, Joystick1Button9 = 359,
        Joystick1Button10 = 360, Joystick1Button11 = 361, Joystick1Button12 = 362, Joystick1Button13 = 363, Joystick1Button14 = 364,
        Joystick1Button15 = 365, Joystick1Button16 = 366, Joystick1Button17 = 367, Joystick1Button18 = 368, Joystick1Button19 = 369,
    }

    public static partial class Input {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<string> buttons = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        // What went down or up, with the frame it happened in; cleared after the next frame's LateUpdate.
        static readonly Dictionary<object, int> down = new Dictionary<object, int>(), up = new Dictionary<object, int>();

        /// <summary>The mouse's position in screen pixels; the host or a test sets it.</summary>
        public static Vector3 mousePosition { get; set; }

        public static bool anyKey => keys.Count > 0 || buttons.Count > 0;

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.ContainsKey(key);
        public static bool GetKeyUp(KeyCode key) => up.ContainsKey(key);

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static bool GetButton(string buttonName) => buttons.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => down.ContainsKey(buttonName);
        public static bool GetButtonUp(string buttonName) => up.ContainsKey(buttonName);

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        // ---- the host's and the tests' hands ----

        public static void Press(KeyCode key) {
            if (keys.Add(key)) Mark(down, key);
        }

        public static void Release(KeyCode key) {
            if (keys.Remove(key)) Mark(up, key);
        }

        public static void PressButton(string buttonName) {
            if (buttons.Add(buttonName)) Mark(down, buttonName);
        }

        public static void ReleaseButton(string buttonName) {
            if (buttons.Remove(buttonName)) Mark(up, buttonName);
        }

        /// <summary>Holds an axis (a stick, a trigger, the mouse's motion) at a value until set again.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        /// <summary>Lets go of every key, button and axis.</summary>
        public static void ReleaseAll() {
            keys.Clear(); buttons.Clear(); axes.Clear(); down.Clear(); up.Clear();
            mousePosition = Vector3.zero;
        }

        static void Mark(Dictionary<object, int> flags, object what) {
            flags[what] = Time.frameCount;
            Engine.onLateUpdate -= ClearFlags;
            Engine.onLateUpdate += ClearFlags;
        }

        static void ClearFlags() {
            foreach (var d in new[] { down, up })
                foreach (var k in d.Where(p => p.Value != Time.frameCount).Select(p => p.Key).ToList()) d.Remove(k);
        }
    }
}
