/*
 * On its first collision with an object carrying the magnet tag, the grate switches its Rigidbody
 * to dynamic with gravity, knocks itself away from that object with an impulse plus a random spin,
 * and disables the component. The spawn position is recorded in Awake.
 */
using UnityEngine;

public class VentGrate : MonoBehaviour
{
    [Header("Настройки")]
    public string magnetTag = "Magnet";
    public float pushForce = 15f;
    public float tumbleForce = 5f;
    
    public bool isTriggered = false;
    public Vector3 startPosition;

    void Awake()
    {
        startPosition = transform.position;
    }

    void OnCollisionEnter(Collision collision)
    {
        // Unity still sends collision callbacks to disabled components, so this flag is what keeps
        // the knock-off from repeating.
        if (isTriggered || !collision.gameObject.CompareTag(magnetTag)) return;

        isTriggered = true;

        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Включаем физику
            rb.isKinematic = false;
            rb.useGravity = true;

            // Отбиваем решетку в сторону от магнита и немного кувыркаем
            Vector3 forceDirection = (transform.position - collision.transform.position).normalized;
            rb.AddForce(forceDirection * pushForce, ForceMode.Impulse);
            // A random vector inside a unit sphere, so the spin impulse varies in direction and is
            // at most tumbleForce in size.
            rb.AddTorque(Random.insideUnitSphere * tumbleForce, ForceMode.Impulse);
        }

        // Скрипт больше не нужен
        this.enabled = false; 
    }
}
