using UnityEngine;

/// <summary>
/// A sound effect: its clips and the AudioSource settings to play them with. Volume and pitch are
/// picked anew within their ranges on every read.
/// </summary>
[CreateAssetMenu(fileName = "One Shot", menuName = "Audio/One Shot")]
public class OneShotData : ScriptableObject
{
    [SerializeField] private AudioClip[] clips;
    [SerializeField, Range(0, 256)] private int priority = 128;
    [SerializeField, Range(0, 1)] private float minVolume = 1f;
    [SerializeField, Range(0, 1)] private float maxVolume = 1f;
    [SerializeField, Range(-3, 3)] private float minPitch = 0.95f;
    [SerializeField, Range(-3, 3)] private float maxPitch = 1.05f;
    [SerializeField, Range(0, 1)] private float spacialBlend = 1f;
    [SerializeField] private float minRange = 1f;
    [SerializeField] private float range = 500f;
    [SerializeField, Range(0, 360)] private float spread;

    /// <summary>
    /// A random clip of the data; an empty clip list throws.
    /// </summary>
    public AudioClip GetClip => clips.GetRandom();
    public int Priority => priority;
    public float GetVolume => Random.Range(minVolume, maxVolume);
    public float GetPitch => Random.Range(minPitch, maxPitch);
    public float SpacialBlend => spacialBlend;
    public float MinRange => minRange;
    public float Range => range;
    public float Spread => spread;
}
