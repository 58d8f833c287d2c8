/*
 * Shows the focused monster's name and a shader-filled health bar. It follows a focus asset: on
 * each new focus it moves its damage and heal listeners to that monster. Every health change
 * restarts an animation that eases the fill toward a curved target while the bar flashes toward
 * white.
 */
using System.Collections;
using UnityEngine;
using UI = UnityEngine.UI;

public class MonsterHealthUI : MonoBehaviour
{
    [SerializeField] private UI.Image healthImage;
    [SerializeField] private FocussedMonster focussedMonster;
    [SerializeField] private UI.Text monsterName;

    private const float exponent = 1.4f;

    private int amountID = Shader.PropertyToID("_FillAmount");

    private Color healthColour;
    private Color hurtColour;
    private SeaMonster shown;

    private void Awake()
    {
        healthColour = healthImage.color;
        // The hurt colour sits halfway between the bar colour and white.
        hurtColour = Color.Lerp(healthColour, Color.white, 0.5f);

        focussedMonster.Focussed = null;
        focussedMonster.ChangeFocussed += NewMonster;

        gameObject.SetActive(false);
    }

    public void NewMonster(SeaMonster monster)
    {
        // The fill starts at zero, so each new monster's bar grows in from empty.
        healthImage.material.SetFloat(amountID, 0);

        // The bar stops hearing the monster it showed before.
        if (shown != null)
        {
            shown.OnTakeDamage -= OnTakeDamage;
            shown.OnHeal -= OnHeal;
        }
        shown = monster;

        if (monster == null)
        {
            gameObject.SetActive(false);
            return;
        }

        monsterName.text = monster.MonsterName;

        gameObject.SetActive(true);

        monster.OnTakeDamage += OnTakeDamage;

        monster.OnHeal += OnHeal;

        OnChangeHealth();
    }

    private void OnTakeDamage(bool crit, DamageData data)
    {
        OnChangeHealth();
    }

    public void OnHeal()
    {
        var fract = focussedMonster.Focussed.HealthFraction;

        StopAllCoroutines();
        StartCoroutine(Fill(fract));
    }

    public void OnChangeHealth()
    {
        var fract = focussedMonster.Focussed.HealthFraction;

        // A focus with no health left is cleared instead of animated.
        if (fract <= 0)
        {
            focussedMonster.Focussed = null;
            return;
        }

        StopAllCoroutines();
        StartCoroutine(Fill(fract));
    }

    IEnumerator Fill(float fract)
    {
        // The shaped target for half health is 0.5^1.4, about 0.38, then times 0.9, about 0.34.
        // Full health reaches 0.9.
        fract = UnityEngine.Mathf.Pow(fract, exponent);
        fract *= 0.9f;

        var current = healthImage.material.GetFloat(amountID);

        float t = 0;
        while (t < 1)
        {
            // The flash peaks at t 0.5 and returns to the normal colour at t 1.
            healthImage.color = Color.Lerp(healthColour, hurtColour, 1 - ((2 * t - 1) * (2 * t - 1)));

            t += Time.deltaTime;

            // The square root of t eases out, covering most of the change early in the roughly
            // one-second animation.
            healthImage.material.SetFloat(amountID, UnityEngine.Mathf.Lerp(current, fract, UnityEngine.Mathf.Sqrt(t)));
            yield return null;
        }

        healthImage.material.SetFloat(amountID, fract);
    }

    private void OnDestroy()
    {
        focussedMonster.ChangeFocussed -= NewMonster;
    }
}
