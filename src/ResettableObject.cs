/*
 * Records a world pose with SaveState and restores it with ResetState, also zeroing the
 * Rigidbody's velocities. SaveState must run first, or the restore uses the fields' default
 * values.
 */
using UnityEngine;

public class ResettableObject : MonoBehaviour
{
    private Vector3 savedPosition;
    private Quaternion savedRotation;
    private Rigidbody rb;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    public void SaveState()
    {
        savedPosition = transform.position;
        savedRotation = transform.rotation;
    }

    public void ResetState()
    {
        transform.position = savedPosition;
        transform.rotation = savedRotation;
        
        if (rb != null)
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
    }
}
