// A plain stand-in for Unity's Rigidbody: each fixed step integrates forces, torques, gravity and drag
// into the velocities and those into the Transform. No collision detection.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's sleeping, constraints and interpolation have no counterpart here: every active,
    /// non-kinematic body is integrated on each step until drag runs its speeds down, and the
    /// collision detection mode is stored but nothing in this class acts on it.
    /// </summary>
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
    }

    public sealed class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_Drag;
        [SerializeField] private float m_AngularDrag = 0.05f;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private CollisionDetectionMode m_CollisionDetection;

        private Vector3 linearVelocity;
        private Vector3 spin;
        private Vector3 localCenterOfMass;
        private bool centerOfMassSet;

        // Velocity and angular velocity changes gathered since the last step, per unit of time and at once.
        private Vector3 forceAcceleration;
        private Vector3 forceDelta;
        private Vector3 torque;
        private Vector3 torqueImpulse;
        private Vector3 spinAcceleration;
        private Vector3 spinDelta;

        public float mass
        {
            get => m_Mass;
            set => m_Mass = Mathf.Max(value, 1e-7f);
        }

        public float drag
        {
            get => m_Drag;
            set => m_Drag = Mathf.Max(value, 0f);
        }

        public float angularDrag
        {
            get => m_AngularDrag;
            set => m_AngularDrag = Mathf.Max(value, 0f);
        }

        public bool useGravity
        {
            get => m_UseGravity;
            set => m_UseGravity = value;
        }

        public bool isKinematic
        {
            get => m_IsKinematic;
            set
            {
                m_IsKinematic = value;
                if (value)
                {
                    linearVelocity = Vector3.zero;
                    spin = Vector3.zero;
                    ClearForces();
                }
            }
        }

        public CollisionDetectionMode collisionDetectionMode
        {
            get => m_CollisionDetection;
            set => m_CollisionDetection = value;
        }

        public float maxAngularVelocity { get; set; } = 7f;

        // A kinematic body ignores velocities set on it, as Unity does.
        public Vector3 velocity
        {
            get => linearVelocity;
            set
            {
                if (!m_IsKinematic)
                {
                    linearVelocity = value;
                }
            }
        }

        // Radians per second about the world axis it points along.
        public Vector3 angularVelocity
        {
            get => spin;
            set
            {
                if (!m_IsKinematic)
                {
                    spin = ClampSpin(value);
                }
            }
        }

        /// <summary>
        /// Setting position or rotation writes the Transform at once, unlike Unity, where a value
        /// set through Rigidbody.position or rotation reaches the Transform only after the next
        /// physics step.
        /// </summary>
        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        // Local to the body's position and rotation; found from the colliders until it is set.
        public Vector3 centerOfMass
        {
            get => centerOfMassSet ? localCenterOfMass : ColliderCenter();
            set
            {
                localCenterOfMass = value;
                centerOfMassSet = true;
            }
        }

        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    forceAcceleration += force / m_Mass;
                    break;
                case ForceMode.Acceleration:
                    forceAcceleration += force;
                    break;
                case ForceMode.Impulse:
                    forceDelta += force / m_Mass;
                    break;
                case ForceMode.VelocityChange:
                    forceDelta += force;
                    break;
            }
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    this.torque += torque;
                    break;
                case ForceMode.Acceleration:
                    spinAcceleration += torque;
                    break;
                case ForceMode.Impulse:
                    torqueImpulse += torque;
                    break;
                case ForceMode.VelocityChange:
                    spinDelta += torque;
                    break;
            }
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);

        // The force moves the centre of mass and turns the body about it by the arm to the point.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            Vector3 arm = position - worldCenterOfMass;
            Vector3 turn = Vector3.Cross(arm, force);
            if (mode == ForceMode.Acceleration || mode == ForceMode.VelocityChange)
            {
                turn *= m_Mass;
            }
            AddTorque(turn, mode == ForceMode.Force || mode == ForceMode.Acceleration ? ForceMode.Force : ForceMode.Impulse);
        }

        internal void Simulate(float dt)
        {
            // An inactive body drops the forces gathered for this step rather than keeping them
            // for later, and a body that is integrated is never put to sleep, unlike in Unity.
            if (m_IsKinematic || !gameObject.activeInHierarchy)
            {
                ClearForces();
                return;
            }
            Quaternion rot = transform.rotation;
            Vector3 com = centerOfMass;
            Vector3 comWorld = transform.position + rot * com;

            linearVelocity += forceDelta + forceAcceleration * dt;
            if (m_UseGravity)
            {
                linearVelocity += Physics.gravity * dt;
            }
            linearVelocity *= Mathf.Max(0f, 1f - m_Drag * dt);

            Vector3 angularImpulse = torqueImpulse + torque * dt;
            if (angularImpulse != Vector3.zero)
            {
                // World torque to body axes, divided by the diagonal inertia, and back.
                Vector3 inertia = InertiaTensor(com);
                Vector3 local = Quaternion.Inverse(rot) * angularImpulse;
                spin += rot * new Vector3(local.x / inertia.x, local.y / inertia.y, local.z / inertia.z);
            }
            spin += spinDelta + spinAcceleration * dt;
            spin *= Mathf.Max(0f, 1f - m_AngularDrag * dt);
            spin = ClampSpin(spin);
            ClearForces();

            comWorld += linearVelocity * dt;
            float speed = spin.magnitude;
            if (speed > 0f)
            {
                rot = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, spin) * rot;
                float norm = Mathf.Sqrt(Quaternion.Dot(rot, rot));
                rot = new Quaternion(rot.x / norm, rot.y / norm, rot.z / norm, rot.w / norm);
            }
            transform.SetPositionAndRotation(comWorld - rot * com, rot);
        }

        private Vector3 ClampSpin(Vector3 value) => value.magnitude > maxAngularVelocity ? value.normalized * maxAngularVelocity : value;

        private void ClearForces()
        {
            forceAcceleration = Vector3.zero;
            forceDelta = Vector3.zero;
            torque = Vector3.zero;
            torqueImpulse = Vector3.zero;
            spinAcceleration = Vector3.zero;
            spinDelta = Vector3.zero;
        }

        // Diagonal inertia about the centre of mass, along the body's axes: each collider is a solid box
        // (or ball) sharing the mass by volume, moved to the centre of mass by the parallel axis rule.
        private Vector3 InertiaTensor(Vector3 com)
        {
            Vector3 inertia = Vector3.zero;
            // A box turned within the body counts here as the larger box that encloses it along
            // the body's axes, and no cross terms are kept. Unity instead derives a full tensor
            // and its rotation from the real shapes. For a unit cube of mass 1 on the body's axes,
            // the result is 1/6 on each axis, the same as the fallback for a body with no
            // collider.
            List<(Vector3 center, Vector3 size, bool ball, float volume)> parts = Parts(out float total);
            foreach (var part in parts)
            {
                float m = m_Mass * part.volume / total;
                Vector3 s = part.size;
                Vector3 own = part.ball
                    ? Vector3.one * (0.1f * m * s.x * s.x)
                    : new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (m / 12f);
                Vector3 d = part.center - com;
                inertia += own + new Vector3(d.y * d.y + d.z * d.z, d.x * d.x + d.z * d.z, d.x * d.x + d.y * d.y) * m;
            }
            if (parts.Count == 0)
            {
                // No collider: a unit cube.
                inertia = Vector3.one * (m_Mass / 6f);
            }
            float floor = 1e-4f * m_Mass;
            return new Vector3(Mathf.Max(inertia.x, floor), Mathf.Max(inertia.y, floor), Mathf.Max(inertia.z, floor));
        }

        private Vector3 ColliderCenter()
        {
            List<(Vector3 center, Vector3 size, bool ball, float volume)> parts = Parts(out float total);
            Vector3 sum = Vector3.zero;
            foreach (var part in parts)
            {
                sum += part.center * part.volume;
            }
            return parts.Count > 0 ? sum / total : Vector3.zero;
        }

        // The enabled, non-trigger colliders attached to this body, in its own unscaled frame.
        private List<(Vector3 center, Vector3 size, bool ball, float volume)> Parts(out float total)
        {
            var parts = new List<(Vector3, Vector3, bool, float)>();
            total = 0f;
            Quaternion inverse = Quaternion.Inverse(transform.rotation);
            Vector3 origin = transform.position;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (!c.enabled || c.isTrigger || c.attachedRigidbody != this)
                {
                    continue;
                }
                Vector3 center = inverse * (c.WorldCenter - origin);
                Vector3 size;
                float volume;
                bool ball = c is SphereCollider;
                if (ball)
                {
                    float r = ((SphereCollider)c).WorldRadius;
                    size = Vector3.one * (2f * r);
                    volume = 4.18879f * r * r * r;
                }
                else
                {
                    // The box's extent along each of the body's axes.
                    Vector3 half = ((BoxCollider)c).WorldHalfSize;
                    Quaternion toBody = inverse * c.transform.rotation;
                    Vector3 ax = toBody * new Vector3(half.x, 0f, 0f);
                    Vector3 ay = toBody * new Vector3(0f, half.y, 0f);
                    Vector3 az = toBody * new Vector3(0f, 0f, half.z);
                    size = 2f * new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                        Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                        Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                    volume = 8f * half.x * half.y * half.z;
                }
                volume = Mathf.Max(volume, 1e-9f);
                parts.Add((center, size, ball, volume));
                total += volume;
            }
            return parts;
        }
    }
}
