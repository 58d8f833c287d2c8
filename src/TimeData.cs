using UnityEngine;

/// <summary>
/// A time-of-day preset.
/// </summary>
[CreateAssetMenu(fileName = "Time", menuName = "Time Data")]
public class TimeData : ScriptableObject
{
}
