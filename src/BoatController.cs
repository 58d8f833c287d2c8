/*
 * Base boat entity: a subclass supplies ControllerInputs, read every frame, while this class
 * rights the hull toward the ocean normal when free or holds it at a parent while docked. It also
 * tracks a glass-shattered flag against health, ignores damage and repair once dead, and reports
 * repair progress.
 */
using UnityEngine;

public abstract class BoatController : Entity
{
    public System.Action OnTakeDamage;

    [SerializeField] float selfRightingForce = 0.2f;
    [SerializeField] float airSelfRightingForce = 100f;

    [SerializeField] protected BoatEngine engine;
    [SerializeField] ParticleSystem fireParticles;
    [SerializeField] protected BuoyancyVolume buoyancy;
    [SerializeField] LineRenderer rope;
    bool glassShattered;

    Vector3 ropeAttach;

    Transform parent;
    Vector3 dockOffset;
    bool docked;

    bool dead;

    abstract protected void ControllerInputs();

    public Transform COM { get => engine.COM; }

    protected override void Start()
    {
        base.Start();
        parent = transform.parent;
    }

    protected virtual void Update()
    {
        ControllerInputs();

        if (docked)
        {
            UpdateRope();
        }
    }

    protected virtual void FixedUpdate()
    {
        if (!docked)
        {
            Vector3 torque = Quaternion.FromToRotation(transform.up, Ocean.Instance.GetNormalAtPos(rb.position)).eulerAngles;
            // Euler angles come as 0–360; wrapping to -180–180 turns a 350° tilt into -10° so the
            // torque pushes back the short way.
            torque.x = torque.x > 180f ? -360f + torque.x : torque.x;
            torque.y = torque.y > 180f ? -360f + torque.y : torque.y;
            torque.z = torque.z > 180f ? -360f + torque.z : torque.z;
            // The airborne righting force is far larger, 100 versus 0.2 by default.
            rb.AddTorque(torque * (buoyancy.IsInWater ? selfRightingForce : airSelfRightingForce));
        }
        else
        {
            // While docked the body is kinematic and is placed each physics step at its dock
            // offset in the parent, on the water surface and aligned to its normal.
            Vector3 pos = transform.parent.TransformPoint(dockOffset);
            transform.position = new Vector3(pos.x, Ocean.Instance.GetHeightAtPos(pos), pos.z);
            transform.up = Ocean.Instance.GetNormalAtPos(pos, 3);
        }
    }

    public override void TakeDamage(DamageData data)
    {
        if (dead)
        {
            return;
        }
        base.TakeDamage(data);

        // The flag sets below 70 health and clears only above 70 in Repair.
        if (!glassShattered && health < 70f)
        {
            glassShattered = true;
        }

        OnTakeDamage?.Invoke();
    }
    protected override void Die()
    {
        dead = true;
        GetComponent<BuoyancyVolume>().enabled = false;
        fireParticles.Stop();
    }

    public virtual float Repair(float amount)
    {
        if (dead)
        {
            return 0;
        }

        // Returns a health fraction: with MaxHealth 100, health 60 and amount 25, health becomes
        // 85 and 0.85 is returned; a dead boat gives 0, a full one 1.
        if (health >= MaxHealth)
        {
            return 1;
        }

        health += amount;
        health = Mathf.Clamp(health, 0, MaxHealth);

        if (glassShattered && health > 70f)
        {
            glassShattered = false;
        }

        return health / MaxHealth;
    }

    public void Dock(Transform parent, Vector3 ropeAttach)
    {
        rb.isKinematic = true;
        transform.parent = parent;
        // The offset is read after reparenting, so it is in the dock's local space.
        dockOffset = transform.localPosition;
        docked = true;
        this.ropeAttach = ropeAttach;
        UpdateRope();
        rope.gameObject.SetActive(true);
    }

    public void UnDock()
    {
        rb.isKinematic = false;
        transform.parent = parent;
        docked = false;
        rope.gameObject.SetActive(false);
    }

    void UpdateRope()
    {
        rope.SetPosition(1, rope.transform.InverseTransformPoint(ropeAttach));
    }
}
