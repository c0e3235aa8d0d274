/*
 * A kinematic grate that reacts once when a Player-tagged collider enters its trigger. It first
 * stops colliding with that collider. It then shakes its mesh and plays a creak for
 * delayBeforeFall seconds. Then it becomes dynamic, receives an instant downward velocity and an
 * off-center tipping impulse, and from that point FixedUpdate adds extra downward acceleration
 * every physics step. The hasTriggered flag guarantees the fall sequence starts only once.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

[RequireComponent(typeof(Rigidbody))]
public class FallingGrateFast : MonoBehaviour
{
    [Header("Визуальные эффекты (DOTween)")]
    [Tooltip("Объект с мешем (3D моделью) решетки")]
    [SerializeField] private Transform meshTransform; 

    [Header("Настройки времени")]
    public float delayBeforeFall = 0.6f; 

    [Header("Физика падения")]
    [Tooltip("Начальный резкий толчок вниз при отрыве, чтобы решетка сразу обогнала игрока")]
    public float initialDownwardPush = 10f;
    [Tooltip("Дополнительная искусственная гравитация только для этой решетки (ускоряет падение)")]
    public float extraGravity = 30f; 
    [Tooltip("Небольшая сила для начального наклона решетки")]
    public float tippingForce = 3f; 
    public float shakeStrength = 0.1f; 
    [Tooltip("Сопротивление вращению (чтобы не крутилась как пропеллер)")]
    public float initialAngularDrag = 2f;

    [Header("Звуки")]
    public AudioSource audioSource;
    public AudioClip creakSound; 
    public AudioClip breakSound; 

    private Rigidbody rb;
    private Collider[] grateColliders;
    private bool hasTriggered = false;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // Takes colliders from this object only, not from its children; these are the ones later
        // set to ignore the player.
        grateColliders = GetComponents<Collider>();

        // Ставим kinematic: решетка неподвижна, пока мы не отключим kinematic.
        rb.isKinematic = true;
        // The angular damping and mass set in Start override whatever the inspector shows for the
        // Rigidbody.
        rb.angularDamping = initialAngularDrag; 
        // Полностью убрано линейное сопротивление воздуха (свободное падение с ускорением)
        rb.linearDamping = 0f; 
        rb.mass = 20f; // Тяжелая

        if (audioSource == null) audioSource = GetComponent<AudioSource>();
        
        // Если меш не задали, пробуем найти первый дочерний элемент
        if (meshTransform == null && transform.childCount > 0)
        {
            // Falls back to the first child when no mesh is assigned; with no children the shake
            // is skipped.
            meshTransform = transform.GetChild(0);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!hasTriggered && other.CompareTag("Player"))
        {
            hasTriggered = true;
            foreach (Collider col in grateColliders)
            {
                // Lets the falling grate pass through the player instead of resting on or shoving
                // them.
                Physics.IgnoreCollision(other, col, true);
            }
            StartCoroutine(StartFallSequence());
        }
    }

    IEnumerator StartFallSequence()
    {
        // 1. Заскрипели
        if (audioSource != null && creakSound != null) audioSource.PlayOneShot(creakSound);

        // 2. Визуальная тряска одним блоком через DOTween
        if (meshTransform != null)
        {
            // Runs as long as the delay, so the shake ends as the grate drops. Arguments after the
            // duration: per-axis strength with a small vertical part, vibrato 25, randomness 90,
            // no snapping, and fade-out so the shake dies down.
            meshTransform.DOShakePosition(
                delayBeforeFall, 
                new Vector3(shakeStrength, 0.02f, shakeStrength), 
                25, // Вибрация
                90f, 
                false, 
                true
            );
        }

        // Waits in scaled time, so a zero time scale holds the grate in place.
        yield return new WaitForSeconds(delayBeforeFall);

        // 3. ОТРЫВ И CRAC!
        if (audioSource != null && breakSound != null) audioSource.PlayOneShot(breakSound);

        // Turned dynamic before the forces are added, because forces on a kinematic body have no
        // effect.
        rb.isKinematic = false; 
        
        // Мгновенный толчок вниз, чтобы решетка обогнала Игрока с самого первого кадра.
        rb.AddForce(Vector3.down * initialDownwardPush, ForceMode.VelocityChange);

        // Толчок в наклон (Усложнение/разнообразие)
        Vector3 randomHitPoint = transform.TransformPoint(new Vector3(Random.Range(-0.5f, 0.5f), 0, Random.Range(-0.5f, 0.5f)));
        // The hit point lies within ±0.5 local units of the pivot on X and Z, so the downward
        // impulse also adds torque and tilts the grate a different way each time.
        rb.AddForceAtPosition(Vector3.down * tippingForce, randomHitPoint, ForceMode.Impulse);
    }

    // Падение с постоянным усиленным ускорением свободного падения
    void FixedUpdate()
    {
        // Добавляем только когда решетка уже отцеплена
        if (rb != null && !rb.isKinematic)
        {
            // Runs only after the release, because the grate stays kinematic until the coroutine
            // clears that flag.
            rb.AddForce(Vector3.down * extraGravity, ForceMode.Acceleration);
        }
    }
}
