using UnityEngine;

/// <summary>
/// Scene fog. A fight overrides the fog density, and the scene's own density comes back after it;
/// both changes ease over fadeTime.
/// </summary>
public class EnvironmentManager : MonoBehaviour
{
    private static EnvironmentManager instance;

    [SerializeField] private float fadeTime = 3f;

    private float sceneDensity;
    private float fromDensity;
    private float toDensity;
    private float t = 1f;

    public static EnvironmentManager Instance => instance;

    private void Awake()
    {
        instance = this;
        sceneDensity = RenderSettings.fogDensity;
    }

    private void Update()
    {
        if (t < 1f)
        {
            t = Mathf.Min(1f, t + Time.deltaTime / fadeTime);
            RenderSettings.fogDensity = Mathf.Lerp(fromDensity, toDensity, t);
        }
    }

    public void OverrideFog(float density)
    {
        FadeTo(density);
    }

    public void UnOverrideFog()
    {
        FadeTo(sceneDensity);
    }

    private void FadeTo(float density)
    {
        fromDensity = RenderSettings.fogDensity;
        toDensity = density;
        t = 0f;
    }
}
