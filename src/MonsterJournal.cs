/*
 * Journal entry for a monster, holding weak point names and a known flag for each.
 * DiscoverWeakPoint sets one flag and never clears it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Monster", menuName = "Journal Entry/Monster")]
public class MonsterJournal : JournalEntry
{
    [SerializeField] private bool[] knowsWeakPoints;
    [SerializeField] private string[] weakPoints;

    public override EntryType Type => EntryType.Monster;

    public bool[] KnowsWeakPoints => knowsWeakPoints;
    public string[] WeakPoints => weakPoints;

    public void DiscoverWeakPoint(int index)
    {
        knowsWeakPoints[index] = true;
    }
}
