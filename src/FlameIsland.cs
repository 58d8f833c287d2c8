/*
 * Reacts to damage by demolishing once, but only when explosive damage hits the assigned weak
 * collider; it then triggers the animation and passes the attacker to the perch.
 */
using UnityEngine;

public class FlameIsland : MonoBehaviour, IDamageable
{
    [SerializeField] private Collider weakCollider;
    [SerializeField] private BirdPerch perch;
    Animator animator;
    bool demolished = false;

    private void Start()
    {
        animator = GetComponent<Animator>();
    }

    public void TakeDamage(DamageData data)
    {
        if (data.DamageType == DamageType.Explosive && data.HitCollider == weakCollider && !demolished)
        {
            Demolish(data.Attacker);
        }
    }

    /// <summary>
    /// Public, so other code can demolish without the damage checks.
    /// </summary>
    public void Demolish(Transform attacker)
    {
        if (!demolished)
        {
            // Set first, so any later hit or call does nothing.
            demolished = true;
            animator.SetTrigger("Demolish");
            perch.FlameDemolished(attacker);
        }
    }
}
