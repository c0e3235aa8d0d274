/*
 * Forwards a magnet entering this box trigger to the lever receiver as a hit in this zone's
 * direction. It then plays the magnet's impact sound and asks the magnet's owner to take it back.
 * Magnets reported busy are ignored.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class LeverTriggerZone : MonoBehaviour
{
    [Header("Настройки зоны")]
    public LeverHitReceiver mainReceiver;
    public int direction = 1;

    [Header("Страховка физики")]
    [Tooltip("Если скорость магнита не считалась (он успел остановиться), бьем с этой силой")]
    public float defaultImpactSpeed = 12f;

    void Start()
    {
        GetComponent<Collider>().isTrigger = true;
    }

    void OnTriggerEnter(Collider other)
    {
        Magnet magnet = other.GetComponent<Magnet>();
        if (magnet == null) magnet = other.GetComponentInParent<Magnet>();

        if (magnet != null && !magnet.IsBusy)
        {
            Rigidbody rb = magnet.GetComponent<Rigidbody>();
            
            float speed = rb != null ?
            rb.linearVelocity.magnitude : 0f;
            // A speed under 1 is treated as missing and replaced by the default, so a nearly
            // stopped magnet still strikes at full force.
            if (speed < 1f) speed = defaultImpactSpeed;

            if (mainReceiver != null)
            {
                Vector3 hitPoint = other.ClosestPoint(transform.position);
                mainReceiver.HitFromTrigger(direction, hitPoint, speed);
            }

            magnet.PlayMetalImpactSound();

            if (magnet.Owner != null)
            {
                magnet.Owner.ForceReturnMagnet(magnet);
            }
        }
    }
}
