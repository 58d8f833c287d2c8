/*
 * Displays one stored fish: its name, set once by Initialise, and the quantity with total mass and
 * value, redrawn by UpdateQuantity.
 */
using UnityEngine;
using UnityEngine.UI;

public class StorageSlotUI : MonoBehaviour
{
    public FishData StoredFishData { get { return fish; } }

    [SerializeField] private Text fishName;
    [Space]
    [SerializeField] private Text quantityText;
    [SerializeField] private Text massText, valueText;

    private FishData fish;

    /// <summary>
    /// Must run before UpdateQuantity, which reads the fish.
    /// </summary>
    public void Initialise(FishData fish)
    {
        this.fish = fish;
        fishName.text = fish.name;
    }

    public void UpdateQuantity(int quantity) 
    {
        quantityText.text = "x" + quantity;
        // Example: 3 of a 2.5kg fish shows 7.5kg; value uses two decimals.
        massText.text = (quantity * fish.Mass) + "kg";
        valueText.text = string.Format("£{0:0.00}", quantity * fish.Value);
    }
}
