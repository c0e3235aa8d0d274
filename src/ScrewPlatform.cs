/*
 * Moves a kinematic platform up and down in discrete steps, turning it by a fixed yaw per step
 * like a screw. TryMove, called on lever hits, changes targetStep and the smoothing time.
 * FixedUpdate eases height and unwrapped yaw toward that step with SmoothDamp and raises the top
 * or bottom event once per arrival. A platform left on an intermediate step too long slowly falls
 * back to the lowest step.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class ScrewPlatform : MonoBehaviour
{
    [Header("Ступени")]
    public float stepHeight = 3f;
    public float rotationPerStep = 180f;
    [Header("Лимиты")]
    public int minStep = 0;
    public int maxStep = 4;

    private float lastInteractionTime;

    [Header("Gizmos")]
    public bool showMaxStepGizmo = true;
    public Color maxStepGizmoColor = new Color(0.2f, 0.9f, 1f, 0.9f);
    public float maxStepGizmoRadius = 0.25f;

    [Header("Инерция и Скорость")]
    [Tooltip("Базовое время разгона (чем меньше значение, тем быстрее и резче)")]
    public float baseSmoothTime = 0.8f;
    [Tooltip("Ограничитель максимальной скорости")]
    public float maxSpeed = 50f;

    [Header("Авто-сброс (Механика давления)")]
    [Tooltip("Сколько секунд бездействия платформа держит высоту")]
    public float autoReleaseDelay = 5f;
    [Tooltip("Насколько медленно она опускается сама (Множитель времени)")]
    public float autoReleaseSpeedMult = 4f;

    /// <summary>
    /// Public so the save system can read and restore it; height and yaw are derived from it every
    /// physics step, so writing it moves the platform smoothly rather than instantly.
    /// </summary>
    public int targetStep = 0;
    private Vector3 startPos;
    private float startYaw;
    private Rigidbody rb;

    private float velocityY;
    private float velocityYaw;
    private float currentSmoothTime;

    public Action OnReachedTop;
    public Action OnReachedBottom;

    private bool reachedTopFired;
    private bool reachedBottomFired;

    /// <summary>
    /// Yaw is kept as an unbounded float rather than read back from the rotation, so half-turns
    /// accumulate instead of wrapping at 360; step 4 at 180 per step targets startYaw + 720.
    /// </summary>
    private float currentRawYaw;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        startPos = rb.position;
        startYaw = rb.rotation.eulerAngles.y;
        currentRawYaw = startYaw;
        currentSmoothTime = baseSmoothTime;

        // Даем стартовое время для опускания/удержания
        lastInteractionTime = Time.time;
    }

    void Update()
    {
        // Если платформа на промежуточной ступени, считаем таймер бездействия
        if (targetStep > minStep && targetStep < maxStep)
        {
            // At minStep or maxStep the platform holds indefinitely. Example: with a 5 s delay, a
            // platform left at step 2 without hits for over 5 s retargets step 0 with a smoothing
            // time of 0.8 × 4 = 3.2 s.
            if (Time.time > lastInteractionTime + autoReleaseDelay)
            {
                // Время вышло — запускаем плавный сброс вниз
                targetStep = minStep;
                currentSmoothTime = baseSmoothTime * autoReleaseSpeedMult;
                reachedTopFired = false;
                reachedBottomFired = false;
            }
        }
    }

    public void TryMove(int direction, float speedMultiplier = 1f)
    {
        // Обновляем таймер при каждом ударе
        lastInteractionTime = Time.time;

        // A step outside the limits is rejected whole, not clamped.
        int newStep = targetStep + direction;

        if (newStep < minStep || newStep > maxStep)
        {
            // Дальше двигаться некуда — только обновили таймер
            return;
        }

        targetStep = newStep;

        // Применяем скорость: меньше множитель — резче и быстрее
        currentSmoothTime = baseSmoothTime * speedMultiplier;

        // Leaving an end clears that end's fired flag, so the next arrival there fires again.
        if (targetStep < maxStep) reachedTopFired = false;
        if (targetStep > minStep) reachedBottomFired = false;
    }

    void FixedUpdate()
    {
        float targetY = startPos.y + stepHeight * targetStep;
        float targetRawYaw = startYaw + rotationPerStep * targetStep;

        // maxSpeed caps height change in units per second and yaw change in degrees per second
        // alike, so at 50 a 180-degree step needs at least 3.6 s.
        float newY = Mathf.SmoothDamp(rb.position.y, targetY, ref velocityY, currentSmoothTime, maxSpeed, Time.fixedDeltaTime);
        currentRawYaw = Mathf.SmoothDamp(currentRawYaw, targetRawYaw, ref velocityYaw, currentSmoothTime, maxSpeed, Time.fixedDeltaTime);
        
        rb.MovePosition(new Vector3(startPos.x, newY, startPos.z));
        rb.MoveRotation(Quaternion.Euler(0f, currentRawYaw, 0f));

        // Arrival means within 0.05 units vertically; yaw is not checked, so the event can fire
        // while the platform is still turning.
        if (!reachedTopFired && targetStep == maxStep && Mathf.Abs(targetY - newY) < 0.05f)
        {
            reachedTopFired = true;
            OnReachedTop?.Invoke();
        }
        if (!reachedBottomFired && targetStep == minStep && Mathf.Abs(targetY - newY) < 0.05f)
        {
            reachedBottomFired = true;
            OnReachedBottom?.Invoke();
        }
    }

    /// <summary>
    /// Мгновенно начать плавное опускание платформы
    /// </summary>
    public void ResetToBottom()
    {
        if (targetStep != minStep)
        {
            targetStep = minStep;
            currentSmoothTime = baseSmoothTime * autoReleaseSpeedMult;
            reachedTopFired = false;
            reachedBottomFired = false;
            lastInteractionTime = Time.time; // Обновляем таймер при сбросе
        }
    }

    public bool IsMoving => Mathf.Abs(velocityY) > 0.05f;

    void OnDrawGizmosSelected()
    {
        if (!showMaxStepGizmo) return;

        Vector3 basePos = Application.isPlaying ? startPos : transform.position;
        Vector3 maxStepPos = basePos + Vector3.up * (stepHeight * maxStep);

        Gizmos.color = maxStepGizmoColor;
        Gizmos.DrawLine(basePos, maxStepPos);
        Gizmos.DrawWireSphere(maxStepPos, maxStepGizmoRadius);
        Gizmos.DrawSphere(maxStepPos, maxStepGizmoRadius * 0.2f);
    }
}
