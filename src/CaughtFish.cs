/*
 * Shows a held fish only while it has data: setting FishData or calling ChangeFish stores the
 * value and activates the object, or deactivates it on null.
 */
using UnityEngine;

public class CaughtFish : MonoBehaviour
{
    private FishData fishData;

    public FishData FishData
    {
        get => fishData;
        set
        {
            ChangeFish(value);
        }
    }

    public void ChangeFish(FishData fishData)
    {
        this.fishData = fishData;

        if (fishData == null)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
    }
}
