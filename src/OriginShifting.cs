using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Floating origin: when the player drifts more than shiftDistance from the origin on xz, the
/// world's roots move back by the player's xz and each registered object is told the offset and
/// the accumulated world origin (absolute position = scene position + worldOrigin). Objects outside
/// those roots, such as a thrown rock, move themselves in OnShift. Height is never shifted, so sea
/// level stays at y 0.
/// </summary>
public class OriginShifting : MonoBehaviour
{
    /// <summary>
    /// Static, since objects register in OnEnable, which can run before this object's Awake.
    /// </summary>
    private static readonly HashSet<IOnOriginShift> shifts = new HashSet<IOnOriginShift>();

    [SerializeField] private Transform player;
    [SerializeField] private float shiftDistance = 1000f;
    [SerializeField] private Transform[] world;

    private Vector3 worldOrigin;

    public static void AddShift(IOnOriginShift shift)
    {
        shifts.Add(shift);
    }

    public static void RemoveShift(IOnOriginShift shift)
    {
        shifts.Remove(shift);
    }

    /// <summary>
    /// Checked after everything has moved this frame and before anything renders.
    /// </summary>
    private void LateUpdate()
    {
        Vector3 pos = player.position;
        if (pos.x * pos.x + pos.z * pos.z > shiftDistance * shiftDistance)
        {
            // A player at (1200, 5, 300) gives an offset of (-1200, 0, -300), so it lands at (0, 5, 0).
            Vector3 offset = new Vector3(-pos.x, 0f, -pos.z);
            worldOrigin -= offset;

            foreach (Transform root in world)
            {
                root.position += offset;
            }

            foreach (IOnOriginShift shift in new List<IOnOriginShift>(shifts))
            {
                shift.OnShift(offset, worldOrigin);
            }
        }
    }
}
