/*
 * Holds at most one Magnet at a time. When a magnet's collider enters this trigger, the slot stops
 * its rigidbody and animates it onto snapPoint. It lets go of the reference when that same
 * magnet's collider leaves, or when ClearSlot is called.
 */
using UnityEngine;
using DG.Tweening;

public class MagnetSlot : MonoBehaviour
{
    [Header("Ссылки")]
    public Transform snapPoint;

    [Header("Эффекты")]
    public AudioSource slotAudio;
    public AudioClip snapSound;

    public Magnet InsertedMagnet { get; private set; }
    public bool IsFilled => InsertedMagnet != null;

    private void OnTriggerEnter(Collider other)
    {
        // An occupied slot ignores every other arrival until it is emptied.
        if (IsFilled) return;

        Magnet incoming = other.GetComponentInParent<Magnet>();
        if (incoming != null)
        {
            InsertedMagnet = incoming;

            // Zeroing velocity and making the body kinematic keeps physics from fighting the
            // 0.2-second DOTween move and rotation.
            incoming.RigidBody.linearVelocity = Vector3.zero;
            incoming.RigidBody.angularVelocity = Vector3.zero;
            incoming.RigidBody.isKinematic = true;

            incoming.transform.DOMove(snapPoint.position, 0.2f).SetEase(Ease.OutBack);
            incoming.transform.DORotateQuaternion(snapPoint.rotation, 0.2f);

            if (slotAudio && snapSound) slotAudio.PlayOneShot(snapSound);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        Magnet outgoing = other.GetComponentInParent<Magnet>();
        // The identity check means a different magnet passing through cannot empty the slot.
        if (outgoing != null && outgoing == InsertedMagnet)
        {
            InsertedMagnet = null;
        }
    }

    public void ClearSlot()
    {
        InsertedMagnet = null;
    }
}
