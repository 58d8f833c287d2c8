/*
 * A fixed cannon that fires only while the tracked transform is within 60° of its forward, aiming
 * halfway between the base direction and that transform.
 */
using UnityEngine;

public class StaticCannon : TurtleCannon
{
    protected override void Update()
    {
        if(attacker != null && CanFire)
        {
            if(Vector3.Dot(transform.forward, (attacker.position - transform.position).normalized) > 0.5f)
            {
                base.Update();
            }
        }
    }

    protected override Vector3 GetProjectileDirection(Transform t)
    {
        return (base.GetProjectileDirection(t) + (attacker.position - t.position).normalized) / 2f;
    }
}
