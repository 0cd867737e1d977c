// Stand-in for IngameDebugConsole's DebugLogManager: the console window's component, a singleton kept
// across scenes (a second one destroys itself, as the library's default does); the window is only a flag.
using UnityEngine;

namespace IngameDebugConsole {
    public class DebugLogManager : MonoBehaviour {
        public static DebugLogManager Instance { get; private set; }

        public bool toggleWithKey = true;

        public bool IsLogWindowVisible => false;

        void Awake() {
            if (Instance == null) {
                Instance = this;
                DontDestroyOnLoad(gameObject);
            } else if (Instance != this) {
                Destroy(gameObject);
            }
        }

        void OnDestroy() {
            if (Instance == this) Instance = null;
        }
    }
}
