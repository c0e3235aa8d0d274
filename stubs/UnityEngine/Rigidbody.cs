// Stand-in for UnityEngine.Rigidbody and its collision reports: plain bodies moved by Physics.Simulate, for running the game's scripts without Unity.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        /// <summary>
        /// Unity's enum also has FreezePosition (14) and FreezeAll (126); this stub lacks both, so
        /// only the single-axis flags and FreezeRotation exist.
        /// </summary>
        FreezeRotation = 112
    }

    /// <summary>
    /// Unity also offers Extrapolate; this stub has only None and Interpolate.
    /// </summary>
    public enum RigidbodyInterpolation { None, Interpolate }

    /// <summary>
    /// Unity also has ContinuousDynamic and ContinuousSpeculative; this stub has only these two.
    /// </summary>
    public enum CollisionDetectionMode { Discrete, Continuous }

    public class Rigidbody : Component
    {
        float mass_ = 1f, linearDamping_, angularDamping_ = 0.05f;
        bool isKinematic_;

        [NonSerialized] internal Vector3 velocity_, angularVelocity_;
        // Pushes gathered until the next step: force (N), acceleration, velocity change, and their turning kin.
        [NonSerialized] internal Vector3 force, acceleration, deltaV, torque, angularAcceleration, deltaW, angularImpulse;
        [NonSerialized] internal bool hasMovePosition, hasMoveRotation;
        [NonSerialized] internal Vector3 movePosition;
        [NonSerialized] internal Quaternion moveRotation;
        // Velocity over the last step (before resting on a surface), for collision reports.
        [NonSerialized] internal Vector3 stepVelocity;

        public float mass { get => mass_; set => mass_ = Mathf.Max(1e-7f, value); }
        public float linearDamping { get => linearDamping_; set => linearDamping_ = Mathf.Max(0f, value); }
        public float angularDamping { get => angularDamping_; set => angularDamping_ = Mathf.Max(0f, value); }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }

        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public bool isKinematic
        {
            get => isKinematic_;
            set
            {
                if (isKinematic_ && !value)
                {
                    hasMovePosition = false;
                    hasMoveRotation = false;
                }
                isKinematic_ = value;
            }
        }

        public Vector3 linearVelocity { get => velocity_; set => velocity_ = value; }
        public Vector3 angularVelocity { get => angularVelocity_; set => angularVelocity_ = value; }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        // The middle of the body's own solid colliders, or its pivot without any.
        public Vector3 worldCenterOfMass
        {
            get
            {
                // Takes the center of the merged world bounds of those colliders, unlike Unity,
                // which weighs each collider's shape (or uses a centerOfMass set by script), so
                // the two differ for uneven shapes.
                bool any = false;
                var b = new Bounds();
                foreach (Collider c in GetComponentsInChildren<Collider>())
                {
                    if (c.isTrigger || !c.Live || c.attachedRigidbody != this) continue;
                    Bounds cb = c.WorldShape().Bounds;
                    if (any) b.Encapsulate(cb);
                    else b = cb;
                    any = true;
                }
                return any ? b.center : transform.position;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic_) return;
            switch (mode)
            {
                case ForceMode.Force: this.force += force; break;
                case ForceMode.Acceleration: acceleration += force; break;
                case ForceMode.Impulse: deltaV += force / mass_; break;
                case ForceMode.VelocityChange: deltaV += force; break;
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic_) return;
            switch (mode)
            {
                case ForceMode.Force: this.torque += torque; break;
                case ForceMode.Acceleration: angularAcceleration += torque; break;
                case ForceMode.Impulse: angularImpulse += torque; break;
                case ForceMode.VelocityChange: deltaW += torque; break;
            }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        // Kinematic: moves at the next step. Otherwise: placed at once.
        public void MovePosition(Vector3 position)
        {
            if (isKinematic_)
            {
                movePosition = position;
                hasMovePosition = true;
            }
            else transform.position = position;
        }

        public void MoveRotation(Quaternion rotation)
        {
            if (isKinematic_)
            {
                moveRotation = rotation;
                hasMoveRotation = true;
            }
            else transform.rotation = rotation;
        }

        internal void ClearPushes()
        {
            force = acceleration = deltaV = torque = angularAcceleration = deltaW = angularImpulse = Vector3.zero;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
        public float separation { get; internal set; }
    }

    // What one side of a touching pair learns about the other.
    public class Collision
    {
        internal ContactPoint[] contacts_ = new ContactPoint[0];

        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider?.gameObject;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider?.transform;
        public Vector3 relativeVelocity { get; internal set; }
        public Vector3 impulse { get; internal set; }
        public ContactPoint[] contacts => (ContactPoint[])contacts_.Clone();
    }
}
