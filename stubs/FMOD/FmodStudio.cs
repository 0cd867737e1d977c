// Stand-in for FMOD's Studio API (namespace FMOD.Studio): event instances, buses and the studio system
// keep the state the scripts set and read back; nothing plays. Handles are structs, as in the library:
// their state lives in a table keyed by handle, so copies share it.
using System;
using System.Collections.Generic;

namespace FMOD.Studio {
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public struct EventInstance {
        internal sealed class State {
            internal PLAYBACK_STATE playback = PLAYBACK_STATE.STOPPED;
            internal bool released;
            internal float volume = 1f;
            internal int timelinePosition;
            internal ATTRIBUTES_3D attributes;
            internal readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        static readonly Dictionary<IntPtr, State> instances = new Dictionary<IntPtr, State>();
        static long _nextHandle;

        public IntPtr handle;

        internal static EventInstance Create() {
            var instance = new EventInstance { handle = new IntPtr(++_nextHandle) };
            instances[instance.handle] = new State();
            return instance;
        }

        // Every live instance: a bus stops them all (no banks here, so no routing is known).
        internal static void StopAll() {
            foreach (var h in new List<IntPtr>(instances.Keys)) new EventInstance { handle = h }.stop(STOP_MODE.IMMEDIATE);
        }

        State state => instances.TryGetValue(handle, out var s) ? s : null;

        public bool isValid() => state != null;

        public RESULT start() {
            var s = state;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.playback = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        // Nothing plays, so a fade-out ends at once; a released instance is then freed.
        public RESULT stop(STOP_MODE mode) {
            var s = state;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.playback = PLAYBACK_STATE.STOPPED;
            if (s.released) instances.Remove(handle);
            return RESULT.OK;
        }

        // As in the library: a released instance lives on until it stops.
        public RESULT release() {
            var s = state;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.released = true;
            if (s.playback == PLAYBACK_STATE.STOPPED) instances.Remove(handle);
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state) {
            var s = this.state;
            state = s?.playback ?? PLAYBACK_STATE.STOPPED;
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) {
            var s = state;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume) {
            var s = state;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.volume = volume;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) {
            var s = state;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.attributes = attributes;
            return RESULT.OK;
        }

        // The timeline holds the position last set (in milliseconds); nothing advances it.
        public RESULT setTimelinePosition(int position) {
            var s = state;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.timelinePosition = position;
            return RESULT.OK;
        }

        public RESULT getTimelinePosition(out int position) {
            var s = state;
            position = s?.timelinePosition ?? 0;
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }

    public struct Bus {
        static readonly Dictionary<string, float> volumes = new Dictionary<string, float>();

        internal string path;

        public RESULT setVolume(float volume) {
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            volumes[path] = volume;
            return RESULT.OK;
        }

        // No banks ship, so which events route through which bus is unknown: every instance stops.
        public RESULT stopAllEvents(STOP_MODE stopmode) {
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            EventInstance.StopAll();
            return RESULT.OK;
        }
    }

    // The studio system: its global parameters.
    public struct System {
        static readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) {
            parameters[name] = value;
            return RESULT.OK;
        }
    }
}
