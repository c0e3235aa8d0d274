// Replacement for VFX Graph's VisualEffect: a plain holder of its exposed values and play state; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] bool playing;

        /// <summary>True after Play until Stop.</summary>
        public bool isPlaying => playing;

        public void Play() => playing = true;

        public void Stop() => playing = false;

        public void SetFloat(string name, float value) => floats[name] = value;

        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
    }
}
