// Stand-in for the engine's UnityEngine.Time: simulated time, advanced a fixed step a frame by Engine.
namespace UnityEngine {
    public static partial class Time {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static bool inFixedTimeStep { get; internal set; }

        internal static void Advance(float step) {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * timeScale;
            time += deltaTime;
            // Unity keeps whatever fixedDeltaTime was set to, but here every frame overwrites it
            // with the step.
            fixedDeltaTime = step;
        }

        internal static void Reset() {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
