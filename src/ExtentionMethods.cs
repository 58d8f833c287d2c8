/*
 * Array and audio helpers: pick a random element, or copy a OneShotData's settings onto an
 * AudioSource and play a clip once.
 */
using UnityEngine;

public static class ExtentionMethods
{
    /// <summary>
    /// Integer Random.Range excludes the upper bound, giving indices 0..Length-1.
    /// </summary>
    public static T GetRandom<T>(this T[] arr) { return arr[Random.Range(0, arr.Length)]; }

    public static void PlayOneShotData(this AudioSource source, AudioClip clip, OneShotData data, float volumeMultiplier = 1)
    {
        source.priority = data.Priority;
        source.volume = data.GetVolume * volumeMultiplier;
        source.pitch =  data.GetPitch;
        source.spatialBlend = data.SpacialBlend;
        source.minDistance = data.MinRange;
        source.maxDistance = data.Range;
        source.spread = data.Spread;
        source.PlayOneShot(clip);
    }
}
