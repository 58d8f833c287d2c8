/*
 * Plays wind louder the faster this object moves, measured as squared displacement per physics
 * step, and turns it off below a threshold.
 */
using UnityEngine;

public class WindAudio : MonoBehaviour, IOnOriginShift
{
	[SerializeField]
	private float volumePerVelo = 0.01f;
	[SerializeField]
	[Range(0f, 1f)]
	private float maxVolume = 0.6f;
	[SerializeField]
	[Range(0f, 1f)]
	private float threshold = 0.1f;
	[SerializeField]
	private AudioSource windSource;

	private Vector3 lastPos;

	private void OnEnable()
	{
		OriginShifting.AddShift(this);
	}

	private void OnDisable()
	{
		OriginShifting.RemoveShift(this);
	}

	private void FixedUpdate()
	{
		// Moving 5 units a step gives 25 × 0.01 - 0.1 = 0.15; 2 units gives -0.06 and disables the
		// source.
		float volume = (transform.position - lastPos).sqrMagnitude * volumePerVelo - threshold;
		windSource.volume = Mathf.Min(volume, maxVolume);
		windSource.enabled = volume > 0;

		lastPos = transform.position;
	}

	public void OnShift(Vector3 offset, Vector3 worldOrigin)
	{
		// Moving lastPos with the origin keeps the shift's jump from counting as movement.
		lastPos += offset;
	}
}
