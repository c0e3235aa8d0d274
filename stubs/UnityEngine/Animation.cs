// Stand-in for UnityEngine's Animator: a plain holder of its parameters and played states, for running the game's scripts without Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public float speed = 1f;
        [NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] readonly List<string> triggerLog = new List<string>();

        /// <summary>The state last given to Play, or null.</summary>
        [field: NonSerialized] public string lastPlayed { get; private set; }

        /// <summary>Every trigger given to SetTrigger, in order.</summary>
        public IReadOnlyList<string> triggers => triggerLog;

        public void SetTrigger(string name) => triggerLog.Add(name);

        // Nothing reads a trigger's state, only the log above.
        public void ResetTrigger(string name) { }

        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.TryGetValue(name, out bool b) && b;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => lastPlayed = stateName;
    }
}
