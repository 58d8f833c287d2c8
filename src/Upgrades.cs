/*
 * An asset holding upgrade levels and per-level steps for four categories. Each Upgraded value is
 * 1 plus level times step. Engine level 3 with step 0.2 gives thrust 1.6. Health level 2 with step
 * 0.1 gives 1.2. Radar level 1 with step 0.5 gives 1.5. The level setters take any int, while the
 * steps are limited to 0..1 in the inspector.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Upgrades", menuName = "Singleton/Upgrades")]
public class Upgrades : ScriptableObject
{
    /// <summary>
    /// These name the four categories. The shown class does not map them to its fields.
    /// </summary>
    public enum UpgradeType
    {
        Engine,
        HarpoonDamage,
        Health,
        RadarDistance,
    }

    public float UpgradedThrust => 1 + engineLevel * thrustPerLevel;
    [SerializeField] private int engineLevel;
    public int EngineLevel { get => engineLevel; set => engineLevel = value; }
    [Range(0, 1), SerializeField] private float thrustPerLevel = 0.2f;
    public float ThrustPerLevel => thrustPerLevel;
    public float UpgradedHarpoonDamage => 1 + damageLevel * damagePerLevel;
    [Space, SerializeField] private int damageLevel;
    public int DamageLevel { get => damageLevel; set => damageLevel = value; }
    [Range(0, 1), SerializeField] private float damagePerLevel = 0.2f;
    public float DamagePerLevel => damagePerLevel;
    public float UpgradedHealth => 1 + healthLevel * healthPerLevel;
    [Space, SerializeField] private int healthLevel;
    public int HealthLevel { get => healthLevel; set => healthLevel = value; }
    [Range(0, 1), SerializeField] private float healthPerLevel = 0.1f;
    public float HealthPerLevel => healthPerLevel;
    public float UpgradedRadarDistance => 1 + radarDistanceLevel * radarDistancePerLevel;
    [Space, SerializeField] private int radarDistanceLevel;
    public int RadarDistanceLevel { get => radarDistanceLevel; set => radarDistanceLevel = value; }
    [Range(0, 1), SerializeField] private float radarDistancePerLevel = 0.5f;
    public float RadarDistancePerLevel => radarDistancePerLevel;
}
