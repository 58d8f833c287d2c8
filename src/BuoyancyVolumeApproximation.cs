/*
 * Approximates a hull as horizontal slices of sample points spaced evenly in local height from
 * lowBounds to highBounds. Each submerged point gets an upward force that grows with the square
 * root of its depth, capped at maxUpthrust, plus a share of drag against the velocity. That force
 * is applied partway between the center of mass and the point. The in-water flag the base class
 * watches is set only by points above the bottom slice, and drag on the whole body is added while
 * that flag holds.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuoyancyVolumeApproximation : BuoyancyVolume
{
    [System.Serializable]
    public class Slice
    {
        [SerializeField] private List<Vector2> points = new List<Vector2>();
        [SerializeField] private float volumePerPoint = 5;

        public List<Vector2> Points => points;
        public float VolumePerPoint => volumePerPoint;
    }

    [SerializeField] private List<Slice> volumeSlices = new List<Slice>();
    [SerializeField] private float lowBounds;
    [SerializeField] private float highBounds;
    [SerializeField] private float perPointDrag = 0.4f;
    [SerializeField] private float comDrag = 3f;
    [Space]
    [SerializeField, Range(0, 1)] private float torqueMult = 0.1f;
    [SerializeField] private float maxUpthrust = 1500f;
    [Space]
    [SerializeField] private Vector3 dragCoefficients;

    private bool inWater;

    public override bool IsInWater => inWater;


    private void OnValidate()
    {
        // Normalising keeps the drag weights a unit vector, so only their proportions decide how
        // drag is shared between axes.
        dragCoefficients.Normalize();
    }

    public override void ApplyBuoyancy()
    {
        // Velocity is projected on each local axis, weighted and negated, then turned back into
        // world space; with coefficients (0,0,1) only forward and backward motion is resisted.
        Vector3 localCounterDrag = transform.TransformDirection(new Vector3(
            Vector3.Dot(transform.right, rb.velocity) * -dragCoefficients.x,
            Vector3.Dot(transform.up, rb.velocity) * -dragCoefficients.y,
            Vector3.Dot(transform.forward, rb.velocity) * -dragCoefficients.z));

        inWater = false;
        for (int i = 0; i < volumeSlices.Count; i++)
        {
            // Slice i sits at fraction i/(count-1) of the height range: three slices between -1
            // and 1 sit at -1, 0 and 1.
            float level = Mathf.Lerp(lowBounds, highBounds, (float)i/(volumeSlices.Count - 1));

            foreach (Vector2 point in volumeSlices[i].Points)
            {
                Vector3 worldPos = transform.TransformPoint(new Vector3(point.x, level, point.y));
                float height = ocean.GetHeightAtPos(worldPos);

                if (height > worldPos.y)
                {
                    //Buoyancy forces
                    Vector3 buoyancyForce = Vector3.up * Mathf.Min(maxUpthrust, volumeSlices[i].VolumePerPoint * Mathf.Sqrt(height - worldPos.y)) + localCounterDrag * perPointDrag;
                    // torqueMult sets how far from the center of mass toward the sample the force
                    // acts: 0 gives no torque, and 1 applies it at the point itself.
                    rb.AddForceAtPosition(buoyancyForce, Vector3.Lerp(rb.worldCenterOfMass, worldPos, torqueMult));

                    // Points on the bottom slice still float the hull but do not mark it as in
                    // water.
                    if (i != 0)
                    {
                        inWater = true;
                    }
                }
            }
        }

        if (inWater)
        {
            //Counter drag
            rb.AddForce(localCounterDrag * comDrag);
        }
    }

    public List<Slice> GetSlices() => volumeSlices;

    private void OnDrawGizmosSelected()
    {
        for (int i = 0; i < volumeSlices.Count; i++)
        {
            float level = Mathf.Lerp(lowBounds, highBounds, (float)i / (volumeSlices.Count - 1));

            foreach (Vector2 point in volumeSlices[i].Points)
            {
                Vector3 worldPos = transform.TransformPoint(new Vector3(point.x, level, point.y));
                // ocean is set only in Start, so outside play mode points are drawn in whatever
                // gizmo color is current.
                if (ocean != null)
                {
                    if (ocean.GetHeightAtPos(worldPos) > worldPos.y)
                    {
                        Gizmos.color = Color.blue;
                    }
                    else
                    {
                        Gizmos.color = Color.red;
                    }
                }
                Gizmos.DrawSphere(worldPos, 0.5f);
            }
        }
    }
}
