/*
 * Value type describing one hit that is passed to TakeDamage: its type, amount, force, contact
 * point, struck collider and the Transform named as attacker. Fields are set only through the
 * constructor, so a default instance has zero damage and null references.
 */
using UnityEngine;

public struct DamageData
{
    private DamageType damageType;
    private float damage;
    private Vector3 force;
    private Vector3 hitPosition;
    private Collider hitCollider;
    private Transform attacker;

    public DamageType DamageType => damageType;
    public float Damage => damage;
    public Vector3 Force => force;
    public Vector3 HitPosition => hitPosition;
    public Collider HitCollider => hitCollider;
    public Transform Attacker => attacker;

    public DamageData(DamageType damageType, float damage, Vector3 force, Vector3 hitPosition, Collider hitCollider, Transform attacker)
    {
        this.damageType = damageType;
        this.damage = damage;
        this.force = force;
        this.hitPosition = hitPosition;
        this.hitCollider = hitCollider;
        this.attacker = attacker;
    }
}
