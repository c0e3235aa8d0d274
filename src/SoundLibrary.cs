/*
 * A ScriptableObject asset that maps material names to walk, run and jump clip arrays, each with
 * its own volume. GetWalk, GetRun and GetJump each return the matching pair from one lookup, which
 * falls back to the first entry for an unknown name. They return (null, 0) when there are no
 * entries.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SoundLibrary", menuName = "Audio/Sound Library")]
public class SoundLibrary : ScriptableObject
{
    [System.Serializable]
    public class MaterialSounds
    {
        /// <summary>
        /// Matched against the material string passed to the getters, with an exact, case-sensitive
        /// comparison.
        /// </summary>
        public string materialName;
        
        [Header("Walk Sounds")]
        public AudioClip[] walkClips;
        [Range(0f, 1f)] public float walkVolume = 1f;
        
        [Header("Run Sounds")]
        public AudioClip[] runClips;
        [Range(0f, 1f)] public float runVolume = 1f;
        
        [Header("Jump/Landing Sounds")]
        public AudioClip[] jumpClips;
        [Range(0f, 1f)] public float jumpVolume = 1f;
        
        [Header("Piston Sounds")]
        public AudioClip[] pistonOpenClips;
        [Range(0f, 1f)] public float pistonOpenVolume = 1f;
        public AudioClip[] pistonCloseClips;
        [Range(0f, 1f)] public float pistonCloseVolume = 1f;
        public AudioClip globalResetClip;
        [Range(0f, 1f)] public float globalResetVolume = 1f;
    }

    public MaterialSounds[] materialSounds;
    
    [Header("Piston Sounds")]
    public AudioClip[] pistonOpenClips;
    [Range(0f, 1f)] public float pistonOpenVolume = 1f;
    public AudioClip[] pistonCloseClips;
    [Range(0f, 1f)] public float pistonCloseVolume = 1f;
    public AudioClip globalResetClip;
    [Range(0f, 1f)] public float globalResetVolume = 1f;

    public (AudioClip[] clips, float volume) GetWalk(string material)
    {
        var sounds = GetClips(material);
        // A null entry happens only when materialSounds is empty. The (null, 0f) result tells
        // AudioManager there is nothing to play.
        if (sounds == null) return (null, 0f);
        return (sounds.walkClips, sounds.walkVolume);
    }

    public (AudioClip[] clips, float volume) GetRun(string material)
    {
        var sounds = GetClips(material);
        if (sounds == null) return (null, 0f);
        return (sounds.runClips, sounds.runVolume);
    }

    public (AudioClip[] clips, float volume) GetJump(string material)
    {
        var sounds = GetClips(material);
        if (sounds == null) return (null, 0f);
        return (sounds.jumpClips, sounds.jumpVolume);
    }


    /// <summary>
    /// Scans the entries in order and returns the first exact name match, so with duplicate names
    /// the earlier entry wins. An unknown name returns entry 0: with entries Stone and Wood,
    /// "Metal" gets the Stone sounds.
    /// </summary>
    private MaterialSounds GetClips(string material)
    {
        foreach (var s in materialSounds)
            if (s.materialName == material) return s;

        if (materialSounds.Length == 0) return null;
        return materialSounds[0];
    }
}
