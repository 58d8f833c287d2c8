/*
 * Spawns a fixed school of fish under this object and moves them by hand each frame instead of
 * through physics. Each fish keeps a velocity in a parallel array. In water a fish is pulled
 * toward the spawner, lifted by buoyancy, pushed along its motion and then damped; out of water
 * only gravity acts, so leaping fish arc back down. Both arrays are created in Start and sized by
 * amount.
 */
using UnityEngine;

public class FishSpawner : MonoBehaviour
{
    [SerializeField] private GameObject prefab;

    [SerializeField] private int amount = 5;
    [SerializeField] private float maxDistance = 15;
    [Space]
    [SerializeField] private float initialVelocity = 10;
    [SerializeField] private float gravity = -7;
    [SerializeField] private float buoyancy = 9;
    [SerializeField] private float acceleration = 5;
    [SerializeField] private float swim = 5;
    [SerializeField] private float drag = 3;
    [Space]
    [SerializeField] private float minScale = 0.2f;
    [SerializeField] private float maxScale = 0.6f;

    private Transform[] fish;
    private Vector3[] velocity;

    private void Start()
    {
        fish = new Transform[amount];
        velocity = new Vector3[amount];

        for (int i = 0; i < amount; i++)
        {
            GameObject go = Instantiate(prefab, transform);
            Vector3 randomPosition = Random.insideUnitSphere * maxDistance;
            go.transform.localPosition = randomPosition;
            go.transform.localScale = Random.Range(minScale, maxScale) * Vector3.one;
            fish[i] = go.transform;
            // Each fish starts moving in a random direction at initialVelocity.
            velocity[i] = Random.onUnitSphere * initialVelocity;
        }
    }

    private void Update()
    {
        for (int i = 0; i < amount; i++)
        {
            Transform t = fish[i];
            Vector3 velo = velocity[i];

            bool inWater = Ocean.Instance.GetHeightAtPos(t.position, 2) >= t.position.y;
            // The pull grows with distance like a spring: 10 units from the spawner with
            // acceleration 5 gives an acceleration of 50 toward it.
            Vector3 localAttractPosition = transform.position - t.position;
            Vector3 change;
            if (inWater)
            {
                // Each fish's up axis points against its velocity, so subtracting t.up*swim speeds
                // it up along its current motion.
                Vector3 swimAccel = t.up * swim;
                change = (Vector3.up * buoyancy + localAttractPosition * acceleration - swimAccel);
            }
            else
            {
                change = Vector3.up * gravity;
            }
            velo += change * Time.deltaTime;
            t.position += velo * Time.deltaTime;
            // Aligns the fish so its up axis points opposite to its motion.
            t.up = -velo;

            if (inWater)
            {
                // Moves velocity toward zero by deltaTime*drag of the gap: at 60 fps with drag 3,
                // a fish loses 5% of its speed per frame in water.
                velocity[i] = Vector3.Lerp(velo, Vector3.zero, Time.deltaTime * drag);
            }
            else
            {
                velocity[i] = velo;
            }
        }
    }
}
