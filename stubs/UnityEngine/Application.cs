// Stand-in for the engine's UnityEngine.Application: a data folder the host or a test sets, Quit ending
// the loop after OnApplicationQuit.
using System;
using System.IO;

namespace UnityEngine {
    public enum RuntimePlatform { WindowsPlayer, LinuxPlayer, OSXPlayer }

    public static partial class Application {
        static string _dataPath = Path.Combine(Environment.CurrentDirectory, "Data");

        /// <summary>Writable folder for settings, saves and StreamingAssets; set by the host or a test.</summary>
        public static string dataPath { get => _dataPath; set { _dataPath = value; Directory.CreateDirectory(value); } }
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string version { get; set; } = "0.0.0";
        public static bool isEditor => false;
        public static bool isPlaying => !Engine.hasQuit;
        public static bool isFocused => true;
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static event Action quitting;

        public static void Quit() {
            quitting?.Invoke();
            Engine.quitRequested = true;
        }

        public static void Quit(int exitCode) => Quit();

        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
    }
}
