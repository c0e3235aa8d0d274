// Replacement for DOTween's tween manager and its hidden updater: working, for running the game's scripts without the package.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration) => Shortcuts.Float(null, duration, getter, setter, endValue);

        // Kills the running tweens whose target or id is targetOrId.
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween t in TweenManager.Snapshot())
            {
                if (t.active && TweenManager.Matches(t, targetOrId))
                {
                    t.KillNow(complete);
                    count++;
                }
            }
            return count;
        }

        public static bool IsTweening(object targetOrId)
        {
            foreach (Tween t in TweenManager.Snapshot())
            {
                if (t.active && TweenManager.Matches(t, targetOrId)) return true;
            }
            return false;
        }
    }

    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenRunner runner;

        internal static void Add(Tween t)
        {
            if (runner == null)
            {
                // A destroyed runner means the world was reset: its tweens are gone with it.
                if (!ReferenceEquals(runner, null)) tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenRunner>();
            }
            tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        internal static Tween[] Snapshot()
        {
            return tweens.ToArray();
        }

        internal static bool Matches(Tween t, object targetOrId)
        {
            if (targetOrId == null) return false;
            return ReferenceEquals(t.target, targetOrId) || ReferenceEquals(t.id, targetOrId)
                || (t.id != null && !(t.id is UnityEngine.Object) && t.id.Equals(targetOrId));
        }

        internal static void Tick(UpdateType type)
        {
            foreach (Tween t in Snapshot())
            {
                if (t.isNew || t.updateType != type || t.parent != null) continue;
                if (!t.active) continue;
                if (t.Dead)
                {
                    // Safe mode: a tween whose target is gone dies silently.
                    t.active = false;
                    continue;
                }
                float dt = type == UpdateType.Fixed ? Time.fixedDeltaTime
                    : t.independent ? Time.unscaledDeltaTime : Time.deltaTime;
                try
                {
                    t.Advance(dt);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("DOTween tween error, tween killed: " + e);
                    t.active = false;
                }
            }
            tweens.RemoveAll(t => !t.active || t.parent != null);
        }

        // Tweens made this frame start moving from the next frame.
        internal static void Arm()
        {
            foreach (Tween t in tweens) t.isNew = false;
        }

        internal static void Clear()
        {
            tweens.Clear();
        }
    }

    public sealed class DOTweenRunner : MonoBehaviour
    {
        void FixedUpdate()
        {
            TweenManager.Tick(UpdateType.Fixed);
        }

        void Update()
        {
            TweenManager.Tick(UpdateType.Normal);
        }

        void LateUpdate()
        {
            TweenManager.Tick(UpdateType.Late);
            TweenManager.Arm();
        }

        void OnDestroy()
        {
            TweenManager.Clear();
        }
    }
}
