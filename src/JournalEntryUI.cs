using UnityEngine;
using UI = UnityEngine.UI;

public class JournalEntryUI : MonoBehaviour
{
    [SerializeField] private UI.Text text;

    private JournalEntry entry;

    public JournalEntry Entry => entry;

    public void Initialise(JournalEntry entry)
    {
        this.entry = entry;

        text.text = entry.Discovered ? entry.Title : "????";

        // Lets the row show its real title once the entry is discovered later on.
        entry.OnDiscover += Discover;
    }

    public void Discover()
    {
        text.text = entry.Title;
    }

    private void OnDestroy()
    {
        // The entry asset outlives the row, so the row stops listening when it goes.
        if (entry != null)
            entry.OnDiscover -= Discover;
    }
}
