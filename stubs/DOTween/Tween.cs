// Stand-in for DOTween's tween types (DG.Tweening.Tween, Tweener, Sequence): the time-keeping of a tween
// (delay, loops, yoyo, completion, kill) over the simulated time the player loop hands to DOTween.Tick.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening {
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public enum LoopType { Restart, Yoyo, Incremental }

    public abstract class Tween {
        internal object target;
        internal GameObject link;
        internal float duration, delay, elapsedDelay, fullPosition;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal float easeOvershootOrAmplitude = 1.70158f, easePeriod;
        internal bool active = true, isRelative;
        internal bool startupDone, isComplete, isSequenced;
        internal TweenCallback onComplete;

        /// <summary>Reads the start values (on the first update, as the library does); false when that failed.</summary>
        internal abstract bool Startup();

        /// <summary>Puts the target at a position inside one loop (already reversed for a yoyo leg).</summary>
        internal abstract void Apply(float position, int loopIndex);

        internal float fullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        /// <summary>The tween's target (a UnityEngine.Object) or linked GameObject was destroyed.</summary>
        internal bool Orphaned => (link is not null && link == null) || (target is Object o && o == null);

        internal void Update(float dt) {
            if (!active) return;
            if (elapsedDelay < delay) {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
            }
            fullPosition += dt;
            // An endless restart or yoyo repeats every two loops: keep the position small.
            if (loops < 0 && loopType != LoopType.Incremental && duration > 0f && fullPosition > 4f * duration)
                fullPosition %= 2f * duration;
            Goto(fullPosition);
        }

        /// <summary>Goes to a position on the whole timeline (all loops); fires OnComplete on reaching the end.</summary>
        internal void Goto(float to) {
            if (!active || isComplete) return;
            if (!startupDone) {
                if (!SafeRun(Startup)) return;
                startupDone = true;
            }
            fullPosition = to;
            // A hair of tolerance, so that frames summing to the duration in floats end the tween on that frame.
            bool complete = loops >= 0 && to >= fullDuration - 1E-4f;
            int loopIndex;
            float pos;
            if (complete) {
                loopIndex = Math.Max(loops - 1, 0);
                pos = duration;
            } else if (duration <= 0f) {
                loopIndex = 0;
                pos = 0f;
            } else {
                loopIndex = (int)(to / duration);
                pos = to - loopIndex * duration;
            }
            if (loopType == LoopType.Yoyo && loopIndex % 2 == 1) pos = duration - pos;
            if (!SafeRun(() => { Apply(pos, loopType == LoopType.Incremental ? loopIndex : 0); return true; })) return;
            if (!complete) return;
            isComplete = true;
            Callback(onComplete);
            if (!isSequenced) KillNow();
        }

        internal void CompleteNow() {
            if (!active || isSequenced || loops < 0 || isComplete) return;
            elapsedDelay = delay;
            Goto(fullDuration);
        }

        internal void KillNow() {
            if (!active) return;
            active = false;
            DOTween.active.Remove(this);
        }

        /// <summary>A failing getter or setter kills the tween with a one-line warning (the library's safe mode).</summary>
        bool SafeRun(Func<bool> step) {
            try {
                if (step()) return true;
            } catch (Exception e) {
                Debug.LogWarning($"DOTween: a tween's target could not be read or set ({e.GetType().Name}: {e.Message}); the tween was killed.");
            }
            active = false;
            DOTween.active.Remove(this);
            return false;
        }

        internal static void Callback(TweenCallback callback) {
            if (callback == null) return;
            try {
                callback();
            } catch (Exception e) {
                Debug.LogWarning("DOTween: an error inside a tween callback was caught: " + e);
            }
        }

        internal static float EasedPosition(Tween t, float position) =>
            t.duration <= 0f ? 1f : EaseCurves.Evaluate(t.easeType, position / t.duration, t.easeOvershootOrAmplitude, t.easePeriod);
    }

    public abstract class Tweener : Tween {
        /// <summary>From(isRelative): jumps to the end value (or current + end) and goes back to the current one.</summary>
        internal abstract void SetFromCurrent(bool isRelative);
    }

    /// <summary>A tween through offsets from the start value, a segment each (punch and shake); ends where it started.</summary>
    sealed class OffsetsTweener : Tweener {
        readonly Core.DOGetter<Vector3> getter;
        readonly Core.DOSetter<Vector3> setter;
        readonly Vector3[] offsets;
        Vector3 start;

        internal OffsetsTweener(Core.DOGetter<Vector3> getter, Core.DOSetter<Vector3> setter, Vector3[] offsets, float duration) {
            this.getter = getter;
            this.setter = setter;
            this.offsets = offsets;
            this.duration = duration;
        }

        internal override bool Startup() {
            start = getter();
            return true;
        }

        internal override void Apply(float position, int loopIndex) {
            int n = offsets.Length;
            float s = duration <= 0f ? n : position / duration * n;
            int k = Mathf.Clamp((int)s, 0, n - 1);
            float u = Mathf.Clamp01(s - k);
            var from = k == 0 ? Vector3.zero : offsets[k - 1];
            float e = EaseCurves.Evaluate(easeType, u, easeOvershootOrAmplitude, easePeriod);
            setter(start + Vector3.LerpUnclamped(from, offsets[k], e));
        }

        // The library's From has no effect on punch and shake tweens.
        internal override void SetFromCurrent(bool isRelative) { }
    }

    public sealed class Sequence : Tween {
        readonly List<(Tween tween, float at)> children = new List<(Tween, float)>();

        internal Sequence() { easeType = Ease.Linear; }

        internal void AppendTween(Tween t) {
            if (t == null || !t.active || t.isSequenced) return;
            DOTween.active.Remove(t);
            t.isSequenced = true;
            // Endless loops don't stay endless inside a sequence: they become a very large count.
            if (t.loops < 0) t.loops = int.MaxValue;
            float at = duration + t.delay;
            t.delay = t.elapsedDelay = 0f;
            children.Add((t, at));
            duration = Math.Max(duration, at + t.fullDuration);
        }

        internal override bool Startup() => true;

        internal override void Apply(float position, int loopIndex) {
            foreach (var (t, at) in children) {
                if (position < at) break;
                if (!t.active || t.isComplete) continue;
                if (t.Orphaned) { t.KillNow(); continue; }
                t.Goto(position - at);
            }
        }
    }
}
