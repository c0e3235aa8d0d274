/*
 * Spins a visual cylinder forever with DOTween and reacts to collisions on its own Rigidbody. A
 * player is killed; magnets, static and Concrete-tagged objects are ignored; any other
 * non-kinematic physics body is destroyed with sound and dust at the contact point.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

[RequireComponent(typeof(Rigidbody))]
public class GiantCrusher : MonoBehaviour
{
    [Tooltip("Время одного полного оборота (меньше = быстрее)")]
    public float rotationDuration = 0.5f;
    
    [Tooltip("Ось вращения (например, 360 по X или Z)")]
    public Vector3 rotationAxis = new Vector3(360, 0, 0);
    [Header("Вращение")]
    [Tooltip("Визуальная модель цилиндра с шипами")]
    public Transform rotatingCylinder;

    [Header("Эффекты уничтожения")]
    [Tooltip("Партикл пыли/стружки (не делай его дочерним к вращающемуся цилиндру!)")]
    public ParticleSystem dustExplosionVFX;
    
    public AudioSource sfxSource;
    public AudioClip crushSound;
    public AudioClip playerDeathSound;

    [Range(0f, 1f)] public float volume = 1f;

    [Header("События")]
    [Tooltip("Вызови здесь смерть игрока")]
    public UnityEvent onPlayerKilled;

    private Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // Freezes rotation and X/Z movement so the crusher body can only move along Y.
        rb.constraints = RigidbodyConstraints.FreezeRotation | 
                         RigidbodyConstraints.FreezePositionX | 
                         RigidbodyConstraints.FreezePositionZ;

        // Анимируем цилиндр бесконечно, используя значение duration
        if (rotatingCylinder != null)
        {
            // SetRelative adds rotationAxis to the current local rotation, and Incremental looping
            // keeps adding it, so (360,0,0) with 0.5 turns the cylinder one full X revolution
            // every half second.
            rotatingCylinder.DOLocalRotate(rotationAxis, rotationDuration, RotateMode.FastBeyond360)
                .SetRelative()
                .SetEase(Ease.Linear)
                .SetLoops(-1, LoopType.Incremental);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // The player check also tests the hierarchy root, so hitting a child collider of a
        // Player-tagged rig counts; that branch returns before any crush checks.
        GameObject hitObj = collision.gameObject;

        // 1. Проверка на игрока
        if (hitObj.CompareTag("Player") || hitObj.transform.root.CompareTag("Player"))
        {
            if (sfxSource && playerDeathSound)
            {
                sfxSource.PlayOneShot(playerDeathSound, volume);
            }
            
            // Подключение к скрипту смерти (при наличии)
            PlayerDeathHandler customDeath = hitObj.GetComponentInParent<PlayerDeathHandler>();
            // A PlayerDeathHandler on the hit object or its parents takes priority; onPlayerKilled
            // fires only when none is found.
            if (customDeath != null)
            {
                customDeath.Die("Вызвано из другого скрипта (без указания причины)");
            }
            else
            {
                onPlayerKilled.Invoke();
            }
            return;
        }

        // 2. Игнор магнитов
        if (hitObj.CompareTag("Magnet") || hitObj.GetComponentInParent<Magnet>() != null)
        {
            return;
        }

        // 3. Проверка статичности и бетона
        if (hitObj.isStatic || hitObj.CompareTag("Concrete"))
        {
            return;
        }

        // 4. Физический мусор
        Rigidbody rbOther = hitObj.GetComponentInParent<Rigidbody>();
        
        // The Rigidbody is looked up in parents, so the whole body owning the hit collider is
        // destroyed, and the first contact point places the dust.
        if (rbOther != null && !rbOther.isKinematic)
        {
            CrushObject(rbOther.gameObject, collision.contacts[0].point);
        }
    }

    void CrushObject(GameObject objToDestroy, Vector3 contactPoint)
    {
        if (sfxSource && crushSound)
        {
            sfxSource.PlayOneShot(crushSound, volume);
        }

        // Выбрасываем частицы ровно в точку соприкосновения
        if (dustExplosionVFX != null)
        {
            // Moving the single particle system to each contact before playing lets one emitter
            // serve every crush.
            dustExplosionVFX.transform.position = contactPoint;
            dustExplosionVFX.Play();
        }

        // Удаляем объект со сцены
        Destroy(objToDestroy);
    }
}
