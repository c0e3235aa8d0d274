using System.Collections;
using UnityEngine;

namespace CMF
{
    /// <summary>
    /// Dual-mode ledge grab inspired by Mark of the Ninja:
    ///
    ///  AUTOMATIC (proximity snap):
    ///    Whenever the player is airborne and moving toward a wall, the nearest ledge is detected
    ///    and the character moves directly to the hang position. No button press needed.
    ///
    ///  ASSISTED CLIMB (jump while hanging):
    ///    While in a hang, pressing jump pulls the character up in a rising arc
    ///    (Mark of the Ninja style) toward the ledge top, then hands full control
    ///    back to CMF so movement resumes immediately.
    ///
    /// Additional controls while hanging:
    ///    Reaching the top of the ledge -> auto-climb up to the ledge
    ///    Pull back (S/↓/-Vertical) or LeftShift -> release, drop off the ledge
    ///    Hanging longer than maxHangTime -> releases automatically
    /// </summary>
    [RequireComponent(typeof(AdvancedWalkerController))]
    [RequireComponent(typeof(Mover))]
    public class LedgeGrabSystem : MonoBehaviour
    {
        [Header("Detection")]
        public float wallCheckDistance = 1.0f;
        public float upperCheckOffset = 1.5f;
        public LayerMask grabLayers = ~0;
        public float grabWindowBelow = 0.5f;
        public float grabWindowAbove = 0.1f;

        [Header("Hang")]
        public float snapSpeed = 12.0f;
        public float maxHangTime = 2.5f;

        [Header("Climb Up")]
        public float climbDuration = 0.35f;
        public float climbForwardStep = 0.4f;

        [Header("State")]
        [SerializeField] private bool _isHanging = false;
        [SerializeField] private bool _isClimbing = false;

        private AdvancedWalkerController controller;
        private Mover mover;
        private CapsuleCollider capsule;
        private CharacterInput characterInput;
        private PlayerMagnetController magnetController;

        private Vector3 hangTargetPosition;
        private float ledgeTopY;
        private Vector3 wallNormal;
        private float hangStartTime;
        private bool jumpPressedThisFrame;

        // Cooldown to prevent immediate re-grab after releasing a ledge
        private float grabCooldownEnd = 0f;
        private const float GRAB_COOLDOWN = 0.5f;

        // ─── Lifecycle ───────────────────────────────────────────────────────

        void Awake()
        {
            controller     = GetComponent<AdvancedWalkerController>();
            mover          = GetComponent<Mover>();
            capsule        = GetComponent<CapsuleCollider>();
            characterInput = GetComponent<CharacterInput>();
            magnetController = GetComponent<PlayerMagnetController>();
        }

        // ─── Update ──────────────────────────────────────────────────────────

        void Update()
        {
            // Jump is latched here because a frame's single FixedUpdate may not line up with the
            // key press; FixedUpdate clears it after use.
            if (characterInput != null && characterInput.IsJumpKeyPressed())
            {
                jumpPressedThisFrame = true;
            }

            if (_isHanging && !_isClimbing)
            {
                // Checked every frame for responsiveness; a vertical input below -0.5 (pulling
                // back) counts as a drop, as does holding LeftShift.
                bool backInput = Input.GetKey(KeyCode.LeftShift) ||
                    (characterInput != null && characterInput.GetVerticalMovementInput() < -0.5f);
                if (backInput)
                {
                    ReleaseLedge(addFallMomentum: true);
                }
            }
        }

        // ─── FixedUpdate ─────────────────────────────────────────────────────

        void FixedUpdate()
        {
            // While climbing, the coroutine owns the position, so neither the hang logic nor grab
            // detection may run.
            if (_isClimbing) return;

            if (_isHanging)
            {
                UpdateHang();
            }
            else
            {
                TryGrabLedge();
            }

            jumpPressedThisFrame = false;
        }

        // ─── Automatic Grab ──────────────────────────────────────────────────

        void TryGrabLedge()
        {
            if (Time.time < grabCooldownEnd) return;
            if (controller.IsGrounded()) return;

            Vector3 moveDir = GetHorizontalMoveDirection();
            // Direction is either normalized or zero, so this rejects only the no-direction case.
            if (moveDir.sqrMagnitude < 0.01f) return;

            float capsuleHalfHeight = GetCapsuleHalfHeight();
            float capsuleHeight = capsuleHalfHeight * 2f;
            // Treats transform.position as the feet, so the head is one full capsule height above
            // it.
            float playerHeadY = transform.position.y + capsuleHeight;

            // 1. Wall detection — cast at multiple heights across the vertical grab window
            //    so a low bump is as detectable in midair as a tall fence edge.
            RaycastHit wallHit = default;
            bool wallFound = false;
            const int WALL_RAY_COUNT = 4;
            for (int i = 0; i < WALL_RAY_COUNT; i++)
            {
                // With 4 rays t is 0, 1/3, 2/3, 1. With the defaults the rays span head-0.65 to
                // head+0.25, 0.3 apart.
                float t = (float)i / (WALL_RAY_COUNT - 1);
                float rayY = Mathf.Lerp(
                    playerHeadY - grabWindowBelow - 0.15f,
                    playerHeadY + grabWindowAbove + 0.15f,
                    t);
                Vector3 rayOrigin = new Vector3(transform.position.x, rayY, transform.position.z);
                if (Physics.Raycast(rayOrigin, moveDir, out RaycastHit hit, wallCheckDistance + 0.2f,
                        grabLayers, QueryTriggerInteraction.Ignore))
                {
                    // A dot above 0.3 means the surface faces mostly upward (a floor or top), not
                    // a wall.
                    if (Vector3.Dot(hit.normal, Vector3.up) > 0.3f) continue; // skip ledge surface normals

                    // Keep the hit with the highest Y point — forgiving of rounded bumps /
                    // skirting boards where the normal tilts toward the world up axis.
                    if (!wallFound || hit.point.y > wallHit.point.y)
                    {
                        wallHit = hit;
                        wallFound = true;
                    }
                }
            }
            if (!wallFound) return;

            // 2. Downward sphere cast to find ledge top
            Vector3 upperOrigin = transform.position
                + Vector3.up * (capsuleHalfHeight + upperCheckOffset)
                + moveDir * (wallCheckDistance * 0.85f);

            // Starts above and slightly ahead of the wall hit and sweeps down to feet level. A
            // sphere that starts inside a collider does not report that collider.
            if (!Physics.SphereCast(upperOrigin, 0.1f, Vector3.down,
                    out RaycastHit topHit, upperCheckOffset + capsuleHalfHeight,
                    grabLayers, QueryTriggerInteraction.Ignore)) return;

            ledgeTopY = topHit.point.y;

            // 3. Vertical window check
            float heightDelta = playerHeadY - ledgeTopY;
            if (heightDelta > grabWindowAbove) return;
            if (heightDelta < -grabWindowBelow) return;

            // 4. Compute hang position
            float capsuleRadius = (capsule != null) ? capsule.radius * 0.85f : 0.25f;
            Vector3 hangPosition = topHit.point
                + wallHit.normal * (capsuleRadius + 0.05f);
            // Lifts the bottom sphere centre so the probe capsule's underside sits 0.02 above the
            // ledge top.
            hangPosition.y = ledgeTopY + capsuleRadius + 0.02f;

            // 5. Final capsule overlap check
            Vector3 capPoint1 = hangPosition;
            Vector3 capPoint2 = hangPosition + Vector3.up * (capsuleHeight - capsuleRadius * 2f);
            // The capsule points are sphere centres. The grab is refused when there is no room to
            // stand on top of the ledge.
            if (Physics.CheckCapsule(capPoint1, capPoint2, capsuleRadius,
                    grabLayers, QueryTriggerInteraction.Ignore)) return;

            // 6. Grab
            wallNormal = wallHit.normal;

            // Target position: below the ledge top, shifted horizontally
            // along the wall normal.
            float hangLift = capsuleHeight * 0.75f;
            // Puts the head a quarter of the capsule height above the ledge top. For example,
            // height 2 and top 3 gives feet at 1.5. Reaching this target meets the atTopOfLedge
            // test in UpdateHang.
            hangTargetPosition = new Vector3(transform.position.x, ledgeTopY - hangLift, transform.position.z);
            // The negated normal points into the wall. The default pull toward it is 0.45; the Y
            // part is dropped so the height is kept.
            Vector3 backOffset = -wallHit.normal * (wallCheckDistance * 0.45f);
            hangTargetPosition += new Vector3(backOffset.x, 0f, backOffset.z);

            _isHanging = true;
            hangStartTime = Time.time;

            // Clear momentum but keep a bit of lateral so it doesn't feel dead
            controller.SetMomentum(new Vector3(
                controller.GetMomentum().x * 0.1f,
                0f,
                controller.GetMomentum().z * 0.1f));
        }

        // ─── Hang Update ─────────────────────────────────────────────────────

        void UpdateHang()
        {
            // Kill all momentum while hanging — no sliding
            controller.SetMomentum(Vector3.zero);

            // Move toward hang position
            mover.SetExtendSensorRange(false);
            Vector3 newPos = Vector3.MoveTowards(
                transform.position, hangTargetPosition, snapSpeed * Time.fixedDeltaTime);
            // MovePosition is used when a Rigidbody exists so the move goes through physics.
            // Otherwise the transform is set directly.
            var rb = GetComponent<Rigidbody>();
            if (rb != null)
                rb.MovePosition(newPos);
            else
                transform.position = newPos;

            bool isJumping = jumpPressedThisFrame;
            // Jump and reaching the top take precedence over the timeout.
            bool timedOut = (Time.time - hangStartTime) > maxHangTime;
            float playerHeadY = transform.position.y + GetCapsuleHalfHeight() * 2f;
            bool atTopOfLedge = playerHeadY >= ledgeTopY - 0.05f;

            if (isJumping || atTopOfLedge)
            {
                // ClimbUp sets _isClimbing before its first yield, so the next FixedUpdate returns
                // early and no second climb starts.
                StartCoroutine(ClimbUp());
            }
            else if (timedOut)
            {
                ReleaseLedge(addFallMomentum: true);
            }
        }

        // ─── Climb Up Animation ───────────────────────────────────────────────

        IEnumerator ClimbUp()
        {
            _isClimbing = true;

            Rigidbody rb = GetComponent<Rigidbody>();
            // Kinematic, so gravity and collisions can't fight the scripted arc.
            if (rb != null) rb.isKinematic = true;

            // Disable CMF so our transform animation isn't overridden each FixedUpdate
            controller.enabled = false;

            if (magnetController != null)
            {
                magnetController.PlayLedgeClimbAnimation();
            }

            // Holds still briefly while the climb animation starts.
            yield return new WaitForSeconds(0.15f);

            // Momentum exit direction opposite the wall normal
            Vector3 forward = -wallNormal;
            forward.y = 0f;
            forward.Normalize();

            float capsuleHeight = GetCapsuleHalfHeight() * 2f;

            Vector3 startPos = transform.position;
            // The feet end on the ledge top, climbForwardStep inward from the wall.
            Vector3 climbEnd = new Vector3(
                startPos.x + forward.x * climbForwardStep,
                ledgeTopY,
                startPos.z + forward.z * climbForwardStep);

            // Slight peak above the ledge top for the rise phase
            Vector3 arcPeak = new Vector3(
                startPos.x,
                ledgeTopY + capsuleHeight * 0.1f,
                startPos.z);

            float elapsed = 0f;
            while (elapsed < climbDuration)
            {
                // Steps in fixed time to match WaitForFixedUpdate. For example, 0.35 / 0.02 gives
                // 18 steps.
                elapsed += Time.fixedDeltaTime;
                float t = Mathf.Clamp01(elapsed / climbDuration);
                // Ease-out cubic: t = 0.5 gives 0.875, so most of the rise happens early.
                float eased = 1f - Mathf.Pow(1f - t, 3f);

                // A quadratic Bezier that bends toward arcPeak and ends exactly at climbEnd when
                // eased reaches 1.
                Vector3 pos1 = Vector3.Lerp(startPos, arcPeak, eased);
                Vector3 pos2 = Vector3.Lerp(arcPeak, climbEnd, eased);
                Vector3 arcPos = Vector3.Lerp(pos1, pos2, eased);

                if (rb != null) rb.MovePosition(arcPos);
                else transform.position = arcPos;

                yield return new WaitForFixedUpdate();
            }

            // Snaps to the exact end. The sync lets physics see the new pose before the body turns
            // dynamic again.
            transform.position = climbEnd;
            Physics.SyncTransforms();

            if (rb != null)
            {
                rb.isKinematic = false;
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }

            // The controller must be re-enabled before its momentum is set below.
            controller.enabled = true;
            mover.SetExtendSensorRange(true);
            _isHanging = false;
            _isClimbing = false;
            grabCooldownEnd = Time.time + GRAB_COOLDOWN;

            // A small push onto the ledge so movement resumes at once.
            controller.SetMomentum(forward * 2f);
        }

        // ─── Release ─────────────────────────────────────────────────────────

        void ReleaseLedge(bool addFallMomentum)
        {
            // Called from Update (pull back) and FixedUpdate (timeout), only while not climbing.
            _isHanging = false;
            grabCooldownEnd = Time.time + GRAB_COOLDOWN;

            if (addFallMomentum)
            {
                controller.SetMomentum(wallNormal * 0.5f);
            }
        }

        // ─── Helpers ─────────────────────────────────────────────────────────

        float GetCapsuleHalfHeight()
        {
            if (capsule != null)
                return capsule.height * 0.5f;

            // Without a capsule the height is taken as 2.
            return 1f;
        }

        Vector3 GetHorizontalMoveDirection()
        {
            Vector3 dir = Vector3.zero;

            // Priority 1: live movement input
            if (characterInput != null)
            {
                float horizontal = characterInput.GetHorizontalMovementInput();
                float vertical   = characterInput.GetVerticalMovementInput();
                // A 0.1 deadzone keeps stick drift from counting as input.
                if (Mathf.Abs(horizontal) > 0.1f || Mathf.Abs(vertical) > 0.1f)
                {
                    Transform cam = controller.cameraTransform;
                    if (cam != null)
                    {
                        // Camera axes are flattened so looking up or down doesn't tilt the probe
                        // direction.
                        dir += Vector3.ProjectOnPlane(cam.right,   Vector3.up).normalized * horizontal;
                        dir += Vector3.ProjectOnPlane(cam.forward, Vector3.up).normalized * vertical;
                    }
                    else
                    {
                        dir += transform.right   * horizontal;
                        dir += transform.forward * vertical;
                    }
                }
            }

            // Priority 2: fall back to horizontal momentum
            if (dir.sqrMagnitude < 0.01f)
            {
                Vector3 m = controller.GetMomentum();
                dir = new Vector3(m.x, 0f, m.z);
            }

            // Near-zero vectors are returned as zero rather than normalized.
            if (dir.sqrMagnitude > 0.001f)
                dir.Normalize();
            return dir;
        }

        public bool IsHanging() { return _isHanging; }
        public bool IsClimbing() { return _isClimbing; }
    }
}
