/*
 * Turns a magnet hit on the lever into one step of the screw platform. The magnet speed is mapped
 * to a 0–1 impact, which both speeds up the platform move and scales a short kick-and-spring
 * rotation of the lever. Hits inside the cooldown are dropped. The rest pose captured in Start is
 * where every vibration begins and ends.
 */
using UnityEngine;
using DG.Tweening;

public class LeverHitReceiver : MonoBehaviour
{
    [Header("Ссылки")]
    public ScrewPlatform platform;

    [Header("Ось вращения")]
    public Vector3 swingAxis = Vector3.right;

    [Header("Сила удара магнита")]
    public float minImpactSpeed = 2f;
    public float maxImpactSpeed = 12f;

    [Header("Передача энергии в платформу")]
    public float maxDurationMult = 1.5f;
    public float minDurationMult = 0.5f;

    [Header("Микро-вибрация рычага (Жесткость)")]
    public float maxVibrationAngle = 4;
    public float vibrationDuration = 0.15f;

    [Header("Эффекты")]
    public AudioClip hitSound;
    public ParticleSystem hitEffect;

    private AudioSource audioSource;
    private Quaternion restRotation;
    private Sequence vibroSeq;
    private float lastHitTime;
    private float hitCooldown = 0.1f;

    void Start()
    {
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.spatialBlend = 1f;
        restRotation = transform.localRotation;
    }

    public void HitFromTrigger(int direction, Vector3 hitPoint, float magnetSpeed)
    {
        if (platform == null) return;
        if (Time.time < lastHitTime + hitCooldown) return;
        lastHitTime = Time.time;

        // With the defaults 2 and 12, a speed of 7 gives 0.5; speeds at or below 2 give 0, and
        // speeds at or above 12 give 1.
        float impact01 = Mathf.Clamp01(Mathf.InverseLerp(minImpactSpeed, maxImpactSpeed, magnetSpeed));

        PlayEffects(hitPoint);

        // Runs from max to min, so harder hits give a smaller multiplier and a faster move; impact
        // 0.5 gives 1.0 with the defaults.
        float finalDurMult = Mathf.Lerp(maxDurationMult, minDurationMult, impact01);

        platform.TryMove(direction, finalDurMult);

        PlayHardVibration(direction, impact01);
    }

    void PlayHardVibration(int direction, float impact01)
    {
        vibroSeq?.Kill();
        transform.localRotation = restRotation;

        // Even the weakest hit kicks 1 degree; impact 0.5 with direction -1 gives -2.5 degrees.
        float kickAngle = Mathf.Lerp(1f, maxVibrationAngle, impact01) * direction;

        Quaternion extremePose = restRotation * Quaternion.AngleAxis(kickAngle, swingAxis);

        vibroSeq = DOTween.Sequence();
        vibroSeq.Append(transform.DOLocalRotateQuaternion(extremePose, vibrationDuration * 0.3f)
        .SetEase(Ease.OutExpo));
        vibroSeq.Append(transform.DOLocalRotateQuaternion(restRotation, vibrationDuration * 0.7f)
        .SetEase(Ease.OutElastic));
    }

    void PlayEffects(Vector3 contactPoint)
    {
        if (hitSound != null) audioSource.PlayOneShot(hitSound);
        if (hitEffect != null)
        {
            hitEffect.transform.position = contactPoint;
            hitEffect.Play();
        }
    }
}
