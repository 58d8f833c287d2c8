using UnityEngine;

/// <summary>
/// A cannon shell fired at an aim point; the attacker's body and the monster's health shape the shot.
/// </summary>
public interface IProjectile
{
    void Fire(Vector3 targetPos, Rigidbody attacker, float healthFraction);
}
