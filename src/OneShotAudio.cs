using UnityEngine;

/// <summary>
/// Pooled positional sound. Callers pop it from AudioPool, may parent it to something so it
/// follows, and play it; when the sound has finished it goes back to the pool, which takes it off
/// that parent.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class OneShotAudio : MonoBehaviour, IPoolable
{
    private AudioSource source;
    private GameObjectPool pool;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
        source.playOnAwake = false;
    }

    /// <summary>
    /// Checked every frame rather than timed, so one popped but never played also goes back. While
    /// a parent that took it is inactive it waits, and goes back once that parent is active again.
    /// </summary>
    private void Update()
    {
        if (!source.isPlaying)
        {
            pool.Push(gameObject);
        }
    }

    /// <summary>
    /// volumeMultiplier scales the data's volume; the source clamps the result to 0..1.
    /// </summary>
    public void PlayOneShot(OneShotData data, Vector3 position, float volumeMultiplier = 1f)
    {
        transform.position = position;
        source.PlayOneShotData(data.GetClip, data, volumeMultiplier);
    }

    public void OnPush(GameObjectPool pool)
    {
        this.pool = pool;
    }

    public void OnPop()
    {
    }
}
