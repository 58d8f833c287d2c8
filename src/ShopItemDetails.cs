/*
 * Shows the title, per-level bonus, current bonus and price for one upgrade type, and buys its
 * next level with money. The price is initialPrice × priceMultiplier^level. Buy reads the price
 * back from the displayed text, so ChangeSelection must have run for the selected type first. On
 * success it deducts the money, raises that upgrade's level and raises OnBuy; it redraws either
 * way.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopItemDetails : MonoBehaviour
{
    public Action<Upgrades.UpgradeType> OnBuy;

    [Space]
    [SerializeField] private Upgrades upgrades;
    [SerializeField] private FloatSO money;
    [Space]
    [SerializeField] private Text title;
    [SerializeField] private Text description;
    [SerializeField] private Text current;
    [SerializeField] private Text price;
    [Space]
    [SerializeField] private float initialPrice = 20;
    [SerializeField] private float priceMultiplier = 2;

    private Upgrades.UpgradeType selected;

    public void ChangeSelection(Upgrades.UpgradeType upgradeType)
    {
        selected = upgradeType;

        switch (upgradeType)
        {
            case Upgrades.UpgradeType.Engine:
                title.text = "Engine";
                description.text = string.Format("Increases thrust by {0}%", upgrades.ThrustPerLevel * 100);
                // Example: level 2 at 0.1 per level shows Current +20%.
                current.text = string.Format("Current +{0}%", upgrades.EngineLevel * upgrades.ThrustPerLevel * 100);
                // Example: level 0 shows $20.00, and level 3 with multiplier 2 shows 2³ × 20 =
                // $160.00.
                price.text = "$" + (Mathf.Pow(priceMultiplier, upgrades.EngineLevel) * initialPrice).ToString("0.00");
                break;
            case Upgrades.UpgradeType.HarpoonDamage:
                title.text = "Damage";
                description.text = string.Format("Increases harpoon damage by {0}%", upgrades.DamagePerLevel * 100);
                current.text = string.Format("Current +{0}%", upgrades.DamageLevel * upgrades.DamagePerLevel * 100);
                price.text = "$" + (Mathf.Pow(priceMultiplier, upgrades.DamageLevel) * initialPrice).ToString("0.00");
                break;
            case Upgrades.UpgradeType.Health:
                title.text = "Health";
                description.text = string.Format("Increases maximum health by {0}%", upgrades.HealthPerLevel * 100);
                current.text = string.Format("Current +{0}%", upgrades.HealthLevel * upgrades.HealthPerLevel * 100);
                price.text = "$" + (Mathf.Pow(priceMultiplier, upgrades.HealthLevel) * initialPrice).ToString("0.00");
                break;
            case Upgrades.UpgradeType.RadarDistance:
                title.text = "Radar Range";
                description.text = string.Format("Increases radar range by {0}%", upgrades.RadarDistancePerLevel * 100);
                current.text = string.Format("Current +{0}%", upgrades.RadarDistanceLevel * upgrades.RadarDistancePerLevel * 100);
                price.text = "$" + (Mathf.Pow(priceMultiplier, upgrades.RadarDistanceLevel) * initialPrice).ToString("0.00");
                break;
        }
    }

    public void Buy() 
    {
        // Drops the one-character "$" prefix and parses the rest, so the price text must keep the
        // form ChangeSelection writes.
        float price = float.Parse(this.price.text.Remove(0, 1));

        // With too little money nothing is bought, but the panel still redraws.
        if (money.Value >= price)
        {
            money.Value -= price;

            // The level rises by one, so the next price is priceMultiplier times the last.
            switch (selected) 
            {
                case Upgrades.UpgradeType.Engine: 
                    upgrades.EngineLevel++;
                    break;
                case Upgrades.UpgradeType.HarpoonDamage:
                    upgrades.DamageLevel++;
                    break;
                case Upgrades.UpgradeType.Health:
                    upgrades.HealthLevel++;
                    break;
                case Upgrades.UpgradeType.RadarDistance:
                    upgrades.RadarDistanceLevel++;
                    break;
            }

            OnBuy?.Invoke(selected);
        }

        // Redraws with the new level so the next price and current bonus show.
        ChangeSelection(selected);
    } 
}
