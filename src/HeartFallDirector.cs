using UnityEngine;
using System.Collections;
using CMF;

/// <summary>
/// Driven by FallTriggerRelay. Start takes mouse control away and turns the camera toward the
/// heart. End eases the pitch down and hands control back only after that finishes.
/// </summary>
public class HeartFallDirector : MonoBehaviour
{
    [Header("Ссылки на сцену")]
    public Transform mechanicalHeart;

    [Header("Настройки тумана")]
    public float normalFogDensity = 0.012f;
    public float cinematicFogDensity = 0.007f;
    public float fogTransitionDuration = 2f;

    [Header("Фокус на сердце (Плавность)")]
    public float maxTrackingSpeed = 150f;
    public float trackingAcceleration = 2.5f;
    
    // Текущая скорость камеры
    private float currentTrackingSpeed = 0f;
    
    // Ссылки на компоненты контроллера камеры
    private CameraController camControl; 
    private CameraMouseInput camInput;
    private Transform playerTransform;
    private ShoulderLaserPro playerLaser;
    
    private bool isTrackingHeart = false;
    private Transform mainCamTransform;
    private Coroutine lookDownRoutine;

    [Header("Возврат взгляда вниз (Инерция)")]
    public float lookDownPitch = 85f;
    public float returnControlDuration = 1.5f;
    [Tooltip("Настрой кривую! Чтобы добавить инерцию, сделай так, чтобы кривая в конце немного выходила за 1, а потом возвращалась на 1.")]
    public AnimationCurve lookDownCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    void Update()
    {
        // СЛЕЖКА ЗА СЕРДЦЕМ С ПЛАВНЫМ УХОДОМ
        if (isTrackingHeart && camControl != null && mechanicalHeart != null && mainCamTransform != null)
        {
            Vector3 dirToHeart = mechanicalHeart.position - mainCamTransform.position;
            float angleToHeart = Vector3.Angle(mainCamTransform.forward, dirToHeart);

            // This closes a fraction of the gap each frame. At 60 fps with 2.5, about 4% of the
            // remaining difference.
            currentTrackingSpeed = Mathf.Lerp(currentTrackingSpeed, maxTrackingSpeed, Time.deltaTime * trackingAcceleration);
            // Full speed at 25° or more, half at 12.5°, zero when looking straight at the heart.
            float stopFactor = Mathf.SmoothStep(0f, 1f, angleToHeart / 25f);
            // The floor of 2 keeps the camera converging at tiny angles instead of stalling.
            float finalRotationSpeed = Mathf.Max(2f, currentTrackingSpeed * stopFactor);

            camControl.RotateTowardPosition(mechanicalHeart.position, finalRotationSpeed);
        }
    }

    // Вызывается ловушкой, когда игрок входит ВНУТРЬ сердца
    public void StartHeartTracking(GameObject player)
    {
        // The components found here are cached and reused by EndHeartTrackingAndLookDown.
        GetPlayerComponents(player);
        // A look-down still running from the last exit would fight the tracking and give the mouse back.
        if (lookDownRoutine != null) StopCoroutine(lookDownRoutine);
        
        // ПОЛНОЕ ОТКЛЮЧЕНИЕ, ЧТОБЫ МЫШЬ НИЧЕГО НЕ СБИВАЛА В КОМПОНЕНТАХ
        if (camInput != null) camInput.enabled = false;
        if (playerLaser != null) playerLaser.SetCinematicMode(true);

        // The fog fade starts from whatever density is current, so it blends from any fade still
        // running.
        StartCoroutine(LerpFogDensity(cinematicFogDensity));
        
        currentTrackingSpeed = 0f;
        isTrackingHeart = true; 
    }

    // Вызывается ловушкой, когда игрок выходит
    public void EndHeartTrackingAndLookDown()
    {
        isTrackingHeart = false;
        StartCoroutine(LerpFogDensity(normalFogDensity));
        lookDownRoutine = StartCoroutine(LookDownRoutine());
    }

    private IEnumerator LookDownRoutine()
    {
        // Nothing to drive without a CameraController; only the current yaw is kept later.
        if (camControl == null) yield break;

        // Запоминаем, куда смотрели в момент выхода (ось Y не трогаем)
        float currentPitch = camControl.GetCurrentXAngle();
        float currentYaw = camControl.GetCurrentYAngle();

        float timer = 0f;

        while (timer < returnControlDuration)
        {
            timer += Time.deltaTime;
            // normalizedTime can pass 1 on the last frame. Curve values above 1 overshoot past
            // lookDownPitch: from 20°, a value of 1.1 gives 91.5°.
            float normalizedTime = timer / returnControlDuration;

            // Вычисляем инерцию через кривую
            float curveValue = lookDownCurve.Evaluate(normalizedTime);

            // Высчитываем промежуточный угол (LerpUnclamped позволяет кривой уходить за 85 градусов для пружины)
            float newPitch = Mathf.LerpUnclamped(currentPitch, lookDownPitch, curveValue);

            // Применяем угол.
            camControl.SetRotationAngles(newPitch, currentYaw);

            yield return null;
        }

        // Морозим камеру строго в нужном положении
        camControl.SetRotationAngles(lookDownPitch, currentYaw);

        // ВКЛЮЧЕНИЕ СВОБОДЫ ТОЛЬКО КОГДА КАМЕРА ОСТАНОВИЛАСЬ
        if (camInput != null) camInput.enabled = true; // Отдаем управление мышкой
        // Only after the final exact pitch is set does input return, so the mouse cannot fight the
        // ease.
        if (playerLaser != null) playerLaser.SetCinematicMode(false); // Возвращаем лазерный прицел
    }

    private void GetPlayerComponents(GameObject player)
    {
        playerTransform = player.transform;

        // Ищем компоненты CMF внутри префаба игрока
        camControl = player.GetComponentInChildren<CameraController>();
        camInput = player.GetComponentInChildren<CameraMouseInput>();
        playerLaser = player.GetComponentInChildren<ShoulderLaserPro>();

        Camera cam = player.GetComponentInChildren<Camera>();
        // Without a camera, the previous mainCamTransform stays, and Update tracks only when it is
        // set.
        if (cam != null) mainCamTransform = cam.transform;
    }

    private IEnumerator LerpFogDensity(float targetDensity)
    {
        // With fog disabled, density is left untouched.
        if (!RenderSettings.fog) yield break; 

        float startDensity = RenderSettings.fogDensity;
        float timer = 0f;
        while (timer < fogTransitionDuration)
        {
            timer += Time.deltaTime;
            // Lerp clamps, so overshooting time is harmless. The assignment after the loop sets
            // the exact target.
            RenderSettings.fogDensity = Mathf.Lerp(startDensity, targetDensity, timer / fogTransitionDuration);
            yield return null;
        }
        RenderSettings.fogDensity = targetDensity;
    }
}
