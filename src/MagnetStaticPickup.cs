/*
 * Makes a floating magnet pickup. It adds a trigger sphere whose world radius matches
 * PickupRadius, loops a shockwave effect and plays a pulse sound on each new wave. When a
 * PlayerMagnetController enters with the matching hand empty, FlyRoutine takes over. It disables
 * the colliders and mouse camera input, shakes the magnet for 1.5 s while turning the camera
 * toward it, then flies it into the hand with the camera pitch moving in step. Finally it calls
 * HandleMagnetPickupCatch, restores input and destroys itself.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using CMF; 

[RequireComponent(typeof(AudioSource))] // Заставляем и магнит иметь звук
public class MagnetStaticPickup : MonoBehaviour
{
    [Header("Настройки")]
    public bool IsLeftMagnet = true;
    public float PickupRadius = 2f;
    [Tooltip("За сколько секунд магнит долетит до руки. Чем меньше, тем резче рывок.")]
    public float FlightDuration = 0.25f;
    [Tooltip("Сила тряски перед рывком")]
    public float ShakeStrength = 0.15f;

    [Header("Эффекты")]
    public AudioClip pickupSound;
    public ParticleSystem shockwaveEffect;

    [Header("Звук пульсации (Sub Bass)")]
    public AudioClip pulseSound;
    [Range(0f, 1f)] public float pulseVolume = 0.5f;

    /// <summary>
    /// Set once when FlyRoutine starts; it blocks further triggers and stops the pulse sync in
    /// Update.
    /// </summary>
    private bool isCollected = false;
    private AudioSource pulseSource; // Ссылка на наш локальный AudioSource
    private int lastParticleCount = 0; // Для отслеживания залпов волны

    private void Start()
    {
        // SphereCollider radius is local and scaled by the largest lossyScale axis, so dividing by
        // it keeps the world radius equal to PickupRadius; a radius of 2 at scale 4 becomes 0.5
        // locally.
        SphereCollider col = gameObject.AddComponent<SphereCollider>();
        col.isTrigger = true;
        float maxScale = Mathf.Max(transform.lossyScale.x, Mathf.Max(transform.lossyScale.y, transform.lossyScale.z));
        col.radius = PickupRadius / maxScale;

        // Получаем наш AudioSource
        pulseSource = GetComponent<AudioSource>();

        if (shockwaveEffect != null) 
        {
            var main = shockwaveEffect.main;
            main.loop = true;
            shockwaveEffect.Play();
        }
    }

    private void Update()
    {
        // -------------------------------------------------------------
        // СИНХРОНИЗАЦИЯ ЗВУКА С ВИЗУАЛЬНОЙ ВОЛНОЙ
        // -------------------------------------------------------------
        if (isCollected || shockwaveEffect == null || pulseSource == null || pulseSound == null) return;

        // A rise in live particle count since the last frame is taken as a new wave burst; the
        // count falls again as the wave dies, so the next burst registers as another rise.
        int currentParticles = shockwaveEffect.particleCount;
        
        // Если количество частиц внезапно выросло (родился новый залп волны)
        if (currentParticles > lastParticleCount)
        {
            // Играем ОДНОРАЗОВЫЙ звук
            pulseSource.PlayOneShot(pulseSound, pulseVolume);
        }
        
        lastParticleCount = currentParticles; // Запоминаем
    }

    private void OnTriggerEnter(Collider other)
    {
        if (isCollected) return;

        // GetComponentInParent lets any child collider of the player trigger the pickup.
        PlayerMagnetController controller = other.GetComponentInParent<PlayerMagnetController>();
        if (controller != null)
        {
            bool hasMagnet = IsLeftMagnet ? controller.HasLeft : controller.HasRight;
            if (!hasMagnet)
            {
                StartCoroutine(FlyRoutine(controller));
            }
        }
    }

    private IEnumerator FlyRoutine(PlayerMagnetController controller)
    {
        isCollected = true;
        
        // Вырубаем звук волны при сборе
        if (pulseSource != null) pulseSource.Stop();

        // Every collider, including the trigger added in Start, is disabled so nothing re-triggers
        // or blocks the tweened flight.
        Collider[] allColliders = GetComponents<Collider>();
        foreach (var c in allColliders) c.enabled = false;
        if (shockwaveEffect) shockwaveEffect.Stop();

        Transform target = IsLeftMagnet ? controller.LeftHand : controller.RightHand;
        
        CameraController camControl = controller.GetComponentInChildren<CameraController>();
        CameraMouseInput camInput = controller.GetComponentInChildren<CameraMouseInput>();
        if (camInput != null) camInput.enabled = false;

        ShoulderLaserPro laser = controller.GetComponentInChildren<ShoulderLaserPro>();
        if (laser != null) laser.SetCinematicMode(true);

        Animator arm = IsLeftMagnet ? controller.leftArmAnimator : controller.rightArmAnimator;
        if (arm != null)
        {
            // Pending Throw and Catch triggers are cleared first so they cannot fire after Return.
            arm.ResetTrigger("Throw");
            arm.ResetTrigger("Catch");
            arm.SetTrigger("Return");
        }

        MagnetClawAnim claw = IsLeftMagnet ? controller.leftClaw : controller.rightClaw;
        if (claw != null) claw.OpenClaw();

        // --- СТАТИЧНОЕ ОЖИДАНИЕ ---
        Vector3 basePosition = transform.position;
        // Тряска с её собственной кривой затухания (Magnetude = ShakeStrength * 2.5f)
        transform.DOShakePosition(1.5f, ShakeStrength * 2.5f, 40, 90f, false, true); 
        
        float shakeDuration = 1.5f;
        float shakeTimer = 0f;

        // The wait runs as long as the shake, turning the camera toward the magnet's pre-shake
        // position every frame.
        while(shakeTimer < shakeDuration)
        {
            shakeTimer += Time.deltaTime;
            
            // Поворачиваем камеру к исходной точке магнита до самого пуска
            if (camControl != null)
            {
                camControl.RotateTowardPosition(basePosition, 180f);
            }
            
            yield return null; // ЖДЕМ ПОЛНОГО ОБНУЛЕНИЯ ТРЯСКИ
        }
        
        // The shake is killed without completing, so the flight starts from wherever the faded
        // shake left the magnet.
        transform.DOKill(false); 
        
        // Так как камера ПОЛНОСТЬЮ остановилась, стартовые углы
        // вычисляются единожды.
        Vector3 startPos = transform.position;
        Vector3 startScale = transform.localScale;
        Quaternion startRot = transform.rotation;
        
        // Camera angles are read once at launch; each flight frame then sets them outright rather
        // than adding to them.
        float yawAtLaunch = camControl != null ? camControl.GetCurrentYAngle() : 0f;
        float pitchAtLaunch = camControl != null ? camControl.GetCurrentXAngle() : 0f;
        
        float targetPitch = 15f; // Целевой угол вверх

        // --- МГНОВЕННЫЙ СТАРТ В СТОРОНУ РУКИ ---
        float timer = 0f;
        while (timer < FlightDuration)
        {
            timer += Time.deltaTime;
            float nLinear = timer / FlightDuration;
            
            // Smoothstep для резкого старта
            float t = nLinear * nLinear * (3f - 2f * nLinear);
            float tMove = t * t * t; // Супер-быстрый разгон для магнита

            // Движение магнита к руке
            transform.position = Vector3.Lerp(startPos, target.position, tMove);
            transform.rotation = Quaternion.Lerp(startRot, target.rotation, t);
            transform.localScale = Vector3.Lerp(startScale, Vector3.one * controller.inHandScale, t);

            // ФИНАЛЬНОЕ движение камеры на 100% синхронно с магнитом
            if (camControl != null)
            {
                float newPitch = Mathf.Lerp(pitchAtLaunch, targetPitch, t); // Тот же процент t, что и у магнита
                
                // DIRECT SET: углы задаются в тот же кадр, что и позиция магнита!
                camControl.SetRotationAngles(newPitch, yawAtLaunch); 
            }

            yield return null;
        }

        transform.position = target.position;
        transform.rotation = target.rotation;

        // The controller takes the magnet before this pickup object is destroyed.
        controller.HandleMagnetPickupCatch(IsLeftMagnet);

        if (camInput != null) camInput.enabled = true;
        if (laser != null) laser.SetCinematicMode(false);

        // PlayClipAtPoint uses a temporary source, so the sound survives the Destroy on the next
        // line.
        if (pickupSound) AudioSource.PlayClipAtPoint(pickupSound, transform.position);
        Destroy(gameObject);
    }
}
