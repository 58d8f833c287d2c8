using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// The colour-grading profile on screen. SetColours swaps it at once; FadeColours then blends from
/// the profile it replaced to the new one over fadeTime; ResetColours fades back to the scene's own.
/// volume shows the profile at its weight, previousVolume the replaced one at the rest.
/// </summary>
public class DynamicColourGrading : MonoBehaviour
{
    private static DynamicColourGrading instance;

    [SerializeField] private PostProcessProfile defaultProfile;
    [SerializeField] private float fadeTime = 3f;
    [SerializeField] private PostProcessVolume volume, previousVolume;

    private PostProcessProfile profile;
    private PostProcessProfile previous;
    /// <summary>
    /// Weight of profile over previous: 0 shows only previous, 1 only profile.
    /// </summary>
    private float weight = 1f;

    public static DynamicColourGrading Instance => instance;

    private void Awake()
    {
        instance = this;
        profile = defaultProfile;
        ShowColours();
    }

    private void Update()
    {
        if (weight < 1f)
        {
            weight = Mathf.Min(1f, weight + Time.deltaTime / fadeTime);
            ShowColours();
        }
    }

    public void SetColours(PostProcessProfile profile)
    {
        previous = this.profile;
        this.profile = profile;
        weight = 1f;
        ShowColours();
    }

    public void FadeColours()
    {
        weight = 0f;
        ShowColours();
    }

    public void ResetColours()
    {
        SetColours(defaultProfile);
        FadeColours();
    }

    private void ShowColours()
    {
        volume.sharedProfile = profile;
        volume.weight = weight;
        previousVolume.sharedProfile = previous;
        previousVolume.weight = 1f - weight;
    }
}
