/*
 * Fills the journal's details panel for one entry. The title and description are always set, then
 * either the monster panel listing weak points or the fish panel with mass and price is shown,
 * depending on the entry's type.
 */
using System.Text;
using UnityEngine;
using UI = UnityEngine.UI;

public class JournalEntryDetailsUI : MonoBehaviour
{
    [SerializeField] private GameObject monsterDetails;
    [SerializeField] private GameObject fishDetails;

    [Space]
    [SerializeField] private UI.Text title;
    [SerializeField] private UI.Text description;

    [Header("Monster")]
    [SerializeField] private UI.Text weakPoints;

    [Header("Fish")]
    [SerializeField] private UI.Text mass;
    [SerializeField] private UI.Text value;

    public void ShowDetails(JournalEntry entry)
    {
        title.text = entry.Title;
        description.text = entry.Description;

        switch (entry.Type)
        {
            case JournalEntry.EntryType.Monster:
                fishDetails.SetActive(false);
                monsterDetails.SetActive(true);

                // Weak point names and their known flags are read as parallel arrays, so the flags
                // need at least as many items as the names.
                var monster = entry as MonsterJournal;

                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < monster.WeakPoints.Length; i++)
                {
                    if (monster.KnowsWeakPoints[i])
                    {
                        builder.AppendLine(monster.WeakPoints[i]);
                    }
                    else
                    {
                        // An unknown weak point still takes a line, shown as ???, so the number of
                        // weak points stays visible.
                        builder.AppendLine("???");
                    }
                }

                weakPoints.text = builder.ToString();

                break;

            case JournalEntry.EntryType.Fish:
                monsterDetails.SetActive(false);
                fishDetails.SetActive(true);

                var fish = (entry as FishJournal).Data;

                mass.text = $"{fish.Mass}kg";
                // Formats 12.5 as $12.50.
                value.text = fish.Value.ToString("$0.00");

                break;
        }
    }

    private void OnDisable()
    {
        // Clearing on disable means a reopened journal starts with an empty panel.
        Hide();
    }

    public void Hide()
    {
        title.text = string.Empty;
        description.text = string.Empty;

        monsterDetails.SetActive(false);
        fishDetails.SetActive(false);
    }
}
