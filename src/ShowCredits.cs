/*
 * When the static credits flag is set at start, clears it, hides the listed objects and shows
 * feedback; otherwise hides this object. Being static, the flag outlives scene loads.
 */
using UnityEngine;
using UnityEngine.Events;

public class ShowCredits : MonoBehaviour
{
    public static bool credits;
    [SerializeField] private GameObject feedback;
    [SerializeField] private GameObject[] disable;

    private void Start()
    {
        if (credits)
        {
            credits = false;
            foreach (GameObject g in disable)
                g.SetActive(false);
            feedback.SetActive(true);
        }
        else 
        {
            gameObject.SetActive(false);
        }
    }
}
