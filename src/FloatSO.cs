using System;
using UnityEngine;

/// <summary>
/// A float shared through an asset. Every set raises ChangedByAmount with the change, new minus old.
/// </summary>
[CreateAssetMenu(fileName = "Float", menuName = "Variables/Float")]
public class FloatSO : ScriptableObject
{
    [SerializeField] private float value;

    public event Action<float> ChangedByAmount;

    public float Value
    {
        get => value;
        set
        {
            float old = this.value;
            this.value = value;
            ChangedByAmount?.Invoke(value - old);
        }
    }
}
