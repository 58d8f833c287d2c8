/*
 * Shows the chosen fish's name, mass and value, and holds an amount field kept between 0 and the
 * fish's stored quantity. ChangeDetails must run before ChangeQuantity, which reads the selected
 * fish. Dump and Sell pass the field's amount to the linked storage. The sell button is enabled
 * only while that storage is in a shop.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SelectedDetailsUI : MonoBehaviour
{
    [SerializeField] private GameObject detailsParent;
    [SerializeField] private Text nameText;
    [SerializeField] private Text quantityText, totalText;
    [SerializeField] private Text detailsText;
    [SerializeField] private InputField dropInput;
    [Space]
    [SerializeField] private Button sellButton;

    private int quantity;
    private FishData selectedFish;
    private BoatStorage storage;

    public void ChangeDetails(FishData fish, BoatStorage storage) 
    {
        this.storage = storage;
        sellButton.interactable = storage.InShop;
        if (fish == null)
        {
            detailsParent.SetActive(false);
            // Quantity 0 caps the field at 0 while nothing is selected.
            quantity = 0;
        }
        else 
        {
            detailsParent.SetActive(true);            
            nameText.text = fish.name;
            detailsText.text = string.Format("{0}kg\n£{1:0.00}", fish.Mass, fish.Value);
        }

        selectedFish = fish;
    }

    public void ChangeQuantity(int newQuantity)
    {
        quantity = newQuantity;
        quantityText.text = "x" + newQuantity;
        totalText.text = string.Format("{0}kg\n£{1:0.00}", newQuantity * selectedFish.Mass, newQuantity * selectedFish.Value);
        // The current count is clamped down when the stock shrinks. OnDropValueChange keeps the
        // field to digits, so int.Parse reads it.
        dropInput.text = Mathf.Clamp(int.Parse(dropInput.text), 0, quantity).ToString();
    }

    public void OnDropValueChange(string s) 
    {
        // Stepping i back after a removal rechecks the character that slid into that index, so
        // "1a2" becomes "12".
        for (int i = 0; i < s.Length; i++) 
        {
            if (!char.IsDigit(s[i]))
                s = s.Remove(i--, 1);
        }

        // An empty field, or a digit run too long for an int, fails to parse here.
        if (!int.TryParse(s, out int total))
            total = 0;

        // A value above the stock is replaced by the stock, and input that fails to parse reads
        // as 0.
        s = Mathf.Min(total, quantity).ToString();

        dropInput.text = s;
    }

    public void Increment()
    {
        // Example: field "3" with quantity 3 stays at 3 on Increment, and Decrement gives 2.
        dropInput.text = Mathf.Clamp(int.Parse(dropInput.text) + 1, 0, quantity).ToString();
    }

    public void Decrement()
    {
        dropInput.text = Mathf.Clamp(int.Parse(dropInput.text) - 1, 0, quantity).ToString();
    }

    public void None()
    {
        dropInput.text = 0.ToString();
    }

    public void All()
    {
        dropInput.text = quantity.ToString();
    }

    public void Dump() 
    {
        // The amount passed is the field value, held within 0..quantity by the handlers above.
        storage.DumpFish(selectedFish, int.Parse(dropInput.text));
    }

    public void Sell()
    {
        storage.SellFish(selectedFish, int.Parse(dropInput.text));
    }
}
