using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

[RequireComponent(typeof(Rigidbody))]
public class PhysicalPiston : MonoBehaviour
{
    [Header("Настройки веса")]
    [Tooltip("Масса самого поршня (крути в инспекторе)")]
    public float pistonMass = 200f; 

    [Tooltip("Сколько КИЛОГРАММ мусора нужно, чтобы продавить поршень")]
    public float targetMass = 15f;

    [Tooltip("На сколько метров вниз он просядет при этом весе? (Пример: 2)")]
    public float activationDistance = 2f; 

    [Header("Настройки открытия")]
    public Vector3 openPositionOffset = new Vector3(0, -10f, 0); 
    public float openAnimationDuration = 1.5f;

    [Header("Эффекты")]
    public AudioSource sfxSource;
    public AudioClip pistonMoveSound;

    [Header("События")]
    public UnityEvent onPistonLowered;

    private Rigidbody rb;
    private Vector3 startWorldPos;
    private Vector3 startLocalPos;
    
    // Переменные для пружины
    private float springStiffness;
    private float damper;

    private bool isOpened = false;
    private float holdTimer = 0f;

    /// <summary>
    /// Stiffness below is chosen so the spring force at activationDistance equals the weight of
    /// targetMass. For example, 15 kg × 9.81 / 2 m gives 73.6 N/m, which is 147 N at a 2 m sink.
    /// </summary>
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        startWorldPos = transform.position;
        startLocalPos = transform.localPosition;

        // Отключаем стандартную гравитацию (мы создадим свою точную физику)
        rb.isKinematic = false;
        // With gravity off, the piston's own mass never sinks it. Only load pressing on it moves
        // it down.
        rb.useGravity = false; 
        // Mass feeds the damper: 1.5·√(m·k) is 0.75 of critical damping, so it settles with slight
        // overshoot. With 200 kg and 73.6 N/m it is about 182.
        rb.mass = pistonMass;
        rb.constraints = RigidbodyConstraints.FreezeRotation | 
                         RigidbodyConstraints.FreezePositionX | 
                         RigidbodyConstraints.FreezePositionZ;

        // --- МАТЕМАТИКА ГРАВИТАЦИИ ---
        // По 2-му закону Ньютона: Сила = Масса * Ускорение
        // Наш "вес" = targetMass * |g| (сила притяжения).
        // Нам нужно, чтобы при смещении на activationDistance (например, 2м) пружина выдала ровно такую силу.
        // Жесткость (Stiffness) = Вес / Дистанция
        springStiffness = (targetMass * Mathf.Abs(Physics.gravity.y)) / activationDistance;

        // Делаем демпфер (damper), чтобы поршень не разгонялся до бесконечности, а плавно останавливался.
        // 1.5f - это мягкость остановки.
        damper = 1.5f * Mathf.Sqrt(rb.mass * springStiffness);
    }

    // Используем FixedUpdate для идеальной точности физики в любом кадре игры
    void FixedUpdate()
    {
        // Once opened, the tween owns the transform, so spring forces must stop.
        if (isOpened) return;

        // 1. ЛОГИКА ПРУЖИНЫ ГРАВИТАЦИИ
        // Считаем, насколько сильно поршень ушел в глубину (сместился)
        Vector3 displacement = startWorldPos - transform.position;
        
        // Возвращающая сила пружины
        Vector3 springForce = displacement * springStiffness; 
        
        // Сила торможения (чтобы поршень не колебался)
        Vector3 dampingForce = -rb.linearVelocity * damper;

        // Суммируем силы и толкаем поршень в реальном времени!
        rb.AddForce(springForce + dampingForce);

        // 2. ЛОГИКА ЗАПУСКА МЕХАНИЗМА
        // Проверяем, достиг ли поршень нужного провала (в метрах)
        if (startWorldPos.y - transform.position.y >= activationDistance)
        {
            // It must stay at or below activationDistance for 0.5 s of consecutive physics steps.
            // Any step above resets the timer in the else branch.
            holdTimer += Time.fixedDeltaTime;
            
            // Даем половину секунды на стабилизацию
            if (holdTimer >= 0.5f) 
            {
                OpenPiston();
            }
        }
        else
        {
            holdTimer = 0f; // Сбрасываем, если поршень еще в процессе или подлетел обратно
        }
    }

    // ОТКРЫТИЕ
    void OpenPiston()
    {
        // Set first so FixedUpdate stops and OpenPiston runs only once.
        isOpened = true;
        rb.isKinematic = true; // СТОП ФИЗИКА. Теперь управляет только код!

        if (sfxSource && pistonMoveSound) 
        {
            sfxSource.PlayOneShot(pistonMoveSound);
        }

        // Плавно уходим в открытую позицию
        transform.DOKill(false);
        // The target is relative to the start position, not where the piston has sunk to.
        transform.DOLocalMove(startLocalPos + openPositionOffset, openAnimationDuration)
            .SetEase(Ease.InOutQuad);

        // Fires when the move begins, not when it ends.
        onPistonLowered.Invoke();
    }
}
