// A plain stand-in for Unity's Collision and ContactPoint: the host builds them and delivers them with
// SendMessage("OnCollisionEnter", collision), as there is no collision detection.
namespace UnityEngine
{
    public struct ContactPoint
    {
        private readonly Vector3 m_Point;
        private readonly Vector3 m_Normal;
        private readonly Collider m_ThisCollider;

        // thisCollider is the collider of the object that receives the message.
        public ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider)
        {
            m_Point = point;
            m_Normal = normal;
            m_ThisCollider = thisCollider;
        }

        public Vector3 point => m_Point;

        public Vector3 normal => m_Normal;

        public Collider thisCollider => m_ThisCollider;
    }

    public class Collision
    {
        private readonly Collider m_Collider;
        private readonly ContactPoint[] m_Contacts;
        private readonly Vector3 m_Impulse;

        // collider is the other object's collider, the one that was hit.
        public Collision(Collider collider, ContactPoint[] contacts, Vector3 impulse)
        {
            m_Collider = collider;
            m_Contacts = contacts;
            m_Impulse = impulse;
        }

        public Collider collider => m_Collider;

        public ContactPoint[] contacts => m_Contacts;

        public ContactPoint GetContact(int index) => m_Contacts[index];

        public Vector3 impulse => m_Impulse;

        // The other body's transform and object where it has a rigidbody, else the collider's.
        public Transform transform
        {
            get
            {
                Rigidbody body = m_Collider.attachedRigidbody;
                return body != null ? body.transform : m_Collider.transform;
            }
        }

        public GameObject gameObject => transform.gameObject;
    }
}
