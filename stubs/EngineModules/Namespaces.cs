// Stand-in for engine and package namespaces that the scripts name in `using` lines (or by alias) without
// calling anything in them: UnityEngine.AudioSettings, UnityEngine.Playables, UnityEngine.Profiling,
// Unity.AI.Navigation; and Unity.Mathematics' quaternion, used only as quaternion.identity.
namespace UnityEngine {
    /// <summary>The engine's audio configuration; the game's audio goes through FMOD.</summary>
    public static partial class AudioSettings { }
}

namespace UnityEngine.Playables {
    /// <summary>Plays timelines; no script calls it.</summary>
    public partial class PlayableDirector : Behaviour { }
}

namespace UnityEngine.Profiling {
    /// <summary>The profiler's markers; no script calls it.</summary>
    public static partial class Profiler { }
}

namespace Unity.AI.Navigation {
    /// <summary>The component that bakes a navigation mesh; here every point is walkable.</summary>
    public partial class NavMeshSurface : UnityEngine.Behaviour { }
}

namespace Unity.Mathematics {
#pragma warning disable CS8981 // the package's lower-case type name
    public partial struct quaternion {
        public UnityEngine.Vector4 value;

        public quaternion(float x, float y, float z, float w) { value = new UnityEngine.Vector4(x, y, z, w); }

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public static implicit operator UnityEngine.Quaternion(quaternion q) =>
            new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
    }
#pragma warning restore CS8981
}
