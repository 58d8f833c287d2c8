using UnityEngine;

/// <summary>
/// Storm lightning around the player while WeatherManager sets a storminess above 0. Each strike is
/// either a branching LineLightning bolt nearby, which borrows a pooled light and one of maxBolts
/// slots through which it lights the clouds, or a distant pooled Lightning flash.
/// </summary>
public class LightningSpawner : MonoBehaviour
{
    private static readonly int lightningID = Shader.PropertyToID("_Lightning");

    [SerializeField] private Transform player;
    [SerializeField] private Material clouds;
    [Space]
    [SerializeField] private GameObject lineLightningPrefab;
    [SerializeField] private GameObject lightPrefab;
    [SerializeField] private GameObject strikePrefab;
    [SerializeField] private int maxBolts = 4;
    /// <summary>
    /// Seconds between strikes at storminess 1; lower storminess stretches them, 0.5 doubles them.
    /// </summary>
    [Space]
    [SerializeField] private float minInterval = 2f;
    [SerializeField] private float maxInterval = 8f;
    [SerializeField, Range(0, 1)] private float boltChance = 0.5f;
    [SerializeField] private float boltHeight = 100f;
    [SerializeField] private float minBoltDistance = 60f;
    [SerializeField] private float maxBoltDistance = 300f;
    [SerializeField] private float minStrikeDistance = 300f;
    [SerializeField] private float maxStrikeDistance = 800f;

    private GameObjectPool linePool;
    private GameObjectPool lightPool;
    private Pool<GameObject> strikePool;
    /// <summary>
    /// The light each slot has lent out, null while the slot is free.
    /// </summary>
    private GameObject[] slots;
    /// <summary>
    /// Per slot: the flash position in xyz and its intensity in w, for the cloud shader.
    /// </summary>
    private Vector4[] slotSettings;
    private float storminess;
    private float wait;

    private void Awake()
    {
        // Branches are pooled too: a bolt with the default LineLightning depths has about 50.
        linePool = new GameObjectPool(lineLightningPrefab, transform, 64, 64 * maxBolts);
        lightPool = new GameObjectPool(lightPrefab, transform, maxBolts, maxBolts);
        strikePool = new Pool<GameObject>(CreateStrike, int.MaxValue);
        slots = new GameObject[maxBolts];
        slotSettings = new Vector4[maxBolts];
        clouds.SetVectorArray(lightningID, slotSettings);
    }

    private void Update()
    {
        if (storminess > 0f)
        {
            wait -= Time.deltaTime;
            if (wait <= 0f)
            {
                wait = Random.Range(minInterval, maxInterval) / storminess;
                if (Random.value < boltChance)
                {
                    StartBolt();
                }
                else
                {
                    Strike();
                }
            }
        }
    }

    /// <summary>
    /// 0 stops the storm; the first strike of a new storm comes after one full wait.
    /// </summary>
    public void SetStorminess(float storminess)
    {
        if (this.storminess <= 0f && storminess > 0f)
        {
            wait = Random.Range(minInterval, maxInterval) / storminess;
        }
        this.storminess = storminess;
    }

    public GameObject GetLineLightning()
    {
        return linePool.Pop();
    }

    public void ChangeLightSettings(Vector3 pos, float intensity, int index)
    {
        slotSettings[index] = new Vector4(pos.x, pos.y, pos.z, intensity);
        clouds.SetVectorArray(lightningID, slotSettings);
    }

    /// <summary>
    /// A bolt gives its light back when it has faded, which frees its slot.
    /// </summary>
    public void PushLight(GameObject light)
    {
        int index = System.Array.IndexOf(slots, light);
        slots[index] = null;
        ChangeLightSettings(Vector3.zero, 0f, index);
        lightPool.Push(light);
    }

    public void Push(GameObject lineLightning)
    {
        linePool.Push(lineLightning);
    }

    /// <summary>
    /// Skipped while every slot is lit.
    /// </summary>
    private void StartBolt()
    {
        int index = System.Array.IndexOf(slots, null);
        if (index >= 0)
        {
            Light light = lightPool.Pop().GetComponent<Light>();
            slots[index] = light.gameObject;

            GameObject bolt = linePool.Pop();
            bolt.transform.position = AroundPlayer(minBoltDistance, maxBoltDistance, boltHeight);
            bolt.GetComponent<LineLightning>().StartLightning(this, light, index);
        }
    }

    private void Strike()
    {
        GameObject strike = strikePool.Pop();
        strike.transform.position = AroundPlayer(minStrikeDistance, maxStrikeDistance, 0f);
        strike.SetActive(true);
        strike.GetComponent<IGeneralPoolable>().OnPop();
        strike.GetComponent<Lightning>().Initialise(player.position);
    }

    private GameObject CreateStrike()
    {
        GameObject strike = Instantiate(strikePrefab, transform);
        strike.SetActive(false);
        // Lightning pushes itself back when its thunder has played, so it must know its pool.
        strike.GetComponent<IGeneralPoolable>().OnPush(strikePool);
        return strike;
    }

    private Vector3 AroundPlayer(float minDistance, float maxDistance, float height)
    {
        float angle = Random.Range(0f, 2f * Mathf.PI);
        float distance = Random.Range(minDistance, maxDistance);
        Vector3 pos = player.position;
        return new Vector3(pos.x + Mathf.Cos(angle) * distance, height, pos.z + Mathf.Sin(angle) * distance);
    }
}
