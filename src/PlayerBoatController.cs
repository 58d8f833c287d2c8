/*
 * Boat that reads the player's controls from the shared input asset while a player is attached. It
 * turns sudden rises in vertical velocity and damage into camera shake, particles, sounds and time
 * dips. Health is copied to playerHealth after every change, so readers of that value see current
 * health. Damage other than harpoon and explosive hits only counts as the excess over the largest
 * recent hit, and only while the focussed monster reports focus; a timer then reopens the window.
 * The finish callback fires while the boat is not controlled yet its throttle input exceeds half.
 */
using System;
using System.Collections;
using UnityEngine;

public class PlayerBoatController : BoatController, IEMP, ITutorialFinish
{
    public System.Action OnBoatDestroy;
    [SerializeField] private Transform playerParent;
    [SerializeField] private Upgrades upgrades;
    [SerializeField] private float shakeOnLand = 0.5f;
    [SerializeField, Range(0, 1)] private float shakeThreshold = 2;
    [SerializeField, Range(0, 10)] private float splashThreshold = 2;
    [SerializeField] private float invincibleTime = 2f;
    [SerializeField] private float crashThreshold = 5;
    [Space]
    [SerializeField] private Light headlight;
    [Space]
    [SerializeField] private ParticleGroup crashParticles;
    [SerializeField] private ParticleGroup landParticles;
    [SerializeField] private ScreenDrops screenDrops;
    [Space]
    [SerializeField] private FloatSO playerHealth;
    [Space]
    [SerializeField] private OneShotData damageSound;
    [SerializeField] private OneShotData crashSound;
    [SerializeField] private OneShotData landSound;
    [Space]
    [SerializeField] private FocussedMonster focussed;
    [SerializeField] private InputSO input;

    private PlayerInput.BoatActions playerInput;

    private bool controlled;
    private bool lastFrameInWater;
    private float maxDamage;
    private Vector3 lastVelo;
    private float crashCooldown;
    private bool emped;

    private Action finish;

    /// <summary>
    /// Entity.Start reads MaxHealth, so starting health already includes the upgrade multiplier.
    /// </summary>
    protected override float MaxHealth => maxHealth * upgrades.UpgradedHealth;
    public bool Controlled => controlled;

    protected override void Start()
    {
        base.Start();
        // base.Start must run first so health holds its starting value before it is published.
        playerHealth.Value = health;
        // The cast requires a PlayerInput in the asset; InputManager stores one in Awake, and
        // scene objects run Awake before any Start.
        playerInput = ((PlayerInput)input.Input).Boat;
        playerInput.Headlight.started += ToggleHeadlight;
    }

    private void OnDestroy()
    {
        // The input asset outlives the boat.
        playerInput.Headlight.started -= ToggleHeadlight;
    }

    public void ControlBoat(PlayerController playerController)
    {
        playerController.Attach(playerParent);
        controlled = true;
    }

    public void UnControl(PlayerController playerController)
    {
        playerController.UnAttach();
        controlled = false;
    }

    private void ToggleHeadlight(UnityEngine.InputSystem.InputAction.CallbackContext callbackContext)
    {
        if (controlled && !emped)
        {
            headlight.enabled = !headlight.enabled;
        }
    }

    protected override void ControllerInputs()
    {
        if (controlled)
        {
            engine.SetTurn(playerInput.Steer.ReadValue<float>());
            engine.SetThrottle(playerInput.Throttle.ReadValue<float>());
        }
        else if (finish != null)
        {
            // Fires every frame while the last throttle input exceeds 0.5 in either direction,
            // including a value left over from earlier control.
            if (Mathf.Abs(engine.ThrottleInput) > 0.5f)
            {
                finish();
            }
        }

        // Change in vertical velocity since the previous call, scaled and floored at zero: a
        // change from -10 to 0 with shakeOnLand 0.5 gives 5.
        float landSpeed = Mathf.Max(0, shakeOnLand * (rb.velocity.y - lastVelo.y));
        if (landSpeed > shakeThreshold)
        {
            // Both thresholds test the same value, and the splash effects play only above
            // splashThreshold.
            if (landSpeed > splashThreshold)
            {
                screenDrops.Splash();
                landParticles.Play();
                OneShotAudio playingAudio = AudioPool.Instance.PopOneShot();
                playingAudio.transform.parent = transform;
                playingAudio.PlayOneShot(landSound, transform.position);
            }

            // AddShake clamps to 1, so any landSpeed of 1 or more gives full shake.
            CameraShake.Instance.AddShake(landSpeed);
        }
        lastFrameInWater = buoyancy.IsInWater;
        lastVelo = rb.velocity;
    }

    public override void TakeDamage(DamageData data)
    {
        // Harpoon and explosive damage skips all of this and never reaches the base class here.
        if (data.DamageType != DamageType.Harpoon && data.DamageType != DamageType.Explosive)
        {
            // Only the excess over the window's largest hit hurts: hits of 10 then 15 deal 10 then
            // 5, and a following 12 deals nothing.
            if (data.Damage > maxDamage && focussed.IsFocussed)
            {
                // A jump of more than crashThreshold over the previous maximum plays the heavy
                // effects: full shake, a time dip and a music dip.
                if (data.Damage - maxDamage > crashThreshold)
                {
                    crashParticles.transform.position = data.HitPosition;
                    crashParticles.transform.forward = -data.Force;
                    crashParticles.Play();
                    OneShotAudio playingAudio = AudioPool.Instance.PopOneShot();
                    playingAudio.transform.parent = transform;
                    playingAudio.PlayOneShot(damageSound, transform.position);
                    CameraShake.Instance.AddShake(1);
                    TimeManager.DipTime(0.5f);
                    MusicManager.Instance.DipMusic(1);
                }
                else
                {
                    OneShotAudio playingAudio = AudioPool.Instance.PopOneShot();
                    playingAudio.transform.parent = transform;
                    playingAudio.PlayOneShot(crashSound, transform.position);
                }
                base.TakeDamage(new DamageData(data.DamageType, data.Damage - maxDamage, data.Force, data.HitPosition, data.HitCollider, data.Attacker));
                // A zero maximum marks the start of a window, so the invincibility timer starts
                // once per window instead of on each hit.
                if (maxDamage == 0)
                {
                    StartCoroutine(InvincibleTimer());
                }
                // Set after base.TakeDamage, which needed the previous maximum to compute the
                // excess.
                maxDamage = data.Damage;
                playerHealth.Value = health;
            }
            else if (crashCooldown <= 0)
            {
                OneShotAudio playingAudio = AudioPool.Instance.PopOneShot();
                playingAudio.transform.parent = transform;
                playingAudio.PlayOneShot(crashSound, transform.position);
                crashCooldown = 0.25f;
            }
            crashCooldown -= Time.deltaTime;
        }
    }

    public override float Repair(float amount)
    {
        float repaired = base.Repair(amount);
        playerHealth.Value = health;
        return repaired;
    }

    private IEnumerator InvincibleTimer()
    {
        yield return new WaitForSeconds(invincibleTime);
        // Closes the window, so the next hit counts in full again.
        maxDamage = 0;
    }

    protected override void Die()
    {
        // Listeners are told before base.Die destroys the object.
        OnBoatDestroy?.Invoke();
        base.Die();
    }

    public void EMPHit()
    {
        // While this flag is set, ToggleHeadlight ignores input.
        emped = true;
    }

    public void EMPRecover()
    {
        emped = false;
    }

    public Action OnFinishAction { get => finish; set => finish = value; }
}
