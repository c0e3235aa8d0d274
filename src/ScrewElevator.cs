using UnityEngine;

/// <summary>
/// A continuous screw. Spin speed in degrees per second drives both the yaw and the height.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class ScrewElevator : MonoBehaviour
{
    [Header("Настройки Механики")]
    [Tooltip("Скорость вращения, которая добавляется от одного попадания магнитом")]
    public float spinImpact = 300f;
    
    [Tooltip("Как быстро платформа тормозит сама по себе (Инерция)")]
    public float friction = 2f;
    
    [Tooltip("На сколько метров поднимается лифт за 1 градус поворота (Шаг резьбы)")]
    public float liftPerDegree = 0.015f;
    
    [Header("Лимиты Высоты (Относительно старта)")]
    public float minLiftHeight =
    0f;
    public float maxLiftHeight = 15f;

    private Rigidbody rb;
    private float currentSpinSpeed = 0f;
    private float startY;
    private float currentY;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        rb.isKinematic = true; // Платформа Kinematic, движение задаём вручную
        
        // Запоминаем стартовую высоту как 0 точку для лимитов
        startY = rb.position.y;
        // Both height limits are offsets from this starting height.
        currentY = startY;
    }

    /// <summary>
    /// Добавляет вращение от удара по рычагу.
    /// directionMultiplier: 1 для удара сверху (крутит вправо), -1 для удара снизу (крутит влево).
    /// </summary>
    public void HitLever(float directionMultiplier = 1f)
    {
        // Добавляем энергию вращения
        currentSpinSpeed += spinImpact * directionMultiplier;
    }

    /// <summary>
    /// Example per step, with 0.02 s: 300 deg/s turns 6 degrees and lifts 0.09 m. The speed then
    /// decays by 4%, to 288. Spin below 0.1 is skipped entirely.
    /// </summary>
    void FixedUpdate()
    {
        // Если платформа почти не крутится, нагрузку на физику не считаем
        if (Mathf.Abs(currentSpinSpeed) < 0.1f) return;

        // 1. Считаем на сколько градусов провернулась платформа в этом кадре
        float rotationStep = currentSpinSpeed * Time.fixedDeltaTime;
        
        // 2. Считаем физическое смещение вверх/вниз по формуле резьбы
        float targetYStep = rotationStep * liftPerDegree;
        
        // 3. Сдвигаем текущую высоту
        currentY += targetYStep;

        // 4. ПРОВЕРКА ЛИМИТОВ И МЯГКИЙ СТОП
        bool hitLimit = false;
        
        // At a limit the height is clamped and the spin zeroed, but this step's rotation is still
        // applied.
        if (currentY > startY + maxLiftHeight)
        {
            currentY = startY + maxLiftHeight;
            hitLimit = true;
        }
        else if (currentY < startY + minLiftHeight)
        {
            currentY = startY + minLiftHeight;
            hitLimit = true;
        }

        // Если уперлись в верхний или нижний лимит — обнуляем скорость моментально
        if (hitLimit)
        {
            currentSpinSpeed = 0f;
        }

        // 5. Формируем новое расположение для плавного движения через MovePosition
        Vector3 targetPos = rb.position;
        // Only Y is driven. X and Z come from the body's current position.
        targetPos.y = currentY;

        // Вращаем платформу на посчитанный градус
        Quaternion deltaRotation = Quaternion.Euler(0f, rotationStep, 0f);
        
        rb.MovePosition(targetPos);
        rb.MoveRotation(rb.rotation * deltaRotation);

        // 6. Плавно гасим скорость вращения со временем (инерция торможения)
        currentSpinSpeed = Mathf.Lerp(currentSpinSpeed, 0f, Time.fixedDeltaTime * friction);
    }
}
