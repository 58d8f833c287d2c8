/*
 * Shows a timed banner announcing a newly discovered name: the text, name and images fade in,
 * stay, then fade out. Calling Discover again stops the running sequence and starts over from
 * transparent.
 */
using System.Collections;
using UnityEngine;
using UI = UnityEngine.UI;

public class DiscoverAlert : MonoBehaviour
{
    private static DiscoverAlert instance;

    [SerializeField] private float showTime = 1;
    [SerializeField] private float showDelay = 2;

    [SerializeField] private UI.Text discoverText;
    [SerializeField] private UI.Text nameText;
    [SerializeField] private UI.Image[] images;

    public static DiscoverAlert Instance => instance;

    private void Awake()
    {
        instance = this;
    }

    public void Discover(string name)
    {
        nameText.text = name;

        StopAllCoroutines();
        StartCoroutine(ShowText());
    }

    IEnumerator ShowText()
    {
        float t = 0;
        // Every element takes the RGB of discoverText, and only alpha changes.
        Color clear = new Color(discoverText.color.r, discoverText.color.g, discoverText.color.b, 0);
        Color show = new Color(clear.r, clear.g, clear.b, 1);

        while (t <= 1)
        {
            // Unscaled time keeps the fades running while the game is paused. With showTime 1,
            // each fade lasts about one second.
            t += Time.unscaledDeltaTime / showTime;
            var col = Color.Lerp(clear, show, t);
            discoverText.color = col;
            nameText.color = col;
            foreach (var image in images)
            {
                image.color = col;
            }
            yield return null;
        }

        // The hold between fades uses WaitForSeconds, which counts scaled time.
        yield return new WaitForSeconds(showDelay);

        t = 0;
        while (t <= 1)
        {
            t += Time.unscaledDeltaTime / showTime;
            var col = Color.Lerp(show, clear, t);
            discoverText.color = col;
            nameText.color = col;
            foreach (var image in images)
            {
                image.color = col;
            }
            yield return null;
        }
    }
}
