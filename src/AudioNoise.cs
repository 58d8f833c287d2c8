/*
 * Wobbles the AudioSource on this object in volume and pitch each frame using Perlin noise, with a
 * random seed per instance so copies drift differently.
 */
using UnityEngine;

public class AudioNoise : MonoBehaviour
{
	[SerializeField]
	private float varianceFrequency = 0.5f;
	[SerializeField]
	private float volumeVariance = 0.3f;
	[SerializeField]
	private float pitchVariance = 0.3f;
	[SerializeField]
	private bool addVolume = true;
	[SerializeField]
	private bool addPitch;
	private AudioSource source;
	private float seed;
	private float initVolume;

	private void Start()
	{
		source = GetComponent<AudioSource>();
		seed = Random.value * 1000;
		initVolume = source.volume;
	}

	private void LateUpdate()
	{
		if (addVolume)
		{
			// Add mode nudges the current volume by roughly ±volumeVariance per frame, so changes
			// accumulate; set mode gives initVolume plus 0 to about volumeVariance.
			source.volume += 2f * (Mathf.PerlinNoise(seed, Time.time * varianceFrequency) - 0.5f) * volumeVariance;
		}
		else
		{
			source.volume = initVolume + Mathf.PerlinNoise(seed, Time.time * varianceFrequency) * volumeVariance;
		}

		if (addPitch)
		{
			// The seed and time offsets read a separate region of the noise, so pitch moves
			// independently of volume.
			source.pitch += 2f * (Mathf.PerlinNoise(seed + 12.159f, 5 + Time.time * varianceFrequency) - 0.5f) * pitchVariance;
		}
		else
		{
			source.pitch = 1 + Mathf.PerlinNoise(seed + 12.159f, 5 + Time.time * varianceFrequency) * pitchVariance;
		}
	}
}
