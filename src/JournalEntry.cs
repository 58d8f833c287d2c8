/*
 * Base asset for journal entries, holding the title, the description and the discovered flag.
 */
using System;
using UnityEngine;

public abstract class JournalEntry : ScriptableObject
{
    public enum EntryType
    {
        Monster,
        Fish
    }

    [SerializeField] private string title = string.Empty;
    [SerializeField][TextArea] private string description = string.Empty;
    [SerializeField] private bool discovered;

    public Action OnDiscover;

    public abstract EntryType Type { get; }

    public bool Discovered => discovered;
    public string Title => title;
    public string Description => description;

    public void Discover()
    {
        // Discovery happens once: later calls return before the event and the alert, so row labels
        // and the banner react a single time.
        if (discovered) { return; }

        discovered = true;
        OnDiscover?.Invoke();

        DiscoverAlert.Instance.Discover(title);
    }
}
