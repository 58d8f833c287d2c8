/*
 * Displays a float asset's value as text with a prefix, a suffix and fixed decimals, and refreshes
 * whenever the asset reports a change.
 */
using UnityEngine;
using UI = UnityEngine.UI;

public class FloatText : MonoBehaviour
{
    [SerializeField] private FloatSO amount;
    [SerializeField] private string prefix = "";
    [SerializeField] private string suffix = "";
    [SerializeField] private int decimalPlaces = 2;

    private UI.Text text;
    private string param;

    private void Start()
    {
        text = GetComponent<UI.Text>();
        
        // Builds a composite format string: two places gives {0:0.00}, so 3.14159 shows as 3.14.
        param = "{0:0.";
        for (int i = 0; i < decimalPlaces; i++)
        {
            param += "0";
        }
        param += "}";

        amount.ChangedByAmount += UpdateText;
        UpdateText(amount.Value);
    }

    private void UpdateText(float x)
    {
        text.text = prefix + string.Format(param, amount.Value) + suffix;
    }

    private void OnDestroy()
    {
        amount.ChangedByAmount -= UpdateText;
    }
}
