/*
 * Deals one hit of debris damage when this bridge fragment strikes something damageable; the
 * TurtleBridge's shared canCollide flag lets only the first such collision among all its fragments
 * count.
 */
using UnityEngine;

public class CollisionDamage : MonoBehaviour
{
    [SerializeField] private float damage = 25;

    private Transform attacker;

    private TurtleBridge bridge;

    public void Initialise(Transform attacker, TurtleBridge bridge)
    {
        this.bridge = bridge;
        this.attacker = attacker;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if(collision.transform.TryGetComponent(out IDamageable damageable) && bridge.canCollide)
        {
            bridge.canCollide = false;
            damageable.TakeDamage(new DamageData(DamageType.Debris, damage, Vector3.down * 50, collision.GetContact(0).point, collision.collider, attacker));
        }
    }

    private void OnDisable()
    {
        GetComponent<Collider>().enabled = true;
    }
}
