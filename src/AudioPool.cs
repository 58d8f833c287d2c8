using UnityEngine;

/// <summary>
/// Singleton pool of OneShotAudio objects kept under this object. It grows as needed, so a pop
/// never fails.
/// </summary>
public class AudioPool : MonoBehaviour
{
    [SerializeField] private OneShotAudio oneShotPrefab;
    [SerializeField] private int initialCount = 16;

    private static AudioPool instance;
    private GameObjectPool pool;

    public static AudioPool Instance => instance;

    private void Awake()
    {
        instance = this;
        pool = new GameObjectPool(oneShotPrefab.gameObject, transform, initialCount, int.MaxValue);
    }

    public OneShotAudio PopOneShot()
    {
        return pool.Pop().GetComponent<OneShotAudio>();
    }
}
