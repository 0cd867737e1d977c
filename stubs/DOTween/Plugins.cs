// Stand-in for DOTween's plugins (DG.Tweening.Plugins, DG.Tweening.Plugins.Options): how each value type
// is interpolated between its start and end value, with the options its shortcuts set.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening {
    public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8, W = 16 }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
}

namespace DG.Tweening.Plugins.Options {
    public interface IPlugOptions { }
    public struct NoOptions : IPlugOptions { }
    public struct FloatOptions : IPlugOptions { public bool snapping; }
    public struct VectorOptions : IPlugOptions { public AxisConstraint axisConstraint; public bool snapping; }
    public struct ColorOptions : IPlugOptions { public bool alphaOnly; }
    public struct QuaternionOptions : IPlugOptions { public RotateMode rotateMode; }
}

namespace DG.Tweening.Plugins {
    /// <summary>
    /// In DOTween the plugin base declares public abstract members, including speed-based duration
    /// and apply steps, which custom plugins override. Here the members are internal, so no plugin
    /// outside this assembly can derive from it.
    /// </summary>
    public abstract class ABSTweenPlugin<T1, T2, TPlugOptions> where TPlugOptions : struct, IPlugOptions {
        /// <summary>The start value, from the target's current value.</summary>
        internal abstract T2 ToStartValue(TweenerCore<T1, T2, TPlugOptions> t, T1 value);
        internal abstract T2 Add(T2 a, T2 b);
        internal abstract T2 ChangeValue(TweenerCore<T1, T2, TPlugOptions> t);
        /// <summary>The value at start + change * f (f is the eased fraction, plus the loops done for incremental loops).</summary>
        internal abstract T1 Evaluate(TweenerCore<T1, T2, TPlugOptions> t, float f);
    }

    public class FloatPlugin : ABSTweenPlugin<float, float, FloatOptions> {
        internal static readonly FloatPlugin instance = new FloatPlugin();
        internal override float ToStartValue(TweenerCore<float, float, FloatOptions> t, float value) => value;
        internal override float Add(float a, float b) => a + b;
        internal override float ChangeValue(TweenerCore<float, float, FloatOptions> t) => t.endValue - t.startValue;
        internal override float Evaluate(TweenerCore<float, float, FloatOptions> t, float f) {
            float v = t.startValue + t.changeValue * f;
            return t.plugOptions.snapping ? (float)Math.Round(v) : v;
        }
    }

    public class IntPlugin : ABSTweenPlugin<int, int, NoOptions> {
        internal static readonly IntPlugin instance = new IntPlugin();
        internal override int ToStartValue(TweenerCore<int, int, NoOptions> t, int value) => value;
        internal override int Add(int a, int b) => a + b;
        internal override int ChangeValue(TweenerCore<int, int, NoOptions> t) => t.endValue - t.startValue;
        internal override int Evaluate(TweenerCore<int, int, NoOptions> t, float f) =>
            (int)Math.Round(t.startValue + t.changeValue * (double)f);
    }

    public class Vector3Plugin : ABSTweenPlugin<Vector3, Vector3, VectorOptions> {
        internal static readonly Vector3Plugin instance = new Vector3Plugin();
        internal override Vector3 ToStartValue(TweenerCore<Vector3, Vector3, VectorOptions> t, Vector3 value) => value;
        internal override Vector3 Add(Vector3 a, Vector3 b) => a + b;
        internal override Vector3 ChangeValue(TweenerCore<Vector3, Vector3, VectorOptions> t) => t.endValue - t.startValue;

        /// <summary>With an axis constraint only that axis moves; the others keep the target's current value.</summary>
        internal override Vector3 Evaluate(TweenerCore<Vector3, Vector3, VectorOptions> t, float f) {
            var v = t.startValue + t.changeValue * f;
            if (t.plugOptions.snapping) v = new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
            var axis = t.plugOptions.axisConstraint;
            if (axis == AxisConstraint.None) return v;
            var current = t.getter();
            if (axis == AxisConstraint.X) current.x = v.x;
            else if (axis == AxisConstraint.Y) current.y = v.y;
            else if (axis == AxisConstraint.Z) current.z = v.z;
            return current;
        }
    }

    public class ColorPlugin : ABSTweenPlugin<Color, Color, ColorOptions> {
        internal static readonly ColorPlugin instance = new ColorPlugin();
        internal override Color ToStartValue(TweenerCore<Color, Color, ColorOptions> t, Color value) => value;
        internal override Color Add(Color a, Color b) => a + b;
        internal override Color ChangeValue(TweenerCore<Color, Color, ColorOptions> t) =>
            new Color(t.endValue.r - t.startValue.r, t.endValue.g - t.startValue.g, t.endValue.b - t.startValue.b, t.endValue.a - t.startValue.a);

        /// <summary>alphaOnly (the fades): only the alpha moves, the colour stays the target's.</summary>
        internal override Color Evaluate(TweenerCore<Color, Color, ColorOptions> t, float f) {
            var c = t.startValue + t.changeValue * f;
            if (!t.plugOptions.alphaOnly) return c;
            var current = t.getter();
            current.a = c.a;
            return current;
        }
    }

    /// <summary>Rotations tween Euler angles; Fast takes the shortest way on each axis, FastBeyond360 the whole way.</summary>
    public class QuaternionPlugin : ABSTweenPlugin<Quaternion, Vector3, QuaternionOptions> {
        internal static readonly QuaternionPlugin instance = new QuaternionPlugin();
        internal override Vector3 ToStartValue(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, Quaternion value) => value.eulerAngles;
        internal override Vector3 Add(Vector3 a, Vector3 b) => a + b;

        internal override Vector3 ChangeValue(TweenerCore<Quaternion, Vector3, QuaternionOptions> t) {
            var change = t.endValue - t.startValue;
            // In DOTween, WorldAxisAdd and LocalAxisAdd add the end value as a rotation about
            // world or local axes. This stub has no such handling: a non-relative tween in either
            // mode takes the plain Euler difference, end minus start, and Evaluate sets
            // Quaternion.Euler of the interpolated angles, the same as FastBeyond360.
            if (t.plugOptions.rotateMode != RotateMode.Fast || t.isRelative) return change;
            return new Vector3(Shortest(t.endValue.x, t.startValue.x), Shortest(t.endValue.y, t.startValue.y), Shortest(t.endValue.z, t.startValue.z));
        }

        static float Shortest(float end, float start) {
            float d = (end - start) % 360f;
            if (d > 180f) d -= 360f;
            else if (d < -180f) d += 360f;
            return d;
        }

        internal override Quaternion Evaluate(TweenerCore<Quaternion, Vector3, QuaternionOptions> t, float f) =>
            Quaternion.Euler(t.startValue + t.changeValue * f);
    }
}
