using System;
using UnityEngine;

/// <summary>
/// An int shared through an asset. Every set raises ChangedByAmount with the change, new minus old.
/// </summary>
[CreateAssetMenu(fileName = "Integer", menuName = "Variables/Integer")]
public class IntegerSO : ScriptableObject
{
    [SerializeField] private int value;

    public event Action<int> ChangedByAmount;

    public int Value
    {
        get => value;
        set
        {
            int old = this.value;
            this.value = value;
            ChangedByAmount?.Invoke(value - old);
        }
    }
}
