using UnityEngine;

/// <summary>
/// Something the grab tool holds and pulls each physics step.
/// </summary>
public interface IPhysicsInteractable
{
    void Grab(Vector3 grabPos);
    void HoldTick(Vector3 targetPos);
    void Drop();
    void ResetInteraction();
}
