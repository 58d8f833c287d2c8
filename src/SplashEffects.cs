/*
 * Each time the object crosses the ocean surface, in either direction, this plays a pooled splash
 * sound, adds camera shake at this position and plays the particles.
 */
using UnityEngine;

public class SplashEffects : MonoBehaviour
{
    [SerializeField] private float shakeAmount;
    [SerializeField] private OneShotData splashSound;

    private Ocean ocean;
    private ParticleGroup particles;
    
    private bool underwater;
    
    private void Start()
    {
        particles = GetComponent<ParticleGroup>();
        ocean = Ocean.Instance;
    }

    private void Update()
    {
        bool actuallyUnderwater = ocean.GetHeightAtPos(transform.position) - transform.position.y > 0;
        // underwater starts false, so an object that begins below the surface fires these effects
        // once on its first frame.
        if (actuallyUnderwater != underwater)
        {
            AudioPool.Instance.PopOneShot().PlayOneShot(splashSound, transform.position);
            CameraShake.Instance.AddShake(shakeAmount, transform.position);
            particles.Play();
            underwater = actuallyUnderwater;
        }
    }
}
