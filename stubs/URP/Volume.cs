// Replacement for URP's Volume, VolumeProfile and the overrides the game reads: plain holders of their values; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        public float weight = 1f;
        public VolumeProfile sharedProfile;

        // One profile for both: no per-volume copy is made.
        public VolumeProfile profile
        {
            get => sharedProfile;
            set => sharedProfile = value;
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T t)
                {
                    component = t;
                    return true;
                }
            component = null;
            return false;
        }

        public T Add<T>() where T : VolumeComponent
        {
            var c = CreateInstance<T>();
            components.Add(c);
            return c;
        }
    }

    public class VolumeComponent : ScriptableObject { }

    [Serializable]
    public class VolumeParameter<T>
    {
        T _value;

        public virtual T value
        {
            get => _value;
            set => _value = value;
        }

        public VolumeParameter(T value) => _value = value;
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value) : base(value) { }
    }

    [Serializable]
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min, max;

        public ClampedFloatParameter(float value, float min, float max) : base(value)
        {
            this.min = min;
            this.max = max;
        }

        public override float value
        {
            get => base.value;
            set => base.value = Mathf.Clamp(value, min, max);
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
    }

    public sealed class LensDistortion : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, -1f, 1f);
    }
}
