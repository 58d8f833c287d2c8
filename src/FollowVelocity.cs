/*
 * Places the object ahead of the rigidbody along its horizontal velocity, scaled and clamped per
 * axis to ±max, plus offset; vertical velocity is ignored.
 */
using UnityEngine;

public class FollowVelocity : MonoBehaviour
{
    [SerializeField] private float max = 50;
    [SerializeField] private float scale = 1;
    [SerializeField] private Rigidbody rb;
    [SerializeField] private Vector3 offset;

	void Update()
    {
        Vector3 v = new Vector3(Mathf.Clamp(rb.velocity.x * scale, -max, max), 0, Mathf.Clamp(rb.velocity.z * scale, -max, max));
        transform.position = rb.position + v + offset;
    }
}
