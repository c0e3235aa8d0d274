/*
 * Drives a two-leaf sliding gate: a request to open or close starts one coroutine that first
 * jitters both leaves in place with a shake sound, then slides them along their direction vectors
 * with a looping motor sound whose volume and pitch follow the travel. Closed positions are
 * captured in Awake and every target is computed from them, so openDistance is always measured
 * from the closed pose. A new request stops the running coroutine and starts again from wherever
 * the leaves are. SetStateQuietly jumps straight to the end pose with all sound stopped.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class MechanicalGate : MonoBehaviour
{
    [Header("Door Parts")]
    public Transform leftDoor;
    public Transform rightDoor;

    [Header("Movement Directions")]
    public Vector3 leftDirection = new Vector3(1f, 0f, 0f);
    public Vector3 rightDirection = new Vector3(-1f, 0f, 0f);

    [Header("Settings")]
    public float openDistance = 1.5f;
    public float openSpeed = 2f;
    public float shakeDuration = 0.5f;
    public float shakeIntensity = 0.05f;
    
    [Header("Audio")]
    public AudioSource shakeAudio;
    public AudioSource moveAudio;
    
    [Tooltip("Время разгона и затухания звука шестеренок (в секундах)")]
    public float audioFadeDuration = 0.4f;
    
    [Range(0f, 1f)] public float maxShakeVolume = 0.6f;
    [Range(0f, 1f)] public float maxMoveVolume = 0.5f;
    
    // --- НОВЫЕ НАСТРОЙКИ ДЛЯ ЗАКРЫТИЯ ---
    public AudioClip slamSound;
    [Range(0f, 1f)] public float slamVolume = 0.8f;
    [Tooltip("За сколько секунд до закрытия играть звук удара")]
    public float slamAnticipation = 0.2f;

    /// <summary>
    /// Local positions the leaves had at Awake; both open and closed targets are offsets from
    /// these.
    /// </summary>
    private Vector3 leftClosedPos;
    private Vector3 rightClosedPos;
    
    /// <summary>
    /// Flipped as soon as a move is requested, not when it finishes, so it reports the requested
    /// state.
    /// </summary>
    public bool isOpen = false;
    private bool isMoving = false;
    private Coroutine gateRoutine;

    private void Awake()
    {
        leftClosedPos = leftDoor.localPosition;
        rightClosedPos = rightDoor.localPosition;
        
        // Start silent and looping so the fade-in in GateSequence ramps up from zero.
        if (moveAudio)
        {
            moveAudio.loop = true;
            moveAudio.volume = 0f;
        }
    }

    public void OpenGate() { ToggleGate(true); }
    public void CloseGate() { ToggleGate(false); }

    private void ToggleGate(bool open)
    {
        // Asking for the state already requested does nothing, even while the leaves are still
        // moving toward it.
        if (isOpen == open) return;

        isOpen = open;

        // Reversing mid-travel cancels the old run; the new one reads the leaves' current
        // positions as its start.
        if (gateRoutine != null) StopCoroutine(gateRoutine);
        gateRoutine = StartCoroutine(GateSequence(open));
    }

    private IEnumerator GateSequence(bool open)
    {
        Vector3 leftTarget = open ? (leftClosedPos + leftDirection * openDistance) : leftClosedPos;
        Vector3 rightTarget = open ? (rightClosedPos + rightDirection * openDistance) : rightClosedPos;
        
        Vector3 leftStart = leftDoor.localPosition;
        Vector3 rightStart = rightDoor.localPosition;

        // Only the left leaf's remaining distance sets the timing, so a partial return takes
        // proportionally less time: with openDistance 1.5 and openSpeed 2, a full 1.5 trip takes 2
        // s and a 0.75 trip takes 1 s.
        float currentDist = Vector3.Distance(leftStart, leftTarget);
        float moveDuration = (currentDist / openDistance) * openSpeed;

        // Already at the target, so there is no shake, no sound and no snap, although isOpen has
        // already changed.
        if (moveDuration <= 0.01f) yield break;

        isMoving = false;

        if (moveAudio)
        {
            moveAudio.DOKill();
            // Quickly silences a motor loop left playing by an interrupted run.
            if (moveAudio.volume > 0) moveAudio.DOFade(0f, 0.1f);
        }

        if (shakeAudio)
        {
            shakeAudio.DOKill();
            shakeAudio.volume = 0f;
            shakeAudio.pitch = Random.Range(0.9f, 1.1f);
            if (!shakeAudio.isPlaying) shakeAudio.Play();
            shakeAudio.DOFade(maxShakeVolume, 0.1f);
        }

        // --- ТРЯСКА ---
        float elapsedShake = 0f;
        while (elapsedShake < shakeDuration)
        {
            // The same random offset goes to both leaves, only in x and y, around the start
            // positions rather than accumulating.
            Vector3 shakeOffset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f) * shakeIntensity;
            leftDoor.localPosition = leftStart + shakeOffset;
            rightDoor.localPosition = rightStart + shakeOffset;

            elapsedShake += Time.deltaTime;
            yield return null;
        }

        if (shakeAudio) shakeAudio.DOFade(0f, 0.2f); 

        isMoving = true;
        
        // Capped at half the move so fade-in and fade-out never overlap: with audioFadeDuration
        // 0.4 and a 0.5 s move, each fade gets 0.25 s.
        float currentFadeDuration = Mathf.Min(audioFadeDuration, moveDuration / 2f);

        if (moveAudio)
        {
            moveAudio.DOKill(); 
            if (!moveAudio.isPlaying) moveAudio.Play();
            moveAudio.DOFade(maxMoveVolume, currentFadeDuration).SetEase(Ease.Linear);
        }

        float basePitch = 1f;

        // --- ПЕРЕМЕННЫЕ ДЛЯ ЗВУКА УДАРА ---
        float elapsedMove = 0f;
        bool isFadingOut = false;
        bool hasSlammed = false;
        // With a 2 s move and slamAnticipation 0.2 the slam fires at 1.8 s; moves shorter than the
        // anticipation fire it on the first frame.
        float slamTriggerTime = Mathf.Max(0f, moveDuration - slamAnticipation); // Момент до конца движения, когда надо грохнуть

        // --- ДВИЖЕНИЕ ---
        while (elapsedMove < moveDuration)
        {
            float t = elapsedMove / moveDuration;
            float smoothT = Mathf.SmoothStep(0f, 1f, t);

            if (moveAudio)
            {
                // Zero at both ends and 1 at t = 0.5, so the pitch rises to 1.05 mid-travel and
                // returns to 1.
                float parabola = 1f - Mathf.Pow(2f * t - 1f, 2f);
                moveAudio.pitch = basePitch + (parabola * 0.05f);
            }

            leftDoor.localPosition = Vector3.Lerp(leftStart, leftTarget, smoothT);
            rightDoor.localPosition = Vector3.Lerp(rightStart, rightTarget, smoothT);

            float timeRemaining = moveDuration - elapsedMove;
            
            // Фейдаут мотора (в любую сторону)
            if (timeRemaining <= currentFadeDuration && !isFadingOut && moveAudio != null)
            {
                isFadingOut = true;
                moveAudio.DOFade(0f, timeRemaining).SetEase(Ease.Linear);
            }

            // --- ТРИГГЕР УДАРА ЗВУКА ЗАКРЫТИЯ ---
            // Если мы закрываемся, и до конца движения осталось 0.2 сек (slamAnticipation)
            if (!open && !hasSlammed && elapsedMove >= slamTriggerTime)
            {
                hasSlammed = true;
                if (shakeAudio != null && slamSound != null)
                {
                    shakeAudio.DOKill(); // Убиваем остатки фейдаута
                    // PlayOneShot on the same source still sounds after Stop, since one-shots are
                    // separate from the source's own clip.
                    shakeAudio.Stop(); // The shake loop ends here; only the slam sounds.
                    shakeAudio.volume = 1f; // Рубим по максимуму

                    // Если нужно разнообразие звуков пневмозамка
                    shakeAudio.pitch = Random.Range(0.85f, 1.15f); 
                    shakeAudio.PlayOneShot(slamSound, slamVolume);
                }
            }

            elapsedMove += Time.deltaTime;
            yield return null;
        }

        // The loop exits on the last frame with t still below 1, so the leaves are snapped to
        // their exact targets.
        leftDoor.localPosition = leftTarget;
        rightDoor.localPosition = rightTarget;
        
        isMoving = false;
        if (moveAudio)
        {
            moveAudio.volume = 0f;
            moveAudio.Stop();
        }
    }
    /// <summary>
    /// Puts the gate into either pose instantly with no shake, motion or sound, cancelling any run
    /// in progress.
    /// </summary>
    public void SetStateQuietly(bool open)
    {
        isOpen = open;
        
        if (gateRoutine != null) StopCoroutine(gateRoutine);

        Vector3 targetLeft = open ? (leftClosedPos + leftDirection * openDistance) : leftClosedPos;
        Vector3 targetRight = open ? (rightClosedPos + rightDirection * openDistance) : rightClosedPos;

        if (leftDoor != null) leftDoor.localPosition = targetLeft;
        if (rightDoor != null) rightDoor.localPosition = targetRight;

        isMoving = false;
        if (moveAudio) moveAudio.Stop();
        if (shakeAudio) shakeAudio.Stop();
    }
}
