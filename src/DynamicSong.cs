using UnityEngine;

/// <summary>
/// A boss track in segments, each a clip that loops until the music moves on to the next one.
/// </summary>
[CreateAssetMenu(fileName = "Dynamic Song", menuName = "Audio/Dynamic Song")]
public class DynamicSong : ScriptableObject
{
    [SerializeField] private AudioClip[] segments;
    [SerializeField] private float beatsPerMinute = 120f;
    [SerializeField] private int beatsPerBar = 4;

    public int SegmentCount => segments.Length;
    /// <summary>
    /// Seconds per bar; 120 beats per minute in bars of 4 gives 2.
    /// </summary>
    public float BarLength => 60f / beatsPerMinute * beatsPerBar;

    public AudioClip GetSegment(int index) => segments[index];
}
