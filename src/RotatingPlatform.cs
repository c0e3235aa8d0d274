using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class RotatingPlatform : MonoBehaviour
{
    [Header("Настройки Механики")]
    [Tooltip("Скорость вращения от одного попадания магнита")]
    public float spinImpact = 300f;

    [Tooltip("Торможение (Инерция)")]
    public float friction = 2f;

    [Header("Настройка Оси")]
    [Tooltip("Ось вращения. Если крутится не так, попробуй (1,0,0) или (0,0,1)")]
    public Vector3 rotationAxis = Vector3.up;

    // Теперь Rigidbody существует в памяти, но мы делаем его Kinematic
    private Rigidbody rb;
    private float currentSpinSpeed = 0f;

    void Start()
    {
        // 1. Берем Rigidbody (он уже должен быть добавлен, но на всякий случай проверим)
        rb = GetComponent<Rigidbody>();

        // 2. ГЛАВНОЕ ИЗМЕНЕНИЕ:
        // Ставим галочку Kinematic програмно. 
        // Теперь физика (гравитация) на него не действует, и он не улетит от удара.
        rb.isKinematic = true;
    }

    public void HitWall(float directionMultiplier, float impactSpeed)
    {
        // Нормализация силы
        float normalizedImpact = Mathf.Clamp(impactSpeed / 12f, 0.5f, 1.5f);

        currentSpinSpeed += spinImpact * directionMultiplier * normalizedImpact;
    }

    /// <summary>
    /// Post-multiplying applies the rotation about the platform's local axis. Friction removes
    /// fixedDeltaTime × friction of the speed each step, which is 4% at 0.02 s and 2. The early
    /// return below stops the platform once the speed is under 0.1 deg/s.
    /// </summary>
    void FixedUpdate()
    {
        if (Mathf.Abs(currentSpinSpeed) < 0.1f) return;

        // Вычисляем поворот
        Quaternion deltaRotation = Quaternion.AngleAxis(currentSpinSpeed * Time.fixedDeltaTime, rotationAxis);

        // 3. ВАЖНО:
        // Так как у нас стоит isKinematic = true, 
        // нам нужно крутить через MovePosition / MoveRotation (для физики)
        // ИЛИ Transform (но тогда столкновения могут быть слегка "туговаты").
        
        // Лучший способ для Rigidbody Kinematic:
        rb.MoveRotation(rb.rotation * deltaRotation);

        // Применяем трение
        currentSpinSpeed = Mathf.Lerp(currentSpinSpeed, 0, Time.fixedDeltaTime * friction);
    }
}
