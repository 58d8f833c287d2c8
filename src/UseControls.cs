/*
 * Control station: use hands the player to the boat controller, takes focus and blocks equipment,
 * and the focus is released automatically if the controlled boat is destroyed.
 */
using System;
using UnityEngine;

public class UseControls : MonoBehaviour, IUseInteractable, ITutorialTrigger, ITutorialFinish
{
    [SerializeField] private PlayerBoatController controller;

    private Action trigger;
    private Action finish;
    private Action boatDestroyUnFocus;

    public Action OnControlledBoatDestroy { get => controller.OnBoatDestroy; set => controller.OnBoatDestroy = value; }

    public void Use(PlayerUseInteraction interaction, out bool focus)
    {
        controller.ControlBoat(interaction.Controller);

        interaction.Controller.CanUseEquipment(false);
        focus = true;

        // Stored so UnFocus can remove this exact delegate, since a new lambda would not match.
        boatDestroyUnFocus = () => UnFocus(interaction);
        OnControlledBoatDestroy += boatDestroyUnFocus;

        finish?.Invoke();
    }

    public void UnFocus(PlayerUseInteraction interaction)
    {
        OnControlledBoatDestroy -= boatDestroyUnFocus;
        
        controller.UnControl(interaction.Controller);

        interaction.Controller.CanUseEquipment(true);
    }

    public Action OnTriggerAction { get => trigger; set { trigger = value; trigger?.Invoke();} }
    /// <summary>
    /// Fires at once if the boat is already controlled, so a tutorial step registered after the
    /// player took control still completes.
    /// </summary>
    public Action OnFinishAction { get => finish; set 
        { 
            finish = value;
            if(controller.Controlled)
                finish?.Invoke();
        } 
    }
}
