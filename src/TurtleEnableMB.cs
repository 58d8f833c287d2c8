/*
 * Turns one component on or off through the ITurtleEnable switch and remembers the last value set.
 */
using UnityEngine;

public class TurtleEnableMB : MonoBehaviour,ITurtleEnable
{
    [SerializeField] private MonoBehaviour mb;
    private bool isEnabled;

    public bool Enabled
    {
        get => isEnabled;
        set
        {
            mb.enabled = value;
            isEnabled = value;
        }
    }
}
