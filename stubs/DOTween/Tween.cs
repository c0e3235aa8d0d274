// Replacement for DOTween's tweens and sequences: working, for running the game's scripts without the package.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target;
        internal object id;
        internal UnityEngine.Object link;
        internal bool hasLink;
        internal float duration;
        internal float delay;
        internal float delayElapsed;
        internal float position;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool independent;
        internal bool autoKill = true;
        internal bool active = true;
        internal bool playing = true;
        internal bool started;
        internal bool completed;
        internal bool isNew = true;
        internal Sequence parent;
        internal TweenCallback onStart;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;

        /// <summary>Scales the speed at which this tween plays.</summary>
        public float timeScale = 1f;

        public float Duration(bool includeLoops = true) => includeLoops ? Full : duration;

        // Whole length after the delay; infinite loops give infinity.
        internal float Full
        {
            get
            {
                if (duration <= 0f) return 0f;
                return loops < 0 ? float.PositiveInfinity : duration * Math.Max(1, loops);
            }
        }

        internal abstract void Startup();

        // Shows the tween at pos (0..Full).
        internal abstract void Render(float pos);

        // True when the target or the linked object was destroyed (Unity's null rule).
        internal bool Dead
        {
            get
            {
                if (target is UnityEngine.Object o && o == null) return true;
                return hasLink && link == null;
            }
        }

        internal void Begin()
        {
            if (started) return;
            started = true;
            Startup();
            Fire(onStart);
        }

        // Root tweens only: advances by dt and completes at the end.
        internal void Advance(float dt)
        {
            if (!active || !playing || completed) return;
            dt *= timeScale;
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
                delayElapsed = delay;
            }
            Begin();
            position = Math.Min(position + dt, Full);
            Render(position);
            Fire(onUpdate);
            if (position >= Full) Finish();
        }

        // Jumps to the end (the end of the current loop for infinite loops).
        internal void CompleteNow()
        {
            if (!active || completed) return;
            Begin();
            // DOTween's Complete has no effect on a tween with infinite loops; this stub instead
            // fixes a finite loop count so it stops at the end of the current loop, e.g. position
            // 2.5 with duration 1 gives loops 3 and ends at position 3.
            if (loops < 0) loops = duration > 0f ? (int)(position / duration) + 1 : 1;
            position = Full;
            Render(position);
            Fire(onUpdate);
            Finish();
        }

        void Finish()
        {
            completed = true;
            Fire(onComplete);
            if (autoKill) KillNow(false);
        }

        internal void KillNow(bool complete)
        {
            if (!active) return;
            if (complete) CompleteNow();
            if (!active) return;
            active = false;
            playing = false;
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("DOTween callback error: " + e);
            }
        }
    }

    public class Tweener : Tween
    {
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;
        internal UnityEngine.AnimationCurve curve;
        internal bool relative;
        internal bool speedBased;
        internal float distance;
        // Called at start: reads the start value and returns the setter for an eased fraction.
        internal Func<Tweener, Action<float>> startup;
        Action<float> apply;

        internal Tweener(object target, float duration, Func<Tweener, Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
            TweenManager.Add(this);
        }

        internal override void Startup()
        {
            apply = startup(this);
            if (speedBased) duration = duration > 0f ? distance / duration : 0f;
        }

        internal override void Render(float pos)
        {
            int loop;
            float f;
            if (duration <= 0f || (loops >= 0 && pos >= Full))
            {
                loop = Math.Max(1, loops) - 1;
                f = 1f;
            }
            else
            {
                loop = (int)(pos / duration);
                f = (pos - loop * duration) / duration;
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) f = 1f - f;
            float e = curve != null ? curve.Evaluate(f) : EaseMath.Evaluate(ease, f, overshoot);
            if (loopType == LoopType.Incremental) e += loop;
            apply(e);
        }
    }

    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool done;
        }

        readonly List<Item> items = new List<Item>();
        float lastStart;
        float prevLocal = -1f;
        int prevLoop;

        internal Sequence()
        {
            TweenManager.Add(this);
        }

        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        public Sequence Join(Tween t)
        {
            float at = lastStart;
            Insert(at, t);
            lastStart = at;
            return this;
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            if (t == null) return this;
            TweenManager.Remove(t);
            t.parent = this;
            if (t.loops < 0) t.loops = 1;
            Add(new Item { at = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.delay + t.Full);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            lastStart = duration;
            duration += Math.Max(0f, interval);
            return this;
        }

        // A Join after this starts at the callback's time.
        public Sequence AppendCallback(TweenCallback callback)
        {
            float at = duration;
            InsertCallback(at, callback);
            lastStart = at;
            return this;
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            if (callback == null) return this;
            float keep = lastStart;
            Add(new Item { at = atPosition, callback = callback });
            lastStart = keep;
            duration = Math.Max(duration, atPosition);
            return this;
        }

        // Keeps items ordered by start time, then by insertion.
        void Add(Item item)
        {
            int i = items.Count;
            while (i > 0 && items[i - 1].at > item.at) i--;
            items.Insert(i, item);
            lastStart = item.at;
        }

        internal override void Startup()
        {
            prevLocal = -1f;
            prevLoop = 0;
        }

        /// <summary>
        /// The loop type is never read here, so Yoyo and Incremental sequences replay each loop
        /// forward from the start, unlike DOTween, which plays alternate Yoyo loops backwards.
        /// </summary>
        internal override void Render(float pos)
        {
            int loop;
            float local;
            if (duration <= 0f || (loops >= 0 && pos >= Full))
            {
                loop = Math.Max(1, loops) - 1;
                local = duration;
            }
            else
            {
                loop = (int)(pos / duration);
                local = pos - loop * duration;
            }
            while (prevLoop < loop)
            {
                RunForward(prevLocal, duration);
                Rewind();
                prevLocal = -1f;
                prevLoop++;
            }
            RunForward(prevLocal, local);
            prevLocal = local;
        }

        // Runs the timeline forward from (from, to]: callbacks passed fire, tweens reached start and follow.
        void RunForward(float from, float to)
        {
            for (int i = 0; i < items.Count; i++)
            {
                Item item = items[i];
                if (item.callback != null)
                {
                    if (from < item.at && item.at <= to) Fire(item.callback);
                    continue;
                }
                Tween t = item.tween;
                float p = to - item.at - t.delay;
                if (item.done || p < 0f || !t.active) continue;
                if (t.Dead)
                {
                    item.done = true;
                    continue;
                }
                try
                {
                    t.Begin();
                    t.position = Math.Min(p, t.Full);
                    t.Render(t.position);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("DOTween nested tween error: " + e);
                    item.done = true;
                    continue;
                }
                Fire(t.onUpdate);
                if (t.position >= t.Full)
                {
                    item.done = true;
                    t.completed = true;
                    Fire(t.onComplete);
                }
            }
        }

        // Back to the start for the next loop, last items first.
        void Rewind()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                Item item = items[i];
                item.done = false;
                Tween t = item.tween;
                if (t == null || !t.started || !t.active || t.Dead) continue;
                t.completed = false;
                t.position = 0f;
                try
                {
                    t.Render(0f);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("DOTween nested tween error: " + e);
                }
            }
        }
    }
}
