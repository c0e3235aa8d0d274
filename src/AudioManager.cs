/*
 * Plays footstep and landing sounds through a single AudioSource that it adds to itself at
 * startup, and keeps one persistent instance reachable through the static Instance field.
 * PlayWalk, PlayRun and PlayLand fetch a clip array and a base volume from the SoundLibrary and
 * scale that volume by their own multiplier. They then hand off to a picker that avoids replaying
 * the clip last chosen for the same action and material. Every playback shifts the pitch randomly
 * around globalPitch by up to pitchVariation.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    [Header("Sound Library")]
    [SerializeField] private SoundLibrary soundLibrary;
    
    [Header("Global Volume Multipliers")]
    [Range(0f, 1f)]
    public float walkVolumeMultiplier = 1f;
    [Range(0f, 1f)]
    public float runVolumeMultiplier = 1f;
    [Range(0f, 1f)]
    public float landVolumeMultiplier = 1f;
    
    [Header("Audio Settings")]
    [Range(0.1f, 3f)]
    public float globalPitch = 1.0f;
    [Range(0f, 0.2f)]
    public float pitchVariation = 0.05f;

    /// <summary>
    /// Keys join the action and the material, so PlayWalk("Grass") uses "WalkGrass". The value is
    /// the index last played for that key.
    /// </summary>
    private Dictionary<string, int> lastPlayedIndex = new Dictionary<string, int>();

    private AudioSource audioSource;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // The AudioSource is added only after the duplicate check, so a duplicate that destroys
        // itself never adds one.
        audioSource = gameObject.AddComponent<AudioSource>();
    }

    public void PlayWalk(string material)
    {
        if (soundLibrary == null)
        {
            Debug.LogWarning("SoundLibrary not assigned in AudioManager!");
            return;
        }

        var (clips, baseVolume) = soundLibrary.GetWalk(material);
        PlayRandomClipWithoutRepeat(clips, "Walk" + material, baseVolume * walkVolumeMultiplier);
    }

    public void PlayRun(string material)
    {
        if (soundLibrary == null)
        {
            Debug.LogWarning("SoundLibrary not assigned in AudioManager!");
            return;
        }

        var (clips, baseVolume) = soundLibrary.GetRun(material);
        PlayRandomClipWithoutRepeat(clips, "Run" + material, baseVolume * runVolumeMultiplier);
    }

    public void PlayLand(string material)
    {
        if (soundLibrary == null)
        {
            Debug.LogWarning("SoundLibrary not assigned in AudioManager!");
            return;
        }

        var (clips, baseVolume) = soundLibrary.GetJump(material);
        PlayRandomClipWithoutRepeat(clips, "Land" + material, baseVolume * landVolumeMultiplier);
    }


    public void PlayCustomSound(AudioClip clip, float volume = 1f)
    {
        if (clip == null) return;
        
        // With the defaults of 1.0 and 0.05, the pitch falls between 0.95 and 1.05. This path
        // passes volume through unclamped, unlike PlayClip.
        audioSource.pitch = globalPitch + UnityEngine.Random.Range(-pitchVariation, pitchVariation);
        audioSource.PlayOneShot(clip, volume);
    }

    private void PlayRandomClipWithoutRepeat(AudioClip[] clips, string soundKey, float volume = 1f)
    {
        // The library returns null clips when it has no material entries, so the call then plays
        // nothing.
        if (clips == null || clips.Length == 0) return;

        if (clips.Length == 1)
        {
            PlayClip(clips[0], volume);
            return;
        }

        int randomIndex;
        // This point is reached only with two or more clips, so the loop keeps redrawing until the
        // draw differs from the last index. For example, with 3 clips and a last index of 1, the
        // result is 0 or 2.
        do
        {
            randomIndex = UnityEngine.Random.Range(0, clips.Length);
        } while (lastPlayedIndex.ContainsKey(soundKey) && 
                 lastPlayedIndex[soundKey] == randomIndex && 
                 clips.Length > 1);

        lastPlayedIndex[soundKey] = randomIndex;
        PlayClip(clips[randomIndex], volume);
    }

    private void PlayClip(AudioClip clip, float volume)
    {
        if (clip == null) return;
        
        audioSource.pitch = globalPitch + UnityEngine.Random.Range(-pitchVariation, pitchVariation);
        // The volume is clamped into the 0..1 range before playback.
        audioSource.PlayOneShot(clip, Mathf.Clamp01(volume));
    }
}
