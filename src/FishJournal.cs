/*
 * Journal entry typed as Fish that carries the fish's data asset for the details panel.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Fish", menuName = "Journal Entry/Fish")]
public class FishJournal : JournalEntry
{
    [SerializeField] private FishData data;

    public override EntryType Type => EntryType.Fish;

    public FishData Data => data;
}
