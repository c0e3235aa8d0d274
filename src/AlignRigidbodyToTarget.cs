using UnityEngine;

// Simple example of how to get a physical object to match the rotation of any given target.
public class AlignRigidbodyToTarget : MonoBehaviour
{
    public Transform target;

    Transform tr;
    Rigidbody r;

    void Start()
    {
        tr = transform;
        r = GetComponent<Rigidbody>();

        if (target == null)
        {
            Debug.LogWarning("No target has been assigned.", this);
            enabled = false; return;
        }

    }

    void FixedUpdate()
    {
        // First reproduce the desired rotation by Rigidbody.MoveRotation().
        Vector3 fwd = tr.forward;
        // The up side should point away from the target, so this runs from the target toward the
        // body.
        Vector3 grav = (tr.position - target.position).normalized;
        // Turning forward by the same rotation that maps up onto grav keeps the heading, now
        // perpendicular to grav.
        Vector3 projRot = Quaternion.FromToRotation(tr.up, grav) * fwd;
        Quaternion desiredRotation = Quaternion.LookRotation(projRot, grav);
        r.MoveRotation(desiredRotation);
    }

}
