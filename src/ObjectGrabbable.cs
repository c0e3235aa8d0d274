/*
 * Pulls a rigidbody toward a grab point. Grab stores the point and turns gravity off, FixedUpdate
 * eases the body toward the point on each physics step, and Drop clears the point and turns
 * gravity back on.
 */
using UnityEngine;

public class ObjectGrabbable : MonoBehaviour
{
    private Rigidbody objectRigidbody;
    private Transform objectGrabPointTransform;

    private void Awake()
    {
        objectRigidbody = GetComponent<Rigidbody>();
    }

    public void Grab(Transform objectGrabPointTransform)
    {
        this.objectGrabPointTransform = objectGrabPointTransform;
        objectRigidbody.useGravity = false;
    }

    public void Drop()
    {
        objectGrabPointTransform = null;
        objectRigidbody.useGravity = true;
    }

    private void FixedUpdate()
    {
        if (objectGrabPointTransform != null)
        {
            // Each step closes 10 × deltaTime of the remaining gap; with 0.02 s steps that is a
            // fifth of it.
            float lerpSpeed = 10f;
            Vector3 newPosition = Vector3.Lerp(transform.position, objectGrabPointTransform.position, Time.deltaTime * lerpSpeed);

            objectRigidbody.MovePosition(newPosition);
        }
    }
}
