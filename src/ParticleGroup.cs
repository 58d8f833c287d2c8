using UnityEngine;

/// <summary>
/// Plays and stops the particle systems of this object and its children as one effect.
/// </summary>
public class ParticleGroup : MonoBehaviour
{
    private ParticleSystem[] systems;

    /// <summary>
    /// Gathered in Awake because LightParticleGroup declares its own Start.
    /// </summary>
    private void Awake()
    {
        systems = GetComponentsInChildren<ParticleSystem>(true);
    }

    public virtual void Play()
    {
        foreach (ParticleSystem system in systems)
        {
            system.Play();
        }
    }

    public void Stop()
    {
        foreach (ParticleSystem system in systems)
        {
            system.Stop();
        }
    }
}
