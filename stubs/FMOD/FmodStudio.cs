// Stand-in for FMOD's Studio API (namespace FMOD.Studio): event instances, buses and the studio system
// keep the state the scripts set and read back; nothing is heard. An instance of an event whose length is
// known (RuntimeManager.eventLengths) plays for that long in simulated (unscaled) time, its timeline
// following, then stops by itself, as a non-looping event does; other instances play until stopped.
// Handles are structs, as in the library: their state lives in a table keyed by handle, so copies share it.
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
            internal float length, startedAt;
            internal ATTRIBUTES_3D attributes;
            internal readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        static readonly Dictionary<IntPtr, State> instances = new Dictionary<IntPtr, State>();
        static long _nextHandle;

        public IntPtr handle;

        /// <summary>A new instance; a length above 0 (seconds) makes it stop by itself once played through.</summary>
        internal static EventInstance Create(float length) {
            var instance = new EventInstance { handle = new IntPtr(++_nextHandle) };
            instances[instance.handle] = new State { length = length };
            return instance;
        }

        // Every live instance: a bus stops them all (no banks here, so no routing is known).
        internal static void StopAll() {
            foreach (var h in new List<IntPtr>(instances.Keys)) new EventInstance { handle = h }.stop(STOP_MODE.IMMEDIATE);
        }

        // An instance whose length has played has stopped (and, released, is freed) by the time it is looked at.
        State state {
            get {
                if (!instances.TryGetValue(handle, out var s)) return null;
                if (s.playback != PLAYBACK_STATE.PLAYING || s.length <= 0f || Position(s) < s.length * 1000f) return s;
                s.timelinePosition = (int)(s.length * 1000f);
                s.playback = PLAYBACK_STATE.STOPPED;
                if (!s.released) return s;
                instances.Remove(handle);
                return null;
            }
        }

        // Milliseconds into the timeline: with a length, it moves on while playing.
        static int Position(State s) => s.length > 0f && s.playback == PLAYBACK_STATE.PLAYING
            ? s.timelinePosition + (int)Math.Round((UnityEngine.Time.unscaledTime - s.startedAt) * 1000f) : s.timelinePosition;

        public bool isValid() => state != null;

        public RESULT start() {
            var s = state;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.playback = PLAYBACK_STATE.PLAYING;
            s.timelinePosition = 0;
            s.startedAt = UnityEngine.Time.unscaledTime;
            return RESULT.OK;
        }

        // Nothing plays, so a fade-out ends at once; a released instance is then freed.
        public RESULT stop(STOP_MODE mode) {
            var s = state;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.timelinePosition = Position(s);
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

        // The timeline holds the position last set (in milliseconds), moved on as it plays when the length is known.
        public RESULT setTimelinePosition(int position) {
            var s = state;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.timelinePosition = position;
            s.startedAt = UnityEngine.Time.unscaledTime;
            return RESULT.OK;
        }

        public RESULT getTimelinePosition(out int position) {
            var s = state;
            position = s == null ? 0 : Position(s);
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
