/*
 * Shakes the object's local position by a random offset whose radius fades linearly to zero over
 * the requested duration. While no shake is running, Update pins the local position back to the
 * value read in Awake on every frame.
 */
using UnityEngine;

public class CameraShaker : MonoBehaviour
{
    /// <summary>
    /// Awake assigns this, so the last instance to wake up is the one referenced here.
    /// </summary>
    public static CameraShaker Instance;
    
    private Vector3 originalPos;
    private float shakeTimer = 0f;
    private float startDuration = 0f;
    private float shakeAmount = 0f;

    private void Awake()
    {
        Instance = this;
        originalPos = transform.localPosition;
    }

    /// <summary>
    /// A new call replaces any shake already running instead of adding to it.
    /// </summary>
    public void Shake(float duration, float amount)
    {
        shakeTimer = duration;
        startDuration = duration;
        shakeAmount = amount;
    }

    private void Update()
    {
        if (shakeTimer > 0)
        {
            shakeTimer -= Time.deltaTime;
            
            // Чем меньше времени осталось, тем затухает сильнее (плавный эффект)
            float progress = shakeTimer / startDuration;
            // For example, with duration 0.5 and amount 0.2, when 0.25 s are left progress is 0.5
            // and the radius is 0.1.
            float currentShakeAmount = shakeAmount * progress;

            // Тряска вектора
            transform.localPosition = originalPos + (Random.insideUnitSphere * currentShakeAmount);
        }
        else
        {
            // Возврат камеры в исходную позицию
            shakeTimer = 0f;
            transform.localPosition = originalPos;
        }
    }
}
