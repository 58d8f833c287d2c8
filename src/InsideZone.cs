/*
 * Muffles the outside audio mixer as the camera nears this point and reports when it is within
 * radius, invoking the trigger on each such frame.
 */
using UnityEngine;
using UnityEngine.Audio;

public class InsideZone : MonoBehaviour, ITutorialTrigger
{
	[SerializeField]
	private float radius = 10f;
	[SerializeField]
	private float power = 2f;
	[SerializeField]
	private Transform cam;
	[SerializeField]
	private float outsideVolumeChange = 5f;
	[SerializeField]
	private float outsideCutoffChange = 10_000f;
	[SerializeField]
	private AudioMixer outsideAudio;
	public bool Inside { get; private set; }
	private System.Action trigger;

	private void Update()
	{
		float distFrac = (cam.position - transform.position).magnitude / radius;
		// With power 2 at half the radius: 1 - 0.5^4 = 0.9375, giving volume -4.69 and cutoff
		// 22000 - 9375 = 12625; at or past the radius it is 0.
		float ret = Mathf.Max(0, 1f - Mathf.Pow(distFrac, 2f * power));

		outsideAudio.SetFloat("OutsideVolume", -ret * outsideVolumeChange);
		outsideAudio.SetFloat("OutsideCutoff", 22_000f - ret * outsideCutoffChange);

		Inside = ret != 0;

		if (trigger != null && Inside)
		{
			trigger.Invoke();
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireSphere(transform.position, radius);
	}

	public System.Action OnTriggerAction
	{
		get
		{
			return trigger;
		}
		set
		{
			trigger = value;
		}
	}
}
