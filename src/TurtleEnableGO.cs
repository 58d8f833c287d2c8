/*
 * Shows or hides one GameObject through the ITurtleEnable switch and remembers the last value set.
 */
using UnityEngine;

public class TurtleEnableGO : MonoBehaviour,ITurtleEnable
{
    [SerializeField] private GameObject go;
    private bool isEnabled;

    public bool Enabled
    {
        get => isEnabled;
        set
        {
            go.SetActive(value);
            isEnabled = value;
        }
    }
}
