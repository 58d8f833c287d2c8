/*
 * Pulls a grabbed rigidbody toward the hold target each tick by applying force at the grab point,
 * so an off-centre grab also turns it; Grab must run before HoldTick to fetch the body.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class RigidbodyInteraction : PhysicsInteractable
{
    [SerializeField] private float forceMultiplier = 1f;

    private Rigidbody rb;

    public override void Grab(Vector3 grabPos)
    {
        base.Grab(grabPos);
        
        rb = GetComponent<Rigidbody>();
    }

    public override void HoldTick(Vector3 targetPos)
    {
        Vector3 direction = GetInteractDirection(targetPos);
        rb.AddForceAtPosition(direction * forceMultiplier, transform.TransformPoint(localGrabPos));
    }

    public override void Drop()
    {
    }

    public override void ResetInteraction()
    {
    }
}
