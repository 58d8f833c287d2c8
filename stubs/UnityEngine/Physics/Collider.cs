// A plain stand-in for Unity's colliders: boxes and spheres of a size the host sets, which rays and
// sphere casts test against. No collision detection.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, where ClosestPoint is a public member of every collider, the shape queries
    /// here (world centre, bounding radius, ray entry and closest point) are internal, so code
    /// outside this assembly cannot call them, and there is no Collider.Raycast or bounds as Unity
    /// has.
    /// </summary>
    public abstract class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public bool isTrigger
        {
            get => m_IsTrigger;
            set => m_IsTrigger = value;
        }

        // The Rigidbody on this object or its nearest parent.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        internal abstract Vector3 WorldCenter { get; }

        internal abstract float BoundingRadius { get; }

        // Distance along the unit direction to where the ray enters the shape, with the surface normal there.
        internal abstract bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal);

        internal abstract Vector3 ClosestPoint(Vector3 point);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center
        {
            get => m_Center;
            set => m_Center = value;
        }

        public Vector3 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        internal override Vector3 WorldCenter => transform.TransformPoint(m_Center);

        internal override float BoundingRadius => WorldHalfSize.magnitude;

        internal Vector3 WorldHalfSize
        {
            get
            {
                Vector3 s = Vector3.Scale(m_Size, transform.lossyScale) * 0.5f;
                return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
        }

        // Slab test in the box's own rotated frame.
        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Quaternion rot = transform.rotation;
            Quaternion inverse = Quaternion.Inverse(rot);
            Vector3 localOrigin = inverse * (origin - WorldCenter);
            Vector3 localDirection = inverse * direction;
            Vector3 halfSize = WorldHalfSize;
            float[] o = { localOrigin.x, localOrigin.y, localOrigin.z };
            float[] d = { localDirection.x, localDirection.y, localDirection.z };
            float[] half = { halfSize.x, halfSize.y, halfSize.z };
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (Mathf.Abs(o[i]) > half[i])
                    {
                        distance = 0f;
                        normal = Vector3.zero;
                        return false;
                    }
                    continue;
                }
                float t1 = (-half[i] - o[i]) / d[i];
                float t2 = (half[i] - o[i]) / d[i];
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > near)
                {
                    near = t1;
                    axis = i;
                }
                far = Mathf.Min(far, t2);
            }
            distance = near;
            normal = Vector3.zero;
            if (axis < 0 || near > far || near < 0f)
            {
                return false;
            }
            float side = d[axis] > 0f ? -1f : 1f;
            Vector3 n = axis == 0 ? new Vector3(side, 0f, 0f) : axis == 1 ? new Vector3(0f, side, 0f) : new Vector3(0f, 0f, side);
            normal = rot * n;
            return true;
        }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Quaternion rot = transform.rotation;
            Vector3 local = Quaternion.Inverse(rot) * (point - WorldCenter);
            Vector3 half = WorldHalfSize;
            local = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            return WorldCenter + rot * local;
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center
        {
            get => m_Center;
            set => m_Center = value;
        }

        public float radius
        {
            get => m_Radius;
            set => m_Radius = value;
        }

        internal override Vector3 WorldCenter => transform.TransformPoint(m_Center);

        internal override float BoundingRadius => WorldRadius;

        // Scaled by the largest axis of the scale, as Unity keeps a sphere round.
        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        internal override bool Intersect(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Vector3 c = WorldCenter;
            float r = WorldRadius;
            Vector3 m = origin - c;
            float b = Vector3.Dot(m, direction);
            float q = Vector3.Dot(m, m) - r * r;
            float disc = b * b - q;
            distance = 0f;
            normal = Vector3.zero;
            if (q <= 0f || b > 0f || disc < 0f)
            {
                return false;
            }
            distance = -b - Mathf.Sqrt(disc);
            normal = (origin + direction * distance - c).normalized;
            return true;
        }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 c = WorldCenter;
            Vector3 offset = point - c;
            float r = WorldRadius;
            return offset.sqrMagnitude <= r * r ? point : c + offset.normalized * r;
        }
    }
}
