/*
 * Shakes this object's local pose around the pose recorded at Start until a body tagged with
 * magnetTag collides with it. On such a hit it plays the impact sound on a Magnet component found
 * on the hitting object or one of its parents. If a bridge script is assigned, it also freezes the
 * pose, calls StartFalling on that bridge and disables itself. PhysicsSnapBridge.ForceDown also
 * disables this component once the bridge lands.
 */
using UnityEngine;

public class BridgeHitZone : MonoBehaviour
{
    public string magnetTag = "Magnet";

    public PhysicsSnapBridge bridgeMainScript;
    
    [Header("Настройки дребезжания (Rattle)")]
    public float shakeIntensity = 0.01f;  // Сила дребезжания
    public float shakeSpeed = 20f;        // Скорость дребезжания
    public bool enableRattle = true;      // Включить/Выключить дребезжание

    /// <summary>
    /// The rattle adds its offsets to this resting pose, not to the current one, so the motion
    /// cannot drift away over time.
    /// </summary>
    private Vector3 initialLocalPos;
    private Quaternion initialLocalRot;
    private bool isTriggered = false;

    void Start()
    {
        initialLocalPos = transform.localPosition;
        initialLocalRot = transform.localRotation;
    }

    void Update()
    {
        if (!isTriggered && enableRattle)
        {
            DoRattle();
        }
    }

    private void DoRattle()
    {
        // Генерируем псевдо-случайное дребезжание по осям от Sin/Cos
        float noiseX = Mathf.Sin(Time.time * shakeSpeed) * shakeIntensity;
        // Each axis uses a different frequency multiplier (1.2 and 0.8) so the axes stay out of
        // phase. The rotation amplitude is 50 times the intensity in degrees, so an intensity of
        // 0.01 gives ±0.01 units of movement and ±0.5 degrees of tilt.
        float noiseY = Mathf.Cos(Time.time * shakeSpeed * 1.2f) * shakeIntensity;
        float noiseRotZ = Mathf.Sin(Time.time * shakeSpeed * 0.8f) * (shakeIntensity * 50f);

        transform.localPosition = initialLocalPos + new Vector3(noiseX, noiseY, 0);
        transform.localRotation = initialLocalRot * Quaternion.Euler(0, 0, noiseRotZ);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!isTriggered && collision.gameObject.CompareTag(magnetTag))
        {
            // ИГРАЕМ ЗВУК: Ищем скрипт Magnet на объекте или его родителях
            Magnet magnetScript = collision.gameObject.GetComponent<Magnet>();
            if (magnetScript == null) magnetScript = collision.gameObject.GetComponentInParent<Magnet>();

            if (magnetScript != null)
            {
                magnetScript.PlayMetalImpactSound();
            }

            // With no bridge assigned, every magnet hit plays the sound, isTriggered stays false
            // and the rattle keeps running.
            if (bridgeMainScript != null)
            {
                // This is set before the pose is restored, so Update stops calling DoRattle from
                // the next frame on.
                isTriggered = true;

                // Восстанавливаем строгую (без вибраций) позицию
                transform.localPosition = initialLocalPos;
                transform.localRotation = initialLocalRot;

                Debug.Log("<color=red>HIT BRIDGE: " + bridgeMainScript.gameObject.name + ", id = " + bridgeMainScript.GetInstanceID() + "</color>");
                bridgeMainScript.StartFalling();

                // Выключаем общий скрипт для подстраховки
                enabled = false;
            }
        }
    }
}
