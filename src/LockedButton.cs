/*
 * Shows a menu button as locked or unlocked and can animate an unlock. In the animation the
 * padlock shakes, splits into its two halves and fades out while the label fades in, and then the
 * button becomes clickable.
 */
using System.Collections;
using UnityEngine;
using UI = UnityEngine.UI;

public class LockedButton : MonoBehaviour
{
    [SerializeField] private GameObject padlock;
    [SerializeField] private CanvasGroup padlockAlpha;
    [SerializeField] private Transform padlockBody;
    [SerializeField] private Transform padlockLock;
    [SerializeField] private UI.Text text;

    [SerializeField] private float separateDistance = 25;
    [SerializeField] private float shakeAmplitude = 15;
    [SerializeField] private float shakeFrequency = 80;
    [SerializeField] private AnimationCurve separateCurve = new AnimationCurve();
    [SerializeField] private AnimationCurve alphaCurve = new AnimationCurve();

    public void Initialise(bool active, bool transition)
    {
        text.color = new Color(text.color.r, text.color.g, text.color.b, active ? 1 : 0);

        var button = GetComponent<UI.Button>();
        // During a transition the button stays disabled and the padlock stays visible until the
        // animation ends.
        button.interactable = active && !transition;
        padlock.SetActive(!active | transition);

        if (transition)
        {
            StartCoroutine(Transition(button));
        }
    }

    IEnumerator Transition(UI.Button button)
    {
        // A random noise seed for each button keeps several padlocks from shaking in step.
        float seed = UnityEngine.Random.Range(0, 50);

        float t = 0;
        var init = padlock.transform.localPosition;
        var initB = padlockBody.localPosition;
        var initL = padlockLock.localPosition;
        // If the object is disabled partway through, the loop stops and the unlock step below is
        // skipped.
        while (isActiveAndEnabled && t <= 1)
        {
            // Dividing by 3 makes the animation last about three seconds.
            t += Time.deltaTime / 3;

            var alpha = alphaCurve.Evaluate(t);

            text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
            padlockAlpha.alpha = 1 - alpha;

            var translate = separateCurve.Evaluate(t);
            // Shake frequency and size both scale by 1 - translate, so the shaking dies away as
            // the halves separate. At translate 1 the padlock rests at its starting position.
            var shake = new UnityEngine.Vector2(
                UnityEngine.Mathf.PerlinNoise(seed, Time.time * shakeFrequency * (1 - translate)),
                UnityEngine.Mathf.PerlinNoise(2 * seed, Time.time * shakeFrequency * (1 - translate))) * shakeAmplitude * (1 - translate);

            padlock.transform.localPosition = init + (UnityEngine.Vector3)shake;
            padlockBody.localPosition = initB + UnityEngine.Vector3.down * translate * separateDistance;
            padlockLock.localPosition = initL + UnityEngine.Vector3.up * translate * separateDistance;

            yield return null;
        }

        if (isActiveAndEnabled)
        {
            button.interactable = true;
            padlock.SetActive(false);
        }
    }
}
