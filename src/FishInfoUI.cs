/*
 * Shows a fish's name, mass in kilograms and price in pounds on three lines and enables the panel;
 * Hide disables it.
 */
using UnityEngine;
using UI = UnityEngine.UI;

public class FishInfoUI : MonoBehaviour
{
    [SerializeField] private UI.Text text;
    [SerializeField] private GameObject parent;

    public void Display(FishData data)
    {
        parent.SetActive(true);
        text.text = $"{data.name}\n{data.Mass}kg\n£{data.Value}";
    }

    public void Hide()
    {
        parent.SetActive(false);
    }
}
