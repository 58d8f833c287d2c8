/*
 * Passes a discovery on to the linked journal entry.
 */
using UnityEngine;

public class Discoverable : MonoBehaviour
{
    [SerializeField] private JournalEntry entry;

    public void Discover()
    {
        entry.Discover();
    }
}
