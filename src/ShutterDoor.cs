/*
 * Runs a shutter door built from claw locks, rotating blades and an optional bridge: opening
 * unlocks the claws, waits for them, plays a pre-move cue, swings the blades and, once the swing
 * ends, extends the bridge, while closing goes in reverse, blades first and then claws. TryOpen
 * refuses to start if any claw is frozen, shaking the camera and invoking onJam instead. Two
 * coroutine handles are kept: _mainSequence for the claw-and-blade sequence and _bladeAnimation
 * for the swing itself, which can outlive the sequence that started it. _isOpen flips when the
 * blades begin moving, and ForceOpen snaps everything to the open state at once.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using DG.Tweening;

public class ShutterDoor : MonoBehaviour
{
    [Header("Привязанный Мост (Опционально)")]
    public SegmentedBridge attachedBridge;

    [Header("Клешни")]
    public ClawController[] claws;

    [Header("Настройки Анимации Клешней")]
    public float clawSpeed = 1f;
    public float baseClawDuration = 1f;

    [Header("Настройки Двери")]
    public Transform[] blades;
    public float openAngle = -60f;
    public float duration = 2f;
    public AnimationCurve smoothness = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public Vector3 rotationAxis = Vector3.forward;

    [Header("Эффекты (Тряска)")]
    public Transform player;
    public float shakeDistance = 50f;
    public float openShakeIntensity = 0.2f;
    public float jamShakeIntensity = 0.5f;
    public float jamShakeDuration = 0.3f;
    public UnityEvent onJam;

    [Header("Аудио Двери (Источники)")]
    public AudioSource doorMotorSource; // Основной источник для мотора двери
    public AudioSource doorFxSource;    // Источник для одиночных эффектов (предударный, стоп, клин)
    public AudioSource shakeSource;     // Специальный источник для трения/вибрации во время движения лезвий

    [Header("Аудио Двери (Клипы)")]
    public AudioClip jamSound;          // Звук, когда дверь заело
    public AudioClip doorPreMoveSound;  // Звук перед разъездом лезвий
    public AudioClip doorMoveLoop;      // Зацикленный звук мотора
    public AudioClip doorStopSound;     // Звук остановки
    public AudioClip shakeLoop;         // Зацикленный звук трения/вибрации при движении лезвий

    [Header("Настройки Аудио Двери")]
    public float maxVolume = 1f;
    public float shakeMaxVolume = 0.7f;
    public bool modulatePitch = false;
    public float audioFadeDuration = 0.3f; // Время плавного снижения/повышения звука в секундах
    public float minPitch = 0.8f;
    public float maxPitch = 0.9f;

    private bool _isOpen = false;
    private Quaternion[] initialRotations;
    private Coroutine _mainSequence;
    private Coroutine _bladeAnimation;

    private void Start()
    {
        // Closed reference rotations; every blade target is computed from these, so openAngle is
        // relative to the pose at Start.
        initialRotations = new Quaternion[blades.Length];
        for (int i = 0; i < blades.Length; i++)
        {
            initialRotations[i] = blades[i].localRotation;
        }

        if (player == null && GameObject.FindGameObjectWithTag("Player"))
        {
            player = GameObject.FindGameObjectWithTag("Player").transform;
        }
        
        // Прогреваем Inspector значения по умолчанию на случай, если они отнулятся
        foreach (var claw in claws)
        {
            if (claw != null) claw.UpdateSpeed(clawSpeed);
        }
    }

    public void TryOpen()
    {
        bool isJammed = false;
        foreach (var claw in claws)
        {
            // One frozen claw is enough to block the whole door.
            if (claw.IsFrozen) { isJammed = true; break; }
        }

        if (isJammed)
        {
            Debug.Log("Дверь заклинило!");
            TriggerShake(jamShakeDuration, jamShakeIntensity);
            onJam.Invoke();
            // Pitch is reset because the stop sound leaves this source at 0.9.
            if (doorFxSource && jamSound) { doorFxSource.pitch = 1f; doorFxSource.PlayOneShot(jamSound); }
            return;
        }

        // Already fully open with nothing running means no work; if a close sequence is running it
        // is replaced by an opening one.
        if (_isOpen && _mainSequence == null) return;

        if (_mainSequence != null) StopCoroutine(_mainSequence);
        _mainSequence = StartCoroutine(SequenceOpen());
    }

    public void TryClose()
    {
        if (!_isOpen && _mainSequence == null) return;

        if (_mainSequence != null) StopCoroutine(_mainSequence);
        _mainSequence = StartCoroutine(SequenceClose());
    }

    private IEnumerator SequenceOpen()
    {
        foreach (var claw in claws) claw.SetState(true);
        TriggerShake(0.4f, 0.2f);

        // The claw time scales inversely with speed: a base of 1 s at speed 2 waits 0.6 s
        // including the 0.1 s margin.
        float waitTime = (baseClawDuration / clawSpeed) + 0.1f;
        yield return new WaitForSeconds(waitTime);

        foreach (var claw in claws) claw.PlayStopSound();
            
        if (doorFxSource && doorPreMoveSound) { doorFxSource.pitch = 1f; doorFxSource.PlayOneShot(doorPreMoveSound); }

        yield return new WaitForSeconds(0.4f);

        SetDoorBlades(true);
        // Marks the sequence finished; the blade swing keeps running under its own handle.
        _mainSequence = null;
    }

    private IEnumerator SequenceClose()
    {
        // If the claws were stopped before the blades moved, _isOpen is still false and closing
        // goes straight to relocking the claws.
        if (_isOpen)
        {
            if (doorFxSource && doorPreMoveSound) { doorFxSource.pitch = 1f; doorFxSource.PlayOneShot(doorPreMoveSound); }
            yield return new WaitForSeconds(0.4f);
            SetDoorBlades(false);
            // Waits out the whole swing so the claws engage only after the blades are shut.
            yield return new WaitForSeconds(duration);
        }

        foreach (var claw in claws) claw.SetState(false);

        float waitTime = baseClawDuration / clawSpeed;
        yield return new WaitForSeconds(waitTime);

        foreach (var claw in claws) claw.PlayStopSound();
            
        _mainSequence = null;
    }

    private void SetDoorBlades(bool open)
    {
        // The state changes at the start of the swing, so IsOpen reads true while the blades are
        // still rotating.
        _isOpen = open;
        if (_bladeAnimation != null)
        {
            StopCoroutine(_bladeAnimation);
            // Kills fades left by the interrupted swing so they do not fight the new fade-in.
            if (doorMotorSource) doorMotorSource.DOKill();
            if (shakeSource) shakeSource.DOKill();
        }
        _bladeAnimation = StartCoroutine(AnimateBlades(open));
        TriggerShake(duration, openShakeIntensity);
    }

    private IEnumerator AnimateBlades(bool open)
    {
        if (doorMotorSource && doorMoveLoop)
        {
            doorMotorSource.clip = doorMoveLoop;
            doorMotorSource.loop = true;
            doorMotorSource.volume = 0;
            doorMotorSource.pitch = modulatePitch ? minPitch : 1f;
            doorMotorSource.Play();
            doorMotorSource.DOFade(maxVolume, audioFadeDuration).SetLink(gameObject);
        }

        if (shakeSource && shakeLoop)
        {
            shakeSource.clip = shakeLoop;
            shakeSource.loop = true;
            shakeSource.volume = 0;
            shakeSource.pitch = 1f; // Высота тона для трения
            shakeSource.Play();
            shakeSource.DOFade(shakeMaxVolume, audioFadeDuration).SetLink(gameObject);
        }
        
        float timer = 0f;
        float lastCurveValue = 0f;

        // Starting from the current rotation lets a reversed swing continue smoothly from
        // mid-travel, while the target always comes from initialRotations.
        Quaternion[] startRotations = new Quaternion[blades.Length];
        for (int i = 0; i < blades.Length; i++) startRotations[i] = blades[i].localRotation;

        while (timer < duration)
        {
            // Incremented before evaluation, so the last frame reaches rawT of at least 1.
            timer += Time.deltaTime;
            float rawT = timer / duration;
            float t = smoothness.Evaluate(rawT);

            if (modulatePitch && doorMotorSource && doorMotorSource.isPlaying)
            {
                // Estimates how fast the curve is moving: with duration 2, maxCurveSpeed is 1, and
                // a change of 0.01 over a 0.02 s frame gives 0.5, a target pitch of 0.85 between
                // 0.8 and 0.9.
                float curveSpeed = Mathf.Abs(t - lastCurveValue) / Time.deltaTime;
                float maxCurveSpeed = 2f / duration;
                float normSpeed = Mathf.Clamp01(curveSpeed / maxCurveSpeed);
                float targetPitch = Mathf.Lerp(minPitch, maxPitch, normSpeed);
                // Eases toward the target at about five times per second instead of jumping each
                // frame.
                doorMotorSource.pitch = Mathf.Lerp(doorMotorSource.pitch, targetPitch, Time.deltaTime * 5f);
            }
            lastCurveValue = t;

            for (int i = 0; i < blades.Length; i++)
            {
                float angle = open ? openAngle : 0f;
                Quaternion rotationOffset = Quaternion.AngleAxis(angle, rotationAxis);
                // Multiplying on the right applies the offset around the blade's own local axis.
                Quaternion targetRot = initialRotations[i] * rotationOffset;
                blades[i].localRotation = Quaternion.Lerp(startRotations[i], targetRot, t);
            }
            yield return null;
        }

        // Плавное затухание звука мотора
        if (doorMotorSource)
        {
            // SetLink kills the tween if this object is destroyed, so the Stop callback never
            // touches a destroyed source.
            doorMotorSource.DOFade(0f, audioFadeDuration).SetLink(gameObject).OnComplete(() => doorMotorSource.Stop());
        }

        // Плавное затухание звука трения
        if (shakeSource)
        {
            shakeSource.DOFade(0f, audioFadeDuration).SetLink(gameObject).OnComplete(() => shakeSource.Stop());
        }

        // Звук остановки на отдельном FX Source, чтобы он играл во всю громкость.
        if (doorFxSource && doorStopSound)
        {
            doorFxSource.pitch = 0.9f;
            doorFxSource.PlayOneShot(doorStopSound);
        }

        // Reached only when an opening swing runs to the end; interrupted swings never extend the
        // bridge.
        if (open && attachedBridge != null && !attachedBridge.IsExtended)
        {
            attachedBridge.ExtendBridge();
        }

        _bladeAnimation = null;
    }

    private void TriggerShake(float duration, float intensity)
    {
        if (CameraShaker.Instance != null && player != null)
        {
            float dist = Vector3.Distance(transform.position, player.position);
            if (dist < shakeDistance)
            {
                // Falls off linearly with distance: at 10 of 50 units proximity is 0.8, so
                // intensity 0.2 becomes 0.16, and nothing shakes at or beyond shakeDistance.
                float proximity = 1f - (dist / shakeDistance);
                CameraShaker.Instance.Shake(duration, intensity * proximity);
            }
        }
    }

    private void OnDestroy()
    {
        // Stops outstanding fades that still target these sources.
        if (doorMotorSource) doorMotorSource.DOKill();
        if (shakeSource) shakeSource.DOKill();
    }

    public bool IsOpen => _isOpen;

    /// <summary>
    /// Snaps to fully open without sequence, sound or shake, cancelling both coroutines and
    /// unlocking the claws and bridge directly.
    /// </summary>
    public void ForceOpen()
    {
        _isOpen = true;

        if (_bladeAnimation != null) StopCoroutine(_bladeAnimation);
        if (_mainSequence != null) StopCoroutine(_mainSequence);
        _mainSequence = null;
        // The stopped swing never reaches its fade-out, so its loops stop here.
        if (doorMotorSource) { doorMotorSource.DOKill(); doorMotorSource.Stop(); }
        if (shakeSource) { shakeSource.DOKill(); shakeSource.Stop(); }

        for (int i = 0; i < blades.Length; i++)
        {
            Quaternion rotationOffset = Quaternion.AngleAxis(openAngle, rotationAxis);
            blades[i].localRotation = initialRotations[i] * rotationOffset;
        }

        foreach (var claw in claws)
        {
            if (claw != null) claw.ForceUnlockAndOpen();
        }

        if (attachedBridge != null && !attachedBridge.IsExtended)
        {
            attachedBridge.ForceExtend();
        }
    }
}
