using UnityEngine;

/// <summary>
/// A prop that breaks apart at a point, pushed along a velocity.
/// </summary>
public interface IDestructible
{
    void Destroy(Vector3 point, Vector3 velocity);
}
