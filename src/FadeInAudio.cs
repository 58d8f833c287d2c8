/*
 * Fades the AudioSource on this object between two volumes over set times. It starts playback on
 * fade-in, and pauses and disables the source when a fade ends at zero volume. Start caches the
 * source, so FadeIn and FadeOut need to come after it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FadeInAudio : MonoBehaviour
{
    [SerializeField] float fadeInTime = 1;
    [SerializeField] float fadeOutTime = 1;
    [SerializeField] float fadeOutVolume;
    [SerializeField] float fadeInVolume = 1;
    AudioSource source;
    void Start()
    {
        source = GetComponent<AudioSource>();
    }

    public void FadeIn()
    {
        source.enabled = true;
        source.Play();
        // A new fade replaces one still running.
        StopAllCoroutines();
        StartCoroutine(Fade(fadeInVolume, fadeInTime));

    }

    public void FadeOut()
    {
    
        StopAllCoroutines();
        StartCoroutine(Fade(fadeOutVolume, fadeOutTime));

    }

    IEnumerator Fade(float v, float time)
    {
        float initial = source.volume;
        float t = 0;
        while (t < 1)
        {
            // Each frame adds its share of the fade time to t. Mathf.Lerp clamps t, so an
            // overshoot on the last frame lands exactly on v.
            t += Time.deltaTime / time;
            source.volume = Mathf.Lerp(initial, v, t);
            yield return null;
        }
        if (source.volume == 0)
        {
            source.enabled = false;
            source.Pause();
        }
    }
}
