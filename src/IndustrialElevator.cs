/*
 * Moves a lift platform between two points with a DOTween move whose duration comes from distance
 * and speed, and drives gears, shake and looping audio from that motion. Update measures the
 * mover's vertical change each frame and feeds it to both the gear rotation and the motor and gear
 * pitch, so anything that moves the mover turns the gears. MoveTo starts the move, shake and
 * sounds, and OnArrived stops them. currentTargetPos is the shared state behind CallElevatorUp,
 * CallElevatorDown and IsUp, and ForceState snaps everything into place without animation.
 */
using UnityEngine;
using DG.Tweening;

public class IndustrialElevator : MonoBehaviour
{
    [Header("Ссылки")]
    public Transform mover;
    public Transform shaker;
    public Transform pointA;
    public Transform pointB;

    [Header("Шестеренки (Hard Link)")]
    public Transform[] gears;

    [Header("Аудио Источники (Нужно 2 штуки!)")]
    public AudioSource motorSource;
    public AudioSource fxSource;
    /// <summary>
    /// Looping gear sources. Each plays gearSound and has its own fade and pitch.
    /// </summary>
    public AudioSource[] gearSources;

    [Header("Аудио Клипы")]
    public AudioClip startSound;
    public AudioClip moveSound;
    public AudioClip stopSound;
    public AudioClip gearSound;

    [Header("Синхронизация Рычагов")]
    public Lever insideLever;

    [Header("Настройки")]
    public float speed = 2.0f;
    public Ease movementEase = Ease.InOutQuad;
    public Vector3 rotationAxis = new Vector3(0, 0, 1);
    /// <summary>
    /// Degrees of gear turn per metre of vertical travel.
    /// </summary>
    public float gearRatio = 180f;

    [Header("Тряска & FX")]
    public float shakeStrength = 0.2f;
    public int shakeVibrato = 20;

    [Header("Настройки Аудио")]
    public float maxVolume = 1.0f;
    public float audioFadeDuration = 0.5f;
    [Space]
    public float minPitch = 0.75f;
    public float maxPitch = 1.15f;
    public float pitchSmoothness = 5f;

    [Header("Настройки Аудио Шестеренок")]
    public float gearMaxVolume = 0.8f;
    public float gearMinPitch = 0.5f;
    public float gearMaxPitch = 2.5f;

    private Vector3 currentTargetPos;
    private Tween moveTween;
    private Tween shakeTween;
    private Vector3 lastMoverPosition;

    void Start()
    {
        if (mover && pointA)
        {
            mover.position = pointA.position;
        }

        if (shaker) shaker.localPosition = Vector3.zero;
        if (mover) lastMoverPosition = mover.position;

        if (motorSource) motorSource.loop = true; 
        if (fxSource) fxSource.loop = false;

        // The lift counts as being at point A from the start, so a first GoDown call is a
        // zero-distance move that returns early.
        currentTargetPos = pointA.position;
    }

    void Update()
    {
        // Skipping paused frames avoids a divide by zero in HandleAudioPitch. lastMoverPosition is
        // left untouched, so any travel during the pause is counted on the next frame.
        if (!mover || Time.deltaTime == 0) return;

        float frameDelta = mover.position.y - lastMoverPosition.y;

        HandleGearsDirect(frameDelta);
        HandleAudioPitch(frameDelta);
        
        lastMoverPosition = mover.position;
    }

    void HandleGearsDirect(float deltaY)
    {
        if (gears == null || gears.Length == 0) return;
        if (Mathf.Abs(deltaY) > 0.0001f)
        {
            // For example, 0.01 m of rise with gearRatio 180 turns each gear 1.8° about
            // rotationAxis, and descending reverses the turn.
            float rotateAmount = deltaY * gearRatio;
            foreach (Transform gear in gears)
            {
                if (gear) gear.Rotate(rotationAxis * rotateAmount, Space.Self);
            }
        }
    }

    void HandleAudioPitch(float deltaY)
    {
        float deltaPerSec = Mathf.Abs(deltaY) / Time.deltaTime;
        // With an InOutQuad ease, the peak speed of a move is twice its average, and the average
        // is speed. So speedFactor nears 1 only around mid-travel.
        float maxPossibleSpeed = speed * 2.0f;
        float speedFactor = Mathf.Clamp01(deltaPerSec / maxPossibleSpeed);

        if (motorSource && motorSource.isPlaying && motorSource.clip == moveSound)
        {
            float targetPitch = Mathf.Lerp(minPitch, maxPitch, speedFactor);
            // Pitch eases toward the target instead of jumping to it. At speed 2 and 2 m/s, the
            // factor is 0.5 and the target pitch is 0.95.
            motorSource.pitch = Mathf.Lerp(motorSource.pitch, targetPitch, Time.deltaTime * pitchSmoothness);
        }

        if (gearSources != null && gearSources.Length > 0)
        {
            float gearTargetPitch = Mathf.Lerp(gearMinPitch, gearMaxPitch, speedFactor);
            foreach (var source in gearSources)
            {
                if (source && source.isPlaying && source.clip == gearSound)
                {
                    source.pitch = Mathf.Lerp(source.pitch, gearTargetPitch, Time.deltaTime * pitchSmoothness);
                }
            }
        }
    }

    public void GoUp()
    {
        MoveTo(pointB.position);
    }

    public void GoDown()
    {
        MoveTo(pointA.position);
    }

    void MoveTo(Vector3 targetPos)
    {
        if (!mover) return;

        if (insideLever != null)
        {
            // Vector3 == tolerates tiny differences, so this treats the move as upward only when
            // the target is point B.
            bool shouldBeUp = (targetPos == pointB.position);
            insideLever.SetStateQuietly(shouldBeUp);
        }

        currentTargetPos = targetPos;

        // Killing the old tween skips its OnArrived, so shake and motor sound carry on into the
        // new move. With no move left to make, the lift arrives here instead.
        bool wasMoving = moveTween != null && moveTween.IsActive();
        if (wasMoving) moveTween.Kill();

        float distance = Vector3.Distance(mover.position, targetPos);
        if (distance < 0.01f)
        {
            if (wasMoving) OnArrived();
            return;
        }

        // Keeps a constant average speed: 6 m at speed 2 takes 3 s regardless of the ease.
        float duration = distance / speed;

        PlaySound(true);
        StartShake();

        // SetLink ties the tween to this GameObject. OnComplete is the only way OnArrived runs
        // apart from the zero-distance case above.
        moveTween = mover.DOMove(targetPos, duration).SetEase(movementEase).SetLink(gameObject)
            .OnComplete(OnArrived); 
    }

    void OnArrived()
    {
        StopShake();
        PlaySound(false);
    }

    void StartShake()
    {
        // A shake that is already running is kept, so consecutive MoveTo calls do not stack
        // shakes. The 1 s shake loops until StopShake.
        if (!shaker || (shakeTween != null && shakeTween.IsActive())) return;
        shakeTween = shaker.DOShakePosition(1.0f, new Vector3(shakeStrength, shakeStrength * 0.5f, shakeStrength), shakeVibrato)
            .SetLoops(-1, LoopType.Restart).SetLink(gameObject);
    }

    void StopShake()
    {
        if (shakeTween != null) shakeTween.Kill();
        // Eases the shaker back to its rest offset rather than snapping it from wherever the last
        // shake left it.
        if (shaker) shaker.DOLocalMove(Vector3.zero, 0.5f).SetLink(gameObject);
    }

    void PlaySound(bool moving)
    {
        if (!motorSource || !fxSource) return;

        // Pending fades are killed first so that a fade-out's OnComplete Stop cannot cut off a
        // sound that is being restarted.
        motorSource.DOKill();
        if (gearSources != null)
        {
            foreach (var s in gearSources)
            {
                if (s) s.DOKill();
            }
        }

        if (moving)
        {
            motorSource.pitch = minPitch;
            motorSource.clip = moveSound;
            motorSource.loop = true;
            // Starts silent at minimum pitch and fades in. HandleAudioPitch then raises the pitch
            // with speed.
            motorSource.volume = 0;
            motorSource.Play();
            motorSource.DOFade(maxVolume, audioFadeDuration).SetLink(gameObject);

            if (gearSources != null && gearSound != null)
            {
                foreach (var s in gearSources)
                {
                    if (s)
                    {
                        s.pitch = gearMinPitch;
                        s.clip = gearSound;
                        s.loop = true;
                        s.volume = 0;
                        s.Play();
                        s.DOFade(gearMaxVolume, audioFadeDuration).SetLink(gameObject);
                    }
                }
            }

            if (startSound) fxSource.PlayOneShot(startSound);
        }
        else
        {
            // Each source is stopped only after its fade to zero ends.
            motorSource.DOFade(0, audioFadeDuration).SetLink(gameObject).OnComplete(() => motorSource.Stop());
            
            if (gearSources != null)
            {
                foreach (var s in gearSources)
                {
                    if (s) {
                        AudioSource sourceToStop = s;
                        sourceToStop.DOFade(0, audioFadeDuration).SetLink(gameObject).OnComplete(() => sourceToStop.Stop());
                    }
                }
            }

            if (stopSound)
            {
                // The stop sound plays at minPitch.
                fxSource.pitch = minPitch;
                fxSource.PlayOneShot(stopSound);
            }
        }
    }

    public void CallElevatorUp(Lever callerLever)
    {
        // currentTargetPos decides here, not the mover's position, so a lift already heading to B
        // turns down a further up call.
        if (currentTargetPos == pointB.position) 
        {
            if (callerLever) callerLever.ForceReject();
        }
        else
        {
            GoUp();
        }
    }

    public void CallElevatorDown(Lever callerLever)
    {
        if (currentTargetPos == pointA.position) 
        {
            if (callerLever) callerLever.ForceReject();
        }
        else
        {
            GoDown();
        }
    }

    void OnDestroy()
    {
        if (gearSources != null)
        {
            foreach (var s in gearSources)
            {
                if (s) s.DOKill();
            }
        }
        // Kills any tweens still targeting these objects.
        transform.DOKill();
        if (mover) mover.DOKill();
        if (shaker) shaker.DOKill();
        if (motorSource) motorSource.DOKill();
    }

    /// <summary>
    /// Reports the target rather than the position, so it becomes true as soon as an upward move
    /// begins.
    /// </summary>
    public bool IsUp { get { return currentTargetPos == pointB.position; } }

    public void ForceState(bool up)
    {
        if (moveTween != null && moveTween.IsActive()) moveTween.Kill();
        StopShake();
        if (motorSource) motorSource.Stop();
        if (gearSources != null)
        {
            foreach (var s in gearSources)
            {
                if (s) s.Stop();
            }
        }
        currentTargetPos = up ? pointB.position : pointA.position;
        if (mover) mover.position = currentTargetPos;
        // Resetting lastMoverPosition makes the next Update see no delta, so the snap neither
        // spins the gears nor raises the pitch.
        lastMoverPosition = currentTargetPos;
        if (insideLever != null)
        {
            insideLever.SetStateQuietly(up);
        }
    }
}
