/*
 * Fills one biome chunk with props from its type's pool and switches the IActivate components
 * under it on and off. Initialise must run first: it places the props and then gathers the
 * IActivate array that Enable and Disable walk. Delete hands every child prop back to the pool and
 * detaches it, so destroying the biome object leaves the props intact.
 */
using System.Collections.Generic;
using UnityEngine;

public class Biome : MonoBehaviour, IActivate
{
	[SerializeField]
	private BiomeType type;

	[SerializeField]
	private int maxProps = 4;
	[SerializeField]
	private int minProps = 2;
	[SerializeField]
	private float padding = 10f;

	[Space]
	[SerializeField]
	private float maxScale = 10;

	[SerializeField]
	private float zVariation = 5;

	private IActivate[] activates;
	private bool isEnabled;

	public bool IsEnabled
	{
		get
		{
			return isEnabled;
		}
	}

	public void Initialise(Pool<GameObject> pool, float halfWidth)
	{
		// The integer Random.Range excludes maxProps, so gridSize runs from minProps to maxProps-1.
		// The grid is gridSize×gridSize.
		int gridSize = Random.Range(minProps, maxProps);
		// Each grid point is jittered by up to offset units; with halfWidth 31.25 and padding 10
		// that is 21.25.
		float offset = halfWidth - padding;
		for (int i = 0; i < gridSize; i++)
		{
			for (int j = 0; j < gridSize; j++)
			{
				if (pool.IsEmpty)
				{
					// Leaves only the inner loop, but later rows also stop at once because nothing
					// refills the pool here.
					break;
				}
				Vector3 point = transform.position + new Vector3((i - gridSize / 2f) * halfWidth, 0, (j - gridSize / 2f) * halfWidth) + Random.onUnitSphere * offset;
				var prop = InitProp(pool);
				prop.position = new Vector3(point.x, Ocean.Instance.GetHeightAtPos(point) + Random.Range(-zVariation, zVariation), point.z);
			}
		}
		activates = GetComponentsInChildren<IActivate>();
	}

	private Transform InitProp(Pool<GameObject> pool)
	{
		Transform prop = pool.Pop().transform;
		prop.parent = transform;
		prop.eulerAngles = new Vector3(0f, Random.value * 360f, 0f);
		prop.localScale = Vector3.one * Random.Range(1f, maxScale);
		prop.gameObject.SetActive(true);
		var generalPoolable = prop.GetComponentInChildren<IGeneralPoolable>();
		if (generalPoolable != null)
		{
			generalPoolable.OnPop();
		}
		return prop;
	}

	public void Delete(Dictionary<BiomeType, Pool<GameObject>> pools)
	{
		Pool<GameObject> pool = pools[type];
		foreach (Transform item in transform)
		{
			item.gameObject.SetActive(false);
			pool.Push(item.gameObject);
			if (item.TryGetComponent(out IGeneralPoolable gamePoolable))
			{
				gamePoolable.OnPush(pool);
			}
		}
		transform.DetachChildren();
	}

	public void Enable()
	{
		foreach (var activate in activates)
		{
			// activates includes this Biome itself, so it is skipped to keep Enable and Disable
			// from calling themselves again.
			if (activate != (IActivate)this && activate != null)
			{
				activate.Enable();
			}
		}
		isEnabled = true;
	}

	public void Disable()
	{
		foreach (var activate in activates)
		{
			if (activate != (IActivate)this && activate != null)
			{
				activate.Disable();
			}
		}
		isEnabled = false;
	}
}
