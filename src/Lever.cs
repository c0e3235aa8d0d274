using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

/// <summary>
/// A lever animated by DOTween, switched directly or by a magnet hit, with sounds timed to the
/// motion.
/// </summary>
public class Lever : MonoBehaviour
{
    [Header("Settings")]
    public Transform handle;
    public Vector3 rotationOn = new Vector3(-45, 0, 0);
    public Vector3 rotationOff = new Vector3(45, 0, 0);
    [Tooltip("Сколько секунд занимает обычное переключение")]
    public float transitionDuration = 0.3f;
    
    [Header("State")]
    public bool isOn = false;

    [Header("Magnet Interaction")]
    [Tooltip("Если включено, попадание магнита не переключит рычаг напрямую, а вызовет событие ниже")]
    public bool overrideMagnetHit = false;
    
    [Tooltip("Сюда можно подключить TryActivate() из твоего пазла")]
    public UnityEvent onMagnetHitOverride;

    [Header("Events")]
    public UnityEvent onActivated;
    public UnityEvent onDeactivated;

    [Header("Звуки рычага: Источник и Клипы")]
    public AudioSource sfxSource;           // Аудио-источник прямо на этом объекте
    public AudioClip startClip;             // Звук начала (рывок 0.5 - 1с)
    public AudioClip impactClip;            // Звук столкновения (по центру анимации)
    public AudioClip rejectClip;            // Звук отказа (400 мс)

    [Header("Звуки рычага: Громкость (0 до 1)")]
    [Range(0f, 1f)] public float startVolume = 1f;
    [Range(0f, 1f)] public float impactVolume = 1f;
    [Range(0f, 1f)] public float rejectVolume = 1f;

    [Range(0f, 1f)]
    public float impactSoundTiming = 0.5f;
    
    // Minimal cooldown to prevent double sounds and distortion when multi-colliders trigger
    public float soundCooldown = 0.15f;
    private float lastStartTime = -1f;
    private float lastImpactTime = -1f;

    void Start()
    {
        // Ставим рычаг в тот угол, в котором он был выставлен в сцене до начала (или по умолчанию выключен)
        handle.localRotation = Quaternion.Euler(isOn ? rotationOn : rotationOff);
        // Fires the event matching the initial state so listeners line up with the scene setup.
        if (isOn) onActivated?.Invoke();
        else onDeactivated?.Invoke();
    }

    /// <summary>
    /// Flips the state and fires its event at once, without waiting for the rotation to finish.
    /// </summary>
    public void Toggle()
    {
        isOn = !isOn;
        handle.DOKill();

        PlayStartSound();

        Vector3 targetRote = isOn ? rotationOn : rotationOff;

        // --- ЭФФЕКТ С ТЕХНО-ФИЗИКОЙ СИНХРОНИЗИРОВАННОЙ С ЗВУКОМ ---
        Sequence leverSeq = DOTween.Sequence();
        // The handle is used as the id, so the sequence can be found or killed through the handle
        // reference.
        leverSeq.SetId(handle);

        // Тяжелое передвижение с замедлением к концу
        leverSeq.Append(handle.DOLocalRotate(targetRote, transitionDuration, RotateMode.Fast)
                        .SetEase(Ease.OutCubic));

        // БАХ в момент impactSoundTiming от длительности анимации
        leverSeq.InsertCallback(transitionDuration * impactSoundTiming, () =>
        {
            // Runs at a fraction of the duration. With 0.3 s and 0.5, that is 0.15 s in.
            PlayImpactSound();
        });
        // -------------------------

        if (isOn) onActivated?.Invoke();
        else onDeactivated?.Invoke();
    }

    /// <summary>
    /// Резкое проигрывание отказа (звук отказа и упругий рывок рычага)
    /// </summary>
    public void ForceReject()
    {
        // Unlike Toggle, no activated or deactivated event fires here.
        isOn = !isOn; // Меняем направление для визуала отдачи
        handle.DOKill();

        PlayRejectSound(); // Воспроизводим резкий звук отказа

        Vector3 targetRote = isOn ? rotationOn : rotationOff;
        Vector3 originalRote = !isOn ? rotationOn : rotationOff; // Старое закрепленное положение

        // Резкий рывок в точку на 30% пути от нового положения к старому
        Vector3 bumpRote = Vector3.Lerp(targetRote, originalRote, 0.3f);

        // Example on X: a new angle of -45 and an old one of 45 give a bump to -45 + 0.3 × 90 =
        // -18.
        Sequence seq = DOTween.Sequence();
        // Like Toggle's, so the next Toggle or SetStateQuietly kills it through the handle.
        seq.SetId(handle);
        seq.Append(handle.DOLocalRotate(bumpRote, 0.1f, RotateMode.Fast).SetEase(Ease.OutQuad));
        // The total motion is 0.35 s. OutBack overshoots the target slightly before settling.
        seq.Append(handle.DOLocalRotate(targetRote, 0.25f, RotateMode.Fast)
                         .SetEase(Ease.OutBack));
    }

    /// <summary>
    /// Мгновенный сброс без анимации (например, если пазл перезагрузился)
    /// </summary>
    public void SetStateQuietly(bool newState)
    {
        // A matching state returns early, so running tweens are not killed and the handle is not
        // snapped.
        if (isOn == newState) return;
        
        isOn = newState;
        handle.DOKill();
        handle.localRotation = Quaternion.Euler(isOn ? rotationOn : rotationOff);
        // Без вызова эвентов activated/deactivated, чтобы не переставлять блоки заново
    }

    private void OnTriggerEnter(Collider foreign)
    {
        // The collider may belong to a child of the magnet, so its parents are searched as well.
        Magnet magnet = foreign.GetComponent<Magnet>();
        
        if (magnet == null)
            magnet = foreign.GetComponentInParent<Magnet>();

        // A busy magnet is ignored completely and is not sent back.
        if (magnet != null && !magnet.IsBusy)
        {
            if (overrideMagnetHit)
            {
                // Режим перехвата (для рычагов, привязанных к пазлам)
                onMagnetHitOverride?.Invoke();
            }
            else
            {
                // Режим стандартного переключения
                Toggle();
            }

            // ХИРУРГИЧЕСКИЙ ВЫЗОВ: Магнит ВСЕГДА возвращается после касания (успешного или нет)
            if (magnet.Owner != null)
            {
                // Runs after both the override and the toggle branch.
                magnet.Owner.ForceReturnMagnet(magnet);
            }
        }
    }

    // --- МЕТОДЫ ВОСПРОИЗВЕДЕНИЯ ЗВУКОВ ---

    public void PlayStartSound()
    {
        // Hits closer together than soundCooldown are muted. The initial -1 lets the first sound
        // play even at time 0.
        if (sfxSource && startClip && Time.time >= lastStartTime + soundCooldown)
        {
            sfxSource.PlayOneShot(startClip, startVolume);
            lastStartTime = Time.time;
        }
    }

    public void PlayImpactSound()
    {
        if (sfxSource && impactClip && Time.time >= lastImpactTime + soundCooldown)
        {
            sfxSource.PlayOneShot(impactClip, impactVolume);
            lastImpactTime = Time.time;
        }
    }

    public void PlayRejectSound()
    {
        // The reject sound has no cooldown.
        if (sfxSource && rejectClip)
        {
            sfxSource.PlayOneShot(rejectClip, rejectVolume);
        }
    }
}
