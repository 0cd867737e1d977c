// Stand-in for the engine's display settings (UnityEngine.Screen, Resolution, DisplayInfo, Cursor,
// QualitySettings): one 1920x1080 60 Hz display; the values the scripts set are held.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public partial struct RefreshRate {
        public uint numerator, denominator;
        public double value => denominator == 0 ? 0.0 : (double)numerator / denominator;
    }

    public partial struct Resolution {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
        public int refreshRate => (int)Math.Round(refreshRateRatio.value);
    }

    public partial struct DisplayInfo : IEquatable<DisplayInfo> {
        public ulong handle;
        public int width, height;
        public RefreshRate refreshRate;
        public string name;
        public bool Equals(DisplayInfo other) => handle == other.handle && width == other.width && height == other.height && name == other.name;
        public override bool Equals(object obj) => obj is DisplayInfo d && Equals(d);
        public override int GetHashCode() => HashCode.Combine(handle, width, height, name);
    }

    public static partial class Screen {
        static readonly Resolution display = new Resolution {
            width = 1920, height = 1080, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 },
        };

        public static int width { get; private set; } = display.width;
        public static int height { get; private set; } = display.height;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => display;

        /// <summary>
        /// A fixed list of four modes, all at 60 Hz, where Unity lists the modes the monitor
        /// supports.
        /// </summary>
        public static Resolution[] resolutions => new[] {
            Mode(1280, 720), Mode(1366, 768), Mode(1600, 900), Mode(1920, 1080),
        };

        public static DisplayInfo mainWindowDisplayInfo => new DisplayInfo {
            handle = 1, width = display.width, height = display.height, refreshRate = display.refreshRateRatio, name = "Display 1",
        };

        public static void GetDisplayLayout(List<DisplayInfo> displayLayout) {
            displayLayout.Clear();
            displayLayout.Add(mainWindowDisplayInfo);
        }

        /// <summary>
        /// Unity switches the resolution only once the current frame ends, but this stub changes
        /// width and height at once.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        static Resolution Mode(int w, int h) => new Resolution { width = w, height = h, refreshRateRatio = display.refreshRateRatio };
    }

    public static partial class Cursor {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static partial class QualitySettings {
        public static int vSyncCount { get; set; }
        static int level;

        /// <summary>
        /// This stub only records the index and ignores applyExpensiveChanges, while Unity also
        /// applies the settings of that quality level.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = index;
    }
}
