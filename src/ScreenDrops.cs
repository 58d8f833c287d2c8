/*
 * Overlays screen drops through splashMaterial on every frame. Up to ten drops are stored as a
 * start time and a random value in a ring sent to the material. A coroutine checks every
 * splashDelay seconds and adds a drop in two cases. One is when the boat is in the water and
 * moving forward faster than splashSpeed. The other is when rain is on and the view points far
 * enough upward. Activate and Deactivate set the rain flag.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScreenDrops : MonoBehaviour, IWeatherEvent
{
    [SerializeField] private InsideZone zone;
    [SerializeField] private Material splashMaterial;
    [SerializeField] private Rigidbody boat;
    [SerializeField] private BuoyancyVolume buoyancy;
    [SerializeField] private float splashSpeed = 15;
    [SerializeField] private float splashDelay = 1.0f;
    private int dropDataID = Shader.PropertyToID("_DropData");
    private Vector4[] dropData = new Vector4[10];

    private bool raining;
    private int lastIndex;

    private void Start()
    {
        // Each slot starts with a time of -10000 and zeros in its other components.
        for (int i = 0; i < dropData.Length; i++)
        {
            dropData[i] = new Vector2(-10000, 0);
        }
    }

    private void OnEnable()
    {
        // A loop still waiting from before a disable is replaced, so only one runs.
        StopAllCoroutines();
        StartCoroutine(SplashLoop());
    }

    private System.Collections.IEnumerator SplashLoop()
    {
        // Started on each enable; after disabling the loop ends.
        while (isActiveAndEnabled)
        {
            yield return new WaitForSeconds(splashDelay);
            // The first dot is the boat's speed along the view direction. A dot with up above 0.4
            // means the view is within about 66 degrees of straight up.
            if ((buoyancy.IsInWater && Vector3.Dot(transform.forward, boat.velocity) > splashSpeed) ||
                (raining    && Vector3.Dot(transform.forward, Vector3.up) > 0.4f))
            {
                Splash();
            }
        }
    }

    public void Splash()
    {
        // No drops are added while the zone reports Inside.
        if (!zone.Inside)
        {
            dropData[lastIndex] = new Vector2(Time.time, Random.value);
            splashMaterial.SetVectorArray(dropDataID, dropData);
            // The index wraps from 9 to 0, so each new drop overwrites the oldest.
            lastIndex = (lastIndex + 1) % dropData.Length;
        }
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, splashMaterial);
    }
    
    public void Activate()
    {
        raining = true;
    }

    public void Deactivate()
    {
        raining = false;
    }
}
