using UnityEngine;

/// <summary>
/// Narrows the field of view with the harpoon charge and tells the AudioManager when full charge is
/// reached or lost.
/// </summary>
public class CameraZoom : MonoBehaviour
{
    [SerializeField] private Camera cam;
    [SerializeField] private float restFov = 60f;
    [SerializeField] private float zoomedFov = 50f;

    private bool charged;

    /// <summary>
    /// Called every frame with a charge from 0 to 1; the audio dip is only told when the full-charge
    /// state flips.
    /// </summary>
    public void SetCharge(float charge)
    {
        cam.fieldOfView = Mathf.Lerp(restFov, zoomedFov, charge);

        bool full = charge >= 1f;
        if (full != charged)
        {
            charged = full;
            AudioManager.Instance.SetCharged(charged);
        }
    }
}
