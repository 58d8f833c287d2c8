/*
 * A base for grabbable physics objects. Grab stores the grab point in local space, so
 * GetInteractDirection returns the vector from that point's current world position to a target
 * even after the object has moved or rotated. Subclasses implement holding, dropping and
 * resetting.
 */
using UnityEngine;

public abstract class PhysicsInteractable : MonoBehaviour, IPhysicsInteractable
{
    protected Vector3 localGrabPos;
    public abstract void HoldTick(Vector3 targetPos);
    public abstract void Drop();
    public virtual void Grab(Vector3 grabPos)
    {
       localGrabPos = transform.InverseTransformPoint(grabPos);
    }
    public abstract void ResetInteraction();

    protected Vector3 GetInteractDirection(Vector3 targetPos)
    {
        return targetPos - transform.TransformPoint(localGrabPos);
    }
}
