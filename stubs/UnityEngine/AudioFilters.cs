// Stand-in for UnityEngine's audio filters: plain Behaviours holding their settings; nothing sounds.
namespace UnityEngine
{
    public enum AudioReverbPreset { Forest, User }

    public class AudioReverbFilter : Behaviour
    {
        public AudioReverbPreset reverbPreset = AudioReverbPreset.User;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }

    public class AudioDistortionFilter : Behaviour
    {
        public float distortionLevel = 0.5f;
    }
}
