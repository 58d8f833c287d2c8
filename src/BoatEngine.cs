/*
 * Turns throttle and steering input into forces on the boat's Rigidbody and drives its engine
 * sounds. SetThrottle and SetTurn store the raw input and move the wheel and throttle visuals.
 * Update eases the applied throttle and turn toward that input and switches between running, idle
 * and start-up sounds. FixedUpdate then applies thrust and a yaw torque scaled by speed, but only
 * while the buoyancy component reports the hull in water. EMPHit disables the component, which
 * halts Update and FixedUpdate until EMPRecover enables it again.
 */
using System;
using UnityEngine;

public class BoatEngine : MonoBehaviour, IEMP, ITutorialTrigger
{
    public enum ControlType
    {
        Throttle,
        Wheel
    }

    [Space]
    [SerializeField] private Rigidbody rb;
    [SerializeField] private BuoyancyVolume buoyancy;
    [SerializeField] private Transform com;
    [SerializeField] private float thrust = 50;
    [SerializeField] private float reverseThrust = 15;
    [SerializeField] private float throttleInputAcceleration = 1;
    [Space]
    [SerializeField] private float turnFactor = 0.2f;
    [SerializeField] private float turnInputAcceleration = 0.4f;

    [Space]
    [Header("Audio")]
    [SerializeField] private AudioSource engineSource;
    [SerializeField] private AudioSource idleEngineSource;
    [SerializeField] private OneShotData engineStart;
    [SerializeField] private float volume = 0.2f;
    [SerializeField] private float minPitch = 0.8f;
    [SerializeField] private float maxPitch = 1.1f;

    [Space]
    [SerializeField] private Upgrades upgrades;

    [Space]
    [Header("Visuals")]
    [SerializeField] private RotationControlInteraction wheelInteraction;
    [SerializeField] private RotationControlInteraction throttleInteraction;
    private float throttle, throttleInput;
    private float turn, turnInput;
    private float disabledTimer;
    private Action trigger;

    /// <summary>
    /// Both directions scale by the same upgrade multiplier: with a multiplier of 1.5 and the
    /// defaults, forward thrust is 75 and reverse thrust is 22.5.
    /// </summary>
    public float Thrust => thrust * upgrades.UpgradedThrust;
    public float ReverseThrust => reverseThrust * upgrades.UpgradedThrust;

    public Transform COM => com;
    public float ThrottleInput => throttleInput;

    public Action OnTriggerAction { get => trigger; set => trigger = value; }

    private void Start()
    {
        // Moves the physics center of mass to the com marker, which changes where forces on the
        // hull produce torque.
        rb.centerOfMass = com.localPosition;
    }

    private void Update()
    {
        // Frame-rate dependent easing: with acceleration 1 at 60 fps, throttle closes about 1/60
        // of the remaining gap each frame.
        throttle = Mathf.Lerp(throttle, throttleInput, Time.deltaTime * throttleInputAcceleration);

        // Fires every frame, not once, while eased throttle stays at or above 0.9 and a callback
        // is set.
        if (throttle >= 0.9 && trigger != null)
        {
            trigger();
        }

        float absThrottle = Mathf.Abs(throttle);
        if (engineSource.enabled)
        {
            // Below 5% throttle the running sound switches off and the idle fade-out timer
            // restarts from zero.
            if (absThrottle <= 0.05f)
            {
                engineSource.enabled = false;
                disabledTimer = 0;
            }
            engineSource.volume = volume * absThrottle;
            idleEngineSource.volume = volume * (1 - absThrottle);
            idleEngineSource.enabled = idleEngineSource.volume != 0;
            // Lerp clamps its factor, so any reverse throttle plays at minPitch.
            engineSource.pitch = Mathf.Lerp(minPitch, maxPitch, throttle);
        }
        else
        {
            if (idleEngineSource.enabled)
            {
                disabledTimer += Time.deltaTime;
                // The idle sound fades linearly over four seconds: after 1 second it is at 0.75 of
                // volume, and at 4 seconds it reaches zero and the source is disabled.
                idleEngineSource.volume = volume * Mathf.Clamp01((4 - disabledTimer) / 4);
                if (idleEngineSource.volume <= 0)
                {
                    idleEngineSource.enabled = false;
                }
            }
            if (absThrottle > 0.05f)
            {
                // The start-up sound plays only after the idle sound has fully faded; throttling
                // up again during the fade resumes without it.
                if (!idleEngineSource.enabled)
                {
                    OneShotAudio playingAudio = AudioPool.Instance.PopOneShot();
                    // Parenting to the engine source makes the start sound follow the boat.
                    playingAudio.transform.parent = engineSource.transform;
                    playingAudio.PlayOneShot(engineStart, engineSource.transform.position);
                    idleEngineSource.enabled = true;
                }
                engineSource.enabled = true;
            }
        }

        turn = Mathf.Lerp(turn, turnInput, Time.deltaTime * turnInputAcceleration);
    }

    private void FixedUpdate()
    {
        if (buoyancy.IsInWater)
        {
            Vector3 forward = transform.forward;
            // Removes the vertical component so a tilted bow does not push the boat up or down;
            // the vector is not renormalised, so thrust weakens as the bow tilts.
            forward -= Vector3.up * Vector3.Dot(forward, Vector3.up);
            // Negative throttle selects ReverseThrust and its sign flips the direction: throttle
            // -0.5 with reverse 15 gives 7.5 backwards.
            rb.AddForce(forward * (throttle > 0 ? Thrust : ReverseThrust) * throttle);
            float forwardSpeed = Vector3.Dot(rb.transform.forward, rb.velocity);
            // Torque grows with forward speed, so a stationary boat cannot turn and steering is
            // inverted while reversing.
            rb.AddRelativeTorque(Vector3.up * forwardSpeed * turn * turnFactor);
        }
    }

    public void SetTurn(float dir)
    {
        turnInput = dir;
        wheelInteraction.UpdateDirection(dir);
    }

    public void SetThrottle(float dir)
    {
        throttleInput = dir;
        throttleInteraction.UpdateDirection(dir);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(com.position, 1);
    }

    public void EMPHit()
    {
        // With Update stopped, throttle and turn keep their last values until recovery, and the
        // idle source is left as it was.
        enabled = false;
        engineSource.enabled = false;
    }

    public void EMPRecover()
    {
        enabled = true;
        engineSource.enabled = true;
    }
}
