/*
 * Swaps an intact mesh for its pre-broken pieces when destroyed, plays particles at the hit, and
 * after killTime either returns itself to the pool it last came from or destroys the object.
 * OnPush restores the intact state, including each piece's starting local position saved in Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FractureDestruction : MonoBehaviour, IDestructible, IGeneralPoolable
{
	[SerializeField]
	private float killTime = 5f;

	[SerializeField]
	private GameObject celParent;
	[SerializeField]
	private MeshRenderer[] meshRenderers;
	[SerializeField]
	private Collider collider;
	[SerializeField]
	private GameObject bottom;
	[SerializeField]
	private GameObject root;

	[Space]
	[SerializeField]
	private ParticleGroup particles;

	private Pool<GameObject> pool;

	private Vector3[] celPositions;

	private void Start()
	{
		celPositions = new Vector3[celParent.transform.childCount];
		for (int i = 0; i < celPositions.Length; i++)
		{
			celPositions[i] = celParent.transform.GetChild(i).localPosition;
		}
	}

	public void Destroy(Vector3 point, Vector3 velocity)
	{
		foreach (var item in meshRenderers)
		{
			item.enabled = false;
		}
		collider.enabled = false;
		bottom.SetActive(true);
		celParent.SetActive(true);

		particles.transform.position = point;
		particles.transform.forward = velocity;
		particles.Play();

		StartCoroutine(KillTimer());
	}

	private IEnumerator KillTimer()
	{
		yield return new WaitForSeconds(killTime);

		particles.Stop();

		if (pool != null)
		{
			pool.Push(root);
			OnPush(pool);
		}
		else
		{
			// The single argument resolves to Unity's Object.Destroy, not this class's
			// two-argument Destroy.
			Destroy(gameObject);
		}
	}

	public void OnPush(Pool<GameObject> pool)
	{
		foreach (var item in meshRenderers)
		{
			item.enabled = true;
		}

		// OnPush can run before Start, since CreatePool calls it right after Instantiate, when
		// celPositions is still null.
		if (celPositions != null)
		{
			var celTransform = celParent.transform;
			for (int i = 0; i < celPositions.Length; i++)
			{
				celTransform.GetChild(i).localPosition = celPositions[i];
			}
		}
		collider.enabled = true;
		bottom.SetActive(false);
		celParent.SetActive(false);

		root.SetActive(false);

		this.pool = pool;
	}

	public void OnPop()
	{
		root.SetActive(true);
	}
}
