/*
 * Plays a pooled splash one-shot, parented to this object, on the frame the object goes from above
 * the ocean surface to below it.
 */
using UnityEngine;

public class SplashAudio : MonoBehaviour
{
    [SerializeField] private OneShotData splashClips;
    private AudioPool audioPool;
    private Ocean ocean;

    private bool inWater;

    private void Start()
    {
        ocean = Ocean.Instance;
        audioPool = AudioPool.Instance;
    }

    private void Update()
    {
        bool nowInWater = ocean.GetHeightAtPos(transform.position) > transform.position.y;
        if (!inWater)
        {
            if (nowInWater)
            {
                OneShotAudio sound = audioPool.PopOneShot();
                sound.transform.parent = transform;
                sound.PlayOneShot(splashClips, transform.position);
            }
        }

        // The flag is updated every frame, so leaving the water plays nothing and only the next
        // entry plays a splash.
        inWater = nowInWater;
    }
}
