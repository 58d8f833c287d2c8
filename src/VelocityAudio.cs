/*
 * Drives several AudioSources from a rigidbody's motion each frame: volume eases toward a
 * speed-based target and pitch follows speed directly, each capped by its own settings.
 */
using UnityEngine;

public class VelocityAudio : MonoBehaviour
{
	[System.Serializable]
	private struct Source
	{
		[SerializeField]
		private AudioSource source;

		[Space]
		[SerializeField]
		private float volumeMult;
		[SerializeField]
		private float minVolume;
		[SerializeField]
		private float maxVolume;

		[Space]
		[SerializeField]
		private float pitchMult;
		[SerializeField]
		private float minPitch;
		[SerializeField]
		private float maxPitch;

		[Space]
		[SerializeField]
		private float verticalVelocityMult;

		[SerializeField]
		private bool underwater;

		public Source(
			AudioSource source,
			float volumeMult,
			float minVolume,
			float maxVolume,
			float pitchMult,
			float minPitch,
			float maxPitch,
			float verticalVelocityMult,
			bool underwater
		)
		{
			this.source = source;
			this.volumeMult = volumeMult;
			this.minVolume = minVolume;
			this.maxVolume = maxVolume;
			this.pitchMult = pitchMult;
			this.minPitch = minPitch;
			this.maxPitch = maxPitch;
			this.verticalVelocityMult = verticalVelocityMult;
			this.underwater = underwater;
		}

		public void UpdateAudio(float mag, float verticalVelocity, bool inWater)
		{
			// The target is minVolume plus speed and vertical-speed terms, capped at maxVolume;
			// sources marked underwater drop to minVolume out of water. Lerp by deltaTime × 2
			// eases toward it, about 0.033 per frame at 60 fps.
			source.volume = Mathf.Lerp(source.volume, Mathf.Min(minVolume + (underwater && !inWater ? 0f : mag * volumeMult + Mathf.Abs(verticalVelocity) * verticalVelocityMult), maxVolume), Time.deltaTime * 2f);
			source.pitch = Mathf.Min(minPitch + mag * pitchMult, maxPitch);
		}
	}

	[SerializeField]
	private Rigidbody rb;
	[SerializeField]
	private Source[] sources;

	[SerializeField]
	private BuoyancyVolume engine;

	private void Update()
	{
		// Squared speed, not speed: a speed of 2 gives 4.
		float mag = rb.velocity.sqrMagnitude;
		foreach (var source in sources)
		{
			// Each struct copy still sets the shared AudioSource, so copying loses nothing.
			source.UpdateAudio(mag, rb.velocity.y, engine.IsInWater);
		}
	}
}
