using UnityEngine;

/// <summary>
/// Needs a Rigidbody on the same object. It stays kinematic until StartFalling, falls under gravity
/// until below stopYLevel, then is eased onto that level.
/// </summary>
public class PhysicsSnapBridge : MonoBehaviour
{
    [Header("Настройки уровня пола")]
    public float stopYLevel = 0f;

    public float snapSpeed = 10f;
    public bool isFallen = false;

    private Rigidbody rb;
    private bool isLanding = false;
    private bool hasLanded = false;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        rb.isKinematic = true;
    }

    public void StartFalling()
    {
        // Repeat calls do nothing once the bridge is falling or has landed.
        if (hasLanded || isFallen) return; 
        isFallen = true;
        rb.isKinematic = false;
        rb.useGravity = true;
        // While falling, only Z rotation and position stay free.
        rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY; 
    }

    void FixedUpdate()
    {
        if (hasLanded) return;

        // 1. ПРЕРЫВАНИЕ ПАДЕНИЯ (Защита от отскоков, когда мост уже близко)
        if (!rb.isKinematic && transform.position.y <= stopYLevel)
        {
            // This runs once the body is already below stopYLevel, so the ease moves it back up to
            // the level.
            isLanding = true;
            rb.isKinematic = true; // Выключаем физику, чтобы больше не прыгал
        }

        // 2. ПЛАВНЫЙ ДОХОД (Lerp)
        if (isLanding)
        {
            // Вычисляем целевую позицию (X и Z те же, Y — пол)
            Vector3 targetPosition = new Vector3(transform.position.x, stopYLevel, transform.position.z);
            
            // Плавно летим к ней
            transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * snapSpeed);

            // 3. ЖЕСТКИЙ КОНЕЦ АНИМАЦИИ
            if (Mathf.Abs(transform.position.y - stopYLevel) < 0.01f)
            {
                // Lerp only shrinks the gap, by 20% per step at snapSpeed 10 and a 0.02 s fixed
                // step, so this cutoff ends it.
                ForceDown();
            }
        }
    }

    /// <summary>
    /// Callable directly. It sets isFallen, so StartFalling does nothing afterwards.
    /// </summary>
    public void ForceDown()
    {
        isFallen = true;     
        hasLanded = true;
        isLanding = false;

        // Гарантируем жесткое положение пола
        Vector3 finalPos = new Vector3(transform.position.x, stopYLevel, transform.position.z);
        transform.position = finalPos;

        if (rb == null) rb = GetComponent<Rigidbody>();
        
        // КРИТИЧНО: Полностью останавливаем растущую скорость!
        rb.isKinematic = true;       // Выключаем любые неконтролируемые силы
        rb.useGravity = false;
        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        
        // Накладываем твердо координаты на физику 
        rb.position = finalPos;

        // Выключаем скрипт дребезжания (BridgeHitZone)
        BridgeHitZone bz = GetComponentInChildren<BridgeHitZone>(true);
        if (bz != null) bz.enabled = false;
        
        // Pushes the new transform to physics now instead of at the next simulation step.
        Physics.SyncTransforms();
    }
}
