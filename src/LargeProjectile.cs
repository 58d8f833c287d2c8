/*
 * Pooled, lobbed projectile launched on a ballistic arc toward a target point, then pulled each
 * physics step toward the Rigidbody given to Fire, with a pull that grows as healthFraction falls.
 * It explodes on any collision or on explosive damage, playing particles and a sound, and returns
 * itself to its pool. A timer also returns it after killTime seconds. OnPush must have stored the
 * pool before it explodes or times out.
 */
using System.Collections;
using UnityEngine;

public class LargeProjectile : MonoBehaviour, IProjectile, IDamageable, IPoolable
{
    [SerializeField] private ParticleGroup explosionParticles;
    [SerializeField] private float damage = 30;
    [SerializeField] private OneShotData explosionSound;
    [SerializeField] private float velocityAmount = 0.02f;
    [SerializeField] private float killTime = 16f;
    [SerializeField] private float minHome = 0.005f, maxHome = 0.04f;

    private Rigidbody rb;
    private Rigidbody attacker;
    private GameObjectPool pool;
    private float homeAmount;

    private void Update()
    {
        if (rb != null) transform.up = rb.velocity;
    }

    private void FixedUpdate()
    {
        rb.AddForce((attacker.position - transform.position) * homeAmount);
    }

    public void Fire(Vector3 targetPos, Rigidbody attacker, float healthFraction)
    {
        if(rb == null)
        {
            rb = GetComponent<Rigidbody>();
            this.attacker = attacker;
        }

        // healthFraction 1 gives minHome and 0 gives maxHome; with the defaults, 0.5 gives 0.0225.
        homeAmount = Mathf.Lerp(maxHome, minHome, healthFraction);

        float d = new Vector3(targetPos.x - transform.position.x, 0, targetPos.z - transform.position.z).magnitude;
        float h = -transform.position.y + targetPos.y;

        // Elevation of the launch direction above horizontal; a launch direction pointing downward
        // (negative angle) falls back to straight up, π/2.
        float ang = Mathf.Atan(transform.up.y / Mathf.Sqrt(transform.up.x * transform.up.x + transform.up.z * transform.up.z));

        if (ang > Mathf.PI / 2 || ang < 0) ang = Mathf.PI / 2;
        float c = Mathf.Cos(ang);

        // Launch speed from the projectile range formula s² = g·d² / (d·sin2θ − 2h·cos²θ), capped
        // at 400; when the target can't be reached at this angle the root is NaN, and 400 is used
        // instead.
        float s = Mathf.Min(400, Mathf.Sqrt(d * d * -Physics.gravity.y / (d * Mathf.Sin(2 * ang) - 2 * h * Mathf.Pow(c, 2))));
        s = float.IsNaN(s) ? 400 : s;

        // Adds a share of the launcher's velocity scaled by horizontal distance, e.g. d = 100 with
        // velocityAmount 0.02 adds twice that velocity.
        rb.velocity = transform.up * s + attacker.velocity * velocityAmount * d;

        StartCoroutine(KillTimer());
    }

    public void TakeDamage(DamageData data)
    {
        if (data.DamageType == DamageType.Explosive)
        {
            OnExplode();
        }
    }

    private void OnExplode()
    {
        // Moves the particles off this object onto its parent so they stay at the blast point
        // instead of travelling with the projectile.
        explosionParticles.transform.parent = transform.parent;
        explosionParticles.transform.position = transform.position;

        explosionParticles.Play();

        AudioPool.Instance.PopOneShot().PlayOneShot(explosionSound, transform.position);

        // Stops the kill timer so it cannot push this object to the pool a second time.
        StopAllCoroutines();
        pool.Push(gameObject);
    }

    private IEnumerator KillTimer()
    {
        yield return new WaitForSeconds(killTime);
        pool.Push(gameObject);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.TryGetComponent(out IDamageable damageable))
        {
            damageable.TakeDamage(new DamageData(DamageType.Collision, damage, rb.velocity * rb.mass, collision.contacts[0].point, collision.collider, transform));
        }

        OnExplode();
    }

    public void OnPush(GameObjectPool pool)
    {
        StopAllCoroutines();

        this.pool = pool;
    }

    public void OnPop()
    {

    }
}
