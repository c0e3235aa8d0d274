// Replacement for DOTween's ease curves: working, for running the game's scripts without the package.
using System;

namespace DG.Tweening
{
    internal static class EaseMath
    {
        const float Pi = MathF.PI;

        // t in 0..1; s is the Back overshoot, or the flash count for Flash.
        public static float Evaluate(Ease ease, float t, float s)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * Pi / 2f);
                case Ease.OutSine: return MathF.Sin(t * Pi / 2f);
                case Ease.InOutSine: return -(MathF.Cos(Pi * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - MathF.Pow(1f - t, 3f);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InExpo: return MathF.Pow(2f, 10f * t - 10f);
                case Ease.OutExpo: return 1f - MathF.Pow(2f, -10f * t);
                // The s argument is not read here, unlike DOTween, where the overshoot value sets
                // the elastic amplitude.
                case Ease.OutElastic:
                    return MathF.Pow(2f, -10f * t) * MathF.Sin((t * 10f - 0.75f) * (2f * Pi / 3f)) + 1f;
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack:
                {
                    float u = t - 1f;
                    return u * u * ((s + 1f) * u + s) + 1f;
                }
                case Ease.InOutBack:
                {
                    float k = s * 1.525f;
                    return t < 0.5f
                        ? MathF.Pow(2f * t, 2f) * ((k + 1f) * 2f * t - k) / 2f
                        : (MathF.Pow(2f * t - 2f, 2f) * ((k + 1f) * (t * 2f - 2f) + k) + 2f) / 2f;
                }
                case Ease.OutBounce: return OutBounce(t);
                case Ease.Flash:
                {
                    // Blinks between 0 and 1 (an odd number of half waves, so it ends at 1).
                    int flashes = Math.Max(1, (int)MathF.Round(s));
                    // In DOTween an even flash count ends back at the start value, while here
                    // every count of s ends at 1.
                    return (1f - MathF.Cos(Pi * (2 * flashes - 1) * t)) / 2f;
                }
                default: return 1f - (1f - t) * (1f - t);
            }
        }

        static float InOut(float t, int power) =>
            t < 0.5f ? MathF.Pow(2f, power - 1) * MathF.Pow(t, power) : 1f - MathF.Pow(-2f * t + 2f, power) / 2f;

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
