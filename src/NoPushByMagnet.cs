/*
 * Switches this Rigidbody to kinematic when a collision with any Rigidbody begins and back to
 * dynamic when a collision with one ends.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class NoPushByMagnet : MonoBehaviour
{
    private Rigidbody rb;

    void Awake() => rb = GetComponent<Rigidbody>();

    void OnCollisionEnter(Collision collision)
    {
        // если столкнулся с Rigidbody — он не получит импульс
        if (collision.rigidbody != null)
            rb.isKinematic = true;
    }

    void OnCollisionExit(Collision collision)
    {
        if (collision.rigidbody != null)
            rb.isKinematic = false;
    }
}
