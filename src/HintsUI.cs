/*
 * Cycles through hints taken from one of several string arrays. One integer asset picks the array
 * and another keeps the position within it.
 */
using UnityEngine;
using UI = UnityEngine.UI;

public class HintsUI : MonoBehaviour
{
    [SerializeField] private StringArraySO[] hints;

    [SerializeField] private IntegerSO hintArrayIndex;
    [SerializeField] private IntegerSO hintIndex;

    private UI.Text text;

    private void Start()
    {
        text = GetComponent<UI.Text>();
        hintArrayIndex.ChangedByAmount += OnChangeHintArrayIndex;
    }

    private void OnDestroy()
    {
        hintArrayIndex.ChangedByAmount -= OnChangeHintArrayIndex;
    }

    public void NewHint()
    {
        var array = hints[hintArrayIndex.Value];

        text.text = array.Get(hintIndex.Value);
        // Wraps around: with three hints, index 2 shows the last hint and the position moves back
        // to 0.
        hintIndex.Value = (hintIndex.Value + 1) % array.Length;
    }

    private void OnChangeHintArrayIndex(int amount)
    {
        // Any nonzero change of array resets the position to the start.
        if (amount == 0) { return; }

        hintIndex.Value = 0;
    }
}
