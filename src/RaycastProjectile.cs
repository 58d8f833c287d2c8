/*
 * Straight-flying pooled shot that moves along its up axis at a fixed speed each physics step. It
 * damages the first collider it hits in hitMask, plays a sound, and then returns to its pool, or
 * is destroyed if it has none. Fire only restarts the lifetime timer; the flight direction comes
 * from the object's current rotation.
 */
using System.Collections;
using UnityEngine;

public class RaycastProjectile : MonoBehaviour, IPoolable, IProjectile
{
    [SerializeField] private LayerMask hitMask;
    [SerializeField] private float speed = 60, killTime = 16, damage = 15f;
    [SerializeField] private OneShotData explosionSound;


    private GameObjectPool pool;

    private void FixedUpdate()
    {
        // Casts ahead along up, the way it moves, by one step's distance before moving, so fast
        // shots can't skip past thin colliders.
        if(Physics.Raycast(transform.position, transform.up, out RaycastHit hit, speed * Time.fixedDeltaTime, hitMask))
        {
            if(hit.transform.TryGetComponent(out IDamageable damageable))
            {
                damageable.TakeDamage(new DamageData(DamageType.Collision, damage, transform.forward * 5, hit.point, hit.collider, transform));
            }

            AudioPool.Instance.PopOneShot().PlayOneShot(explosionSound, transform.position);

            if(pool != null)
            {
                pool.Push(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        transform.position += transform.up * speed * Time.fixedDeltaTime;
    }

    private IEnumerator KillTimer()
    {
        // When the lifetime ends, the shot goes back to the pool if OnPush set one, and is
        // destroyed otherwise.
        yield return new WaitForSeconds(killTime);
        if(pool != null)
        {
            pool.Push(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
        
    }

    public void OnPush(GameObjectPool pool)
    {
        this.pool = pool;
    }

    public void OnPop()
    {

    }

    public void Fire(Vector3 targetPos, Rigidbody attacker, float healthFraction)
    {
        // Stopping first keeps a timer left over from an earlier use from ending this shot early.
        StopAllCoroutines();
        StartCoroutine(KillTimer());
    }
}
