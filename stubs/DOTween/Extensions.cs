// Stand-in for DOTween's settings and control extensions (DG.Tweening.TweenSettingsExtensions,
// TweenExtensions): chained settings, From, sequence building, Kill / Complete / IsActive (null-safe).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening {
    public static class TweenSettingsExtensions {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween {
            if (t != null && t.active) t.easeType = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween {
            if (t != null && t.active && !t.isSequenced) t.delay = delay;
            return t;
        }

        /// <summary>A negative count loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween {
            if (t == null || !t.active || t.startupDone) return t;
            t.loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        /// <summary>The end value is added to the start value.</summary>
        public static T SetRelative<T>(this T t) where T : Tween {
            if (t != null && t.active && !t.startupDone) t.isRelative = true;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween {
            if (t != null && t.active) t.target = target;
            return t;
        }

        /// <summary>The tween is killed when the GameObject is destroyed.</summary>
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween {
            if (t != null && t.active && gameObject is not null) t.link = gameObject;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        // ---- From ----

        /// <summary>Sets the target to the end value (or current + end when relative) now and tweens back to the current value.</summary>
        public static T From<T>(this T t, bool isRelative) where T : Tweener {
            if (t != null && t.active && !t.startupDone) t.SetFromCurrent(isRelative);
            return t;
        }

        public static TweenerCore<T1, T2, TPlugOptions> From<T1, T2, TPlugOptions>(this TweenerCore<T1, T2, TPlugOptions> t, T2 fromValue,
                bool setImmediately = true, bool isRelative = false) where TPlugOptions : struct, IPlugOptions {
            if (t != null && t.active && !t.startupDone) t.SetFrom(fromValue, setImmediately, isRelative);
            return t;
        }

        /// <summary>From a single float: every axis (or only the constrained axis) starts there.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> From(this TweenerCore<Vector3, Vector3, VectorOptions> t, float fromValue,
                bool setImmediately = true, bool isRelative = false) =>
            t.From(new Vector3(fromValue, fromValue, fromValue), setImmediately, isRelative);

        /// <summary>From an alpha: the colour keeps its current channels and starts at that alpha.</summary>
        public static TweenerCore<Color, Color, ColorOptions> From(this TweenerCore<Color, Color, ColorOptions> t, float fromAlphaValue,
                bool setImmediately = true) {
            if (t == null || !t.active || t.startupDone) return t;
            var c = t.getter();
            c.a = fromAlphaValue;
            return t.From(c, setImmediately, false);
        }

        // ---- sequences ----

        public static Sequence Append(this Sequence s, Tween t) {
            if (s != null && s.active && !s.startupDone) s.AppendTween(t);
            return s;
        }
    }

    public static class TweenExtensions {
        /// <summary>Kills the tween (completing it first when asked); nothing happens on a null, killed or nested tween.</summary>
        public static void Kill(this Tween t, bool complete = false) {
            if (t == null || !t.active || t.isSequenced) return;
            if (complete) t.CompleteNow();
            t.KillNow();
        }

        /// <summary>Sends the tween to its end and fires OnComplete (no effect on endless loops).</summary>
        public static void Complete(this Tween t) => t?.CompleteNow();

        public static bool IsActive(this Tween t) => t != null && t.active;
    }
}
