// Stand-in for UnityEngine's coroutines and yield instructions, stepped by the Engine host each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Time, Fixed, Custom, Routine }

        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool done;
        internal Wait wait;
        private float _until;
        private CustomYieldInstruction _custom;
        private Coroutine _inner;
        internal int readyFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }

        // Whether the coroutine may resume in the given phase of the frame.
        internal bool Ready(Wait phase)
        {
            if (done) return false;
            switch (wait)
            {
                case Wait.Frame: return phase == Wait.Frame && Time.frameCount >= readyFrame;
                case Wait.Time: return phase == Wait.Frame && Time.time >= _until;
                case Wait.Fixed: return phase == Wait.Fixed;
                case Wait.Custom: return phase == Wait.Frame && !_custom.keepWaiting;
                case Wait.Routine: return phase == Wait.Frame && _inner.done;
            }
            return false;
        }

        internal void Advance()
        {
            while (!done)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case null:
                        wait = Wait.Frame; readyFrame = Time.frameCount + 1; return;
                    case WaitForSeconds w:
                        wait = Wait.Time; _until = Time.time + w.seconds; return;
                    case WaitForFixedUpdate _:
                        wait = Wait.Fixed; return;
                    case CustomYieldInstruction c:
                        if (!c.keepWaiting) { wait = Wait.Frame; readyFrame = Time.frameCount + 1; return; }
                        wait = Wait.Custom; _custom = c; return;
                    case Coroutine inner:
                        if (inner.done) { wait = Wait.Frame; readyFrame = Time.frameCount + 1; return; }
                        wait = Wait.Routine; _inner = inner; return;
                    case IEnumerator nested:
                        _stack.Push(nested); continue;
                    default:
                        wait = Wait.Frame; readyFrame = Time.frameCount + 1; return;
                }
            }
        }
    }
}
