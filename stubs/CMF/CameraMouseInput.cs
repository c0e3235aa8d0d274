// Replacement for the CMF movement asset's CameraMouseInput: working, written from its callers in src/.
using UnityEngine;

namespace CMF
{
    // Mouse deltas for the CameraController; a disabled input gives none.
    public class CameraMouseInput : MonoBehaviour
    {
        public float mouseInputMultiplier = 0.01f;

        private float sensitivity = 1f;

        // value is the settings slider's 0..1; its middle, 0.5, leaves the input unscaled.
        public void SetSensitivity(float value)
        {
            sensitivity = Mathf.Max(0.05f, value * 2f);
        }

        public float GetHorizontalCameraInput()
        {
            return enabled ? Input.GetAxisRaw("Mouse X") * mouseInputMultiplier * sensitivity : 0f;
        }

        public float GetVerticalCameraInput()
        {
            return enabled ? Input.GetAxisRaw("Mouse Y") * mouseInputMultiplier * sensitivity : 0f;
        }
    }
}
