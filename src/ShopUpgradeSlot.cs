/*
 * Shows one upgrade type's name and current level from the shared upgrades, and keeps the type so
 * click handling can select it. The text changes only in Refresh, so it must be called again after
 * a level rises.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopUpgradeSlot : MonoBehaviour
{
    public Upgrades.UpgradeType Type { get { return type; } }

    [SerializeField] private Text title;
    [SerializeField] private Text level;
    [SerializeField] private Upgrades upgrades;

    private Upgrades.UpgradeType type;    

    public void Refresh(Upgrades.UpgradeType type) 
    {
        this.type = type;

        // An unlisted type keeps the previous text but still updates Type.
        switch (type) 
        {
            case Upgrades.UpgradeType.Engine:
                title.text = "Engine";
                level.text = upgrades.EngineLevel.ToString();
                break;
            case Upgrades.UpgradeType.HarpoonDamage:
                title.text = "Damage";
                level.text = upgrades.DamageLevel.ToString();
                break;
            case Upgrades.UpgradeType.Health:
                title.text = "Health";
                level.text = upgrades.HealthLevel.ToString();
                break;
            case Upgrades.UpgradeType.RadarDistance:
                title.text = "Radar Range";
                level.text = upgrades.RadarDistanceLevel.ToString();
                break;
        }
    }
}
