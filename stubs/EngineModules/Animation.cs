// Stand-in for the engine's animation (UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController,
// AnimationEvent, Animation, AnimationCurve, Gradient). There are no clips: a controller is
// asset data the host fills from JSON (its default state; each state's name, layer, what enters it, length,
// looping, next state and clip events). Each frame after the scripts' Update, every enabled Animator on an
// active object moves its states on by the frame's scaled time times speed, as the engine does: a set
// trigger enters its state (and is used up); a state entered by an int or bool parameter is entered when
// the parameter is set to its value, and also when its layer comes back to the default state (the start,
// Rebind, the end of a state) while the parameter holds that value; a state that ends loops or goes to its next state (the
// default when none), on the frame after its time passes its length; the clip's events whose time passes
// call their function on the MonoBehaviours of the animator's object, with the event's argument of the
// method's parameter type. Play enters a state by name (also one the controller lacks: it lasts a second
// and never ends); a disabled animator goes back to its default state and parameters, as the engine's
// does. An Animator without a controller only keeps its parameters and the states played. Nothing is
// posed; curves and gradients evaluate their keys.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    /// <summary>An animator controller as asset data: what the engine's controller holds that the scripts feel.</summary>
    public partial class RuntimeAnimatorController : Object {
        /// <summary>The state the animator starts in and returns to when a state with no next one ends.</summary>
        public string defaultState = "";
        public State[] states = new State[0];

        [Serializable]
        public partial class State {
            public string name = "";
            public int layer;
            /// <summary>What enters it: a trigger, or an int or bool parameter taking value (a bool's true is 1);
            /// neither: only Play or another state's next.</summary>
            public string trigger = "", parameter = "";
            public int value;
            /// <summary>Seconds the clip lasts.</summary>
            public float length = 1f;
            public bool loop;
            /// <summary>The state it goes to when it ends (empty: the default state).</summary>
            public string next = "";
            public AnimationEvent[] events = new AnimationEvent[0];
        }

        internal State Find(int hash, int layer = -1) =>
            states.FirstOrDefault(s => s != null && Animator.StringToHash(s.name) == hash && (layer < 0 || s.layer == layer));
    }

    /// <summary>An event in a clip: at time, its function is called with the argument of the method's parameter type.</summary>
    [Serializable]
    public partial class AnimationEvent {
        public float time;
        public string functionName = "";
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
    }

    public partial struct AnimatorStateInfo {
        internal int nameHash;
        internal float time, stateLength;

        public int shortNameHash => nameHash;
        /// <summary>Lengths played since the state began (past 1 for a loop).</summary>
        public float normalizedTime => nameHash == 0 || stateLength <= 0f ? 0f : time / stateLength;
        public float length => stateLength;
        public bool IsName(string name) => nameHash != 0 && nameHash == Animator.StringToHash(name);
    }

    public partial class Animator : Behaviour {
        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion;
        public float speed = 1f;
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly HashSet<int> changed = new HashSet<int>();
        readonly Dictionary<int, Playing> layers = new Dictionary<int, Playing>();
        readonly HashSet<int> settled = new HashSet<int>();
        RuntimeAnimatorController boundTo;
        bool bound, live;

        /// <summary>A layer's current state: its time, and the time up to which its events have been sent.</summary>
        sealed class Playing {
            public int hash, serial;
            public RuntimeAnimatorController.State state;
            public float time, sent;
            public float length => state != null ? state.length : 1f;
        }

        static readonly List<Animator> animators = new List<Animator>();

        public Animator() {
            animators.Add(this);
            Engine.onUpdate -= UpdateAll;
            Engine.onUpdate += UpdateAll;
        }

        /// <summary>The engine's name hash (CRC-32 of the name).</summary>
        public static int StringToHash(string name) {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? "")) {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        void Set(int id, object value) {
            if (Value(id) != Convert.ToInt32(value)) changed.Add(id);
            parameters[id] = value;
        }

        int Value(int id) => parameters.TryGetValue(id, out var v) ? v is bool b ? (b ? 1 : 0) : v is int i ? i : 0 : 0;

        public void SetBool(string name, bool value) => Set(StringToHash(name), value);
        public void SetBool(int id, bool value) => Set(id, value);
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => parameters.TryGetValue(id, out var v) && v is bool b && b;

        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => parameters[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => parameters.TryGetValue(id, out var v) && v is float f ? f : 0f;

        public void SetInteger(string name, int value) => Set(StringToHash(name), value);
        public void SetInteger(int id, int value) => Set(id, value);
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => parameters.TryGetValue(id, out var v) && v is int i ? i : 0;

        /// <summary>A trigger stays set until a state it enters uses it up, or until reset.</summary>
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => parameters[id] = true;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Play(StringToHash(stateName), layer, normalizedTime);

        /// <summary>Enters the state; with no time given, a state already playing goes on (as in the engine).</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) {
            Bind();
            var s = boundTo?.Find(stateNameHash, layer);
            int l = s?.layer ?? Mathf.Max(layer, 0);
            if (float.IsNegativeInfinity(normalizedTime) && layers.TryGetValue(l, out var p) && p.hash == stateNameHash) return;
            Enter(l, stateNameHash, s, float.IsInfinity(normalizedTime) ? 0f : normalizedTime * (s?.length ?? 1f));
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
            Bind();
            return layers.TryGetValue(layerIndex, out var p)
                ? new AnimatorStateInfo { nameHash = p.hash, time = p.time, stateLength = p.length }
                : default;
        }

        /// <summary>Back to the default state (parameters stay, as in the engine).</summary>
        public void Rebind() => bound = false;

        /// <summary>Moves the animator on by deltaTime now, as the engine's manual update does.</summary>
        public void Update(float deltaTime) => Step(deltaTime);
        public void WriteDefaultValues() { }

        // ---- the engine's part: states, transitions and events ----

        /// <summary>Takes up the controller: every layer empty, the default state entered.</summary>
        void Bind() {
            if (bound && ReferenceEquals(boundTo, runtimeAnimatorController)) return;
            bound = true;
            boundTo = runtimeAnimatorController;
            layers.Clear();
            if (boundTo == null) return;
            var d = boundTo.Find(StringToHash(boundTo.defaultState));
            if (d != null) Enter(d.layer, StringToHash(d.name), d, 0f);
            foreach (var s in boundTo.states) if (s != null) settled.Add(s.layer);
        }

        void Enter(int layer, int hash, RuntimeAnimatorController.State state, float time) {
            if (!layers.TryGetValue(layer, out var p)) layers[layer] = p = new Playing();
            p.hash = hash;
            p.state = state;
            p.time = time;
            p.sent = time - 1E-5f;
            p.serial++;
            settled.Remove(layer);
        }

        /// <summary>The state a state goes to when it ends: its next on its layer, else the default (none when the
        /// layer lacks it). Back in the default state, the layer looks at the parameters again.</summary>
        void EnterNext(int layer, RuntimeAnimatorController.State ended) {
            string name = ended.next != "" ? ended.next : boundTo.defaultState;
            var s = boundTo.Find(StringToHash(name), layer);
            Enter(layer, s == null && ended.next == "" ? 0 : StringToHash(name), s, 0f);
            if (ended.next == "" || name == boundTo.defaultState) settled.Add(layer);
        }

        static void UpdateAll() {
            animators.RemoveAll(a => a.destroyed);
            foreach (var a in animators.ToList()) {
                if (a.destroyed) continue;
                if (a.enabledState) a.Step(Time.deltaTime);
                else if (a.live && a.runtimeAnimatorController != null) {
                    // A disabled animator is reset, as the engine does unless told to keep its state.
                    a.live = false;
                    a.bound = false;
                    a.parameters.Clear();
                    a.changed.Clear();
                }
            }
        }

        void Step(float deltaTime) {
            live = true;
            Bind();
            if (boundTo != null) {
                foreach (var (layer, p) in layers.ToList()) {
                    var s = p.state;
                    if (s == null || s.loop || p.time < s.length) continue;
                    EnterNext(layer, s);
                }
                Transitions();
            }
            changed.Clear();
            settled.Clear();
            foreach (var p in layers.Values.ToList()) Advance(p, deltaTime * speed);
        }

        /// <summary>At most one transition a layer: a set trigger first, then a parameter taking a state's value.</summary>
        void Transitions() {
            var moved = new HashSet<int>();
            foreach (var s in boundTo.states) {
                if (s == null || s.trigger == "" || moved.Contains(s.layer) || !GetBool(s.trigger)) continue;
                parameters[StringToHash(s.trigger)] = false;
                Enter(s.layer, StringToHash(s.name), s, 0f);
                moved.Add(s.layer);
            }
            foreach (var s in boundTo.states) {
                if (s == null || s.parameter == "" || moved.Contains(s.layer)) continue;
                int id = StringToHash(s.parameter), hash = StringToHash(s.name);
                if (!(settled.Contains(s.layer) || changed.Contains(id)) || Value(id) != s.value) continue;
                if (layers.TryGetValue(s.layer, out var p) && p.hash == hash) continue;
                Enter(s.layer, hash, s, 0f);
                moved.Add(s.layer);
            }
        }

        /// <summary>Moves a state's time on and sends the clip's events it passes, in time order (each loop again).</summary>
        void Advance(Playing p, float dt) {
            float from = p.sent;
            p.time += dt;
            p.sent = p.time;
            var s = p.state;
            if (s == null || s.events.Length == 0) return;
            var due = new List<(float at, AnimationEvent e)>();
            foreach (var e in s.events) {
                if (!s.loop || s.length <= 0f) {
                    if (e.time > from && e.time <= p.time) due.Add((e.time, e));
                    continue;
                }
                for (float k = Mathf.Max(0f, Mathf.Floor((from - e.time) / s.length)); e.time + k * s.length <= p.time; k++)
                    if (e.time + k * s.length > from) due.Add((e.time + k * s.length, e));
            }
            int serial = p.serial;
            foreach (var d in due.OrderBy(d => d.at)) {
                if (p.serial != serial || destroyed) return;
                Send(d.e, s.name);
            }
        }

        /// <summary>The engine's animation event: the function on each MonoBehaviour of this object, with the
        /// argument its parameter takes, or with none.</summary>
        void Send(AnimationEvent e, string clip) {
            bool received = false;
            foreach (var c in gameObject.components.ToList()) {
                if (!(c is MonoBehaviour m) || m.destroyed) continue;
                var mi = Engine.FindMethod(m.GetType(), e.functionName, 1);
                var type = mi?.GetParameters()[0].ParameterType;
                object arg = type == typeof(string) ? e.stringParameter : type == typeof(float) ? e.floatParameter
                    : type == typeof(int) ? e.intParameter : type == typeof(AnimationEvent) ? e
                    : type != null && type.IsEnum ? Enum.ToObject(type, e.intParameter) : null;
                if (arg != null) Engine.Send(m, e.functionName, arg);
                else if (Engine.FindMethod(m.GetType(), e.functionName, 0) != null) Engine.Send(m, e.functionName);
                else continue;
                received = true;
            }
            if (!received)
                Debug.LogError($"'{name}' AnimationEvent '{e.functionName}' on animation '{clip}' has no receiver! Are you missing a component?");
        }
    }

    /// <summary>The legacy Animation component: holds whether it is playing.</summary>
    public partial class Animation : Behaviour {
        float playedAt = float.NegativeInfinity;

        /// <summary>Whether the (one second) clip played last has not ended.</summary>
        public bool isPlaying => Time.time - playedAt < 1f;
        public bool Play() { playedAt = Time.time; return true; }
    }

    [Serializable]
    public partial struct Keyframe {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public partial class AnimationCurve {
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>Straight lines between the keys (the engine's tangents are not kept), flat beyond them.</summary>
        public float Evaluate(float time) {
            if (keys == null || keys.Length == 0) return 0f;
            var k = keys.OrderBy(x => x.time).ToArray();
            if (time <= k[0].time) return k[0].value;
            for (int i = 1; i < k.Length; i++)
                if (time <= k[i].time) return Mathf.Lerp(k[i - 1].value, k[i].value, Mathf.InverseLerp(k[i - 1].time, k[i].time, time));
            return k[k.Length - 1].value;
        }
    }

    [Serializable]
    public partial struct GradientColorKey {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public partial struct GradientAlphaKey {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public partial class Gradient {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>The colour and alpha blended between the keys around time.</summary>
        public Color Evaluate(float time) {
            var c = Blend(colorKeys.Select(k => (k.time, new Vector4(k.color.r, k.color.g, k.color.b, 0f))), time);
            var a = Blend(alphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0f, 0f, 0f))), time);
            return new Color(c.x, c.y, c.z, a.x);
        }

        static Vector4 Blend(IEnumerable<(float time, Vector4 v)> keys, float time) {
            var k = keys.OrderBy(x => x.time).ToArray();
            if (k.Length == 0) return Vector4.one;
            if (time <= k[0].time) return k[0].v;
            for (int i = 1; i < k.Length; i++)
                if (time <= k[i].time) return Vector4.Lerp(k[i - 1].v, k[i].v, Mathf.InverseLerp(k[i - 1].time, k[i].time, time));
            return k[k.Length - 1].v;
        }
    }
}
