/*
 * When used, opens the shop through the player's interaction and closes it on unfocus. It also
 * marks any BoatStorage under a collider entering or leaving its trigger as in or out of the shop.
 */
using UnityEngine;

public class Shop : MonoBehaviour, IUseInteractable
{
    public void Use(PlayerUseInteraction interaction, out bool focus)
    {
        interaction.OpenShop();
        // Focus is always reported as taken, so UnFocus is the path that closes the shop.
        focus = true;
    }

    public void UnFocus(PlayerUseInteraction interaction)
    {
        interaction.CloseShop();
    }

    private void OnTriggerEnter(Collider other)
    {
        // The search covers the entering collider's children as well. Colliders without storage
        // are ignored.
        BoatStorage storage = other.GetComponentInChildren<BoatStorage>();
        if (storage != null)
        {
            storage.InShop = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        BoatStorage storage = other.GetComponentInChildren<BoatStorage>();
        if (storage != null)
        {
            storage.InShop = false;
        }
    }
}
