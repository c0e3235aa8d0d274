// Stand-in for UnityEngine's Mathf: real math, for running the game's scripts without Unity.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Abs(float f) => Math.Abs(f);

        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;

        public static float Max(params float[] values)
        {
            float m = values.Length == 0 ? 0f : values[0];
            foreach (float v in values) if (v > m) m = v;
            return m;
        }

        public static float Min(params float[] values)
        {
            float m = values.Length == 0 ? 0f : values[0];
            foreach (float v in values) if (v < m) m = v;
            return m;
        }

        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);

        // Returns 1 for zero, as Unity does.
        public static float Sign(float f) => f >= 0f ? 1f : -1f;

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
        public static float InverseLerp(float a, float b, float value) => a == b ? 0f : Clamp01((value - a) / (b - a));
        public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);

        // The shortest turn from current to target, in (-180, 180].
        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360f);
            return delta > 180f ? delta - 360f : delta;
        }

        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            return from + (to - from) * (t * t * (3f - 2f * t));
        }

        // One step of a critically damped spring pulling current to target: it settles in about
        // smoothTime, velocity carries over between calls, and it moves no faster than maxSpeed.
        public static float SmoothDamp(float current, float target, ref float velocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            // Unlike Unity's SmoothDamp, which approximates the exponential, limits the offset to
            // maxSpeed times smoothTime and stops at the target rather than passing it, this one
            // uses the exact exponential and limits the step to maxSpeed times deltaTime and the
            // velocity to maxSpeed.
            float w = 2f / Max(smoothTime, 1e-4f);
            float offset = current - target;
            float drift = velocity + w * offset;
            float fade = (float)Math.Exp(-w * deltaTime);
            float next = target + (offset + drift * deltaTime) * fade;
            velocity = Clamp((velocity - w * drift * deltaTime) * fade, -maxSpeed, maxSpeed);
            float reach = maxSpeed * deltaTime;
            return Clamp(next, current - reach, current + reach);
        }

        // 2D gradient noise, deterministic, mapped into [0,1].
        public static float PerlinNoise(float x, float y)
        {
            // Values differ from Unity's PerlinNoise for the same x and y; Unity's result may also
            // fall slightly below 0 or above 1, which the clamp at the end rules out here.
            int x0 = FloorToInt(x);
            int y0 = FloorToInt(y);
            float fx = x - x0;
            float fy = y - y0;
            float u = Fade(fx);
            float v = Fade(fy);
            float n00 = Gradient(x0, y0, fx, fy);
            float n10 = Gradient(x0 + 1, y0, fx - 1f, fy);
            float n01 = Gradient(x0, y0 + 1, fx, fy - 1f);
            float n11 = Gradient(x0 + 1, y0 + 1, fx - 1f, fy - 1f);
            float nx0 = LerpUnclamped(n00, n10, u);
            float nx1 = LerpUnclamped(n01, n11, u);
            float n = LerpUnclamped(nx0, nx1, v);
            return Clamp01(0.5f + 0.5f * n);
        }

        static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        static float Gradient(int ix, int iy, float dx, float dy)
        {
            uint h = (uint)ix * 0x8da6b343u ^ (uint)iy * 0xd8163841u;
            h ^= h >> 15;
            h *= 0x2c1b3c6du;
            h ^= h >> 12;
            h *= 0x297a2d39u;
            h ^= h >> 15;
            switch (h & 7u)
            {
                case 0: return dx + dy;
                case 1: return dx - dy;
                case 2: return -dx + dy;
                case 3: return -dx - dy;
                case 4: return 1.41421356f * dx;
                case 5: return -1.41421356f * dx;
                case 6: return 1.41421356f * dy;
                default: return -1.41421356f * dy;
            }
        }
    }
}
