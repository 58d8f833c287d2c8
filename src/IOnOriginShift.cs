using UnityEngine;

/// <summary>
/// Told by OriginShifting when the world moves back by offset; worldOrigin is the accumulated origin.
/// </summary>
public interface IOnOriginShift
{
    void OnShift(Vector3 offset, Vector3 worldOrigin);
}
