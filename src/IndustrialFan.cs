/*
 * Turns a box trigger above the object into an updraft zone whose strength follows a 0–1 power
 * factor tweened by TurnOn and TurnOff. Bodies entering the trigger are tracked in a list. Each
 * physics step pushes them along the object's up axis, either as a spring holding them at
 * zoneHeight or as a plain push that fades out above it. Walker characters receive the result as
 * added momentum, and other rigidbodies as acceleration. Update makes the blades, audio and
 * particle emission follow the same power factor, and FixCollider sizes the trigger from the zone
 * settings.
 */
using UnityEngine;
using CMF;
using DG.Tweening;
using System.Collections.Generic;

[RequireComponent(typeof(BoxCollider))]
public class IndustrialFan : MonoBehaviour
{
    [Header("1. Зона (Метры)")]
    public float zoneHeight = 10f; 
    public float zoneWidth = 3f;

    [Header("2. Режим")]
    public bool pushOnly = false;

    [Header("3. Физика")]
    public float stiffness = 400f;
    public float accelerationForce = 80f;
    public float damper = 35f;
    public float precisionRange = 4.0f;

    [Header("4. Ветер (Push Only)")]
    public float windPushForce = 150f;
    [Tooltip("Ось вращения. X=(1,0,0), Y=(0,1,0), Z=(0,0,1)")]
    public Vector3 rotationAxis = new Vector3(0, 1, 0);
    public float maxEmissionRate = 40f;
    public bool startActive = true;

    [Header("5. Визуал")]
    public Transform blades; 
    public ParticleSystem windParticles;
    public float maxRPM = 800f;

    [Header("6. Аудио")]
    public AudioSource audioSource;
    public float maxVolume = 0.8f;

    [Header("7. Настройки для Вентиляций (CMF)")]
    [Tooltip("Отключает притяжение к центру потока (нужно чтобы свернуть в секретку)")]
    public bool keepInCenter = true;
    [Tooltip("Если больше 0, ветер не откидывает игрока, а работает как 'кисель', гася его скорость шага. Начни с 20-40. (0 = стандартный режим)")]
    public float headwindDrag = 0f;

    [Header("8. Режим Ловушки (Дроппер)")]
    [Tooltip("Для секций свободного падения. Наносит разовый жесткий удар ветром при входе в зону.")]
    public bool dropperTrapMode = false;
    public float dropperPunchMultiplier = 0.3f;

    /// <summary>
    /// Bodies currently inside the trigger. Destroyed entries are pruned in FixedUpdate.
    /// </summary>
    private List<Rigidbody> objectsInRange = new List<Rigidbody>();
    private float currentSpeedFactor = 0f;
    private Tween powerTween;
    private BoxCollider windCollider;

    /// <summary>
    /// Extra height above zoneHeight kept in both the trigger and the force range, so bodies that
    /// overshoot the target height still feel the wind.
    /// </summary>
    private const float PHYSICS_HEADROOM = 3.0f;

    void OnValidate()
    {
        // Keeps the trigger matched to the inspector values while editing.
        FixCollider();
    }

    void Start()
    {
        FixCollider();

        if (audioSource)
        {
            audioSource.loop = true;
            audioSource.volume = 0f;
            audioSource.spatialBlend = 1.0f;
        }

        if (startActive) TurnOn(true);
    }

    void FixCollider()
    {
        if (windCollider == null) windCollider = GetComponent<BoxCollider>();

        // Защита от деления на ноль при нулевом масштабе
        float lossyYScale = transform.lossyScale.y;
        float lossyXScale = transform.lossyScale.x;
        float lossyZScale = transform.lossyScale.z;

        if (Mathf.Abs(lossyYScale) < 0.001f) lossyYScale = 1f;
        if (Mathf.Abs(lossyXScale) < 0.001f) lossyXScale = 1f;
        if (Mathf.Abs(lossyZScale) < 0.001f) lossyZScale = 1f;

        if (windCollider != null)
        {
            windCollider.isTrigger = true;

            float totalColliderHeight = zoneHeight + PHYSICS_HEADROOM;
            
            // Divides by lossy scale so the box has its size in world metres. With zoneHeight 10
            // on an object scaled 2 in Y, the local height is 6.5 centred at 3.25, spanning 0 to
            // 13 m above the pivot.
            float localY = totalColliderHeight / lossyYScale;
            float localX = zoneWidth / lossyXScale;
            float localZ = zoneWidth / lossyZScale;

            windCollider.center = new Vector3(0, localY / 2f, 0);
            windCollider.size = new Vector3(localX, localY, localZ);
        }
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        // The green box shows only zoneHeight, not the headroom, and the red line marks the hover
        // height.
        Gizmos.matrix = Matrix4x4.TRS(
            transform.position + transform.up * (zoneHeight / 2f), 
            transform.rotation, 
            new Vector3(zoneWidth, zoneHeight, zoneWidth)
        );
        
        Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
        Gizmos.matrix = Matrix4x4.identity;

        Gizmos.color = Color.red;
        Vector3 tip = transform.position + transform.up * zoneHeight;
        Gizmos.DrawLine(tip - transform.right * 2, tip + transform.right * 2);

        if (blades != null)
        {
            Gizmos.color = Color.yellow;
            Vector3 direction = blades.TransformDirection(rotationAxis);
            Gizmos.DrawRay(blades.position, direction * 2);
        }
    }

    void Update()
    {
        if (blades && currentSpeedFactor > 0.001f)
        {
            // At full power the blades turn maxRPM degrees per second about rotationAxis, scaled
            // down while the power ramps.
            blades.Rotate(rotationAxis * maxRPM * currentSpeedFactor * Time.deltaTime, Space.Self);
        }

        if (audioSource)
        {
            if (currentSpeedFactor > 0.01f)
            {
                if (!audioSource.isPlaying) audioSource.Play();
                // Volume and pitch follow power: at factor 0.5 with the defaults, volume is 0.4
                // and pitch is 0.65.
                audioSource.volume = Mathf.Lerp(0f, maxVolume, currentSpeedFactor);
                audioSource.pitch = Mathf.Lerp(0.3f, 1.0f, currentSpeedFactor);
            }
            else if (audioSource.isPlaying)
            {
                audioSource.volume = 0f;
                audioSource.Stop();
            }
        }

        if (windParticles)
        {
            var emission = windParticles.emission;
            emission.rateOverTime = maxEmissionRate * currentSpeedFactor;
        }
    }

    void FixedUpdate()
    {
        if (currentSpeedFactor <= 0.01f || objectsInRange.Count == 0) return;

        // Walks backwards so that RemoveAt does not shift entries still to be checked.
        for (int i = objectsInRange.Count - 1; i >= 0; i--) 
        {
            if (objectsInRange[i] == null) 
            {
                objectsInRange.RemoveAt(i);
            }
        }

        foreach (Rigidbody rb in objectsInRange)
        {
            if (rb != null) ApplyPhysics(rb);
        }
    }

    void ApplyPhysics(Rigidbody rb)
    {
        float heightAboveBase = Vector3.Dot(rb.position - transform.position, transform.up);
        // Height is measured along the fan's up axis. Bodies more than 0.5 m below the base or
        // above the headroom get no force.
        if (heightAboveBase < -0.5f || heightAboveBase > (zoneHeight + PHYSICS_HEADROOM)) return;

        AdvancedWalkerController walker = rb.GetComponent<AdvancedWalkerController>();
        // For walker characters, velocity is read from the controller rather than the rigidbody.
        float velocityAlongAxis = Vector3.Dot(walker ? walker.GetVelocity() : rb.linearVelocity, transform.up);

        float resultingForce = 0f;

        if (!pushOnly)
        {
            float heightDifference = zoneHeight - heightAboveBase;
            // Damped spring toward zoneHeight: a body at rest 2 m below the target gets 2*400 =
            // 800.
            float springForce = heightDifference * stiffness - velocityAlongAxis * damper;

            // Ограничитель силы
            float targetForce = Mathf.Clamp(springForce, -accelerationForce, accelerationForce);
            float blendFactor = Mathf.Clamp01(Mathf.Abs(heightDifference) / precisionRange);

            // At or beyond precisionRange from the target the clamped force is used, and closer in
            // the raw spring takes over. In the example, blend is 0.5 and the result is lerp(800,
            // 80, 0.5) = 440.
            resultingForce = Mathf.Lerp(springForce, targetForce, blendFactor);
        }
        else
        {
            float inZone = 1f;
            if (heightAboveBase > zoneHeight)
            {
                // Push mode fades linearly over the headroom: 1.5 m above zoneHeight, the push is
                // 0.5 * 150 = 75.
                inZone = 1f - ((heightAboveBase - zoneHeight) / PHYSICS_HEADROOM);
            }
            resultingForce = Mathf.Max(0f, inZone * windPushForce);
        }

        resultingForce *= currentSpeedFactor;

        Vector3 surfacePoint = transform.position + transform.up * heightAboveBase;
        // Pulls the body toward the point on the fan's axis at its own height. A 0.5 m offset
        // gives 10 at full power.
        Vector3 centerCorrection = keepInCenter ? (surfacePoint - rb.position) * 20f * currentSpeedFactor : Vector3.zero;

        Vector3 finalForceVector = transform.up * resultingForce + centerCorrection;

        if (walker != null)
        {
            Vector3 appliedForce = finalForceVector;
            
            // Режим киселя (Headwind Drag)
            if (headwindDrag > 0f)
            {
                float moveSpeed = Vector3.Dot(walker.GetVelocity(), -transform.up);
                if (moveSpeed > 0f) // Игрок бежит вниз против ветра
                {
                    // While a walker moves down against the wind, the regular force is replaced by
                    // one opposing that motion in proportion to its speed. This slows the walker
                    // rather than throwing it back.
                    appliedForce = (transform.up * (moveSpeed * headwindDrag)) + centerCorrection;
                }
            }

            // Turns the force into a per-step momentum change, like an acceleration applied over
            // fixedDeltaTime.
            walker.AddMomentum(appliedForce * Time.fixedDeltaTime);
        }
        else rb.AddForce(finalForceVector, ForceMode.Acceleration);
    }

    public void Toggle()
    {
        // Above 0.1 power the fan is switched off, even if it is already spinning down. Below that
        // it is switched on.
        if (currentSpeedFactor > 0.1f) TurnOff();
        else TurnOn(false);
    }

    public void TurnOn(bool instant = false)
    {
        if (powerTween != null) powerTween.Kill();
        // Tweens from the current factor, so reversing mid-ramp continues smoothly. Spin-up takes
        // 2 s, or no time when instant.
        powerTween = DOTween.To(() => currentSpeedFactor, x => currentSpeedFactor = x, 1f, instant ? 0f : 2f).SetEase(Ease.InOutSine);
    }

    public void TurnOff()
    {
        if (powerTween != null) powerTween.Kill();
        // Spin-down is slower: 4 s with an OutQuad ease.
        powerTween = DOTween.To(() => currentSpeedFactor, x => currentSpeedFactor = x, 0f, 4f).SetEase(Ease.OutQuad);
    }

    void OnTriggerEnter(Collider other) 
    {
        Rigidbody rb = other.attachedRigidbody;
        // attachedRigidbody lets child colliders register their body, and Contains keeps a body
        // with several colliders from being added twice.
        if (rb != null && !objectsInRange.Contains(rb)) 
        {
            objectsInRange.Add(rb);
            
            // The punch happens once, only to walkers, and only when the fan is above half power:
            // 150 * 0.3 = 45 along the up axis.
            if (dropperTrapMode && currentSpeedFactor > 0.5f)
            {
                AdvancedWalkerController walker = rb.GetComponent<AdvancedWalkerController>();
                if (walker != null)
                {
                    // Разовый удар ветром при входе в зону
                    walker.AddMomentum(transform.up * windPushForce * dropperPunchMultiplier);
                }
            }
        }
    }

    void OnTriggerExit(Collider other) 
    {
        Rigidbody rb = other.attachedRigidbody;
        if (rb != null && objectsInRange.Contains(rb)) 
        {
            objectsInRange.Remove(rb);
        }
    }
}
