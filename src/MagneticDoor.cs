using UnityEngine;

/// <summary>
/// Moves only on Y and is clamped between start + minYOffset and start + maxYOffset. Both limits
/// are measured from the world position at Start.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class MagneticDoor : MonoBehaviour
{
    [Tooltip("На сколько метров дверь может подняться (высота проема)")]
    public float maxYOffset = 3.5f; 
    [Header("Настройки рельсов")]
    [Tooltip("На сколько метров дверь может опуститься от стартовой точки (обычно 0)")]
    public float minYOffset = 0f; 

    [Header("Опционально: Звуки")]
    public AudioSource doorAudio;
    public AudioClip slamSound; // Гулкий удар при падении

    private Rigidbody rb;
    private Vector3 startPosition;
    /// <summary>
    /// Starts true, so a door resting at its start does not slam on the first frame.
    /// </summary>
    private bool wasAtBottom = true;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        startPosition = transform.position;
        
        // Замораживаем всё, кроме оси Y (чтобы дверь не улетела назад, вперед или вбок)
        rb.constraints = RigidbodyConstraints.FreezeRotation | 
                         RigidbodyConstraints.FreezePositionX | 
                         RigidbodyConstraints.FreezePositionZ;
    }

    void FixedUpdate()
    {
        Vector3 currentPos = transform.position;

        // 1. ОГРАНИЧЕНИЕ ВЕРХА (Kinematic-style жесткий упор)
        if (currentPos.y > startPosition.y + maxYOffset)
        {
            currentPos.y = startPosition.y + maxYOffset;
            // Zeroing only upward velocity keeps it from pushing past the top again, while a fall
            // can still begin.
            rb.position = currentPos; // Жестко ставим на границу, чтобы она не "пробила" стену
            
            // Гасим скорость вверх, чтобы дверь просто уперлась в стену, а не тряслась
            if (rb.linearVelocity.y > 0)
            {
                rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0, rb.linearVelocity.z);
            }
        }
        // 2. ОГРАНИЧЕНИЕ НИЗА
        else if (currentPos.y < startPosition.y + minYOffset)
        {
            currentPos.y = startPosition.y + minYOffset;
            rb.position = currentPos;

            if (rb.linearVelocity.y < 0)
            {
                // Дверь уперлась в пол - останавливаем свободное падение
                if (!wasAtBottom && rb.linearVelocity.y < -1f && doorAudio != null && slamSound != null)
                {
                    // Sounds only when arriving from above the floor faster than 1 m/s. Slow
                    // landings and a door already resting stay silent.
                    doorAudio.PlayOneShot(slamSound);
                }

                rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0, rb.linearVelocity.z);
                wasAtBottom = true;
            }
        }
        else
        {
            // Any step strictly between the limits re-arms the slam sound.
            wasAtBottom = false;
        }
    }
}
