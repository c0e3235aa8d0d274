using UnityEngine;
using UnityEngine.Events;

// Вешается на решетку, трубу и рычаг.
public class ImpactTarget : MonoBehaviour
{
    public string magnetTag = "Magnet";
    
    [Header("Для решетки (Авто-физика)")]
    public bool activatePhysics = false; 
    
    [Header("Для трубы и рычага (События)")]
    public UnityEvent OnHit;
    
    private bool isTriggered = false;

    void OnCollisionEnter(Collision collision)
    {
        // Если мы уже сработали, или столкнулись не с тем объектом - выходим
        if (isTriggered || !collision.gameObject.CompareTag(magnetTag)) return;

        // This flag, not the disabled state, keeps the hit one-shot, because Unity still sends
        // collision messages to disabled scripts.
        isTriggered = true; // Срабатываем только один раз

        // Если активируем физику решетки
        if (activatePhysics)
        {
            // Without a Rigidbody the physics part is skipped but OnHit still fires.
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                // Half the relative velocity becomes an impulse: a closing speed of 8 gives 4,
                // regardless of mass.
                rb.isKinematic = false;
                rb.useGravity = true;
                // Добавляем кинетическую энергию магнита в решетку
                rb.AddForce(collision.relativeVelocity * 0.5f, ForceMode.Impulse);
            }
        }

        // Запускаем события для трубы или рычага
        OnHit.Invoke();

        // Деактивируем скрипт, чтобы не спамил
        enabled = false;
    }
}
