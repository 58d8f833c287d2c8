/*
 * Flashes an equipment slot and its icon when an item is equipped or unequipped. The alpha rises
 * from its current value to a target over showTime, holds for hideDelay, then fades to zero over
 * hideTime. Initialise must run first, since it finds the slot image and the icon image in the
 * first child.
 */
using System.Collections;
using UnityEngine;
using UI = UnityEngine.UI;

public class EquipSlotUI : MonoBehaviour
{
    [SerializeField] private float equipAlpha = 0.5f;
    [SerializeField] private float unequipAlpha = 0.1f;
    [SerializeField] private float showTime = 0.5f;
    [SerializeField] private float hideDelay = 0.5f;
    [SerializeField] private float hideTime = 0.2f;

    private UI.Image slotImage;
    private UI.Image iconImage;

    public void Initialise()
    {
        slotImage = GetComponent<UI.Image>();
        iconImage = transform.GetChild(0).GetComponent<UI.Image>();
    }

    public void Equip()
    {
        StopAllCoroutines();
        StartCoroutine(Show(equipAlpha));
    }

    IEnumerator Show(float showAlpha)
    {
        // Starting from the current alpha lets a new flash carry on smoothly from an interrupted
        // one. The icon copies the slot's whole colour, not just its alpha.
        Color col = slotImage.color;
        float init = col.a;
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / showTime;
            col.a = Mathf.Lerp(init, showAlpha, t);
            slotImage.color = col;
            iconImage.color = col;
            yield return null;
        }
        col.a = showAlpha;
        slotImage.color = col;
        iconImage.color = col;

        yield return new WaitForSeconds(hideDelay);

        t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / hideTime;
            col.a = Mathf.Lerp(showAlpha, 0, t);
            slotImage.color = col;
            iconImage.color = col;
            yield return null;
        }
    }

    public void UnEquip()
    {
        StopAllCoroutines();
        StartCoroutine(Show(unequipAlpha));
    }
}
