using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Owns the tools and drives the equipped one from the fire inputs; SwitchTool cycles to the next
/// tool, with an equip slot in the HUD for each.
/// </summary>
public class PlayerEquipment : MonoBehaviour
{
    [SerializeField] private List<Tool> tools;
    [SerializeField] private List<EquipSlotUI> slots;
    /// <summary>
    /// Local position the tools slide in from and out to.
    /// </summary>
    [SerializeField] private Vector3 hiddenPos = new Vector3(0f, -1f, 0f);
    [SerializeField] private InputSO inputSO;

    private PlayerInput.PlayerActions playerInput;
    private int current;
    private bool canUse = true;

    /// <summary>
    /// Velocity of the body the player stands on, such as the boat's Rigidbody.
    /// </summary>
    public Vector3 PlayerVelocity
    {
        get
        {
            Rigidbody body = GetComponentInParent<Rigidbody>();
            return body != null ? body.velocity : Vector3.zero;
        }
    }

    private void Start()
    {
        playerInput = ((PlayerInput)inputSO.Input).Player;

        playerInput.Fire.started += MouseDown;
        playerInput.Fire.canceled += MouseUp;
        playerInput.AltFire.started += AltMouseDown;
        playerInput.SwitchTool.started += SwitchTool;

        foreach (EquipSlotUI slot in slots)
        {
            slot.Initialise();
        }
        // Only the first tool is out at the start; the others wait hidden until switched to.
        for (int i = 1; i < tools.Count; i++)
        {
            tools[i].gameObject.SetActive(false);
        }
        tools[current].Equip(this, hiddenPos);
        slots[current].Equip();
    }

    private void OnDestroy()
    {
        playerInput.Fire.started -= MouseDown;
        playerInput.Fire.canceled -= MouseUp;
        playerInput.AltFire.started -= AltMouseDown;
        playerInput.SwitchTool.started -= SwitchTool;
    }

    /// <summary>
    /// Blocking resets the equipped tool; fire inputs are ignored until unblocked.
    /// </summary>
    public void CanUseEquipment(bool canUse)
    {
        this.canUse = canUse;
        if (!canUse)
        {
            tools[current].ResetTool();
        }
    }

    private void MouseDown(InputAction.CallbackContext callback)
    {
        if (canUse)
            tools[current].MouseDown();
    }

    private void MouseUp(InputAction.CallbackContext callback)
    {
        if (canUse)
            tools[current].MouseUp();
    }

    private void AltMouseDown(InputAction.CallbackContext callback)
    {
        if (canUse)
            tools[current].AltMouseDown();
    }

    private void SwitchTool(InputAction.CallbackContext callback)
    {
        tools[current].UnEquip(hiddenPos);
        slots[current].UnEquip();

        current = (current + 1) % tools.Count;

        tools[current].Equip(this, hiddenPos);
        slots[current].Equip();
    }
}
