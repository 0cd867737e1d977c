// Stand-in for DOTween's entry points (DG.Tweening.DOTween, DOVirtual): creates tweens and advances every
// running one each frame from the player loop (Engine.onUpdate), by the frame's scaled time.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening {
    public static class DOTween {
        internal static readonly List<Tween> active = new List<Tween>();
        static int lastTickFrame;

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Add(new TweenerCore<float, float, FloatOptions>(FloatPlugin.instance, getter, setter, endValue, duration));

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) =>
            Add(new TweenerCore<int, int, NoOptions>(IntPlugin.instance, getter, setter, endValue, duration));

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Add(new TweenerCore<Vector3, Vector3, VectorOptions>(Vector3Plugin.instance, getter, setter, endValue, duration));

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            Add(new TweenerCore<Color, Color, ColorOptions>(ColorPlugin.instance, getter, setter, endValue, duration));

        /// <summary>Tweens only the alpha of a colour (what the DOFade shortcuts are made of).</summary>
        public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration) {
            var t = To(getter, setter, new Color(0f, 0f, 0f, endValue), duration);
            t.plugOptions.alphaOnly = true;
            return t;
        }

        public static Sequence Sequence() => Add(new Sequence());

        internal static TweenerCore<Quaternion, Vector3, QuaternionOptions> ToRotation(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter,
                Vector3 endValue, float duration, RotateMode mode) {
            var t = Add(new TweenerCore<Quaternion, Vector3, QuaternionOptions>(QuaternionPlugin.instance, getter, setter, endValue, duration));
            t.plugOptions.rotateMode = mode;
            return t;
        }

        internal static Tweener ToOffsets(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] offsets, float duration) =>
            Add(new OffsetsTweener(getter, setter, offsets, duration));

        static T Add<T>(T t) where T : Tween {
            if (Time.frameCount < lastTickFrame) {
                // The loop was reset (tests): the tweens of the old run go with it.
                foreach (var old in active.ToArray()) old.KillNow();
                lastTickFrame = 0;
            }
            Engine.onUpdate -= Tick;
            Engine.onUpdate += Tick;
            active.Add(t);
            return t;
        }

        /// <summary>Advances every running tween by this frame's time; a tween whose target or link was destroyed is killed silently.</summary>
        static void Tick() {
            lastTickFrame = Time.frameCount;
            foreach (var t in active.ToArray()) {
                if (!t.active) continue;
                if (t.Orphaned) { t.KillNow(); continue; }
                t.Update(Time.deltaTime);
            }
        }

        /// <summary>Kills the running tweens whose target is the given object; returns how many.</summary>
        internal static int Kill(object target, bool complete) {
            int n = 0;
            foreach (var t in active.ToArray()) {
                if (!t.active || !Equals(t.target, target)) continue;
                if (complete) t.CompleteNow();
                t.KillNow();
                n++;
            }
            return n;
        }
    }

    public static class DOVirtual {
        /// <summary>Tweens a virtual float, handing each new value to the callback.</summary>
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate) {
            float value = from;
            return DOTween.To(() => value, x => { value = x; onVirtualUpdate(x); }, to, duration);
        }
    }
}
