/*
 * Streams biome chunks around the player on a square grid of chunk coordinates. StartSpawn builds
 * one prop pool per biome type, spawns the (2·chunkResolution+1)² cells around the player and
 * starts ActivateTick. Update then moves one chunk at a time, dropping the trailing row or column
 * and spawning the leading one. Spawned biomes start disabled, and ActivateTick enables or
 * disables one per tick by distance. worldOrigin, kept current by origin shifting, converts
 * between shifted scene positions and the absolute positions used for coordinates and noise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BiomeManager : MonoBehaviour, IOnOriginShift
{
	[Space]
	[SerializeField]
	private Transform player;

	[SerializeField]
	private Transform biomeParent;
	[SerializeField]
	private Transform poolParent;

	[Space]
	[SerializeField]
	private BiomeSettings[] biomes;

	[SerializeField]
	private float spawnRange = 1000;
	[SerializeField]
	private int chunkResolution = 8;

	[SerializeField]
	private float activateRange = 1000;

	private Dictionary<BiomeType, Pool<GameObject>> pools = new Dictionary<BiomeType, Pool<GameObject>>();

	private Dictionary<Vector2Int, GameObject> spawnedBiomes = new Dictionary<Vector2Int, GameObject>();
	/// <summary>
	/// Same biomes as a list, giving ActivateTick an index to cycle through.
	/// </summary>
	private List<Transform> spawned = new List<Transform>();
	/// <summary>
	/// A list, so a coordinate can be blocked more than once and each RemoveSpawnBlock call clears
	/// one entry; blocking only stops future spawns.
	/// </summary>
	private List<Vector2Int> blockSpawn = new List<Vector2Int>();
	private Vector3 worldOrigin;
	private Vector2Int playerCoord;

	private void OnEnable()
	{
		OriginShifting.AddShift(this);
	}

	private void OnDisable()
	{
		OriginShifting.RemoveShift(this);
	}

	public void StartSpawn()
	{
		foreach (var biome in biomes)
		{
			pools.Add(biome.Biome, biome.CreatePool(poolParent));
		}

		playerCoord = PosToCoord(player.position);

		// With chunkResolution 8 this covers 17 × 17 = 289 cells.
		for (int i = -chunkResolution; i <= chunkResolution; i++)
		{
			for (int j = -chunkResolution; j <= chunkResolution; j++)
			{
				Vector2Int pos = new Vector2Int(playerCoord.x + i, playerCoord.y + j);
				if (CanSpawn(pos))
				{
					TrySpawnBiome(pos);
				}
			}
		}

		StartCoroutine(ActivateTick());
	}

	private void Update()
	{
		Vector2Int target = PosToCoord(player.position);
		while (target != playerCoord)
		{
			// One chunk along one axis a step, so a diagonal or longer move updates every row
			// and column it crosses.
			Vector2Int newCoord = target.x != playerCoord.x
				? new Vector2Int(playerCoord.x + (target.x > playerCoord.x ? 1 : -1), playerCoord.y)
				: new Vector2Int(playerCoord.x, playerCoord.y + (target.y > playerCoord.y ? 1 : -1));
			if (newCoord.x > playerCoord.x)
			{
				// Moving +x with chunkResolution 8 and the player at x 0, the column at x -8 is
				// removed and the column at x 9 spawned, keeping the window 17 wide.
				for (int i = -chunkResolution; i <= chunkResolution; i++)
				{
					Remove(new Vector2Int(playerCoord.x - chunkResolution, playerCoord.y + i));

					Vector2Int pos = new Vector2Int(newCoord.x + chunkResolution, newCoord.y + i);
					if (CanSpawn(pos))
					{
						TrySpawnBiome(pos);
					}
				}
			}
			else if (newCoord.x < playerCoord.x)
			{
				for (int i = -chunkResolution; i <= chunkResolution; i++)
				{
					Remove(new Vector2Int(playerCoord.x + chunkResolution, playerCoord.y + i));

					Vector2Int pos = new Vector2Int(newCoord.x - chunkResolution, newCoord.y + i);
					if (CanSpawn(pos))
					{
						TrySpawnBiome(pos);
					}
				}
			}
			else if (newCoord.y > playerCoord.y)
			{
				for (int i = -chunkResolution; i <= chunkResolution; i++)
				{
					Remove(new Vector2Int(playerCoord.x + i, playerCoord.y - chunkResolution));

					Vector2Int pos = new Vector2Int(newCoord.x + i, newCoord.y + chunkResolution);
					if (CanSpawn(pos))
					{
						TrySpawnBiome(pos);
					}
				}
			}
			else
			{
				for (int i = -chunkResolution; i <= chunkResolution; i++)
				{
					Remove(new Vector2Int(playerCoord.x + i, playerCoord.y + chunkResolution));

					Vector2Int pos = new Vector2Int(newCoord.x + i, newCoord.y - chunkResolution);
					if (CanSpawn(pos))
					{
						TrySpawnBiome(pos);
					}
				}
			}

			playerCoord = newCoord;
		}
	}

	private void TrySpawnBiome(Vector2Int spawnPos)
	{
		// Converts the coordinate back to an absolute position: with spawnRange 1000 and
		// chunkResolution 8, cell (2, -1) maps to (250, 0, -125).
		GameObject biome = TrySpawn(new Vector3(spawnPos.x, 0, spawnPos.y) / chunkResolution * spawnRange);
		if (biome != null)
		{
			// New biomes start disabled until ActivateTick finds them near; Initialise inside
			// TrySpawn has already filled the array Disable walks.
			biome.GetComponent<IActivate>().Disable();
			spawned.Add(biome.transform);
			spawnedBiomes.Add(spawnPos, biome);
		}
	}

	public bool CanSpawn(Vector2Int coord)
	{
		return !blockSpawn.Contains(coord);
	}

	public Vector2Int AddSpawnBlock(Vector3 pos)
	{
		var blockPos = PosToCoord(pos);
		blockSpawn.Add(blockPos);
		return blockPos;
	}

	public void RemoveSpawnBlock(Vector2Int coord)
	{
		blockSpawn.Remove(coord);
	}

	private IEnumerator ActivateTick()
	{
		int checkIndex = 0;
		WaitForSeconds wait = new WaitForSeconds(0.1f);
		while (isActiveAndEnabled)
		{
			if (spawned.Count > 0)
			{
				// Pre-increments then wraps, checking one biome per 0.1 s in round-robin order, so
				// with 289 biomes each is revisited about every 29 seconds.
				var biome = spawned[checkIndex = ++checkIndex % spawned.Count].GetComponent<IActivate>();

				if (biome != null)
				{
					var offset = spawned[checkIndex].position - player.position;
					if (biome.IsEnabled)
					{
						// The range test is on x and z separately, which gives a square around the
						// player rather than a circle.
						if (Mathf.Abs(offset.x) > activateRange || Mathf.Abs(offset.z) > activateRange)
						{
							biome.Disable();
						}
					}
					else if (Mathf.Abs(offset.x) <= activateRange && Mathf.Abs(offset.z) <= activateRange)
					{
						biome.Enable();
					}
				}
			}
			yield return wait;
		}
	}

	private void Remove(Vector2Int remove)
	{
		if (spawnedBiomes.TryGetValue(remove, out var biome))
		{
			spawnedBiomes.Remove(remove);
			// Props go back to the pool and are detached before Destroy, so they survive the
			// biome.
			biome.GetComponent<Biome>().Delete(pools);
			spawned.Remove(biome.transform);
			Destroy(biome);
		}
	}

	private GameObject TrySpawn(Vector3 pos)
	{
		GameObject ret = null;
		// Entries are tried in array order and the first whose noise passes wins; if none passes,
		// the cell stays empty.
		foreach (var biome in biomes)
		{
			ret = biome.TrySpawn(pos);
			if (ret != null)
			{
				// pos is absolute; subtracting worldOrigin places the biome in the current shifted
				// scene.
				ret.transform.position = pos - worldOrigin;
				ret.transform.parent = biomeParent;
				// halfWidth is a quarter of the chunk size: 1000 / 8 × 0.25 = 31.25.
				ret.GetComponent<Biome>().Initialise(pools[biome.Biome], spawnRange / chunkResolution * 0.25f);
				break;
			}
		}

		return ret;
	}

	private Vector2Int PosToCoord(Vector3 pos)
	{
		// Chunk size is spawnRange / chunkResolution, 125 by default, so absolute x 300 gives 8 ×
		// 300 / 1000 = 2.4, rounded to 2.
		pos += worldOrigin;
		return new Vector2Int
		{
			x = Mathf.RoundToInt(chunkResolution * pos.x / spawnRange),
			y = Mathf.RoundToInt(chunkResolution * pos.z / spawnRange)
		};
	}

	public void OnShift(Vector3 offset, Vector3 worldOrigin)
	{
		this.worldOrigin = worldOrigin;
	}

	[System.Serializable]
	private struct BiomeSettings
	{
		[SerializeField]
		private BiomeType biome;

		public BiomeType Biome { get => biome; }

		[SerializeField]
		private float frequency;
		[SerializeField]
		[Range(0, 1)]
		private float threshold;

		[SerializeField]
		private GameObject biomePrefab;
		[SerializeField]
		private float seed;

		[SerializeField]
		private GameObject[] prefabs;

		[SerializeField]
		private int maxProps;

		public BiomeSettings(BiomeType biome, float frequency, float threshold, GameObject biomePrefab, float seed, GameObject[] prefabs, int maxProps)
		{
			this.biome = biome;
			this.frequency = frequency;
			this.threshold = threshold;
			this.biomePrefab = biomePrefab;
			this.seed = seed;
			this.prefabs = prefabs;
			this.maxProps = maxProps;
		}

		public GameObject TrySpawn(Vector3 pos)
		{
			// Samples noise at the absolute position, offset by seed so each type differs; a
			// threshold near 1 makes the biome rare.
			if (Mathf.PerlinNoise(seed + pos.x * frequency, pos.z * frequency) > threshold)
			{
				return Instantiate(biomePrefab);
			}
			return null;
		}

		public Pool<GameObject> CreatePool(Transform pooledParent)
		{
			// Filled once with maxProps inactive props and shared by every biome of this type, so
			// maxProps caps how many of its props exist at once.
			Pool<GameObject> pool = new Pool<GameObject>(null, int.MaxValue);

			for (int i = 0; i < maxProps; i++)
			{
				var instance = Instantiate(prefabs.GetRandom(), pooledParent);
				var poolable = instance.GetComponentInChildren<IGeneralPoolable>();
				if (poolable != null)
				{
					poolable.OnPush(pool);
				}
				instance.SetActive(false);
				pool.Push(instance);
			}

			return pool;
		}
	}
}
