// Stand-in for DOTween (DG.Tweening): the easing curves (Penner equations), evaluated on normalized time.
using System;
using UnityEngine;

namespace DG.Tweening
{
    internal static class Easing
    {
        private const float HalfPi = MathF.PI / 2f;
        private const float TwoPi = MathF.PI * 2f;

        /// <summary>Eased fraction for elapsed time within duration (1 when duration is 0).</summary>
        public static float Evaluate(Tween t, float time, float duration)
        {
            if (duration <= 0f) return 1f;
            if (t.easeCurve != null) return t.easeCurve.Evaluate(time / duration);
            return Evaluate(t.easeType, time, duration, t.easeOvershootOrAmplitude, t.easePeriod);
        }

        public static float Evaluate(Ease ease, float time, float duration, float overshoot, float period)
        {
            if (duration <= 0f) return 1f;
            var x = Math.Clamp(time / duration, 0f, 1f);
            if (x >= 1f) return 1f;
            if (x <= 0f) return 0f;
            switch (ease)
            {
                case Ease.Linear: return x;
                case Ease.InSine: return 1f - MathF.Cos(x * HalfPi);
                case Ease.OutSine: return MathF.Sin(x * HalfPi);
                case Ease.InOutSine: return -0.5f * (MathF.Cos(MathF.PI * x) - 1f);
                case Ease.InQuad: return x * x;
                case Ease.OutQuad: return -x * (x - 2f);
                case Ease.InOutQuad: return x < 0.5f ? 2f * x * x : -1f + (4f - 2f * x) * x;
                case Ease.InCubic: return x * x * x;
                case Ease.OutCubic: { var y = x - 1f; return y * y * y + 1f; }
                case Ease.InOutCubic: return x < 0.5f ? 4f * x * x * x : 1f + 4f * (x - 1f) * (x - 1f) * (x - 1f);
                case Ease.InQuart: return x * x * x * x;
                case Ease.OutQuart: { var y = x - 1f; return 1f - y * y * y * y; }
                case Ease.InOutQuart: { if (x < 0.5f) return 8f * x * x * x * x; var y = x - 1f; return 1f - 8f * y * y * y * y; }
                case Ease.InQuint: return x * x * x * x * x;
                case Ease.OutQuint: { var y = x - 1f; return y * y * y * y * y + 1f; }
                case Ease.InOutQuint: { if (x < 0.5f) return 16f * x * x * x * x * x; var y = x - 1f; return 1f + 16f * y * y * y * y * y; }
                case Ease.InExpo: return x <= 0f ? 0f : MathF.Pow(2f, 10f * (x - 1f));
                case Ease.OutExpo: return x >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * x);
                case Ease.InOutExpo:
                    if (x <= 0f) return 0f;
                    if (x >= 1f) return 1f;
                    return x < 0.5f ? 0.5f * MathF.Pow(2f, 20f * x - 10f) : 1f - 0.5f * MathF.Pow(2f, -20f * x + 10f);
                case Ease.InCirc: return 1f - MathF.Sqrt(1f - x * x);
                case Ease.OutCirc: { var y = x - 1f; return MathF.Sqrt(1f - y * y); }
                case Ease.InOutCirc:
                    return x < 0.5f
                        ? 0.5f * (1f - MathF.Sqrt(1f - 4f * x * x))
                        : 0.5f * (MathF.Sqrt(1f - (2f * x - 2f) * (2f * x - 2f)) + 1f);
                case Ease.InBack: return x * x * ((overshoot + 1f) * x - overshoot);
                case Ease.OutBack: { var y = x - 1f; return y * y * ((overshoot + 1f) * y + overshoot) + 1f; }
                case Ease.InOutBack:
                {
                    var s = overshoot * 1.525f;
                    var y = x * 2f;
                    if (y < 1f) return 0.5f * (y * y * ((s + 1f) * y - s));
                    y -= 2f;
                    return 0.5f * (y * y * ((s + 1f) * y + s) + 2f);
                }
                case Ease.InElastic: return Elastic(x, duration, overshoot, period, 0);
                case Ease.OutElastic: return Elastic(x, duration, overshoot, period, 1);
                case Ease.InOutElastic: return Elastic(x, duration, overshoot, period, 2);
                case Ease.InBounce: return 1f - OutBounce(1f - x);
                case Ease.OutBounce: return OutBounce(x);
                case Ease.InOutBounce: return x < 0.5f ? 0.5f * (1f - OutBounce(1f - 2f * x)) : 0.5f * OutBounce(2f * x - 1f) + 0.5f;
                case Ease.INTERNAL_Zero: return 1f;
                // In this stub the four Flash eases land here and follow the OutQuad curve, unlike
                // DOTween, which gives them their own back-and-forth flashing curves.
                default: return -x * (x - 2f);
            }
        }

        private static float OutBounce(float x)
        {
            if (x < 1f / 2.75f) return 7.5625f * x * x;
            if (x < 2f / 2.75f) { x -= 1.5f / 2.75f; return 7.5625f * x * x + 0.75f; }
            if (x < 2.5f / 2.75f) { x -= 2.25f / 2.75f; return 7.5625f * x * x + 0.9375f; }
            x -= 2.625f / 2.75f;
            return 7.5625f * x * x + 0.984375f;
        }

        // Elastic with amplitude and period expressed in the tween's time units (period 0 -> 0.3 of the duration).
        private static float Elastic(float x, float duration, float amplitude, float period, int kind)
        {
            if (x <= 0f) return 0f;
            if (x >= 1f) return 1f;
            var p = period > 0f ? period / duration : (kind == 2 ? 0.45f : 0.3f);
            float a = amplitude, s;
            if (a < 1f)
            {
                a = 1f;
                s = p / 4f;
            }
            else
            {
                s = p / TwoPi * MathF.Asin(1f / a);
            }
            switch (kind)
            {
                case 0:
                {
                    var y = x - 1f;
                    return -(a * MathF.Pow(2f, 10f * y) * MathF.Sin((y - s) * TwoPi / p));
                }
                case 1:
                    return a * MathF.Pow(2f, -10f * x) * MathF.Sin((x - s) * TwoPi / p) + 1f;
                default:
                {
                    var y = x * 2f - 1f;
                    if (y < 0f) return -0.5f * (a * MathF.Pow(2f, 10f * y) * MathF.Sin((y - s) * TwoPi / p));
                    return a * MathF.Pow(2f, -10f * y) * MathF.Sin((y - s) * TwoPi / p) * 0.5f + 1f;
                }
            }
        }
    }
}
