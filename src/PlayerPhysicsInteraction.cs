/*
 * Tool that grabs physics interactables with a raycast and drags them along the view direction.
 * Input callbacks only set flags. FixedUpdate consumes a press to grab or a reset to reset the
 * aimed object, and while holding feeds HoldTick a target at the original hit distance. LateUpdate
 * moves the grab and pull markers and the line between them, and drops the object on release or
 * when the line stretches past interactDistance.
 */
using UnityEngine;

public class PlayerPhysicsInteraction : Tool
{
    [SerializeField] private float interactDistance = 4f;

    [Space]
    [SerializeField] private GameObject interactUIParent;
    [SerializeField] private Transform grabPoint;
    [SerializeField] private LineRenderer line;
    [SerializeField] private Transform pullPoint;

    [Space]
    [SerializeField] private LayerMask hitMask;

    private IPhysicsInteractable holding;
    
    private Transform holdingTransform;
    private Vector3 localGrabPos;
    private float currentHoldDistance;

    private bool mouseDown;
    private bool mouseUp;
    private float sqrInteractDistance;
    private bool reset;

    private void Start()
    {
        interactUIParent.SetActive(false);
        // Squared so LateUpdate can compare without a square root: 4 becomes 16.
        sqrInteractDistance = interactDistance * interactDistance;
    }

    private void LateUpdate()
    {
        if (holding != null)
        {
            // A reset while holding arrives here as mouseUp set by FixedUpdate, so the held object
            // is reset and then dropped in the same step.
            if (mouseUp || (grabPoint.position - pullPoint.position).sqrMagnitude > sqrInteractDistance)
            {
                if (reset)
                {
                    holding.ResetInteraction();
                    reset = false;
                }

                Drop();
            }
            else
            {
                // The grab point follows the object through the offset stored in its local space
                // at grab time.
                grabPoint.position = holdingTransform.TransformPoint(localGrabPos);
                pullPoint.position = transform.position + transform.forward * currentHoldDistance;

                line.SetPosition(0, grabPoint.position);
                line.SetPosition(1, pullPoint.position);
            }
        }

        // Cleared each frame so a release counts only once.
        mouseUp = false;
    }

    private void Drop()
    {
        holding.Drop();
        holding = null;
        
        interactUIParent.SetActive(false);
    }

    private void FixedUpdate()
    {
        if (holding == null)
        {
            if (mouseDown || reset)
            {
                if (Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, interactDistance, hitMask))
                {
                    // Looked up on the hit collider's own transform, not on its rigidbody.
                    if (hit.collider.transform.TryGetComponent(out IPhysicsInteractable interactable))
                    {
                        if (mouseDown)
                        {
                            holding = interactable;
                            holding.Grab(hit.point);

                            holdingTransform = hit.collider.transform;
                            localGrabPos = holdingTransform.InverseTransformPoint(hit.point);
                            currentHoldDistance = hit.distance;
                            // Both markers start at the hit point so the line begins with zero
                            // length.
                            grabPoint.position = pullPoint.position = hit.point;

                            interactUIParent.SetActive(true);
                        }
                        else if (reset)
                        {
                            interactable.ResetInteraction();
                            reset = false;
                        }
                    }
                    else
                    {
                        // A reset aimed at something that can't be reset is discarded too.
                        reset = false;
                    }
                }
                else
                {
                    reset = false;
                }
            }
        }
        else
        {
            holding.HoldTick(transform.position + transform.forward * currentHoldDistance);
            if (reset)
            {
                mouseUp = true;
            }
        }

        // A press is consumed by the next physics step; if something is already held, the press is
        // discarded.
        mouseDown = false;
    }

    public override void MouseDown()
    {
        mouseDown = true;
    }

    public override void MouseUp()
    {
        mouseUp = true;
    }

    public override void UnEquip(Vector3 unEquipPos)
    {
        if (holding != null)
            Drop();
        
        base.UnEquip(unEquipPos);
    }

    public override void AltMouseDown()
    {
        reset = true;
    }

    public override void ResetTool()
    {
        reset = true;
    }
}
