/*
 * Moves a turtle body with physics toward a follow point while underwater, animates its fins, and
 * runs a bite animation for the jaws. Each physics step it checks rootBone against the ocean
 * surface and switches drag between the water and air values when it crosses the surface.
 * Underwater it thrusts and turns toward the follow point; out of the water it faces along its
 * velocity. Fins flap on a curve while the turn is sharp or the point is far, adding forward force
 * on each downstroke. Bite opens and then closes the jaws over the lengths of two curves and ends
 * with shake, sound and particles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TurtleAnimation : MonoBehaviour
{
    [SerializeField] private Transform follow;
    [SerializeField] private Transform rootBone;
    [SerializeField] private float upthrust = 10, forwardThrust = 10;
    [SerializeField] private float slowDistance = 100;
    [SerializeField] private float turnSpeed = 1;
    [SerializeField] private float waterDrag = 3;
    [SerializeField] private FlapData flapData;
    [Space]
    [SerializeField] private float flapAngleThreshold = 30;
    [SerializeField] private float flapDistanceThreshold = 100;
    [SerializeField] private Fin[] fins;

    [Space]
    [SerializeField] private Transform topJaw;
    [SerializeField] private Transform bottomJaw;
    [SerializeField] private float topJawAngle = 30;
    [SerializeField] private float bottomJawAngle = -10;
    [SerializeField] private AnimationCurve openCurve = AnimationCurve.Linear(0, 0, 3, 1);
    [SerializeField] private AnimationCurve closeCurve = AnimationCurve.Linear(0, 0, 3, 1);
    [SerializeField] private OneShotData biteAudio;
    [SerializeField] private ParticleSystem biteParticles;

    public float SpeedMultiplier { get; set; } = 1;

    private Rigidbody rb;
    private float airDrag;

    public bool Biting { get; private set; }

    private float startTopJaw, startBottomJaw;

    public bool Underwater
    {
        get
        {
            return wasUnderwater;
        }
    }

    private bool wasUnderwater;

    void Start()
    {
        foreach(Fin fin in fins)
        {
            fin.Initialise(flapData);
        }

        rb = GetComponent<Rigidbody>();
        // The Rigidbody's drag from setup is kept as the out-of-water value.
        airDrag = rb.drag;

        // Rest jaw angles are saved so every bite opens relative to them and closes back to them.
        startTopJaw = topJaw.localEulerAngles.x;
        startBottomJaw = bottomJaw.localEulerAngles.x;
    }

    private void FixedUpdate()
    {
        bool isUnderwater = Ocean.Instance.GetHeightAtPos(rootBone.position) - rootBone.position.y > 0;

        if(isUnderwater != wasUnderwater)
        {
            // Drag is set only when the surface is crossed, not on every step.
            rb.drag = isUnderwater ? waterDrag : airDrag;
        }

        if (isUnderwater)
        {
            Vector3 dif = follow.position - rootBone.position;
            float distance = dif.magnitude;
            // Thrust scales with how much the body already faces the follow point; facing away
            // gives 0.
            float dot = Mathf.Max(0, Vector3.Dot((dif) / distance, transform.forward));

            // Direction with falloff: beyond slowDistance the length is 1, and closer in it
            // shrinks linearly, e.g. 50 away with slowDistance 100 gives 0.5; Max(1, distance)
            // avoids dividing by a tiny distance.
            Vector3 force = dif / Mathf.Max(1, distance) * Mathf.Min(1, distance / slowDistance);
            rb.AddForce(force * forwardThrust * dot * SpeedMultiplier + Vector3.up * upthrust);

            // Horizontal turn angle to the follow point, clamped to ±25°; it bends rootBone and
            // steers the fins, and angleDif / 25 hands the fins a value in −1..1.
            float angleDif = Mathf.Clamp(Vector3.SignedAngle(new Vector3(transform.forward.x, 0, transform.forward.z), new Vector3(dif.x, 0, dif.z), Vector3.up), -25, 25);
            rb.rotation = Quaternion.Slerp(rb.rotation, Quaternion.LookRotation(dif, Vector3.up), Time.fixedDeltaTime * turnSpeed);
            // rootBone keeps its x and z angles while its yaw is set to 90 plus the turn, so the
            // root bone yaws toward the turn.
            rootBone.localRotation = Quaternion.Slerp(rootBone.localRotation, Quaternion.Euler(new Vector3(rootBone.localEulerAngles.x, 90 + angleDif, rootBone.localEulerAngles.z)), Time.fixedDeltaTime * turnSpeed);

            // Fins flap while the turn exceeds flapAngleThreshold or the point is farther than
            // flapDistanceThreshold.
            foreach (Fin fin in fins) fin.Tick(this, Mathf.Abs(angleDif) > flapAngleThreshold || distance > flapDistanceThreshold, angleDif / 25);
        }
        else
        {
            // Out of the water the body faces along its velocity; a zero velocity has no look
            // direction, so the body keeps its rotation.
            if (rb.velocity != Vector3.zero)
                rb.rotation = Quaternion.Slerp(rb.rotation, Quaternion.LookRotation(rb.velocity, Vector3.up), Time.fixedDeltaTime * turnSpeed);

            foreach (Fin fin in fins) fin.Tick(this, false, 0);
        }

        // Stored for the next step's transition check and for Underwater.
        wasUnderwater = isUnderwater;
    }

    [System.Serializable]
    private class Fin
    {
        [SerializeField] private Transform[] bones;
        [SerializeField] private float[] amplitudes;
        [SerializeField] private float sign = 1;

        private Quaternion[] initialAngles;
        private FlapData flapData;
        private float time, timeOffset, lastFlap;

        public void Initialise(FlapData flapData)
        {
            this.flapData = flapData;
            initialAngles = new Quaternion[bones.Length];
            for (int i = 0; i < bones.Length; i++) initialAngles[i] = bones[i].localRotation;
        }

        public void Tick(TurtleAnimation animation, bool flap, float angle)
        {
            if(flap)
            {
                // time advances one unit per flapData.time seconds of flapping.
                time += Time.fixedDeltaTime / flapData.time;

                // angle lies in −1..1, so angleThreshold compares against a fraction of the 25°
                // clamp; while turning, timeOffset drifts in the direction of sign, so fins with
                // opposite signs fall out of phase.
                if (Mathf.Abs(angle) > flapData.angleThreshold)
                {
                    timeOffset += sign * angle * flapData.angleFrequencyOffset * Time.fixedDeltaTime;
                }
                else
                {
                    timeOffset = 0;
                }

                float amount = flapData.flapCurve.Evaluate(time + timeOffset);

                // A falling curve value counts as the power stroke, so force is added on every
                // step in which the flap amount decreases.
                if(lastFlap - amount > 0)
                {
                    animation.rb.AddForce(animation.transform.forward * flapData.force);
                }

                for (int i = 0; i < bones.Length; i++)
                {
                    // The rotation about local x is amount × amplitude × (1 + angle·sign) ×
                    // angleAmplitudeOffset; e.g. amplitude 40, angle 0.5, sign 1 and offset 0.5
                    // give amount × 30°.
                    bones[i].localRotation = Quaternion.Slerp(bones[i].localRotation, initialAngles[i] * Quaternion.AngleAxis(amount * (amplitudes[i] * (1 + angle * sign) * flapData.angleAmplitudeOffset), Vector3.right), Time.fixedDeltaTime * flapData.rotateSpeed);
                }

                lastFlap = amount;
            }
            else
            {
                // Stopping resets the phase, so the next flap starts from the beginning of the
                // curve, while the bones ease back to rest.
                time = 0;
                timeOffset = 0;
                for (int i = 0; i < bones.Length; i++) bones[i].localRotation = Quaternion.Slerp(bones[i].localRotation, initialAngles[i], Time.fixedDeltaTime * flapData.rotateSpeed);
            }

            
        }
    }

    [System.Serializable]
    private class FlapData
    {
        public AnimationCurve flapCurve = AnimationCurve.Linear(0, 0, 1, 1);
        public float time = 1;
        [Range(0, 1)] public float angleThreshold = 0.3f;
        public float angleFrequencyOffset = 1;
        public float angleAmplitudeOffset = 0.5f;
        public float rotateSpeed = 2;
        public float force = 1000;
    }

    public void Bite()
    {
        // A new bite stops a running one, along with any other coroutine on this component, and
        // restarts from the current jaw angles.
        if (Biting) StopAllCoroutines();

        StartCoroutine(BiteRoutine());
    }

    private IEnumerator BiteRoutine()
    {
        Biting = true;

        float t = 0;
        float initTop = topJaw.localEulerAngles.x;
        float initBottom = bottomJaw.localEulerAngles.x;

        // The open phase lasts until the time of the last key on openCurve, so each curve needs at
        // least one key.
        float endTime = openCurve.keys[openCurve.length - 1].time;

        while(t < endTime)
        {
            t += Time.deltaTime;
            float amount = openCurve.Evaluate(t);

            topJaw.localEulerAngles = new Vector3(Mathf.LerpAngle(initTop, startTopJaw + topJawAngle, amount), topJaw.localEulerAngles.y, topJaw.localEulerAngles.z);
            bottomJaw.localEulerAngles = new Vector3(Mathf.LerpAngle(initBottom, startBottomJaw + bottomJawAngle, amount), bottomJaw.localEulerAngles.y, bottomJaw.localEulerAngles.z);

            yield return null;
        }

        endTime = closeCurve.keys[closeCurve.length - 1].time;
        // Closing starts from wherever opening left the jaws.
        initTop = topJaw.localEulerAngles.x;
        initBottom = bottomJaw.localEulerAngles.x;
        t = 0;

        while (t < endTime)
        {
            t += Time.deltaTime;
            float amount = closeCurve.Evaluate(t);

            topJaw.localEulerAngles = new Vector3(Mathf.LerpAngle(initTop, startTopJaw, amount), topJaw.localEulerAngles.y, topJaw.localEulerAngles.z);
            bottomJaw.localEulerAngles = new Vector3(Mathf.LerpAngle(initBottom, startBottomJaw, amount), bottomJaw.localEulerAngles.y, bottomJaw.localEulerAngles.z);

            yield return null;
        }

        // Shake, sound and particles come only once the jaws finish closing.
        CameraShake.Instance.AddShake(15000, topJaw.position);

        Biting = false;
        OneShotAudio oneShot = AudioPool.Instance.PopOneShot();
        oneShot.transform.parent = transform;
        oneShot.PlayOneShot(biteAudio, transform.position);
        biteParticles.Play();
    }
}
