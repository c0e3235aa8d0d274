// Stand-in for UnityEngine's audio: an AudioSource knows whether it plays and which clip; nothing sounds.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public float dopplerLevel = 1f;
        public float spread;
        public AudioRolloffMode rolloffMode;
        public float time;
        private bool _playing;
        private float _startTime;

        /// <summary>The last clip given to PlayOneShot, and how many were given.</summary>
        public AudioClip lastOneShot { get; private set; }
        public int oneShots { get; private set; }

        public bool isPlaying => _playing && isActiveAndEnabled && (loop || clip == null || Time.time - _startTime < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));

        public void Play()
        {
            _playing = true;
            _startTime = Time.time;
        }

        public void Stop() => _playing = false;
        public void Pause() => _playing = false;

        public void PlayOneShot(AudioClip shot, float volumeScale = 1f)
        {
            lastOneShot = shot;
            oneShots++;
        }

        // Plays from a new object at the point, removed when the clip has played.
        public static void PlayClipAtPoint(AudioClip shot, Vector3 position, float volume = 1f)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = shot;
            source.volume = volume;
            source.spatialBlend = 1f;
            source.Play();
            Object.Destroy(go, shot != null ? shot.length : 0f);
        }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }
}
