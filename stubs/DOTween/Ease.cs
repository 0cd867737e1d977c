// Stand-in for DOTween's easing (DG.Tweening.Ease and the curves behind SetEase): the usual easing
// equations over normalized time, 0 at the start and 1 at the end.
using System;

namespace DG.Tweening {
    /// <summary>
    /// DOTween's Ease also has Flash, InFlash, OutFlash, InOutFlash and two internal members. This
    /// stub's enum lacks them, so code that names those eases does not compile against it.
    /// </summary>
    public enum Ease {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    static class EaseCurves {
        const float HalfPi = (float)(Math.PI / 2), TwoPi = (float)(Math.PI * 2);

        /// <summary>The eased fraction at time t (0..1); overshoot is Back's overshoot or Elastic's amplitude.</summary>
        internal static float Evaluate(Ease ease, float t, float overshoot, float period) {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease) {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Cos(t * HalfPi);
                case Ease.OutSine: return Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * (Cos((float)Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return InOut(t, x => x * x);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return Out(t, x => x * x * x);
                case Ease.InOutCubic: return InOut(t, x => x * x * x);
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return Out(t, x => x * x * x * x);
                case Ease.InOutQuart: return InOut(t, x => x * x * x * x);
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.OutQuint: return Out(t, x => x * x * x * x * x);
                case Ease.InOutQuint: return InOut(t, x => x * x * x * x * x);
                case Ease.InExpo: return ExpoIn(t);
                case Ease.OutExpo: return Out(t, ExpoIn);
                case Ease.InOutExpo: return InOut(t, ExpoIn);
                case Ease.InCirc: return CircIn(t);
                case Ease.OutCirc: return Out(t, CircIn);
                case Ease.InOutCirc: return InOut(t, CircIn);
                case Ease.InElastic: return -ElasticWave(10f * (t - 1f), t - 1f, overshoot, period == 0f ? 0.3f : period);
                case Ease.OutElastic: return ElasticWave(-10f * t, t, overshoot, period == 0f ? 0.3f : period) + 1f;
                case Ease.InOutElastic: {
                    float u = 2f * t - 1f, p = period == 0f ? 0.45f : period;
                    return u < 0f ? -0.5f * ElasticWave(10f * u, u, overshoot, p) : 0.5f * ElasticWave(-10f * u, u, overshoot, p) + 1f;
                }
                case Ease.InBack: return BackIn(t, overshoot);
                case Ease.OutBack: return Out(t, x => BackIn(x, overshoot));
                case Ease.InOutBack: return InOut(t, x => BackIn(x, overshoot * 1.525f));
                case Ease.InBounce: return 1f - BounceOut(1f - t);
                case Ease.OutBounce: return BounceOut(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) * 0.5f : BounceOut(2f * t - 1f) * 0.5f + 0.5f;
                default: return t;
            }
        }

        static float Sin(float x) => (float)Math.Sin(x);
        static float Cos(float x) => (float)Math.Cos(x);

        // Out is the In curve mirrored; InOut runs the In curve on the first half and the Out curve on the second.
        static float Out(float t, Func<float, float> inCurve) => 1f - inCurve(1f - t);
        static float InOut(float t, Func<float, float> inCurve) =>
            t < 0.5f ? 0.5f * inCurve(2f * t) : 1f - 0.5f * inCurve(2f - 2f * t);

        static float ExpoIn(float t) => t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1f));
        static float CircIn(float t) => 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
        static float BackIn(float t, float s) => t * t * ((s + 1f) * t - s);

        // amplitude * 2^exponent * sin((x - s) 2pi / period), the phase s putting the curve at 0 at its start.
        static float ElasticWave(float exponent, float x, float amplitude, float period) {
            float s;
            if (amplitude < 1f) { amplitude = 1f; s = period / 4f; }
            else s = period / TwoPi * (float)Math.Asin(1f / amplitude);
            return amplitude * (float)Math.Pow(2, exponent) * Sin((x - s) * TwoPi / period);
        }

        static float BounceOut(float t) {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
