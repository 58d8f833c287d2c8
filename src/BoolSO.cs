using System;
using UnityEngine;

/// <summary>
/// A bool shared through an asset. Every set raises ChangedFrom with the previous value.
/// </summary>
[CreateAssetMenu(fileName = "Bool", menuName = "Variables/Bool")]
public class BoolSO : ScriptableObject
{
    [SerializeField] private bool value;

    public event Action<bool> ChangedFrom;

    public bool Value
    {
        get => value;
        set
        {
            bool old = this.value;
            this.value = value;
            ChangedFrom?.Invoke(old);
        }
    }
}
