/*
 * Spins its object continuously about one chosen axis at a fixed rate given in revolutions per
 * minute, in local or world space.
 */
using UnityEngine;

public class FanRotator : MonoBehaviour
{
    public enum RotationAxis { X, Y, Z }

    [Header("Rotation Settings")]
    [SerializeField] private RotationAxis axis = RotationAxis.Z;
    [Tooltip("Rotations per minute")]
    [SerializeField] private float rpm = 60f;
    [SerializeField] private bool useLocalAxis = true;

    void Update()
    {
        // Converts rpm to degrees per second: 60 rpm gives 360°/s, about 6° per frame at 60 fps.
        float degreesPerSecond = rpm * 360f / 60f;
        float rotationAmount = degreesPerSecond * Time.deltaTime;

        Vector3 axisVector = GetAxisVector();

        if (useLocalAxis)
        {
            transform.Rotate(axisVector, rotationAmount, Space.Self);
        }
        else
        {
            transform.Rotate(axisVector, rotationAmount, Space.World);
        }
    }

    private Vector3 GetAxisVector()
    {
        switch (axis)
        {
            case RotationAxis.X: return Vector3.right;
            case RotationAxis.Y: return Vector3.up;
            case RotationAxis.Z: return Vector3.forward;
            // Unreachable with the three enum values, but it makes the switch return on every
            // path.
            default: return Vector3.forward;
        }
    }
}
