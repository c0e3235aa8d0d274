// Stand-in for UnityEngine's joints: a FixedJoint holds its connected body at the pose it had when joined, for running the game's scripts without Unity.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        Rigidbody connectedBody_;
        public float breakForce = float.PositiveInfinity;
        public bool enableCollision;

        [NonSerialized] internal bool recorded;
        [NonSerialized] internal Vector3 relativePosition;
        [NonSerialized] internal Quaternion relativeRotation;

        public Rigidbody connectedBody
        {
            get => connectedBody_;
            set
            {
                connectedBody_ = value;
                recorded = false;
                Record();
            }
        }

        internal Rigidbody Body => GetComponent<Rigidbody>();

        // Remembers the connected body's pose relative to this joint's body.
        internal void Record()
        {
            Rigidbody a = Body;
            if (a == null || connectedBody_ == null) return;
            Quaternion inv = Quaternion.Inverse(a.rotation);
            relativePosition = inv * (connectedBody_.position - a.position);
            relativeRotation = inv * connectedBody_.rotation;
            recorded = true;
        }
    }

    public class FixedJoint : Joint
    {
    }
}
