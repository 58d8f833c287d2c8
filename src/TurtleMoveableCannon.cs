/*
 * Adds aiming to the base cannon: yaw and pitch pivots turn toward the target with clamped angles
 * plus slow Perlin jitter scaled by spread. The base Update, and so firing, runs only while both
 * desired angles are strictly inside their limits. Aiming needs Enabled and a target from
 * Initialise. Start caches the yaw pivot's parent before running the base Start.
 */
using UnityEngine;

public class TurtleMoveableCannon : TurtleCannon
{
    [SerializeField] private Transform yaw, pitch;
    [SerializeField] private float maxYaw = 60f, maxPitch = 20f;
    [SerializeField, Space] private float rotateSpeed = 30f;
    private Transform parent;

    private float lastPitch;
    
    protected override void Start()
    {
        parent = yaw.parent;
        base.Start();
    }

    protected override void Update()
    {
        if (Enabled && attacker != null)
        {
            Vector3 fromRaw = attacker.position - projectileStart[0].position;
            // Projecting out the yaw axis leaves the part of the direction that turns around it;
            // pitch uses yaw.right the same way.
            Vector3 fromXZ = Vector3.ProjectOnPlane(fromRaw, parent.forward);
            Vector3 fromYZ = Vector3.ProjectOnPlane(fromRaw, yaw.right);

            // The angle is measured from the parent's downward axis. Noise near 0..1 minus 0.5
            // adds about ±spread/2, ±20° with the default 40, before clamping to ±maxYaw.
            float yawAngle = Mathf.Clamp(Vector3.SignedAngle(-parent.up, fromXZ, parent.forward) + (Mathf.PerlinNoise(0f, Time.time / 4f) - 0.5f) * spread, -maxYaw, maxYaw);

            float pitchAngle = Mathf.Clamp(Vector3.SignedAngle(-yaw.up, fromYZ, yaw.right) + (Mathf.PerlinNoise(19.4f, Time.time / 4f) - 0.5f) * spread, -maxPitch, maxPitch);

            yaw.localEulerAngles = Vector3.forward * Mathf.MoveTowardsAngle(yaw.localEulerAngles.z, yawAngle,
                Time.deltaTime * rotateSpeed);
            // The pitch steps by at most rotateSpeed a second from the last stepped angle. The +90
            // compensates for the pitch pivot's rest orientation; Slerp by deltaTime smooths it
            // further.
            lastPitch = Mathf.MoveTowardsAngle(lastPitch, pitchAngle, Time.deltaTime * rotateSpeed);
            pitch.localRotation = Quaternion.Slerp(pitch.localRotation,
                Quaternion.Euler(Vector3.right *
                                 (lastPitch + 90f)),
                Time.deltaTime);

            // The raw angles were clamped, so strict < means a target at or beyond either limit
            // blocks firing.
            if (Mathf.Abs(yawAngle) < maxYaw && Mathf.Abs(pitchAngle) < maxPitch)
            {
                base.Update();
            }
        }
    }
}
