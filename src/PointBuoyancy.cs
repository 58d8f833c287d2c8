/*
 * Pins an object to the ocean surface each frame while activated, turning its up axis to the wave
 * normal and setting its height from the wave. Enable and Disable switch this on and off, and it
 * starts on.
 */
using UnityEngine;

public class PointBuoyancy : MonoBehaviour, IActivate
{
    [SerializeField] private Vector3 offset;
    private bool activated = true;

    private void Update()
    {
        if (activated)
        {
            transform.up = Ocean.Instance.GetNormalAtPos(transform.position, 3);
            // The offset is removed before sampling and added back, so the point at position minus
            // offset sits on the surface.
            Vector3 point = transform.position - offset;
            transform.position = new Vector3(point.x, Ocean.Instance.GetHeightAtPos(point, 3), point.z) + offset;
        }
    }

    public bool IsEnabled => activated;

    public void Enable()
    {
        activated = true;
    }

    public void Disable()
    {
        activated = false;
    }
}
