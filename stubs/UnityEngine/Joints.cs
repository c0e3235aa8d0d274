// Stand-in for UnityEngine's joints: a FixedJoint holds its connected body at the pose it had when joined, for running the game's scripts without Unity.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        [SerializeField] private Rigidbody m_ConnectedBody;
        public float breakForce = float.PositiveInfinity;
        public bool enableCollision;

        [NonSerialized] internal bool recorded;
        [NonSerialized] internal Vector3 relativePosition;
        [NonSerialized] internal Quaternion relativeRotation;

        public Rigidbody connectedBody
        {
            get => m_ConnectedBody;
            set
            {
                m_ConnectedBody = value;
                recorded = false;
                Record();
            }
        }

        internal Rigidbody Body => GetComponent<Rigidbody>();

        // Remembers the connected body's pose relative to this joint's body.
        internal void Record()
        {
            Rigidbody a = Body;
            if (a == null || m_ConnectedBody == null) return;
            Quaternion inv = Quaternion.Inverse(a.rotation);
            relativePosition = inv * (m_ConnectedBody.position - a.position);
            relativeRotation = inv * m_ConnectedBody.rotation;
            recorded = true;
        }
    }

    public class FixedJoint : Joint
    {
    }
}
