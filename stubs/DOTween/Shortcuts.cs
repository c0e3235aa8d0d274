// Replacement for DOTween's shortcut tweens on engine objects: working, for running the game's scripts without the package.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Vector(t, duration, () => t.position, v => t.position = v, endValue, snapping);
        }

        public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Float(t, duration, () => t.position.x, x => t.position = Shortcuts.WithAxis(t.position, 0, x), endValue, snapping);
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Vector(t, duration, () => t.localPosition, v => t.localPosition = v, endValue, snapping);
        }

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Float(t, duration, () => t.localPosition.x, x => t.localPosition = Shortcuts.WithAxis(t.localPosition, 0, x), endValue, snapping);
        }

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Float(t, duration, () => t.localPosition.y, y => t.localPosition = Shortcuts.WithAxis(t.localPosition, 1, y), endValue, snapping);
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return Shortcuts.Vector(t, duration, () => t.localScale, v => t.localScale = v, endValue, false);
        }

        public static Tweener DOScaleY(this Transform t, float endValue, float duration)
        {
            return Shortcuts.Float(t, duration, () => t.localScale.y, y => t.localScale = Shortcuts.WithAxis(t.localScale, 1, y), endValue, false);
        }

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Shortcuts.Rotation(t, duration, () => t.rotation, q => t.rotation = q, endValue, mode);
        }

        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Shortcuts.Rotation(t, duration, () => t.localRotation, q => t.localRotation = q, endValue, mode);
        }

        public static Tweener DORotateQuaternion(this Transform t, Quaternion endValue, float duration)
        {
            return new Tweener(t, duration, tw =>
            {
                Quaternion a = t.rotation;
                return e => t.rotation = Quaternion.SlerpUnclamped(a, endValue, e);
            });
        }

        public static Tweener DOLocalRotateQuaternion(this Transform t, Quaternion endValue, float duration)
        {
            return new Tweener(t, duration, tw =>
            {
                Quaternion a = t.localRotation;
                return e => t.localRotation = Quaternion.SlerpUnclamped(a, endValue, e);
            });
        }

        // Turns to look at a fixed point, the direction taken from where the transform is on each frame.
        public static Tweener DODynamicLookAt(this Transform t, Vector3 towards, float duration, AxisConstraint axisConstraint = AxisConstraint.None, Vector3? up = null)
        {
            return new Tweener(t, duration, tw =>
            {
                Quaternion a = t.rotation;
                return e =>
                {
                    Vector3 dir = towards - t.position;
                    if (dir.x * dir.x + dir.y * dir.y + dir.z * dir.z < 1e-10f) return;
                    t.rotation = Quaternion.SlerpUnclamped(a, Quaternion.LookRotation(dir, up ?? Vector3.up), e);
                };
            });
        }

        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            return new Tweener(t, duration, tw =>
            {
                Vector3 a = t.localPosition;
                return e => t.localPosition = Shortcuts.Snap(a + punch * Shortcuts.Punch(e, vibrato, duration, elasticity), snapping);
            });
        }

        public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return new Tweener(t, duration, tw =>
            {
                Vector3 a = t.localScale;
                return e => t.localScale = a + punch * Shortcuts.Punch(e, vibrato, duration, elasticity);
            });
        }

        public static Tweener DOPunchRotation(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return new Tweener(t, duration, tw =>
            {
                Quaternion a = t.localRotation;
                return e => t.localRotation = a * Quaternion.Euler(punch * Shortcuts.Punch(e, vibrato, duration, elasticity));
            });
        }

        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return t.DOShakePosition(duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut);
        }

        public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            return new Tweener(t, duration, tw =>
            {
                Vector3 a = t.localPosition;
                Vector3[] points = Shortcuts.ShakePoints(strength, vibrato, duration, randomness, fadeOut);
                return e => t.localPosition = Shortcuts.Snap(a + Shortcuts.Along(points, e), snapping);
            });
        }

        public static Tweener DOShakeRotation(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            return new Tweener(t, duration, tw =>
            {
                Quaternion a = t.localRotation;
                Vector3[] points = Shortcuts.ShakePoints(strength, vibrato, duration, randomness, fadeOut);
                return e => t.localRotation = a * Quaternion.Euler(Shortcuts.Along(points, e));
            });
        }

        public static Tweener DOMove(this Rigidbody rb, Vector3 endValue, float duration, bool snapping = false)
        {
            return Shortcuts.Vector(rb, duration, () => rb.position, v => rb.MovePosition(v), endValue, snapping);
        }

        public static Tweener DOIntensity(this Light light, float endValue, float duration)
        {
            return Shortcuts.Float(light, duration, () => light.intensity, x => light.intensity = x, endValue);
        }

        public static Tweener DOColor(this Material material, Color endValue, string property, float duration)
        {
            return new Tweener(material, duration, tw =>
            {
                Color a = material.GetColor(property);
                return e => material.SetColor(property, new Color(
                    a.r + (endValue.r - a.r) * e, a.g + (endValue.g - a.g) * e,
                    a.b + (endValue.b - a.b) * e, a.a + (endValue.a - a.a) * e));
            });
        }

        public static Tweener DOFloat(this Material material, float endValue, string property, float duration)
        {
            return Shortcuts.Float(material, duration, () => material.GetFloat(property), x => material.SetFloat(property, x), endValue);
        }

        public static Tweener DOFade(this AudioSource source, float endValue, float duration)
        {
            return Shortcuts.Float(source, duration, () => source.volume, x => source.volume = x, endValue);
        }

        public static Tweener DOPitch(this AudioSource source, float endValue, float duration)
        {
            return Shortcuts.Float(source, duration, () => source.pitch, x => source.pitch = x, endValue);
        }

        public static Tweener DOFieldOfView(this Camera camera, float endValue, float duration)
        {
            return Shortcuts.Float(camera, duration, () => camera.fieldOfView, x => camera.fieldOfView = x, endValue);
        }

        // Kills the running tweens made from this object (or with it as id).
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        // Jumps the running tweens made from this object to their end.
        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            int count = 0;
            foreach (Tween t in TweenManager.Snapshot())
            {
                if (t.active && TweenManager.Matches(t, target))
                {
                    // With withCallbacks false this stub drops the tween's own OnComplete, unlike
                    // DOTween, where Complete still fires it and withCallbacks only governs a
                    // sequence's inner callbacks.
                    if (!withCallbacks) t.onComplete = null;
                    t.CompleteNow();
                    count++;
                }
            }
            return count;
        }
    }

    internal static class Shortcuts
    {
        internal static Tweener Float(object target, float duration, Func<float> get, Action<float> set, float end, bool snap = false)
        {
            return new Tweener(target, duration, tw =>
            {
                float a = get();
                float b = tw.relative ? a + end : end;
                tw.distance = Math.Abs(b - a);
                return e =>
                {
                    float v = a + (b - a) * e;
                    set(snap ? MathF.Round(v) : v);
                };
            });
        }

        internal static Tweener Vector(object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end, bool snap)
        {
            return new Tweener(target, duration, tw =>
            {
                Vector3 a = get();
                Vector3 b = tw.relative ? a + end : end;
                Vector3 d = b - a;
                tw.distance = MathF.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
                return e => set(Snap(a + d * e, snap));
            });
        }

        internal static Tweener Rotation(object target, float duration, Func<Quaternion> get, Action<Quaternion> set, Vector3 end, RotateMode mode)
        {
            // No distance is set for rotations, so a speed-based rotation gets a zero duration in
            // this stub, while DOTween reads the speed as degrees per second.
            return new Tweener(target, duration, tw =>
            {
                Quaternion a = get();
                if (mode == RotateMode.LocalAxisAdd) return e => set(a * Quaternion.Euler(end * e));
                if (mode == RotateMode.WorldAxisAdd) return e => set(Quaternion.Euler(end * e) * a);
                Vector3 from = a.eulerAngles;
                Vector3 to = tw.relative ? from + end : end;
                if (mode == RotateMode.FastBeyond360) return e => set(Quaternion.Euler(from + (to - from) * e));
                Quaternion b = Quaternion.Euler(to);
                return e => set(Quaternion.SlerpUnclamped(a, b, e));
            });
        }

        internal static Vector3 WithAxis(Vector3 v, int axis, float value)
        {
            if (axis == 0) v.x = value;
            else if (axis == 1) v.y = value;
            else v.z = value;
            return v;
        }

        internal static Vector3 Snap(Vector3 v, bool snap)
        {
            return snap ? new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z)) : v;
        }

        // A decaying swing, 0 at both ends; the back swings are scaled by elasticity.
        internal static float Punch(float f, int vibrato, float duration, float elasticity)
        {
            if (f <= 0f || f >= 1f) return 0f;
            int halfWaves = Math.Max(1, (int)MathF.Round(vibrato * duration * 2f));
            float s = MathF.Sin(MathF.PI * halfWaves * f);
            if (s < 0f) s *= Math.Clamp(elasticity, 0f, 1f);
            return s * (1f - f);
        }

        // Offsets for a shake: zero first and last, each turning back from the one before by up to randomness degrees.
        internal static Vector3[] ShakePoints(Vector3 strength, int vibrato, float duration, float randomness, bool fadeOut)
        {
            int n = Math.Max(2, (int)MathF.Round(vibrato * duration));
            var points = new Vector3[n + 1];
            Vector3 dir = RandomDirection();
            for (int i = 1; i < n; i++)
            {
                if (i > 1) dir = Quaternion.AngleAxis(UnityEngine.Random.Range(-randomness, randomness), RandomDirection()) * -dir;
                float amp = fadeOut ? 1f - (float)i / n : 1f;
                points[i] = new Vector3(dir.x * strength.x, dir.y * strength.y, dir.z * strength.z) * amp;
            }
            return points;
        }

        static Vector3 RandomDirection()
        {
            var v = new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
            float m = MathF.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
            return m < 1e-4f ? new Vector3(1f, 0f, 0f) : v / m;
        }

        // Piecewise-linear path through the points for f in 0..1.
        internal static Vector3 Along(Vector3[] points, float f)
        {
            int last = points.Length - 1;
            if (f <= 0f) return points[0];
            if (f >= 1f) return points[last];
            float x = f * last;
            int i = (int)x;
            return points[i] + (points[i + 1] - points[i]) * (x - i);
        }
    }
}
