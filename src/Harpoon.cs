/*
 * A projectile moved by hand in FixedUpdate with its own gravity, casting a short ray ahead each
 * step to find hits. A hit damages any IDamageable, with damage scaled by upgrades and throw
 * charge, plays audio and camera shake, and then calls the virtual OnHit, which by default sticks
 * the harpoon to the hit collider. Throw arms it and starts a 30-second timer that resets and
 * hides it if nothing was hit. Reset disarms it for reuse. It registers for origin shifting so its
 * trail moves with the world.
 */
using System.Collections;
using UnityEngine;

public class Harpoon : MonoBehaviour, IOnOriginShift
{
    public System.Action<SeaMonster> OnHitMonster;

    [SerializeField] private float damage = 10f;
    [SerializeField] private float force = 0.1f;
    [SerializeField] private LayerMask hitMask;
    [SerializeField] private float checkDistance = 2.5f;
    [SerializeField] private float gravity = -8f;
    [Space]
    [SerializeField] private Upgrades upgrades;
    [SerializeField] protected DamageType damageType = DamageType.Harpoon;
    [SerializeField] private OneShotData hitAudio;
    [SerializeField] protected Light harpoonLight;
    [SerializeField] private TrailRenderer trail;
    private bool hit = false;
    private bool thrown = false;
    private Vector3 velocity;
    private Transform attacker;
    public float Damage
    {
        get
        {
            // Example: damage 10 with an upgrade multiplier of 1.5 and a half charge gives 7.5.
            return damage * upgrades.UpgradedHarpoonDamage * charge;
        }
    }
    private float charge;

    private Flare flare;
    private float range;
    protected virtual void Start()
    {
        OriginShifting.AddShift(this);
        // The flare is cached so Update can remove it underwater and restore it. The range is
        // cached so Throw can undo the 10-unit range set on a hit.
        flare = harpoonLight.flare;
        range = harpoonLight.range;
    }
    private void OnEnable()
    {
        harpoonLight.enabled = false;
        trail.enabled = false;
    }
    private void Update()
    {
        if(thrown)
        {
            // The flare is hidden while the light sits below the sampled wave height.
            if(Ocean.Instance.GetHeightAtPos(harpoonLight.transform.position, 4) > harpoonLight.transform.position.y)
            {
                if(harpoonLight.flare != null)
                {
                    harpoonLight.flare = null;
                }
            }
            else if(harpoonLight.flare == null)
            {
                harpoonLight.flare = flare;
            }
        }
    }
    private void FixedUpdate()
    {
        if (thrown && !hit)
        {
            // Velocity is updated before position, so gravity takes effect in the same step.
            velocity += Vector3.up * (gravity * Time.fixedDeltaTime);
            transform.position += velocity * Time.fixedDeltaTime;
            if (Physics.Raycast(transform.position, transform.forward, out RaycastHit rayHit, checkDistance, hitMask, QueryTriggerInteraction.Collide))
            {
                // Triggers are included via QueryTriggerInteraction.Collide. A flame trigger does
                // not count as a hit: it only calls EnterFire, and the harpoon keeps flying.
                if(rayHit.transform.GetComponent<FlameTrigger>())
                {
                    EnterFire();
                    return;
                }
                if (rayHit.transform.TryGetComponent<IDamageable>(out IDamageable damageable))
                {
                    damageable.TakeDamage(new DamageData(damageType, Damage, transform.forward * force, rayHit.point, rayHit.collider, attacker));
                }
                harpoonLight.range = 10f;
                trail.enabled = false;
                AudioPool.Instance.PopOneShot().PlayOneShot(hitAudio, transform.position);
                // Set before OnHit so FixedUpdate stops moving the harpoon and DestroyTimer leaves
                // a stuck harpoon alone.
                hit = true;
                OnHit(rayHit);
                CameraShake.Instance.AddShake(charge, transform.position);
            }
        }
    }
    protected virtual void EnterFire()
    {

    }
    protected virtual  void OnHit(RaycastHit rayHit)
    {
        transform.parent = rayHit.collider.transform;
        transform.position = rayHit.point;
    }
    public void Throw(Vector3 velocity, Vector3 forward, Transform attacker, float charge)
    {
        this.charge = charge;
        thrown = true;
        this.velocity = velocity;
        this.transform.forward = forward;
        hit = false;
        this.attacker = attacker;
        harpoonLight.range = range;
        harpoonLight.enabled = true;
        // Reset's StopAllCoroutines cancels this timer when the harpoon is reused, so an old
        // countdown cannot hide a new throw.
        StartCoroutine(DestroyTimer());
        trail.enabled = true;
        if(flare != null)
        {
            harpoonLight.flare = flare;
        }
    }
    private IEnumerator DestroyTimer()
    {
        yield return new WaitForSeconds(30f);
        if (!hit)
        {
            Reset();
            gameObject.SetActive(false);
        }
    }
    private void OnDestroy()
    {
       OriginShifting.RemoveShift(this);
    }
    public virtual void Reset()
    {
        thrown = false;
        velocity = Vector3.zero;
        hit = false;
        StopAllCoroutines();
    }

    public void OnShift(Vector3 offset, Vector3 worldOrigin)
    {
        if (isActiveAndEnabled)
        {
            // Offsets every recorded trail point by the same shift, so the trail stays aligned
            // with objects the shift moved.
            Vector3[] points = new Vector3[trail.positionCount];
            trail.GetPositions(points);
            for (int i = 0; i < trail.positionCount; i++)
            {
                points[i] += offset;
            }
            trail.SetPositions(points);
        }
    }
}
