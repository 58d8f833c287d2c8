using UnityEngine;

/// <summary>
/// Particle effect handed out by a GameObjectPool; once played it goes back to that pool when its
/// particles have finished.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class PooledParticleSystem : MonoBehaviour, IPoolable
{
    private ParticleSystem particles;
    private GameObjectPool pool;
    private bool playing;

    private void Awake()
    {
        particles = GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        if (playing && !particles.isPlaying)
        {
            playing = false;
            pool.Push(gameObject);
        }
    }

    public void Play()
    {
        particles.Play();
        playing = true;
    }

    public void OnPush(GameObjectPool pool)
    {
        this.pool = pool;
    }

    public void OnPop()
    {
    }
}
