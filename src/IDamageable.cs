/// <summary>
/// Anything a hit can hurt: the boat, monsters, projectiles, bridges and flame islands.
/// </summary>
public interface IDamageable
{
    void TakeDamage(DamageData data);
}
