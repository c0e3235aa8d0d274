// Replacement for the CMF movement asset's Mover: working, written from its callers in src/.
using UnityEngine;

namespace CMF
{
    // Ground sensor for the walker: a ray down from step height above the collider's bottom.
    [RequireComponent(typeof(Rigidbody))]
    public class Mover : MonoBehaviour
    {
        [SerializeField] private float stepHeight = 0.3f;
        [SerializeField] private float sensorRange = 0.1f;

        private Rigidbody rb;
        private Collider body;
        private bool extendSensorRange;
        private bool grounded;
        private Vector3 groundPoint;

        void Awake()
        {
            rb = GetComponent<Rigidbody>();
            foreach (Collider c in GetComponents<Collider>())
            {
                if (!c.isTrigger)
                {
                    body = c;
                    break;
                }
            }
            // The walker drives the body alone: no engine gravity, no tipping over.
            rb.useGravity = false;
            rb.freezeRotation = true;
        }

        // Extended, the sensor reaches one step height further down, to follow steps and slopes.
        public void SetExtendSensorRange(bool isExtended)
        {
            extendSensorRange = isExtended;
        }

        public bool IsGrounded()
        {
            return grounded;
        }

        internal Vector3 GetGroundPoint()
        {
            return groundPoint;
        }

        // The world height of the collider's bottom (the feet without a collider).
        internal float GetBottom()
        {
            return body != null ? body.bounds.min.y : transform.position.y;
        }

        // Casts the sensor; extraRange adds the distance the body is about to fall this step.
        internal void CheckForGround(float extraRange)
        {
            float bottom = GetBottom();
            float lift = stepHeight;
            if (body != null)
            {
                lift = Mathf.Min(stepHeight, body.bounds.center.y - bottom);
            }
            Vector3 origin = new Vector3(transform.position.x, bottom + lift, transform.position.z);
            if (body != null)
            {
                Vector3 c = body.bounds.center;
                origin = new Vector3(c.x, bottom + lift, c.z);
            }
            float length = lift + sensorRange + (extendSensorRange ? stepHeight : 0f) + extraRange;

            grounded = false;
            foreach (RaycastHit hit in Physics.RaycastAll(new Ray(origin, Vector3.down), length, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                // Own colliders are not ground, nor one the ray starts inside.
                if (hit.collider.transform.IsChildOf(transform) || hit.distance <= 1e-5f)
                {
                    continue;
                }
                if (!grounded || hit.point.y > groundPoint.y)
                {
                    groundPoint = hit.point;
                    grounded = true;
                }
            }
        }
    }
}
