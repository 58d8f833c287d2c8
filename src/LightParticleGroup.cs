using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Particle group that also flashes a light and fades it out over fadeTime seconds.
/// </summary>
public class LightParticleGroup : ParticleGroup
{
    [SerializeField] private Light onLight;
    [SerializeField] private float fadeTime = 1;

    private float intensity;

    private void Start()
    {
        intensity = onLight.intensity;
    }

    public override void Play()
    {
        base.Play();
        StopAllCoroutines();
        StartCoroutine(FadeLight());
    }

    private IEnumerator FadeLight()
    {
        // Resets to full intensity, so a replay during a fade starts bright. Play stops the older
        // coroutine first.
        onLight.intensity = intensity;
        onLight.enabled = true;
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / fadeTime;
            onLight.intensity = Mathf.Lerp(intensity, 0, t);

            yield return null;
        }
        // The light is disabled at the end, so at zero it costs nothing.
        onLight.enabled = false;
    }
}
