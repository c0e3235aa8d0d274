/*
 * Extends a row of bridge segments along one local direction using a DOTween sequence. Each
 * segment starts a little later than the one before and travels further, so the bridge telescopes
 * out. Start caches each segment's local start position and AudioSource, and it must run before
 * ExtendBridge. Per-segment callbacks loop a scraping clip while a segment moves, then stop it,
 * play a thud and shake the camera. onBridgeFullyExtended fires when the whole sequence ends.
 * ForceExtend snaps to the same targets, and IsExtended makes each method act only once.
 */
using UnityEngine;
using DG.Tweening;

public class SegmentedBridge : MonoBehaviour
{
    [Header("Настройки Сегментов")]
    public Transform[] segments;
    /// <summary>
    /// Normalized before use, so only the direction matters and distancePerSegment alone sets the
    /// length.
    /// </summary>
    public Vector3 localMoveDirection = Vector3.forward;
    public float distancePerSegment = 3f;

    [Header("Тайминги и Анимация")]
    public float extendDuration = 1.5f;
    /// <summary>
    /// This is the gap between start times, so segments move at the same time whenever it is
    /// shorter than extendDuration.
    /// </summary>
    public float delayBetweenSegments = 0.5f;
    public AnimationCurve moveCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Аудио")]
    [Tooltip("Звук скрежета/движения (Loop)")]
    public AudioClip bridgeMoveLoop;
    [Tooltip("Звук фиксации/удара")]
    public AudioClip segmentThudSound;

    [Header("Эффекты при остановке")]
    public float thudShakeIntensity = 0.2f;
    public float thudShakeDuration = 0.2f;

    [Header("События")]
    public UnityEngine.Events.UnityEvent onBridgeFullyExtended;

    public bool IsExtended { get; private set; } = false;
    /// <summary>
    /// Targets are always offset from these cached positions, not from where the segments are now.
    /// </summary>
    private Vector3[] _initialPositions;
    private AudioSource[] _segmentAudioSources;
    private Sequence _currentSequence;

    void Start()
    {
        _initialPositions = new Vector3[segments.Length];
        _segmentAudioSources = new AudioSource[segments.Length];

        for (int i = 0; i < segments.Length; i++)
        {
            _initialPositions[i] = segments[i].localPosition;

            // Автоматически добавляем или берем AudioSource из каждого сегмента
            _segmentAudioSources[i] = segments[i].GetComponent<AudioSource>();
            if (_segmentAudioSources[i] == null)
            {
                // Only an added source is set to 3D and silent on awake; an existing source keeps
                // its own settings.
                _segmentAudioSources[i] = segments[i].gameObject.AddComponent<AudioSource>();
                _segmentAudioSources[i].spatialBlend = 1f; // 3D звук
                _segmentAudioSources[i].playOnAwake = false;
            }
        }
    }

    [ContextMenu("Тест: Выдвинуть")]
    public void ExtendBridge()
    {
        if (IsExtended || segments.Length == 0) return;
        IsExtended = true;

        _currentSequence = DOTween.Sequence();

        for (int i = 0; i < segments.Length; i++)
        {
            // Segment i moves distancePerSegment*(i+1): with 3 and three segments the offsets are
            // 3, 6 and 9 units.
            Vector3 targetPos = _initialPositions[i] + (localMoveDirection.normalized * (distancePerSegment * (i + 1)));
            int index = i; // Копия для замыкания в анонимных методах

            // Insert uses an absolute time: with a 0.5 delay the segments start at 0, 0.5 and 1.0
            // s, and with a 1.5 s duration the sequence ends at 2.5 s.
            _currentSequence.Insert(index * delayBetweenSegments, 
                segments[i].DOLocalMove(targetPos, extendDuration)
                    .SetEase(moveCurve)
                    .OnStart(() => OnSegmentStartMove(index))
                    .OnComplete(() => OnSegmentLocked(index))
            );
        }

        _currentSequence.OnComplete(() => onBridgeFullyExtended?.Invoke());
    }

    void OnSegmentStartMove(int index)
    {
        AudioSource s = _segmentAudioSources[index];
        if (s != null && bridgeMoveLoop != null)
        {
            s.clip = bridgeMoveLoop;
            // Looping lasts until OnSegmentLocked stops this source.
            s.loop = true;
            s.Play();
        }
    }

    void OnSegmentLocked(int index)
    {
        // 1. Глушим звук
        AudioSource s = _segmentAudioSources[index];
        if (s != null)
        {
            s.Stop();
            if (segmentThudSound != null)
            {
                // The thud plays after Stop on the same source, so it is not cut off by that Stop.
                s.PlayOneShot(segmentThudSound);
            }
        }

        // 2. Дергаем камеру
        if (CameraShaker.Instance != null)
        {
            // Runs once per segment, so each segment locking in gives its own shake.
            CameraShaker.Instance.Shake(thudShakeDuration, thudShakeIntensity);
        }
    }

    /// <summary>
    /// Мгновенно выдвигает мост в конечное положение без анимации.
    /// </summary>
    public void ForceExtend()
    {
        if (IsExtended || segments.Length == 0) return;
        IsExtended = true;

        // Lets ForceExtend work before Start has run by capturing the current positions as the
        // base.
        if (_initialPositions == null || _initialPositions.Length == 0)
        {
            _initialPositions = new Vector3[segments.Length];
            for (int i = 0; i < segments.Length; i++)
            {
                _initialPositions[i] = segments[i].localPosition;
            }
        }

        // Останавливаем текущие анимации, если они запущены
        if (_currentSequence != null)
        {
            // A killed sequence does not run its OnComplete, so the event is raised manually
            // below, once.
            _currentSequence.Kill();
        }

        for (int i = 0; i < segments.Length; i++)
        {
            Vector3 targetPos = _initialPositions[i] + (localMoveDirection.normalized * (distancePerSegment * (i + 1)));
            segments[i].localPosition = targetPos;

            // Принудительно глушим звук скрежета
            if (_segmentAudioSources != null && _segmentAudioSources.Length > i && _segmentAudioSources[i] != null)
            {
                // The guard above covers the case where Start has not yet created the audio
                // sources.
                _segmentAudioSources[i].Stop();
            }
        }

        onBridgeFullyExtended?.Invoke();
    }
}
