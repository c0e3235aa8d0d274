// Replacement for DOTween's tween settings and controls: working, for running the game's scripts without the package.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t is Tweener tw)
            {
                tw.ease = ease;
                tw.curve = null;
            }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t is Tweener tw) tw.overshoot = overshoot;
            return t.SetEase(ease);
        }

        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween
        {
            if (t is Tweener tw) tw.curve = curve;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loopType = loopType;
            return t.SetLoops(loops);
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.independent = isIndependentUpdate;
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            t.updateType = updateType;
            t.independent = isIndependentUpdate;
            return t;
        }

        // The end value becomes start + given value.
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (t is Tweener tw) tw.relative = isRelative;
            return t;
        }

        // The duration given to the shortcut becomes a speed in units per second.
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
        {
            if (t is Tweener tw) tw.speedBased = isSpeedBased;
            return t;
        }

        // The tween dies with the linked object.
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            t.link = gameObject;
            t.hasLink = !ReferenceEquals(gameObject, null);
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.id = id;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        // complete: jump to the end value and fire OnComplete first.
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) t.KillNow(complete);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.playing = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active) t.playing = false;
            return t;
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new WaitForTweenCompletion(t);
        }
    }

    // Waits until the tween completes or is killed.
    internal sealed class WaitForTweenCompletion : CustomYieldInstruction
    {
        readonly Tween tween;

        public WaitForTweenCompletion(Tween tween)
        {
            this.tween = tween;
        }

        public override bool keepWaiting => tween != null && tween.active && !tween.completed;
    }
}
