/*
 * Subtracts the collision impulse divided by mass from this Rigidbody's velocity whenever it
 * touches an object carrying a Magnet, leaving other collisions untouched.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class MagnetImpactAbsorber : MonoBehaviour
{
    private Rigidbody rb;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    private void OnCollisionEnter(Collision col)
    {
        // Удар от взаимодействия с другим МАГНИТОМ ИЗВНЕ — поглощаем
        if (col.gameObject.GetComponent<Magnet>() != null)
        {
            rb.linearVelocity -= col.impulse / rb.mass;
        }
    }
}
