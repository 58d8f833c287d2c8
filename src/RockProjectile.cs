/*
 * A pooled rock that, once thrown, moves by its own gravity integration in FixedUpdate instead of
 * the physics engine's velocity. It spins with its speed and shows foam and a splash when it
 * reaches the ocean surface. A collision, explosive damage or the end of its lifetime each end the
 * throw through Destroyed, which plays a sound, returns the rock to its pool and removes the
 * origin-shift registration added in Throw.
 */
using UnityEngine;

public class RockProjectile : MonoBehaviour, IOnOriginShift, IPoolable, IDamageable
{
    [SerializeField] private float damage = 30f;
    [Space]
    [SerializeField] private ParticleGroup destroyParticles;
    [SerializeField] private ParticleSystem splashParticles;
    [SerializeField] private GameObject foam;
    [SerializeField] private float lifetime = 20f;
    [SerializeField] private float rotationSpeed = 40f;
    [SerializeField] private OneShotData smashAudio;

    private bool thrown;
    private float time;
    private Rigidbody rb;
    /// <summary>
    /// Velocity tracked by this script; the Rigidbody's own velocity is not used for movement.
    /// </summary>
    private Vector3 velocity = Vector2.zero;
    private GameObjectPool pool;

    private void Update()
    {
        if (thrown)
        {
            float waterHeight =  Ocean.Instance.GetHeightAtPos(transform.position, 3);
            // Vertical gap to the sampled water surface, whether the rock is above or below it.
            float height = Mathf.Abs(waterHeight - transform.position.y);
            // Foam appears within 0.2 units of the surface and is hidden beyond 1.5, so small
            // bobbing near the surface does not flicker it on and off.
            if (foam.activeInHierarchy)
            {
                foam.transform.eulerAngles = new Vector3(-90f, 0f, 0f);
                if (height > 1.5f)
                {
                    foam.SetActive(false);
                }
                foam.transform.rotation = Quaternion.identity;
            }
            else
            {
                if (height < 0.2f)
                {
                    foam.SetActive(true);
                    // Splash and destroy particles are reparented before playing so they stay put
                    // when the rock is pooled, and the splash is placed where the rock is now.
                    splashParticles.transform.parent = transform.parent;
                    splashParticles.transform.position = transform.position;
                    splashParticles.Play();
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if (thrown)
        {
            time += Time.fixedDeltaTime;
            // Velocity is updated before position each step. For example, with gravity −9.81 and a
            // 0.02 s step, vertical speed falls by about 0.196 per step.
            velocity += Physics.gravity * Time.fixedDeltaTime;
            rb.position += velocity * Time.fixedDeltaTime;
            float velocityMag = velocity.magnitude;
            // Spin angle grows with speed, about an axis perpendicular to both the travel
            // direction and world up.
            rb.rotation *= Quaternion.AngleAxis(rotationSpeed * Time.fixedDeltaTime * velocityMag, Vector3.Cross(velocity / velocityMag, Vector3.up));
            if (time >= lifetime)
            {
                Destroyed();
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if(thrown)
        {
            if(collision.transform.TryGetComponent(out IDamageable damageable))
            {
                // The push sent with the damage is the velocity scaled by the damage value; a
                // target without IDamageable only gets a camera shake.
                damageable.TakeDamage(new DamageData(DamageType.Collision, damage, velocity * damage, collision.contacts[0].point, collision.collider, transform));
            }
            else
            {
                CameraShake.Instance.AddShake(1500f, transform.position);
            }
            destroyParticles.transform.parent = transform.parent;
            destroyParticles.transform.position = collision.contacts[0].point;
            destroyParticles.Play();
            Destroyed();
        }
    }

    /// <summary>
    /// Shared end of every throw. Clearing thrown stops movement, collision handling and foam
    /// updates.
    /// </summary>
    private void Destroyed()
    {
        AudioPool.Instance.PopOneShot().PlayOneShot(smashAudio, transform.position);
        thrown = false;
        pool.Push(gameObject);
        OriginShifting.RemoveShift(this);
        foam.SetActive(false);
    }

    public void Throw(Vector3 initialVelocity)
    {
        // The Rigidbody is fetched on the first throw and kept for later pool reuse.
        if (rb == null)
            rb = GetComponent<Rigidbody>();
        time = 0f;
        velocity = initialVelocity;
        thrown = true;
        OriginShifting.AddShift(this);
    }

    public void OnShift(Vector3 offset, Vector3 worldOrigin)
    {
        transform.position += offset;

    }

    /// <summary>
    /// The pool reports itself here so Destroyed knows where to return the rock.
    /// </summary>
    public void OnPush(GameObjectPool pool)
    {
        this.pool = pool;
    }

    public void OnPop()
    {
    }

    /// <summary>
    /// Only explosive damage breaks the rock in mid-air; other damage types are ignored.
    /// </summary>
    public void TakeDamage(DamageData data)
    {
        if(data.DamageType == DamageType.Explosive)
        {
            destroyParticles.transform.parent = transform.parent;
            destroyParticles.transform.position = data.HitPosition;
            destroyParticles.transform.rotation = Quaternion.identity;
            destroyParticles.Play();
            MusicManager.Instance.DipMusic(0.1f);
            TimeManager.DipTime(0.1f);
            CameraShake.Instance.AddShake(0.5f);
            Destroyed();
        }
    }

    private void OnDestroy()
    {
        // The destroy particles may have been reparented away from the rock, so they are destroyed
        // explicitly.
        if (destroyParticles != null)
            Destroy(destroyParticles.gameObject);

        // Unregisters from origin shifting only when the GameObject is active.
        if (gameObject.activeSelf)
            OriginShifting.RemoveShift(this);
    }
}
