// Replacement for Cinemachine's CinemachineSplineCart: a plain holder of its position along the spline; nothing moves it.
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineSplineCart : MonoBehaviour
    {
        public float SplinePosition;
    }
}
