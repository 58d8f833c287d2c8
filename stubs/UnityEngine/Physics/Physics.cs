// A plain stand-in for Unity's Physics: gravity, the fixed step of the rigidbodies, and rays and sphere
// casts against the enabled box and sphere colliders of active objects.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// These queries follow Unity's rules for layer masks, disabled or inactive colliders and rays
    /// that start inside a shape, but UseGlobal always lets triggers be hit, as there is no
    /// Physics.queriesHitTriggers setting to turn that off, and RaycastHit carries no triangle
    /// index or texture coordinates.
    /// </summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }

        public Vector3 normal { get; internal set; }

        public float distance { get; internal set; }

        public Collider collider { get; internal set; }

        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;

        // The attached rigidbody's transform where there is one, else the collider's.
        public Transform transform
        {
            get
            {
                if (collider == null)
                {
                    return null;
                }
                Rigidbody body = rigidbody;
                return body != null ? body.transform : collider.transform;
            }
        }
    }

    public static class Physics
    {
        // Every layer but 2, Ignore Raycast.
        internal const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// Unlike a Unity physics step, this only integrates each rigidbody that is not destroyed,
        /// one after another: it finds no contacts, pushes no bodies apart and sends no collision
        /// or trigger messages.
        /// </summary>
        internal static void Step(float dt)
        {
            foreach (Component c in EngineLoop.components.ToArray())
            {
                if (c is Rigidbody body && !body.destroyed)
                {
                    body.Simulate(dt);
                }
            }
        }

        // The nearest collider the ray enters within maxDistance; colliders holding the origin are not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
            {
                return false;
            }
            bool found = false;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (c.Intersect(origin, dir, out float distance, out Vector3 normal) && distance <= maxDistance && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { point = origin + dir * distance, normal = normal, distance = distance, collider = c };
                }
            }
            return found;
        }

        // Sweeps a ball along the ray; the hit is where it first touches a collider, distance is how far its
        // centre went. Colliders it overlaps at the start are not hit.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
            {
                return false;
            }
            bool found = false;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (Sweep(c, origin, radius, dir, maxDistance, out float distance, out Vector3 point) && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    Vector3 centre = origin + dir * distance;
                    Vector3 normal = (centre - point).normalized;
                    hitInfo = new RaycastHit { point = point, normal = normal == Vector3.zero ? -dir : normal, distance = distance, collider = c };
                }
            }
            return found;
        }

        private static List<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            var found = new List<Collider>();
            foreach (Component component in EngineLoop.components)
            {
                if (component is Collider c && !c.destroyed && c.enabled && c.gameObject.activeInHierarchy
                    && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && query == QueryTriggerInteraction.Ignore))
                {
                    found.Add(c);
                }
            }
            return found;
        }

        // The gap between the moving centre and the shape is convex along the ray: find its least value,
        // then halve towards the first touch.
        private static bool Sweep(Collider c, Vector3 origin, float radius, Vector3 dir, float maxDistance, out float distance, out Vector3 point)
        {
            distance = 0f;
            point = c.ClosestPoint(origin);
            if ((origin - point).magnitude <= radius)
            {
                return false;
            }
            Vector3 toCentre = c.WorldCenter - origin;
            float end = Mathf.Min(maxDistance, Vector3.Dot(toCentre, dir) + c.BoundingRadius + radius);
            if (end <= 0f)
            {
                return false;
            }
            float low = 0f;
            float high = end;
            for (int i = 0; i < 100; i++)
            {
                float a = low + (high - low) / 3f;
                float b = high - (high - low) / 3f;
                if (Gap(c, origin + dir * a) <= Gap(c, origin + dir * b))
                {
                    high = b;
                }
                else
                {
                    low = a;
                }
            }
            float least = (low + high) * 0.5f;
            if (Gap(c, origin + dir * least) > radius)
            {
                return false;
            }
            low = 0f;
            high = least;
            for (int i = 0; i < 60; i++)
            {
                float mid = (low + high) * 0.5f;
                if (Gap(c, origin + dir * mid) > radius)
                {
                    low = mid;
                }
                else
                {
                    high = mid;
                }
            }
            distance = high;
            point = c.ClosestPoint(origin + dir * distance);
            return true;
        }

        private static float Gap(Collider c, Vector3 position) => (position - c.ClosestPoint(position)).magnitude;
    }
}
