using UnityEngine;

/// <summary>
/// Контроллер одного поршня. Управляет его движением по заданной траектории.
/// </summary>
public class PistonController : MonoBehaviour
{
    [Header("References")]
    public Transform closedPoint;        // Точка, где поршень закрыт
    public Transform openPoint;          // Точка, где поршень открыт
    /// <summary>
    /// Added to Time.time before the modulo, so pistons with different offsets sit at different
    /// points of a cycle of the same length.
    /// </summary>
    public float phaseOffset = 0f;       // Смещение фазы (для независимых поршней)

    [Header("Timing")]
    public float moveDuration = 1.5f;    // Время движения в одну сторону
    public float closedWait = 0.8f;      // Ожидание внизу (закрыт)
    public float openWait = 0.3f;        // Ожидание наверху (открыт)

    /// <summary>
    /// Full period including the shared reset pause. With the defaults it is 1.5 up + 0.3 at the
    /// top + 1.5 down + 0.8 at the bottom = 4.1 s active, plus 3 s reset = 7.1 s.
    /// </summary>
    private float cycleLength => moveDuration * 2 + closedWait + openWait + globalResetTime;
    /// <summary>
    /// Active part without the reset pause. The coordinator adds globalResetTime to this to rebuild
    /// the period, so it must stay in step with cycleLength.
    /// </summary>
    public float activeCycleLength => moveDuration * 2 + closedWait + openWait;

    [Header("Audio")]
    public AudioClip[] openClips;        // Звуки открытия
    public AudioClip[] closeClips;       // Звуки закрытия
    public AudioClip[] slidingClips;     // Звуки плавного движения
    [Range(0f, 1f)] public float volume = 1f; // Громкость для основных звуков
    [Range(0f, 1f)] public float slidingVolume = 0.7f; // Громкость для звуков движения

    // Private
    private bool wasOpen = false;        // Для определения момента открытия
    private bool wasInReset = false;     // Для определения начала сброса
    private bool openSoundPlayed = false;
    private bool closeSoundPlayed = false;

    private Vector3 closedPos;
    private Vector3 openPos;

    // Sliding sound state
    private bool isSliding = false;
    private AudioSource slidingAudioSource;

    // Первый цикл - стартуем сразу из закрытого положения
    private bool firstCycle = true;

    [Header("Sequence Settings")]
    [Tooltip("Global reset time when all pistons are closed")]
    public float globalResetTime = 3f;

    void Start()
    {
        if (closedPoint && openPoint)
        {
            closedPos = closedPoint.position;
            openPos = openPoint.position;
        }
        else
        {
            // Fallback если точки не назначены
            closedPos = transform.position;
            // Without assigned points, the piston travels 2 units along its own up axis from where
            // it starts.
            openPos = transform.position + transform.up * 2f;
        }

        // Синхронизируем время сброса для всех поршней
        SynchronizeResetTime();

        // Стартуем в закрытом положении
        float t = (Time.time + phaseOffset) % cycleLength;
        transform.position = EvaluatePosition(t);

        // Инициализируем звук движения
        slidingAudioSource = gameObject.AddComponent<AudioSource>();
        slidingAudioSource.spatialBlend = 1f;
        // Looping keeps the slide sound going for the whole move; StopSlidingSound ends it.
        slidingAudioSource.loop = true;
        // Volume is copied once here, so later changes to slidingVolume do not reach this source.
        slidingAudioSource.volume = slidingVolume;
    }

    // Синхронизирует время сброса для всех поршней в сцене
    private void SynchronizeResetTime(PistonController source = null)
    {
        // Находим все поршни в сцене
        PistonController[] allPistons = FindObjectsOfType<PistonController>();

        // Every piston takes the value of the given source, else of whichever piston the search
        // returns first, so all periods are equal. Each piston's Start repeats this.
        if (allPistons.Length > 0)
        {
            // Используем время сброса источника или первого найденного поршня
            float syncResetTime = (source != null ? source : allPistons[0]).globalResetTime;

            // Устанавливаем это время для всех поршней
            foreach (var piston in allPistons)
            {
                piston.globalResetTime = syncResetTime;
            }
        }
    }


    void Update()
    {
        // Обновляем позицию
        float t;
        // Until Time.time reaches globalResetTime, the piston is held at t = 0, which is the
        // closed position.
        if (firstCycle)
        {
            // Первый цикл - стартуем из закрытого положения
            t = 0f;
        }
        else
        {
            t = (Time.time + phaseOffset) % cycleLength;
        }
        transform.position = EvaluatePosition(t);

        // Проверяем события для звуков
        bool currentlyOpen = IsOpenAtTime(Time.time);
        bool inReset = IsInResetPeriod(Time.time);
        bool isMoving = IsMovingAtTime(Time.time);

        if (!firstCycle) // Только после первого цикла
        {
            // Проверяем начало движения (для sliding звука)
            if (isMoving && !isSliding)
            {
                StartSlidingSound();
            }
            else if (!isMoving && isSliding)
            {
                StopSlidingSound();
            }

            // Начало открытия (переход из закрытого в открытое)
            if (!wasOpen && currentlyOpen)
            {
                // IsOpenAtTime counts the downward move as open. So this fires on reaching the
                // top, and the close sound fires on reaching the bottom.
                Play3DSound(openClips);
            }

            // Начало закрытия (переход из открытого в закрытое)
            if (wasOpen && !currentlyOpen && !inReset)
            {
                Play3DSound(closeClips);
            }
        }

        // Tracked during the first cycle as well. When sounds are enabled, no open sound fires for
        // a piston that is already open.
        wasOpen = currentlyOpen;
        wasInReset = inReset;

        // Отмечаем конец первого цикла (когда время достигнет globalResetTime)
        if (firstCycle && Time.time >= globalResetTime)
        {
            firstCycle = false;
        }
    }

    void Play3DSound(AudioClip clip)
    {
        if (clip == null) return;

        // PlayClipAtPoint leaves the sound where the piston is in this frame; it does not follow
        // the piston.
        AudioSource.PlayClipAtPoint(clip, transform.position, volume);
    }

    void Play3DSound(AudioClip[] clips)
    {
        if (clips == null || clips.Length == 0) return;

        // The integer overload excludes the upper bound, so every index from 0 to Length-1 can be
        // picked.
        Play3DSound(clips[Random.Range(0, clips.Length)]);
    }

    /// <summary>
    /// Вычисляет позицию поршня в заданный момент времени
    /// </summary>
    private Vector3 EvaluatePosition(float t)
    {
        // Активная часть цикла: движение + ожидание
        if (t < activeCycleLength)
        {
            // Движение вверх (закрыт -> открыт)
            if (t < moveDuration)
            {
                // Phase bounds with the defaults: up 0–1.5, top 1.5–1.8, down 1.8–3.3, bottom
                // 3.3–4.1, reset 4.1–7.1. IsOpenAtTime and IsMovingAtTime use the same bounds and
                // must change with this. Vector3.Lerp clamps f to 0..1.
                float f = t / moveDuration;
                return Vector3.Lerp(closedPos, openPos, f);
            }

            // Время после движения вверх
            t -= moveDuration;

            // Ожидание находится на позиции openPos (наверху)
            if (t < openWait)
            {
                return openPos;
            }

            // Время после ожидания наверху
            t -= openWait;

            // Движение вниз (открыт -> закрыт)
            if (t < moveDuration)
            {
                float f = t / moveDuration;
                return Vector3.Lerp(openPos, closedPos, f);
            }

            // Закрыт (ожидание внизу)
            return closedPos;
        }

        // Период сброса: поршень неподвижен внизу
        return closedPos;
    }

    /// <summary>
    /// Проверяет, открыт ли поршень в заданный момент времени
    /// </summary>
    public bool IsOpenAtTime(float worldTime)
    {
        float t = (worldTime + phaseOffset) % cycleLength;

        // Если в периоде сброса - поршень закрыт
        if (t >= activeCycleLength)
        {
            return false;
        }

        // Если в движении вверх - закрыт
        if (t < moveDuration)
        {
            return false;
        }

        // Если ждет наверху - открыт
        if (t < moveDuration + openWait)
        {
            return true;
        }

        // Если в движении вниз - открыт (еще не закрылся)
        if (t < moveDuration * 2 + openWait)
        {
            // Still open while moving down; it switches to closed only when the piston reaches
            // closedPos.
            return true;
        }

        // По умолчанию - закрыт
        return false;
    }

    /// <summary>
    /// Проверяет, находится ли поршень в периоде сброса
    /// </summary>
    public bool IsInResetPeriod(float worldTime)
    {
        float t = (worldTime + phaseOffset) % cycleLength;
        return t >= activeCycleLength;
    }

    /// <summary>
    /// Устанавливает новое время сброса для всех поршней
    /// </summary>
    public void SetResetTime(float newResetTime)
    {
        globalResetTime = newResetTime;
        // All pistons end up with this new value, which keeps their periods equal.
        SynchronizeResetTime(this);
    }

    /// <summary>
    /// Начинает воспроизведение звука движения
    /// </summary>
    void StartSlidingSound()
    {
        // With no clips, isSliding stays false, so this check reruns every frame while the piston
        // moves.
        if (slidingClips != null && slidingClips.Length > 0 && !isSliding)
        {
            isSliding = true;
            slidingAudioSource.clip = slidingClips[Random.Range(0, slidingClips.Length)];
            slidingAudioSource.Play();
        }
    }

    /// <summary>
    /// Останавливает воспроизведение звука движения
    /// </summary>
    void StopSlidingSound()
    {
        if (isSliding)
        {
            isSliding = false;
            slidingAudioSource.Stop();
        }
    }

    /// <summary>
    /// Проверяет, движется ли поршень в данный момент
    /// </summary>
    public bool IsMovingAtTime(float worldTime)
    {
        float t = (worldTime + phaseOffset) % cycleLength;

        // Если в периоде сброса - не движется
        if (t >= activeCycleLength)
        {
            return false;
        }

        // Если в движении вверх - двигается
        if (t < moveDuration)
        {
            return true;
        }

        // Если ждет наверху - не движется
        if (t < moveDuration + openWait)
        {
            return false;
        }

        // Если в движении вниз - двигается
        if (t < moveDuration * 2 + openWait)
        {
            return true;
        }

        // По умолчанию - не движется
        return false;
    }
}
