/*
 * Casts a sphere along its forward axis each frame, shrinks its own length to the hit distance,
 * and damages or breaks what it hits.
 */
using UnityEngine;

public class Laser : MonoBehaviour
{
	[SerializeField] private LayerMask hitMask;
	[SerializeField] private float damage = 35;

    private float maxDistance;
    private float radius;

    private void Start()
	{
        // The starting scale sets reach and beam width: z is the maximum distance and x the sphere
        // radius, both read once before Update starts rescaling the object.
        maxDistance = transform.localScale.z;
        radius = transform.localScale.x;
    }

    void Update()
	{
		if (Physics.SphereCast(transform.position, radius, transform.forward, out RaycastHit hit, maxDistance, hitMask))
		{
			transform.localScale = new Vector3(radius, radius, hit.distance);

			if (hit.transform.TryGetComponent(out IDamageable damageable))
			{
				// damage is per second of beam, so it is scaled by the frame's time.
				damageable.TakeDamage(new DamageData(DamageType.Collision, damage * Time.deltaTime, transform.forward, hit.point, hit.collider, transform));
			}
			else if(hit.collider.transform.TryGetComponent(out IDestructible destructible))
			{
				destructible.Destroy(hit.point, transform.forward);
			}
		}
		else
		{
            transform.localScale = new Vector3(radius, radius, maxDistance);
        }
    }
}
