/*
 * Starts an NPC conversation on use, taking focus and blocking equipment until the focus is
 * released.
 */
using UnityEngine;

public class DialogueInteraction : MonoBehaviour, IUseInteractable
{
    [SerializeField] private string npcName = "NPC Name";
    [SerializeField] private DialogueData dialogue;

    private PlayerUseInteraction interaction;

    public void Use(PlayerUseInteraction interaction, out bool focus)
    {
        // Kept so EndDialogue can release the focus through the same PlayerUseInteraction, which
        // releases whatever is currently focussed.
        this.interaction = interaction;
        
        focus = true;

        interaction.Controller.CanUseEquipment(false);
        DialogueManager.Instance.StartDialogue(dialogue, this, npcName);
    }

    public void UnFocus(PlayerUseInteraction interaction)
    {
        interaction.Controller.CanUseEquipment(true);
        // A talk with another NPC that took over the focus is not this one's to end.
        if (DialogueManager.Instance.Interaction == this)
            DialogueManager.Instance.EndDialogue();
    }

    public void EndDialogue()
    {
        interaction.UnFocus();
    }
}
