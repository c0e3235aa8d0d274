// Replacement for the CMF movement asset's CameraController: working, written from its callers in src/.
using UnityEngine;

namespace CMF
{
    // Turns its transform (local pitch X, yaw Y) from the CameraMouseInput on the same object.
    public class CameraController : MonoBehaviour
    {
        // Degrees per unit of camera input.
        public float cameraSpeed = 250f;
        [Range(0f, 90f)] public float upperVerticalLimit = 60f;
        [Range(0f, 90f)] public float lowerVerticalLimit = 60f;

        private const float HoldingSpeedFactor = 0.5f;

        private float currentXAngle;
        private float currentYAngle;
        private bool isHolding;
        private CameraMouseInput cameraInput;

        void Awake()
        {
            cameraInput = GetComponent<CameraMouseInput>();
            Vector3 angles = transform.localEulerAngles;
            currentXAngle = Mathf.DeltaAngle(0f, angles.x);
            currentYAngle = angles.y;
        }

        void Update()
        {
            float horizontal = 0f;
            float vertical = 0f;
            if (cameraInput != null)
            {
                horizontal = cameraInput.GetHorizontalCameraInput();
                vertical = cameraInput.GetVerticalCameraInput();
            }

            float speed = cameraSpeed * (isHolding ? HoldingSpeedFactor : 1f);
            currentYAngle += horizontal * speed;
            // Input never turns the pitch past a limit; a pitch a script set past it is kept.
            float x = currentXAngle - vertical * speed;
            currentXAngle = Mathf.Clamp(x, Mathf.Min(-upperVerticalLimit, currentXAngle), Mathf.Max(lowerVerticalLimit, currentXAngle));
            ApplyRotation();
        }

        public float GetCurrentXAngle()
        {
            return currentXAngle;
        }

        public float GetCurrentYAngle()
        {
            return currentYAngle;
        }

        public void SetRotationAngles(float xAngle, float yAngle)
        {
            currentXAngle = xAngle;
            currentYAngle = yAngle;
            ApplyRotation();
        }

        // Turns toward a world position at most lookSpeed degrees per second.
        public void RotateTowardPosition(Vector3 position, float lookSpeed)
        {
            Vector3 direction = position - transform.position;
            if (direction.sqrMagnitude < 1e-8f)
            {
                return;
            }
            if (transform.parent != null)
            {
                direction = transform.parent.InverseTransformDirection(direction);
            }

            float targetY = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
            float flat = Mathf.Sqrt(direction.x * direction.x + direction.z * direction.z);
            float targetX = Mathf.Clamp(-Mathf.Atan2(direction.y, flat) * Mathf.Rad2Deg, -upperVerticalLimit, lowerVerticalLimit);

            float deltaX = targetX - currentXAngle;
            float deltaY = Mathf.DeltaAngle(currentYAngle, targetY);
            float distance = Mathf.Sqrt(deltaX * deltaX + deltaY * deltaY);
            float step = lookSpeed * Time.deltaTime;
            float t = distance <= step || distance < 1e-6f ? 1f : step / distance;

            currentXAngle += deltaX * t;
            currentYAngle += deltaY * t;
            ApplyRotation();
        }

        // While an item is held the view turns slower.
        public void SetHoldingState(bool holding)
        {
            isHolding = holding;
        }

        private void ApplyRotation()
        {
            transform.localRotation = Quaternion.Euler(currentXAngle, currentYAngle, 0f);
        }
    }
}
