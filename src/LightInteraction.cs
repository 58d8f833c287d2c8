/*
 * Toggles a light on each use without taking focus, keeping its first child object active only
 * while the light is on.
 */
using UnityEngine;

public class LightInteraction : MonoBehaviour, IUseInteractable
{
    [SerializeField] private Light toggleLight;

    public void Use(PlayerUseInteraction interaction, out bool focus)
    {
        focus = false;
        
        toggleLight.enabled = !toggleLight.enabled;
        toggleLight.transform.GetChild(0).gameObject.SetActive(toggleLight.enabled);
    }

    public void UnFocus(PlayerUseInteraction interaction)
    {

    }
}
