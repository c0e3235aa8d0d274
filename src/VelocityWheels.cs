using UnityEngine;

/// <summary>
/// Скрипт для кручения колес прокатной тележки пропорционально её скорости.
/// Настройте оси вращения в зависимости от ориентации ваших колес в 3D-модели.
/// </summary>
public class VelocityWheels : MonoBehaviour
{
    [Header("Компоненты")]
    public Rigidbody cartRigidbody;
    public Transform[] wheels;

    [Header("Настройки")]
    public float wheelRadius = 0.5f;
    public Vector3 rotationAxis = Vector3.right; // Локальная ось, вокруг которой крутятся колеса

    private void Update()
    {
        if (cartRigidbody == null) return;

        // Only world Z velocity drives the wheels, so the cart must roll along world Z; sideways
        // or vertical motion leaves them still.
        float speed = cartRigidbody.linearVelocity.z;
        
        // Below 0.01 units per second the wheels stay put. Example: speed 2, a 0.02 s frame and
        // radius 0.5 give 0.08 rad, about 4.6 degrees.
        if (Mathf.Abs(speed) > 0.01f)
        {
            // Вычисляем угол поворота в градусах за кадр
            // Длина окружности = 2 * PI * R
            // Угол = (Пройденное расстояние / Длина окружности) * 360 градусов
            // Упрощенно: Угол = (Скорость * DeltaTime / Длина окружности) * 360
            
            // Знак скорости определяет направление вращения (вперед/назад)
            float rotationAmount = (speed * Time.deltaTime / wheelRadius) * Mathf.Rad2Deg;

            foreach (var wheel in wheels)
            {
                if (wheel != null)
                {
                    // Вращаем колесо локально на расчитанный угол
                    wheel.Rotate(rotationAxis, rotationAmount, Space.Self);
                }
            }
        }
    }
}
