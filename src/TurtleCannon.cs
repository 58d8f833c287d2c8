/*
 * Fires a volley from every projectile start point on a music beat while the cannon is enabled and
 * ready, then plays a recoil animation that blocks further fire until it ends. Initialise must run
 * first: it builds the projectile pool, stores the target's Rigidbody and the monster, and
 * subscribes to the song's beat event. That event only sets a flag, which Update reads.
 * FireProjectile aims one pooled projectile per start point and calls Reload. Reload's coroutine
 * clears canFire, animates the barrels and light, counts bursts and adds a health-scaled pause
 * after each burst, then re-arms canFire and clears the beat flag.
 */
using System.Collections;
using System.Timers;
using UnityEngine;

public class TurtleCannon : MonoBehaviour, ITurtleEnable
{
    [SerializeField] private float reloadTime = 1f;
    [SerializeField] private Transform[] barrels;
    [SerializeField] protected Transform[] projectileStart;
    [SerializeField] private Vector3 barrelFirePosition;
    /// <summary>
    /// Maps reload progress 0..1 to how far the barrels sit between their rest position and
    /// barrelFirePosition.
    /// </summary>
    [SerializeField] private AnimationCurve barrelOffsetCurve = AnimationCurve.Linear(0, 0, 1f, 1f);

    [SerializeField] private GameObject projectile;
    [SerializeField] private int maxProjectile = 10;

    /// <summary>
    /// Volleys per burst are Lerp(maxBurstAmount, minBurstAmount, health fraction), so a healthier
    /// monster pauses sooner. With the defaults at health 0.5 the threshold is 7.5, so the pause
    /// follows the 8th volley.
    /// </summary>
    [SerializeField, Space]
    private int minBurstAmount = 5;
    [SerializeField] private int maxBurstAmount = 10;
    [SerializeField] private float minBurstDelay = 1f;
    [SerializeField] private float maxBurstDelay = 1f;

    [SerializeField, Space] private ParticleSystem disableParticles;
    [SerializeField] private ParticleGroup fireParticles;
    [SerializeField] private OneShotData fireAudio;
    [SerializeField] private Light fireLight;
    [SerializeField] protected float spread = 40f;
    [SerializeField] protected float directionSpread = 40f;

    [SerializeField] private float shakeOnFire = 0.05f;

    private bool isEnabled;

    private Coroutine enableDelay;

    /// <summary>
    /// Enabling waits five seconds before firing can start; disabling takes effect at once, drops
    /// a pending enable and restarts the disable particles.
    /// </summary>
    public virtual bool Enabled
    {
        get => isEnabled;
        set
        {
            if (value)
            {
                // The handle is kept so that disabling during the five-second wait can cancel the
                // pending enable.
                enableDelay = StartCoroutine(EnableDelay());
                disableParticles.Stop();
            }
            else
            {
                if (enableDelay != null)
                    StopCoroutine(enableDelay);
                disableParticles.Play();
                isEnabled = false;
            }
        }
    }

    protected Rigidbody attacker;
    private Vector3 initBarrelOffset;
    protected bool canFire;
    private Color fireColor;
    private GameObjectPool pool;
    private int currentBurst;
    private SeaMonster monster;

    //music
    private bool waitForBeat;
    private bool beat;
    private CurrentSong song;

    /// <summary>
    /// Both flags are needed: Enabled is set by the enable delay, and canFire is cleared while the
    /// recoil animation runs.
    /// </summary>
    protected virtual bool CanFire => Enabled && canFire;
    
    protected virtual void Start()
    {
        // Only the first barrel's rest position is captured, and FireAnimation moves every barrel
        // between it and barrelFirePosition.
        initBarrelOffset = barrels[0].localPosition;
        fireColor = fireLight.color;
        fireLight.enabled = false;
    }

    private void OnDisable()
    {
        if (attacker != null)
        {
            song.OnBeat -= OnBeat;
        }
    }

    protected virtual void Update()
    {
        if (CanFire)
        {
            // A beat that arrives during a reload is cleared when FireAnimation finishes, so the
            // next volley waits for a fresh beat.
            if (beat)
            {
                FireProjectile();
            }
        }
    }

    public virtual void Initialise(Transform attacker, Transform projectileParent, SeaMonster monster, CurrentSong song)
    {
        this.monster = monster;
        this.attacker = attacker.GetComponent<Rigidbody>();
        pool = new GameObjectPool(projectile, projectileParent, maxProjectile, maxProjectile);
        this.song = song;
        song.OnBeat += OnBeat;
    }

    private void OnBeat(int bar)
    {
        beat = true;
    }
    
    protected void FireProjectile()
    {
        foreach (Transform t in projectileStart)
        {
            GameObject go = pool.Pop();
            go.transform.position = t.position;
            go.transform.up = GetProjectileDirection(t);
            // The aim point is the target's position moved by a random offset inside a sphere of
            // radius spread. The monster's health fraction is handed to the projectile.
            go.GetComponent<IProjectile>().Fire(attacker.position + Random.insideUnitSphere * spread, attacker, monster.HealthFraction);
        }

        fireParticles.Play();
        OneShotAudio oneShot = AudioPool.Instance.PopOneShot();
        oneShot.transform.parent = transform;
        oneShot.PlayOneShot(fireAudio, transform.position);
        CameraShake.Instance.AddShake(shakeOnFire);
        Reload();
    }

    protected virtual Vector3 GetProjectileDirection(Transform t)
    {
        // A random offset up to directionSpread long is added to the unit forward vector.
        // Assigning the result to transform.up uses only its direction.
        return t.forward + Random.insideUnitSphere * directionSpread;
    }

    protected virtual void Reload()
    {
        StartCoroutine(FireAnimation());
    }

    private IEnumerator EnableDelay()
    {
        yield return new WaitForSeconds(5f);
        canFire = true;
        isEnabled = true;
    }

    protected IEnumerator FireAnimation()
    {
        canFire = false;
        float t = 0f;
        fireLight.enabled = true;
        while (t < 1f)
        {
            fireLight.color = Color.Lerp(Color.clear, fireColor, t);
            // Dividing by reloadTime makes the loop last reloadTime seconds; for example,
            // reloadTime 1 at 60 fps takes about 60 frames.
            t += Time.deltaTime / reloadTime;
            foreach (Transform tBarrel in barrels)
            {
                tBarrel.localPosition = Vector3.Lerp(initBarrelOffset, barrelFirePosition, barrelOffsetCurve.Evaluate(t));
            }

            yield return null;
        }

        foreach (Transform tBarrel in barrels)
        {
            tBarrel.localPosition = initBarrelOffset;
        }

        fireLight.enabled = false;
        currentBurst++;
        if (currentBurst >= Mathf.Lerp(maxBurstAmount, minBurstAmount, monster.HealthFraction))
        {
            currentBurst = 0;
            // The pause is Lerp(maxBurstDelay, minBurstDelay, health fraction), which is 1 second
            // at any health with the defaults.
            yield return new WaitForSeconds(Mathf.Lerp(maxBurstDelay, minBurstDelay, monster.HealthFraction));
        }

        canFire = true;
        beat = false;
    }
}
