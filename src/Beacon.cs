/*
 * Registers itself with the radar while enabled and removes itself when disabled; the active flag
 * stops a repeated Activate or Deactivate from adding or removing it twice.
 */
using UnityEngine;

public class Beacon : MonoBehaviour
{
    [SerializeField] private Color colour;

    private bool active;

    public Color Colour => colour;

    private void OnEnable()
    {
        Activate();
    }

    public void Activate()
    {
        if (active) { return; }

        Radar.Instance.AddBeacon(this);
        active = true;
    }

    public void Deactivate()
    {
        if (!active) { return; }

        Radar.Instance.RemoveBeacon(this);
        active = false;
    }

    private void OnDisable()
    {
        Deactivate();
    }
}
