using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The weather: a preset chosen by index (rain and cloud cover) and a storminess. It switches the
/// rain of every IWeatherEvent in the scene, runs lightning through the LightningSpawner from
/// lightningStorminess up, and eases the cloud and atmosphere materials over transitionTime. A fight
/// overrides the scene's weather and gives it back when it ends.
/// </summary>
public class WeatherManager : MonoBehaviour
{
    private static readonly int cloudCoverID = Shader.PropertyToID("_CloudCover");
    private static readonly int storminessID = Shader.PropertyToID("_Storminess");
    private static readonly int thicknessID = Shader.PropertyToID("_AtmosphericThickness");

    private static WeatherManager instance;

    /// <summary>
    /// Monsters pick these by index: 0 clear, 1 overcast, 2 rain, 3 storm with the defaults.
    /// </summary>
    [SerializeField]
    private Weather[] weathers =
    {
        new Weather(false, 0.3f),
        new Weather(false, 0.7f),
        new Weather(true, 0.85f),
        new Weather(true, 1f)
    };
    [SerializeField] private int weatherIndex;
    [SerializeField, Range(0, 1)] private float storminess;
    [SerializeField] private float atmosphericThickness = 0.5f;
    /// <summary>
    /// With 0.3 a turtle's 0.45 brings lightning and a bird's 0.2 does not.
    /// </summary>
    [SerializeField, Range(0, 1)] private float lightningStorminess = 0.3f;
    [SerializeField] private float transitionTime = 5f;
    [Space]
    [SerializeField] private Material clouds;
    [SerializeField] private Material atmosphere;
    [SerializeField] private LightningSpawner lightning;

    private bool overridden;
    private float targetCloudCover;
    private float targetStorminess;
    private float targetThickness;
    private float cloudCover;
    private float currentStorminess;
    private float thickness;

    public static WeatherManager Instance => instance;

    private void Awake()
    {
        instance = this;
        targetThickness = thickness = atmosphericThickness;
    }

    /// <summary>
    /// A monster may already have overridden the weather in its own Start.
    /// </summary>
    private void Start()
    {
        if (!overridden)
        {
            Apply(weatherIndex, storminess);
            cloudCover = targetCloudCover;
            currentStorminess = targetStorminess;
        }
        SetMaterials();
    }

    private void Update()
    {
        float step = Time.deltaTime / transitionTime;
        cloudCover = Mathf.MoveTowards(cloudCover, targetCloudCover, step);
        currentStorminess = Mathf.MoveTowards(currentStorminess, targetStorminess, step);
        thickness = Mathf.MoveTowards(thickness, targetThickness, step);
        SetMaterials();
    }

    public void Override(int weatherIndex, float storminess)
    {
        overridden = true;
        Apply(weatherIndex, storminess);
    }

    /// <summary>
    /// Changes a running override, as a fight enters its last stage; without one it does nothing.
    /// </summary>
    public void OverrideUpdate(int weatherIndex, float storminess)
    {
        if (overridden)
        {
            Apply(weatherIndex, storminess);
        }
    }

    public void UnOverride()
    {
        overridden = false;
        Apply(weatherIndex, storminess);
    }

    public void SetAtmosphericThickness(float thickness)
    {
        targetThickness = thickness;
    }

    public void ResetAtmosphericThickness()
    {
        targetThickness = atmosphericThickness;
    }

    private void Apply(int index, float storminess)
    {
        targetCloudCover = weathers[index].CloudCover;
        targetStorminess = storminess;

        bool rain = weathers[index].Rain;
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            foreach (IWeatherEvent weatherEvent in root.GetComponentsInChildren<IWeatherEvent>(true))
            {
                if (rain)
                {
                    weatherEvent.Activate();
                }
                else
                {
                    weatherEvent.Deactivate();
                }
            }
        }

        lightning.SetStorminess(storminess >= lightningStorminess ? storminess : 0f);
    }

    private void SetMaterials()
    {
        clouds.SetFloat(cloudCoverID, cloudCover);
        clouds.SetFloat(storminessID, currentStorminess);
        atmosphere.SetFloat(thicknessID, thickness);
    }

    [System.Serializable]
    private struct Weather
    {
        [SerializeField] private bool rain;
        [SerializeField, Range(0, 1)] private float cloudCover;

        public Weather(bool rain, float cloudCover)
        {
            this.rain = rain;
            this.cloudCover = cloudCover;
        }

        public bool Rain => rain;
        public float CloudCover => cloudCover;
    }
}
