// Replacement for the CMF movement asset's AdvancedWalkerController: working, written from its callers in src/.
using UnityEngine;

namespace CMF
{
    // Walks the Rigidbody from its CharacterInput, relative to cameraTransform, and keeps a momentum
    // (jumps, gravity, pushes) on top of the walk.
    [RequireComponent(typeof(Rigidbody))]
    [RequireComponent(typeof(Mover))]
    public class AdvancedWalkerController : MonoBehaviour
    {
        public Transform cameraTransform;
        public float movementSpeed = 7f;
        public float sprintSpeed = 10f;
        public float jumpSpeed = 10f;
        public float gravity = 30f;

        [SerializeField] private float airFriction = 0.5f;
        [SerializeField] private float groundFriction = 100f;

        private Rigidbody rb;
        private Mover mover;
        private CharacterInput characterInput;
        private Vector3 momentum;
        private Vector3 velocity;
        private bool grounded;
        private bool jumpLatched;
        private bool jumpLocked;

        void Awake()
        {
            rb = GetComponent<Rigidbody>();
            mover = GetComponent<Mover>();
            characterInput = GetComponent<CharacterInput>();
        }

        void Update()
        {
            // A press may fall in a frame without a fixed step, so it is kept for the next one.
            if (IsJumpKeyPressed())
            {
                jumpLatched = true;
            }
            else
            {
                jumpLocked = false;
            }
        }

        void FixedUpdate()
        {
            float dt = Time.deltaTime;
            bool jumpHeld = IsJumpKeyPressed();
            if (!jumpHeld)
            {
                jumpLocked = false;
            }
            bool jumpPressed = jumpHeld || jumpLatched;
            jumpLatched = false;

            mover.SetExtendSensorRange(grounded);
            mover.CheckForGround(Mathf.Max(0f, -momentum.y) * dt);
            grounded = mover.IsGrounded() && momentum.y <= 0f;

            if (grounded)
            {
                momentum.y = 0f;
                if (jumpPressed && !jumpLocked)
                {
                    momentum.y = jumpSpeed;
                    grounded = false;
                    jumpLocked = true;
                }
            }
            else
            {
                momentum.y -= gravity * dt;
            }

            Vector3 horizontal = new Vector3(momentum.x, 0f, momentum.z);
            horizontal = Vector3.MoveTowards(horizontal, Vector3.zero, (grounded ? groundFriction : airFriction) * dt);
            momentum = new Vector3(horizontal.x, momentum.y, horizontal.z);

            velocity = CalculateMovementVelocity() + momentum;

            if (rb.isKinematic)
            {
                return;
            }
            Vector3 bodyVelocity = velocity;
            if (grounded)
            {
                // Puts the collider's bottom on the ground by the end of this step.
                bodyVelocity.y = (mover.GetGroundPoint().y - mover.GetBottom()) / dt;
            }
            rb.linearVelocity = bodyVelocity;
        }

        private bool IsJumpKeyPressed()
        {
            return characterInput != null && characterInput.IsJumpKeyPressed();
        }

        private Vector3 CalculateMovementVelocity()
        {
            if (characterInput == null)
            {
                return Vector3.zero;
            }
            Transform reference = cameraTransform != null ? cameraTransform : transform;
            Vector3 forward = Vector3.ProjectOnPlane(reference.forward, Vector3.up);
            if (forward.sqrMagnitude < 1e-6f)
            {
                forward = Vector3.ProjectOnPlane(reference.up, Vector3.up);
            }
            forward = forward.normalized;
            Vector3 right = Vector3.Cross(Vector3.up, forward);

            Vector3 direction = right * characterInput.GetHorizontalMovementInput() + forward * characterInput.GetVerticalMovementInput();
            if (direction.sqrMagnitude > 1f)
            {
                direction = direction.normalized;
            }
            return direction * movementSpeed;
        }

        // Walk plus momentum, as last set on the body (without the ground snap).
        public Vector3 GetVelocity()
        {
            return velocity;
        }

        public bool IsGrounded()
        {
            return grounded;
        }

        public Vector3 GetMomentum()
        {
            return momentum;
        }

        public void SetMomentum(Vector3 newMomentum)
        {
            momentum = newMomentum;
        }

        public void AddMomentum(Vector3 addedMomentum)
        {
            momentum += addedMomentum;
        }

        // Called after a teleport or respawn; the walker keeps no fall height, so nothing to reset.
        public void ResetFallHeight() { }
    }
}
