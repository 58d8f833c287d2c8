using UnityEngine;

/// <summary>
/// Hit-stop and time of day. DipTime drops Time.timeScale at once and eases it back to 1 on
/// unscaled time; the amount sets how long that takes. The hour turns the sun around the sky.
/// </summary>
public class TimeManager : MonoBehaviour
{
    private static TimeManager instance;

    [SerializeField, Range(0, 1)] private float dipScale = 0.1f;
    /// <summary>
    /// Real seconds of recovery per unit of amount: 0.5 gives 0.05 s for a rock (0.1) and 0.75 s
    /// for a monster waking (1.5).
    /// </summary>
    [SerializeField] private float dipLengthPerAmount = 0.5f;
    [Space]
    [SerializeField] private Light sun;
    [SerializeField, Range(0, 24)] private float hour = 12f;
    [SerializeField] private float sunYaw = 30f;
    [SerializeField] private float hourLerpTime = 5f;

    private float dipLength;
    private float dipElapsed;
    private bool paused;

    private float fromHour;
    private float toHour;
    private float hourT = 1f;

    public static TimeManager Instance => instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnEnable()
    {
        PauseManager.OnPause += Pause;
        PauseManager.OnResume += Resume;
    }

    private void OnDisable()
    {
        PauseManager.OnPause -= Pause;
        PauseManager.OnResume -= Resume;
    }

    private void Start()
    {
        UpdateSun();
    }

    private void Update()
    {
        // While paused the dip holds, so it does not overwrite the pause's time scale of 0.
        if (!paused && dipElapsed < dipLength)
        {
            dipElapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(dipElapsed / dipLength);
            // Squared so time stays slow at first and snaps back toward the end.
            Time.timeScale = Mathf.Lerp(dipScale, 1f, t * t);
        }

        if (hourT < 1f)
        {
            hourT = Mathf.Min(1f, hourT + Time.deltaTime / hourLerpTime);
            // Eased in and out, so the sun starts and stops gently.
            hour = Mathf.Lerp(fromHour, toHour, hourT * hourT * (3f - 2f * hourT)) % 24f;
            UpdateSun();
        }
    }

    /// <summary>
    /// A dip only replaces the running one if it would last longer than what is left of it.
    /// </summary>
    public static void DipTime(float amount)
    {
        instance.Dip(amount);
    }

    /// <summary>
    /// The clock always runs forward, so going from 22 to 2 passes midnight.
    /// </summary>
    public void LerpTimeHour(int hour)
    {
        fromHour = this.hour;
        toHour = hour < this.hour ? hour + 24f : hour;
        hourT = 0f;
    }

    private void Dip(float amount)
    {
        float length = amount * dipLengthPerAmount;
        if (length > dipLength - dipElapsed)
        {
            dipLength = length;
            dipElapsed = 0f;
            if (!paused)
            {
                Time.timeScale = dipScale;
            }
        }
    }

    /// <summary>
    /// 6 puts the sun on the horizon, 12 overhead shining straight down and 18 on the far horizon.
    /// </summary>
    private void UpdateSun()
    {
        sun.transform.rotation = Quaternion.Euler((hour - 6f) * 15f, sunYaw, 0f);
    }

    private void Pause()
    {
        paused = true;
    }

    private void Resume()
    {
        paused = false;
    }
}
