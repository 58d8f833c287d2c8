using UnityEngine;

/// <summary>
/// A kind of fish that can be caught: its mass in the hold and its sale value.
/// </summary>
[CreateAssetMenu(fileName = "Fish Data", menuName = "Fish Data")]
public class FishData : ScriptableObject
{
    [SerializeField] private float mass = 1f;
    [SerializeField] private float value = 1f;

    public float Mass => mass;
    public float Value => value;
}
