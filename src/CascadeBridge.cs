/*
 * Unfolds a row of bridge segments one after another with DOTween and folds them back in reverse
 * order, driven by the public OpenBridge and CloseBridge calls. Both calls share one Sequence
 * field, so each call kills the running animation and starts from the segments' current rotations.
 * The isOpen flag makes a repeated call in the same direction do nothing. Start snaps every
 * segment to closedRotation.
 */
using UnityEngine;
using DG.Tweening;

public class CascadeBridge : MonoBehaviour
{
    [Header("Структура моста")]
    [Tooltip("Перетащи сюда все сегменты по порядку (от первого к последнему)")]
    public Transform[] segments;

    [Header("Настройки углов")]
    [Tooltip("Как сегменты повернуты, когда мост закрыт (например, висят вниз)")]
    public Vector3 closedRotation = new Vector3(90f, 0f, 0f); 
    
    [Tooltip("Как сегменты повернуты, когда мост открыт (ровная поверхность)")]
    public Vector3 openRotation = new Vector3(0f, 0f, 0f);   

    [Header("Тайминги и Анимация")]
    public float durationPerSegment = 0.4f;
    
    [Tooltip("Задержка перед началом движения следующего сегмента. Чем меньше, тем быстрее 'веер'")]
    public float delayBetweenSegments = 0.1f; 
    
    [Tooltip("Кривая для открытия (OutBack даст классный эффект тяжелого удара/отскока при падении)")]
    public Ease openEase = Ease.OutBack;
    
    [Tooltip("Кривая для закрытия (убираем плавно)")]
    public Ease closeEase = Ease.InOutQuad;

    [Header("Звуки")]
    public AudioSource sfxSource;
    public AudioClip unfoldSound;
    public AudioClip segmentHitSound;
    [Range(0f, 1f)]
    public float volume = 1f;

    private Sequence currentSequence;
    private bool isOpen = false;

    void Start()
    {
        foreach (var seg in segments)
        {
            seg.localRotation = Quaternion.Euler(closedRotation);
        }
    }

    public void OpenBridge()
    {
        if (isOpen) return;
        isOpen = true;

        // Killing the previous sequence lets a close interrupt an opening halfway, and the new
        // tweens start from wherever each segment was left.
        currentSequence?.Kill();
        currentSequence = DOTween.Sequence();

        if (sfxSource && unfoldSound) 
            sfxSource.PlayOneShot(unfoldSound, volume);

        for (int i = 0; i < segments.Length; i++)
        {
            // Segment starts are staggered: with 0.1 s spacing and 0.4 s duration, segment 3
            // starts at 0.3 s, and n segments finish at (n-1)*0.1+0.4 s.
            float startTime = i * delayBetweenSegments;
            
            currentSequence.Insert(startTime, 
                segments[i].DOLocalRotate(openRotation, durationPerSegment)
                .SetEase(openEase));

            if (sfxSource && segmentHitSound)
            {
                // The hit sound fires at 80% of each segment's turn, 0.32 s after it starts with
                // the defaults, at 60% of volume.
                currentSequence.InsertCallback(startTime + durationPerSegment * 0.8f, () => {
                    PlayHitSound();
                });
            }
        }
    }

    public void CloseBridge()
    {
        if (!isOpen) return;
        isOpen = false;

        currentSequence?.Kill();
        currentSequence = DOTween.Sequence();

        if (sfxSource && unfoldSound) 
            sfxSource.PlayOneShot(unfoldSound, volume);

        for (int i = segments.Length - 1; i >= 0; i--)
        {
            // Reverses the stagger so the last segment starts at 0 s and segment 0 starts last. No
            // hit sounds are scheduled on closing.
            float startTime = (segments.Length - 1 - i) * delayBetweenSegments;

            currentSequence.Insert(startTime, 
                segments[i].DOLocalRotate(closedRotation, durationPerSegment)
                .SetEase(closeEase));
        }
    }

    private void PlayHitSound()
    {
        sfxSource.PlayOneShot(segmentHitSound, volume * 0.6f);
    }
}
