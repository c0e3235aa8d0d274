/*
 * Drives a claw's open and closed state through an Animator bool and plays delayed one-shot sounds
 * for movement and stopping. If a linked ice object is active at Awake, the claw starts frozen and
 * that ice's melt event unfreezes it. While frozen, SetState refuses to open the claw.
 * ForceUnlockAndOpen skips both the freeze and the animation.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ClawController : MonoBehaviour
{
    /// <summary>
    /// Starts true, and Awake clears it when there is no active ice, so anything reading it before
    /// Awake sees the claw as frozen.
    /// </summary>
    public bool IsFrozen { get; private set; } = true;
    public IceTarget iceOnClaw;

    [Header("Аудио Клешни")]
    public AudioSource audioSource;
    public AudioClip moveSound;
    public AudioClip stopSound;

    [Range(0f, 1f)] public float moveVolume = 1f;
    [Range(0.1f, 3f)] public float movePitch = 1f;
    [Range(0f, 1f)] public float stopVolume = 1f;
    [Range(0.1f, 3f)] public float stopPitch = 1f;

    [Header("Настройки: Звук Движения")]
    [Tooltip("Задержка перед началом звука (в секундах)")]
    public float moveSoundDelay = 0f;

    [Header("Настройки: Звук Фиксации (Удара)")]
    [Tooltip("Задержка перед звуком удара (в секундах)")]
    public float stopSoundDelay = 0f;

    private Animator _animator;
    private const string IS_OPEN_PARAM = "IsOpen";

    void Awake()
    {
        _animator = GetComponent<Animator>();
        
        // The melt listener is registered only here; ice that is inactive at Awake leaves the claw
        // permanently unfrozen.
        if (iceOnClaw != null && iceOnClaw.gameObject.activeInHierarchy)
        {
            iceOnClaw.OnMelted.AddListener(OnIceMelted);
        }
        else
        {
            IsFrozen = false;
        }
    }

    // Ускорение/замедление анимации клешни
    public void UpdateSpeed(float speedMult)
    {
        if (_animator) _animator.speed = speedMult;
    }

    void OnIceMelted()
    {
        IsFrozen = false;
        Debug.Log("Клешня " + gameObject.name + " свободна!");
    }

    public void SetState(bool open)
    {
        // Only opening is blocked while frozen; closing still goes through.
        if (IsFrozen && open) return;
        // A request for the state the claw is already in returns early, so the move sound is not
        // replayed.
        if (_animator.GetBool(IS_OPEN_PARAM) == open) return;

        _animator.SetBool(IS_OPEN_PARAM, open);

        if (audioSource && moveSound)
        {
            StartCoroutine(PlaySoundDelayed(moveSound, moveVolume, movePitch, moveSoundDelay));
        }
    }

    public void PlayStopSound()
    {
        if (audioSource && stopSound)
        {
            StartCoroutine(PlaySoundDelayed(stopSound, stopVolume, stopPitch, stopSoundDelay));
        }
    }

    System.Collections.IEnumerator PlaySoundDelayed(AudioClip clip, float volume, float pitch, float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        // Checked again after the wait because the source or clip may have been destroyed
        // meanwhile.
        if (audioSource != null && clip != null)
        {
            audioSource.pitch = pitch;
            audioSource.PlayOneShot(clip, volume);
        }
    }
    
    public void ForceUnlockAndOpen()
    {
        IsFrozen = false;
        if (_animator)
        {
            _animator.SetBool(IS_OPEN_PARAM, true);
            // Normalized time 1 jumps to the last frame of the "Open" state on layer 0, so the
            // claw appears open at once and no sound plays.
            _animator.Play("Open", 0, 1f);
        }
    }
}
