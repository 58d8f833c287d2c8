/// <summary>
/// The kind of damage a hit carries; monsters filter hits with masks of these flags.
/// </summary>
[System.Flags]
public enum DamageType
{
    None = 0,
    Harpoon = 1,
    Explosive = 2,
    Fire = 4,
    Collision = 8,
    Debris = 16,
    Lightning = 32
}
