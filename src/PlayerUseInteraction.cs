/*
 * Finds the use-interactable the player is looking at each physics step, highlights it, and on the
 * use action either uses it or releases the current focus. At most one interactable holds focus;
 * using the focussed one again, or pressing with nothing hovered, releases it. It also opens and
 * closes the storage and shop UIs and toggles docking, pairing each with a change to whether the
 * player may use equipment.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerUseInteraction : MonoBehaviour
{
    [SerializeField] private PlayerController controller;

    [SerializeField] private float interactDistance = 4f;

    [Space]
    [SerializeField] private LayerMask hitMask;

    [SerializeField] private StorageUI storageUI;
    [SerializeField] private ShopUI shopUI;

    [SerializeField] private IUseInteractable focussed;

    [Space]
    [SerializeField] private BoatController boat;

    [SerializeField] private InputSO inputSO;
    private PlayerInput.PlayerActions playerInput;


    private GameObject hover;
    private IUseInteractable hoverInteract;

    private bool docked;
    private Vector3 dockOffset;

    public PlayerController Controller => controller;

    private void Start()
    {
        // Use runs on the action's started phase, once per press; OnDestroy removes the same
        // handler.
        playerInput = ((PlayerInput)inputSO.Input).Player;
        
        playerInput.UseInteract.started += Use;
    }

    private void OnDestroy()
    {
        playerInput.UseInteract.started -= Use;
    }

    private void FixedUpdate()
    {
        // Triggers are ignored, so trigger volumes in front of an interactable do not block it.
        if (Physics.Raycast(transform.position, transform.forward, out RaycastHit hit, interactDistance, hitMask, QueryTriggerInteraction.Ignore))
        {
            if (hit.collider.TryGetComponent(out IUseInteractable interactable))
            {
                // The highlight changes only when the interactable changes, and the early return
                // keeps it while the same one stays under the ray.
                if (interactable != hoverInteract)
                {
                    Highlight(hit.collider.gameObject);
                    hoverInteract = interactable;
                }

                return;
            }
        }
        
        // A miss or a hit on something that is not interactable clears the highlight.
        if (hover != null)
            Highlight(null);
    }

    private void Use(InputAction.CallbackContext callback)
    {
        if (hover != null)
        {
            // Using the focussed interactable again acts as a toggle and releases it instead.
            if(hoverInteract == focussed)
            {
                UnFocus();
                return;
            }
            
            hoverInteract.Use(this, out bool focus);
            
            if (focus)
            {
                // A new focus releases the old one so two interactables are never focussed
                // together. Only Use tells whether it takes focus, so the release comes after it and
                // the equipment the old UnFocus re-enables is blocked again for the new focus.
                if (focussed != null)
                { 
                    UnFocus();
                    controller.CanUseEquipment(false);
                }
                    
                focussed = hoverInteract;
            }

            return;
        }

        if (focussed != null)
            UnFocus();
    }

    public void Highlight(GameObject go)
    {
        // MeshRenderer.material gives each object its own instance, so only that object's keyword
        // changes; a hovered object needs a MeshRenderer.
        if (hover != null)
        {
            hover.GetComponent<MeshRenderer>().material.DisableKeyword("USE_HIGHLIGHT");
        }

        if (go != null)
        {
            go.GetComponent<MeshRenderer>().material.EnableKeyword("USE_HIGHLIGHT");
        }
        else
        {
            // Clearing the hover also forgets its interactable, so FixedUpdate highlights it again
            // when the ray comes back.
            hoverInteract = null;
        }

        hover = go;
    }

    public void UnFocus()
    {
        focussed.UnFocus(this);
        focussed = null;
    }

    public StorageUI OpenStorage(BoatStorage storage)
    {
        storageUI.OpenStorage(storage);
        controller.CanUseEquipment(false);

        return storageUI;
    }

    public void CloseStorage()
    {
        storageUI.CloseStorage();
        controller.CanUseEquipment(true);
    }

    public void OpenShop()
    {
        shopUI.Open();
        
        controller.CanUseEquipment(false);
    }

    public void CloseShop()
    {
        shopUI.Close();
        
        controller.CanUseEquipment(true);
    }

    public void ToggleDock(Transform parent, Vector3 playerOffset, Vector3 ropeAttach)
    {
        // Ignored while the controller reports Docking.
        if (controller.Docking)
            return;
        
        if (docked)
        {
            controller.CanUseEquipment(true);
            docked = false;
            
            boat.UnDock();
            controller.Dock(boat.COM, dockOffset, this);
        }
        else
        {
            // Saved so that undocking returns the player to the same local offset, placed relative
            // to boat.COM.
            dockOffset = controller.transform.localPosition;
            
            controller.CanUseEquipment(false);
            docked = true;
            
            boat.Dock(parent, ropeAttach);
            controller.Dock(parent, playerOffset, this);
        }
    }
}
