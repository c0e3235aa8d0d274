/*
 * Same switch keyed on the Player tag: kinematic when a Player-tagged object starts touching,
 * dynamic again when it leaves.
 */
using UnityEngine;

public class NoPushByPlayer : MonoBehaviour
{
    private Rigidbody rb;

    void Start() => rb = GetComponent<Rigidbody>();

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Player"))
            rb.isKinematic = true;
    }

    void OnCollisionExit(Collision collision)
    {
        if (collision.gameObject.CompareTag("Player"))
            rb.isKinematic = false;
    }
}
