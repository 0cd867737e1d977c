// Stand-in for the engine's animation (UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController,
// AnimationClip, Animation, AnimationCurve, Gradient): the Animator keeps its parameters and the state
// each layer was told to play (a state lasts one second); curves and gradients evaluate their keys.
// Nothing is posed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public partial class RuntimeAnimatorController : Object { }

    public partial struct AnimatorStateInfo {
        internal int nameHash;
        internal float startTime, stateSpeed;

        public int shortNameHash => nameHash;
        /// <summary>How many times the (one second) state has played since it began.</summary>
        public float normalizedTime => (Time.time - startTime) * stateSpeed;
        public bool IsName(string name) => nameHash != 0 && nameHash == Animator.StringToHash(name);
    }

    public partial class Animator : Behaviour {
        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion;
        public float speed = 1f;
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly Dictionary<int, (int hash, float start)> states = new Dictionary<int, (int, float)>();

        /// <summary>The engine's name hash (CRC-32 of the name).</summary>
        public static int StringToHash(string name) {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? "")) {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => parameters.TryGetValue(id, out var v) && v is bool b && b;

        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => parameters[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => parameters.TryGetValue(id, out var v) && v is float f ? f : 0f;

        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => parameters[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => parameters.TryGetValue(id, out var v) && v is int i ? i : 0;

        /// <summary>A trigger stays set until reset: no transitions consume it here.</summary>
        public void SetTrigger(string name) => SetBool(name, true);
        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(string name) => SetBool(name, false);
        public void ResetTrigger(int id) => SetBool(id, false);

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
            states[Mathf.Max(layer, 0)] = (stateNameHash, Time.time - (float.IsInfinity(normalizedTime) ? 0f : normalizedTime));

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) =>
            Play(stateName, layer, normalizedTimeOffset);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
            states.TryGetValue(layerIndex, out var s);
            return new AnimatorStateInfo { nameHash = s.hash, startTime = s.hash == 0 ? Time.time : s.start, stateSpeed = speed };
        }

        /// <summary>Back to the default pose: the states played are forgotten (parameters stay, as in the engine).</summary>
        public void Rebind() => states.Clear();
        public void Update(float deltaTime) { }
        public void WriteDefaultValues() { }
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
