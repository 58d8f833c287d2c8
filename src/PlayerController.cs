using System.Collections;
using UnityEngine;

/// <summary>
/// The first-person player body: gates equipment use, rides the helm anchor while steering, and
/// moves to a dock or boat anchor with Docking true until it arrives.
/// </summary>
public class PlayerController : MonoBehaviour
{
    [SerializeField] private PlayerEquipment equipment;
    [SerializeField] private float dockTime = 0.5f;

    private Transform previousParent;
    private bool docking;

    public bool Docking => docking;

    public void CanUseEquipment(bool canUse)
    {
        equipment.CanUseEquipment(canUse);
    }

    /// <summary>
    /// Parents the player to the anchor at its origin, so it is carried there while attached.
    /// </summary>
    public void Attach(Transform parent)
    {
        previousParent = transform.parent;
        transform.SetParent(parent, false);
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Returns the player to the parent it had before Attach, keeping its world position.
    /// </summary>
    public void UnAttach()
    {
        transform.SetParent(previousParent, true);
    }

    /// <summary>
    /// The interaction is not needed for the move itself.
    /// </summary>
    public void Dock(Transform parent, Vector3 localOffset, PlayerUseInteraction interaction)
    {
        StopAllCoroutines();
        StartCoroutine(DockMove(parent, localOffset));
    }

    private IEnumerator DockMove(Transform parent, Vector3 localOffset)
    {
        docking = true;
        // Reparenting keeps the world position, so the move starts where the player stands and
        // ends at the offset in the new parent's space.
        transform.SetParent(parent, true);
        Vector3 init = transform.localPosition;
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / dockTime;
            transform.localPosition = Vector3.Lerp(init, localOffset, t);
            yield return null;
        }
        transform.localPosition = localOffset;
        docking = false;
    }
}
