/*
 * A pooled shell that flies under physics, shows foam and a splash near the ocean surface, and on
 * any collision deals damage, plays effects and returns itself to its pool. Fire sets the launch
 * velocity, and OnPush stores the pool that Die pushes back into. Only explosive or fire damage
 * destroys it early.
 */
using UnityEngine;

public class Projectile : MonoBehaviour, IPoolable, IDamageable
{
	[SerializeField] private float radius = 20;
	[SerializeField] private float damage = 20;
	[Space]
	[SerializeField] private ParticleGroup destroyParticles;
	[SerializeField] private OneShotData destroyAudio;
	[SerializeField] private ParticleSystem splashParticles;

	[SerializeField] private GameObject foam;

	private Vector3 velocity;
	private GameObjectPool pool;


	private void Update()
	{
		// This is the vertical distance to the water at this point. Foam switches on when it drops
		// under radius and off when it rises above radius.
		float heightDifference = Mathf.Abs(Ocean.Instance.GetHeightAtPos(transform.position, 3) - transform.position.y);

		if(foam.activeInHierarchy)
		{
			foam.transform.eulerAngles = new Vector3(-90, 0, 0);

			if (heightDifference > radius)
				foam.SetActive(false);

			foam.transform.rotation = Quaternion.identity;
		}
		else if(heightDifference < radius)
		{
			foam.SetActive(true);

			// The splash is moved to the parent so it stays put and keeps playing when this object
			// moves on or goes back to the pool; each splash is placed where the water is touched.
			splashParticles.transform.parent = transform.parent;
			splashParticles.transform.position = transform.position;
			splashParticles.Play();
		}
	}

	public void Fire(Vector3 velocity)
	{
		// The launch velocity is kept because the rigidbody's velocity may differ by impact time.
		// Collision damage uses this copy, scaled by damage, as its force vector.
		this.velocity = velocity;

		GetComponent<Rigidbody>().velocity = velocity;
		GetComponent<Rigidbody>().angularVelocity = Quaternion.AngleAxis(30, Vector3.Cross(velocity, Vector3.up)).eulerAngles;
	}

	public void OnPush(GameObjectPool pool)
	{
		this.pool = pool;
	}

	private void OnCollisionEnter(Collision collision)
	{
		if(collision.transform.TryGetComponent(out IDamageable damageable))
		{
			damageable.TakeDamage(new DamageData(DamageType.Collision, damage, velocity * damage, collision.contacts[0].point, collision.collider, transform));
		}
		else
		{
			CameraShake.Instance.AddShake(1500, transform.position);
		}

		Die();
	}

	public void OnPop()
	{
		
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, radius);
	}

	private void Die()
	{
		AudioPool.Instance.PopOneShot().PlayOneShot(destroyAudio, transform.position);

		// Like the splash, the burst is detached before the object is pooled so it can finish
		// playing in place.
		destroyParticles.transform.parent = transform.parent;
		destroyParticles.transform.position = transform.position;
		destroyParticles.transform.rotation = Quaternion.identity;

		destroyParticles.Play();

		MusicManager.Instance.DipMusic(0.25f);
		TimeManager.DipTime(0.15f);

		pool.Push(gameObject);
	}

	public void TakeDamage(DamageData data)
	{
		if (data.DamageType == DamageType.Explosive || data.DamageType == DamageType.Fire)
			Die();
	}
}
