/*
 * Flickers the Light by subtracting up to about 0.5 of Perlin noise from its starting intensity,
 * each light on its own random seed row.
 */
using UnityEngine;

public class FlameFlicker : MonoBehaviour
{
    private Light fireLight;
    private float intensity, seed;

    void Start()
    {
        fireLight = GetComponent<Light>();
        intensity = fireLight.intensity;
        seed = Random.Range(0, 150);
    }

    void Update()
    {
        fireLight.intensity = -0.5f * Mathf.PerlinNoise(seed, Time.time * 2) + intensity;
    }
}
