// Stand-in for DOTween's shortcuts on the engine's core types (DG.Tweening.ShortcutExtensions): Transform
// moves, rotations, scales, punches and shakes, and DOKill; each tween has the transform as its target.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening {
    public enum ShakeRandomnessMode { Full, Harmonic }

    public static class ShortcutExtensions {
        // ---- move ----

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(() => target.position, x => target.position = x, endValue, duration, AxisConstraint.None, snapping, target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Vector(() => target.position, x => target.position = x, new Vector3(0f, endValue, 0f), duration, AxisConstraint.Y, snapping, target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Vector(() => target.localPosition, x => target.localPosition = x, endValue, duration, AxisConstraint.None, snapping, target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Vector(() => target.localPosition, x => target.localPosition = x, new Vector3(endValue, 0f, 0f), duration, AxisConstraint.X, snapping, target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Vector(() => target.localPosition, x => target.localPosition = x, new Vector3(0f, endValue, 0f), duration, AxisConstraint.Y, snapping, target);

        // ---- rotate and scale ----

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.ToRotation(() => target.rotation, x => target.rotation = x, endValue, duration, mode).SetTarget(target);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.ToRotation(() => target.localRotation, x => target.localRotation = x, endValue, duration, mode).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            Vector(() => target.localScale, x => target.localScale = x, endValue, duration, AxisConstraint.None, false, target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        // ---- punch and shake ----

        /// <summary>Scale swings toward scale + punch and back, vibrato times a second, and ends where it started.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            DOTween.ToOffsets(() => target.localScale, x => target.localScale = x, PunchOffsets(punch, duration, vibrato, elasticity), duration).SetTarget(target);

        /// <summary>Local Euler angles swing toward angles + punch and back, and end where they started.</summary>
        public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            DOTween.ToOffsets(() => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x),
                PunchOffsets(punch, duration, vibrato, elasticity), duration).SetTarget(target);

        /// <summary>Local position jumps about by up to strength (shrinking when fadeOut), vibrato times a second, and ends where it started.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f,
                bool snapping = false, bool fadeOut = true, ShakeRandomnessMode randomnessMode = ShakeRandomnessMode.Full) =>
            DOTween.ToOffsets(() => target.localPosition,
                x => target.localPosition = snapping ? new Vector3(Mathf.Round(x.x), Mathf.Round(x.y), Mathf.Round(x.z)) : x,
                ShakeOffsets(new Vector3(strength, strength, strength), duration, vibrato, randomness, fadeOut, randomnessMode), duration).SetTarget(target);

        // ---- control ----

        /// <summary>Kills the tweens whose target is this component (completing them first when asked); returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        // ---- helpers ----

        static TweenerCore<Vector3, Vector3, VectorOptions> Vector(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration,
                AxisConstraint axis, bool snapping, Object target) {
            var t = DOTween.To(getter, setter, endValue, duration).SetTarget(target);
            t.plugOptions.axisConstraint = axis;
            t.plugOptions.snapping = snapping;
            return t;
        }

        static int Segments(float duration, int vibrato) => Mathf.Max(2, (int)(vibrato * duration));

        // Alternates the punch and its opposite (scaled by elasticity), shrinking each swing, and ends at zero.
        static Vector3[] PunchOffsets(Vector3 punch, float duration, int vibrato, float elasticity) {
            elasticity = Mathf.Clamp01(elasticity);
            int n = Segments(duration, vibrato);
            var offsets = new Vector3[n];
            for (int k = 0; k < n - 1; k++) {
                float amplitude = 1f - k / (float)(n - 1);
                offsets[k] = k % 2 == 0 ? punch * amplitude : -punch * (amplitude * elasticity);
            }
            return offsets;
        }

        // Each jump heads roughly opposite the last one, turned by up to `randomness` degrees (a quarter of that
        // in Harmonic mode), and ends at zero.
        static Vector3[] ShakeOffsets(Vector3 strength, float duration, int vibrato, float randomness, bool fadeOut, ShakeRandomnessMode mode) {
            float spread = Mathf.Clamp(randomness, 0f, 180f) * (mode == ShakeRandomnessMode.Harmonic ? 0.25f : 1f);
            int n = Segments(duration, vibrato);
            var offsets = new Vector3[n];
            var dir = Random.onUnitSphere;
            for (int k = 0; k < n - 1; k++) {
                if (k > 0) {
                    var axis = Vector3.Cross(dir, Random.onUnitSphere);
                    if (axis.sqrMagnitude < 1E-6f) axis = Vector3.Cross(dir, Vector3.up);
                    if (axis.sqrMagnitude < 1E-6f) axis = Vector3.right;
                    dir = Quaternion.AngleAxis(Random.Range(-spread, spread), axis.normalized) * -dir;
                }
                float amplitude = fadeOut ? 1f - k / (float)(n - 1) : 1f;
                offsets[k] = Vector3.Scale(dir, strength) * amplitude;
            }
            return offsets;
        }
    }
}
