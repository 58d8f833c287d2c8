/*
 * Holds the cloud and god-ray quality settings in serialized fields. Each property setter stores
 * the value and raises Changed without checking whether it differs, so every assignment notifies
 * listeners.
 */
using System;
using UnityEngine;

/// <summary>
/// The graphics quality settings. The settings menu sets them; each set raises Changed so the
/// effects follow.
/// </summary>
[CreateAssetMenu(fileName = "Graphics", menuName = "Singleton/Graphics")]
public class GraphicsSO : ScriptableObject
{
    [SerializeField] private bool raytracedClouds = true;
    /// <summary>
    /// The 0 to 1 range holds only in the inspector; the CloudSteps setter does not clamp.
    /// </summary>
    [Range(0, 1), SerializeField] private float cloudSteps = 0.5f;
    [SerializeField] private int cloudDownsamples = 1;
    [Space]
    [SerializeField] private bool godRays = true;
    [SerializeField] private int godRayDownsamples = 2;
    [Range(0, 1), SerializeField] private float godRaySteps = 0.5f;

    /// <summary>
    /// Changed carries no value, so listeners read back whichever settings they need.
    /// </summary>
    public event Action Changed;

    public bool RaytracedClouds { get => raytracedClouds; set { raytracedClouds = value; Changed?.Invoke(); } }
    public float CloudSteps { get => cloudSteps; set { cloudSteps = value; Changed?.Invoke(); } }
    public int CloudDownsamples { get => cloudDownsamples; set { cloudDownsamples = value; Changed?.Invoke(); } }
    public bool GodRays { get => godRays; set { godRays = value; Changed?.Invoke(); } }
    public int GodRayDownsamples { get => godRayDownsamples; set { godRayDownsamples = value; Changed?.Invoke(); } }
    public float GodRaySteps { get => godRaySteps; set { godRaySteps = value; Changed?.Invoke(); } }
}
