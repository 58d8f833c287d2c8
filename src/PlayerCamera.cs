using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Mouse look: yaw and pitch of this transform follow the mouse delta; DialogueManager disables it
/// while a dialogue is open.
/// </summary>
public class PlayerCamera : MonoBehaviour
{
    [SerializeField] private float sensitivity = 0.1f;
    [SerializeField] private float maxPitch = 85f;

    private float yaw;
    private float pitch;

    private void Start()
    {
        Vector3 angles = transform.localEulerAngles;
        yaw = angles.y;
        pitch = Mathf.DeltaAngle(0f, angles.x);
    }

    private void Update()
    {
        if (Mouse.current == null)
            return;

        Vector2 delta = Mouse.current.delta.ReadValue();
        yaw += delta.x * sensitivity;
        // Moving the mouse up pitches the view up, which is a negative angle about x.
        pitch = Mathf.Clamp(pitch - delta.y * sensitivity, -maxPitch, maxPitch);
        transform.localRotation = Quaternion.Euler(pitch, yaw, 0f);
    }
}
