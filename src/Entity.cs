/*
 * Base damageable object whose health starts at MaxHealth in Start, drops by each hit's damage and
 * destroys the object at zero. Collisions turn impact impulse into capped collision damage, and
 * hits of other types also push the Rigidbody by their force.
 */
using UnityEngine;

public class Entity : MonoBehaviour, IDamageable
{
    [SerializeField] private float collisionDamageMultiplier = 0.08f;
    [SerializeField] private float maxCollisionDamage = 20;
    [SerializeField] protected float maxHealth = 100;

    protected Rigidbody rb;
    protected float health;
    protected virtual float MaxHealth => maxHealth;

    protected virtual void Start()
    {
        health = MaxHealth;
        rb = GetComponent<Rigidbody>();
    }

    public virtual void TakeDamage(DamageData data)
    {
        if (rb != null && data.DamageType != DamageType.Collision)
        {
            rb.AddForce(data.Force);
        }

        health -= data.Damage;

        if (health <= 0)
        {
            // Health is clamped to zero before Die, so overrides never read a negative value.
            health = 0;
            Die();
        }
    }

    protected virtual void Die()
    {
        Destroy(gameObject);
    }

    protected virtual void OnCollisionEnter(Collision collision)
    {
        // An impulse of 200 with the default multiplier deals 16 damage; any impulse above 250 is
        // capped at 20.
        TakeDamage(new DamageData(DamageType.Collision, Mathf.Min(collision.impulse.magnitude * collisionDamageMultiplier, maxCollisionDamage), collision.impulse, collision.contacts[0].point, collision.collider, transform));
    }
}
