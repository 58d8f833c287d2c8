/*
 * Lever or wheel that the player drags to turn a transform about rotateAxis within plus or minus
 * maxAngle, sending the position from -1 to 1 to the engine's throttle or turn. While it is held,
 * HoldTick sets the position directly. Otherwise Update eases it toward dirInput, which
 * UpdateDirection or ResetInteraction set, and plays the source while the two differ.
 */
using UnityEngine;

public class RotationControlInteraction : PhysicsInteractable
{
    [SerializeField] private BoatEngine.ControlType controlType;
    [SerializeField] private BoatEngine engine;
    [SerializeField] private Vector3 rotateAxis = Vector3.forward;

    [SerializeField] private Transform rotateTransform;
    [SerializeField] private float maxAngle = 30f;
    [SerializeField] private float moveSpeed = 2f;

    [SerializeField] private AudioSource source;

    private float dirInput;
    private float dir;
    private Vector3 localGrabDir;

    private void Update()
    {
        if (source != null)
        {
            // The sound runs while the shown position is at least 0.05 from the input; pitch is
            // diff times 3 clamped to 0.8–1, so a diff of 0.3 gives 0.9.
            float diff = Mathf.Abs(dirInput - dir);
            if (source.isPlaying)
            {
                if (diff < 0.05f)
                {
                    source.Pause();
                }
            }
            else if (diff >= 0.05f)
            {
                source.volume = Random.Range(0f, 0.1f);
                source.Play();
            }

            source.pitch = Mathf.Clamp(diff * 3, 0.8f, 1f);
        }

        dir = Mathf.Lerp(dir, dirInput, Time.deltaTime * moveSpeed);

        rotateTransform.localRotation = Quaternion.AngleAxis(dir * maxAngle, rotateAxis);
    }

    public override void Grab(Vector3 grabPos)
    {
        base.Grab(grabPos);

        localGrabDir = rotateTransform.InverseTransformDirection(grabPos - rotateTransform.position).normalized;

        // Removing the component along the axis projects the direction onto the rotation plane, so
        // only turning about rotateAxis counts.
        localGrabDir = localGrabDir - rotateAxis * Vector3.Dot(localGrabDir, rotateAxis);
        localGrabDir.Normalize();
    }

    public override void HoldTick(Vector3 targetPos)
    {
        Vector3 localTargetDir = rotateTransform.InverseTransformDirection(targetPos - rotateTransform.position).normalized;

        localTargetDir = localTargetDir - rotateAxis * Vector3.Dot(localTargetDir, rotateAxis);
        localTargetDir.Normalize();

        float angle = Vector3.SignedAngle(localGrabDir, localTargetDir, rotateAxis);
        // With maxAngle 30, dragging 15° past the grab point from dir 0 aims for 0.5. The angle is
        // measured in rotateTransform's space, which turns with dir, so it shrinks as the control
        // catches up.
        float direction = dir + angle / maxAngle;

        direction = Mathf.Clamp(direction, -1f, 1f);
        dir = Mathf.Lerp(dir,  direction, Time.deltaTime * moveSpeed);
        // Keeps Update's easing from pulling the control back while it is held.
        dirInput = dir;

        switch (controlType)
        {
            case BoatEngine.ControlType.Throttle:
                engine.SetThrottle(dir);
                break;
            case BoatEngine.ControlType.Wheel:
                engine.SetTurn(dir);
                break;
            default:
                break;
        }
    }

    public void UpdateDirection(float dir)
    {
        this.dirInput = dir;
    }

    public override void Drop()
    {
    }

    public override void ResetInteraction()
    {
        // Only the input is zeroed, so the engine gets 0 at once while Update eases the control
        // back.
        dirInput = 0f;

        switch (controlType)
        {
            case BoatEngine.ControlType.Throttle:
                engine.SetThrottle(dirInput);
                break;
            case BoatEngine.ControlType.Wheel:
                engine.SetTurn(dirInput);
                break;
            default:
                break;
        }
    }
}
