/*
 * Builds the journal list from every JournalEntry asset in the Resources Journal folder, putting
 * rows into monster and fish columns, and shows details for a clicked row. Opening shows the panel
 * and pauses the game; closing hides it, clears the details and resumes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Journal : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private GameObject parent;

    [SerializeField] private GameObject entryPrefab;
    [SerializeField] private Transform monsterParent;
    [SerializeField] private Transform fishParent;
    [SerializeField] private JournalEntryDetailsUI detailsUI;

    [SerializeField] private PauseManager pause;

    private void Start()
    {
        var entries = Resources.LoadAll<JournalEntry>("Journal");

        foreach (var entry in entries)
        {
            var go = Instantiate(entryPrefab, entry.Type == JournalEntry.EntryType.Monster ? monsterParent : fishParent);

            go.GetComponent<JournalEntryUI>().Initialise(entry);
        }

        // The journal starts closed once its rows are built.
        Close();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Every hovered object is checked. A discovered entry fills the details panel, while an
        // undiscovered one clears it.
        foreach (var go in eventData.hovered)
        {
            if (go.TryGetComponent(out JournalEntryUI entryUI))
            {
                if (entryUI.Entry.Discovered)
                {
                    detailsUI.ShowDetails(entryUI.Entry);
                }
                else
                {
                    detailsUI.Hide();
                }
            }
        }
    }

    public void Open()
    {
        parent.SetActive(true);
        pause.Pause();
    }

    public void Close()
    {
        parent.SetActive(false);
        detailsUI.Hide();
        pause.Resume();
    }
}
