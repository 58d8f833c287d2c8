/*
 * Relays a dock request to PlayerUseInteraction.ToggleDock with the parent transform, player
 * offset and rope point, and reports tutorial progress through trigger and finish callbacks; it
 * never takes focus.
 */
using System;
using UnityEngine;

/// <summary>
/// Dock toggle, refused while the FocussedMonster is focussed or the player is still on the way;
/// each use flips the listed objects and docks or undocks.
/// </summary>
public class UseDock : MonoBehaviour, IUseInteractable, ITutorialTrigger, ITutorialFinish
{
    [SerializeField] private Vector3 playerOffset;
    [SerializeField] private Vector3 ropeOffset;
    [SerializeField] private FocussedMonster focussed;

    [SerializeField] private Transform parent;

    [SerializeField] private GameObject[] toggle;

    private System.Action trigger;
    private System.Action finish;

    private bool init;

    public void Use(PlayerUseInteraction interaction, out bool focus)
    {
        if (focussed.IsFocussed == false && !interaction.Controller.Docking)
        {
            foreach (var obj in toggle)
            {
                // Each object is set from its active-in-hierarchy state, so an object that is
                // inactive only because of its parent is switched on.
                obj.SetActive(!obj.activeInHierarchy);
            }

            interaction.ToggleDock(parent, playerOffset, parent.TransformPoint(ropeOffset));

            // The first accepted use does not report finish; every later one does.
            if (init == false)
            {
                init = true;
            }
            else
            {
                finish?.Invoke();
            }
        }

        focus = false;
    }

    public void UnFocus(PlayerUseInteraction interaction)
    {
        
    }

    /// <summary>
    /// Editor gizmos: red at the player's dock offset and green at the rope point, both relative to
    /// parent.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(parent.TransformPoint(playerOffset), 0.4f);

        Gizmos.color = Color.green;
        Gizmos.DrawSphere(parent.TransformPoint(ropeOffset), 0.2f);
    }

    /// <summary>
    /// Assigning the trigger invokes it immediately.
    /// </summary>
    public Action OnTriggerAction { get => trigger; set { trigger = value; trigger?.Invoke(); } }
    public Action OnFinishAction { get => finish; set => finish = value; }
}
