/*
 * A harpoon that explodes on impact instead of sticking. It plays a fire or plain explosion at the
 * hit point, then resets and hides itself so its pool can reuse it. Passing through a flame
 * trigger switches it to fire damage and a fire-coloured light for the rest of that throw.
 */
using UnityEngine;

public class ExplosiveHarpoon : Harpoon
{
    [SerializeField] ParticleGroup explosionParticles;
    [SerializeField] Color electricColor;
    [SerializeField] ParticleGroup fireExplosionParticles;
    [SerializeField] Color fireLightColor;
    public override void Reset()
    {
        // The colour is set before base.Reset and the type is restored after it, so fire state
        // lasts only one throw.
        harpoonLight.color = electricColor;
        base.Reset();
        damageType = DamageType.Explosive;
    }
    protected override void OnHit(RaycastHit rayHit)
    {
        if (damageType == DamageType.Fire)
        {
            // Moving the particles to the harpoon's parent keeps them playing at the hit point
            // after the harpoon is deactivated below.
            fireExplosionParticles.transform.parent = transform.parent;
            fireExplosionParticles.transform.position = rayHit.point;
            fireExplosionParticles.Play();
        }
        else
        {
            explosionParticles.transform.parent = transform.parent;
            explosionParticles.transform.position = rayHit.point;
            explosionParticles.Play();
        }
        
        Reset();
        
        gameObject.SetActive(false);
    }
    protected override void EnterFire()
    {
        harpoonLight.color = fireLightColor;
        damageType = DamageType.Fire;
        base.EnterFire();
    }
}
