/*
 * Drives a bird's movement and procedural bone animation each physics step. A small state machine
 * (glide, land, landed, take-off, dive, swim) updates a shared velocity vector and the rigidbody
 * rotation, and FixedUpdate then writes that velocity to the Rigidbody. Each state's Enter copies
 * its wing mode, flap profile and leg angle onto the component, so the active state also decides
 * how the wing, spine and leg bones are posed. Target wing angles from the flap cycle, fold or
 * dive go to two Wing objects, which spring toward them and then set bone Euler angles. Start must
 * run before FixedUpdate because it allocates the arrays and enters Glide, and Land must supply a
 * perch before the land or take-off states read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BirdAnimation : MonoBehaviour
{
    /// <summary>
    /// Raised by the land state after it has switched to Landed, so handlers already see the landed
    /// state.
    /// </summary>
    public Action OnLand;
    /// <summary>
    /// Raised when take-off finishes or when swimming rises above the fly height, each time after
    /// the switch to Glide.
    /// </summary>
    public Action OnFly;
    /// <summary>
    /// Raised by the dive state once the bird sinks to its swim height, after the switch to Swim.
    /// </summary>
    public Action OnSwim;
    
    #region Data

    /// <summary>
    /// Determines how fast a wing bone should move.
    /// </summary>
    [Serializable]
    private class Wing
    {
        /// <summary>
        /// Indices 0, 1 and 2 are read as chest, wing and tip, so at least three bones are needed;
        /// any further bones are posed like the wing bone.
        /// </summary>
        [SerializeField] private Transform[] bones;
        [Space]
        [SerializeField] private float force = 1f;
        /// <summary>
        /// Caps the change in velocity per step, not the velocity itself.
        /// </summary>
        [SerializeField] private float maxForce = 15;
        [SerializeField] private float dampen = 0.2f;
        /// <summary>
        /// Multiplies every z-axis rotation, so -1 makes this wing swing the opposite way for the
        /// same target angles.
        /// </summary>
        [SerializeField] private float sign = 1;
        [Space]
        [SerializeField] private float windPushAmplitude = 1;
        [SerializeField] private float windPushMax = 15;
        /// <summary>
        /// Rate of the Slerp from the previous tip rotation; lower values make the tip trail
        /// further behind.
        /// </summary>
        [SerializeField] private float tipMomentum = 2;

        /// <summary>
        /// Current sprung angle for each bone, with the same indices as bones; it moves toward the
        /// targets passed to SetWingAngles.
        /// </summary>
        private float[] verticalAngles;

        private float[] verticalVelocity;

        /// <summary>
        /// Separate spring for the chest pitch, applied on x, while verticalAngles[0] drives the
        /// chest's z rotation.
        /// </summary>
        private float chestVelocity;
        private float chestAngle;

        /// <summary>
        /// Captured once in Initialise; every pose is built as an offset from these angles.
        /// </summary>
        private Vector3[] restAngles;

        private Vector3[] lastPositions;

        private Quaternion lastTipAngle;

        /// <summary>
        /// Used by the host to size the shared wingAngles array from the left wing.
        /// </summary>
        public int BoneLength => bones.Length;
        private Transform ChestBone => bones[0];
        private Transform WingBone => bones[1];
        private Transform TipBone => bones[2];

        /// <summary>
        /// Must run before SetWingAngles or ApplyAngles, which index these arrays.
        /// </summary>
        public void Initialise()
        {
            verticalAngles = new float[bones.Length];
            verticalVelocity = new float[bones.Length];
            restAngles = new Vector3[bones.Length];
            lastPositions = new Vector3[bones.Length];

            for (int i = 0; i < bones.Length; i++)
            {
                restAngles[i] = bones[i].localEulerAngles;
                lastPositions[i] = bones[i].position;
            }

            // Seeds the tip smoothing with the real pose so the first ApplyAngles does not slerp
            // from an identity rotation.
            lastTipAngle = TipBone.rotation;

            // Use the rest angle of the chest directly, as otherwise the wings could point in the wrong direction.
            restAngles[0] = ChestBone.localEulerAngles;
        }

        /// <summary>
        /// Spring-damper step for each bone: the error adds to velocity, the velocity decays, and
        /// the angle integrates it. Example with target 30, angle 0, force 1, dampen 0.2 and a 0.02
        /// s step: velocity becomes 0.6, decays by 0.4% to 0.5976, and the angle becomes 0.5976.
        /// angles must not be longer than bones.
        /// </summary>
        public void SetWingAngles(float[] angles, float chestAngle)
        {
            for (int i = 0; i < angles.Length; i++)
            {
                // The clamp limits acceleration per step, so large target jumps are reached
                // gradually.
                verticalVelocity[i] += Mathf.Clamp((angles[i] - verticalAngles[i]) * force * Time.fixedDeltaTime, -maxForce, maxForce);
                // Removes fixedDeltaTime * dampen of the velocity each step, 0.4% with the
                // defaults at 50 Hz.
                verticalVelocity[i] = Mathf.Lerp(verticalVelocity[i], 0, Time.fixedDeltaTime * dampen);
                verticalAngles[i] += verticalVelocity[i];
            }

            // The chest uses the same force, clamp and damping as the bone angles.
            chestVelocity += Mathf.Clamp((chestAngle - this.chestAngle) * force * Time.fixedDeltaTime, -maxForce, maxForce);
            chestVelocity = Mathf.Lerp(chestVelocity, 0, Time.fixedDeltaTime * dampen);

            this.chestAngle += chestVelocity;
        }

        /// <summary>
        /// Adds a sine kick to every bone's velocity, scaled by t; the phase offset i keeps the
        /// bones out of step. With t = 1 a kick can reach 60 degrees per step.
        /// </summary>
        public void Damaged(float t)
        {
            // Add a bit of jitter
            for (int i = 0; i < verticalVelocity.Length; i++)
            {
                verticalVelocity[i] += Mathf.Sin(Time.time * 4 + i) * t * 60;
            }
        }

        /// <summary>
        /// Applies the wing angles to all the wing bones.
        /// Also considers wind movement.
        /// </summary>
        public void ApplyAngles(Transform parent, Vector3 velocity)
        {
            // Chest: x gets the chest pitch, y stays at rest, and z adds the sprung angle to its
            // rest value.
            ChestBone.localEulerAngles = new Vector3(restAngles[0].x + chestAngle, restAngles[0].y, restAngles[0].z + verticalAngles[0] * sign);

            // Motion along the bird's up axis bends the wings on y, for example a velocity of
            // (0,-10,0) with up (0,1,0) and amplitude 1 gives -10 degrees, inside the ±15 clamp.
            float amount = Mathf.Clamp(Vector3.Dot(parent.up, velocity) * windPushAmplitude, -windPushMax, windPushMax);
            for (int i = 1; i < bones.Length; i++)
            {
                // For these bones z is replaced by the sprung angle instead of added to the rest
                // z, unlike the chest.
                bones[i].localEulerAngles = new Vector3(restAngles[i].x, restAngles[i].y + amount, verticalAngles[i] * sign);
            }

            // Blends from last step's tip rotation toward the new pose by fixedDeltaTime *
            // tipMomentum (4% at 50 Hz with 2). The lagged result is stored and becomes the start
            // of the next blend.
            TipBone.rotation = Quaternion.Slerp(lastTipAngle, TipBone.rotation, Time.fixedDeltaTime * tipMomentum);
            lastTipAngle = TipBone.rotation;
        }
    }

    /// <summary>
    /// Lets states request each other by name; ChangeState maps each value to its serialized state
    /// object.
    /// </summary>
    public enum AnimationStateType
    {
        Glide,
        Land,
        Landed,
        TakeOff,
        Dive,
        Swim
    }

    /// <summary>
    /// Selects which branch of FixedUpdate produces the target wing and chest angles.
    /// </summary>
    public enum WingAnimationType
    {
        Flap,
        Folded,
        Dive
    }

    /// <summary>
    /// Per-state multipliers for the flap cycle. The constructor order (raise, flap, speed,
    /// forward, upward, chestForward, chestBack) differs from the field order.
    /// </summary>
    [Serializable]
    private struct FlapProfile
    {
        public float forwardFlapForce;
        public float upwardFlapForce;
        public float raiseAmplitude;
        public float flapAmplitude;
        public float speed;
        public float chestForward;
        public float chestBack;

        public FlapProfile(float raiseAmplitude, float flapAmplitude, float speed, float forwardFlapForce, float upwardFlapForce, float chestForward, float chestBack)
        {
            this.raiseAmplitude = raiseAmplitude;
            this.flapAmplitude = flapAmplitude;
            this.speed = speed;
            this.forwardFlapForce = forwardFlapForce;
            this.upwardFlapForce = upwardFlapForce;
            this.chestForward = chestForward;
            this.chestBack = chestBack;
        }
    }

    /// <summary>
    /// Peak spine wave in degrees, scaled by the envelope 1 - |2t - 1|, which is 0 at both ends of
    /// a phase and 1 at t = 0.5.
    /// </summary>
    [SerializeField]
    private float spineAmplitude = 10f;
    /// <summary>
    /// Slerp rate from the previous spine rotation; 0.3 at 50 Hz keeps only 0.6% of each new pose
    /// per step, so the spine lags heavily.
    /// </summary>
    [SerializeField]
    private float spineMomentum = 0.3f;
    [SerializeField]
    private float legMomentum = 2;

    /// <summary>
    /// A phase lasts raiseTime / speed or flapTime / speed seconds, so 5 s at speed 1.
    /// </summary>
    [Header("Flap")]
    [SerializeField]
    private float raiseTime = 5f;
    [SerializeField]
    private float flapTime = 5f;
    [SerializeField]
    private float chestRaiseHeight = 25f;
    /// <summary>
    /// Map phase progress t to a height factor that scales the raise or downstroke angles.
    /// </summary>
    [SerializeField]
    private AnimationCurve raiseCurve = AnimationCurve.Linear(0, 0, 1, 1);
    [SerializeField]
    private AnimationCurve flapCurve = AnimationCurve.Linear(0, 0, 1, 1);
    [SerializeField]
    private float chestFlapDepth = -15;
    /// <summary>
    /// wingHeight and wingTipHeight are raise targets, and wingDepth and wingTipDepth are
    /// downstroke targets, all multiplied by the curve value and the profile amplitude.
    /// </summary>
    [SerializeField]
    private float wingHeight = 30f;
    [SerializeField]
    private float wingDepth = -80f;
    [SerializeField]
    private float wingTipHeight = -10f;
    [SerializeField]
    private float wingTipDepth = -40f;
    /// <summary>
    /// Degrees per second for MoveTowardsAngle when folding, 0.4 degrees per step at 50 Hz.
    /// </summary>
    [SerializeField]
    private float foldSpeed = 20f;
    [SerializeField]
    private float chestFoldAngle = -50;
    [SerializeField]
    private float diveSpeed = 20f;
    [SerializeField]
    private float chestDiveAngle = -50;

    #endregion

    // The transform the bird is looking towards
    [SerializeField]
    private Transform target;
    /// <summary>
    /// Receives look directions from the states and the damage shake.
    /// </summary>
    [SerializeField]
    private BirdHead head;

    /// <summary>
    /// Both wings receive the same target angles; any difference comes from their own serialized
    /// settings such as sign.
    /// </summary>
    [SerializeField]
    private Wing leftWing;
    [SerializeField]
    private Wing rightWing;

    /// <summary>
    /// The spine gets a travelling sine wave while flapping and is eased to zero pitch when folded
    /// or diving.
    /// </summary>
    [Space]
    [SerializeField]
    private Transform[] spineBones;

    /// <summary>
    /// Leg bones: their x rotation is eased toward the first leg's start angle plus the active
    /// state's legAngle.
    /// </summary>
    [Space]
    [SerializeField]
    private Transform[] quadBones;

    /// <summary>
    /// Its local y Euler angle serves as the banking angle that several states set and blend back
    /// to zero.
    /// </summary>
    [Space]
    [SerializeField]
    private Transform rootBone;

    #region Animation States

    /// <summary>
    /// Each state is a serialized object, and currentState refers to one of them.
    /// </summary>
    [Header("States")]

    [SerializeField]
    private GlideAnimation glide;
    [Serializable]
    private class GlideAnimation : AnimationState
    {
        /// <summary>
        /// Added to the vertical velocity every second.
        /// </summary>
        [SerializeField]
        private float glideGravity = -1f;

        /// <summary>
        /// When the target is this far above the bird, flapping switches on; otherwise it switches
        /// off.
        /// </summary>
        [SerializeField]
        private float flapHeight = 200f;

        [SerializeField]
        private float tiltAmount = 5f;
        [SerializeField]
        private float tiltSpeed = 0.5f;

        [SerializeField]
        private float forwardForce = 2f;
        [SerializeField]
        private float maxForwardForce = 2f;

        [SerializeField]
        private float drag = 0.5f;

        [SerializeField]
        private float turnSpeed = 0.2f;

        /// <summary>
        /// Applies gravity and drag, replaces the forward component of velocity with a capped
        /// thrust, turns and banks toward the target, and toggles flapping by height.
        /// </summary>
        public override void FixedTick(ref Vector3 velocity, Vector3 targetPosition, BirdAnimation animator)
        {
            velocity += Vector3.up * glideGravity * Time.fixedDeltaTime;
            // Drag removes fixedDeltaTime * drag of the velocity each step, 1% with the defaults
            // at 50 Hz.
            velocity = Vector3.Lerp(velocity, Vector3.zero, Time.fixedDeltaTime * drag);

            Vector3 forward = animator.transform.forward;
            float speed = Vector3.Dot(forward, velocity);

            Vector3 delta = targetPosition - animator.rigidbody.position;

            // Horizontal signed angle from forward to the target, ignoring height, used for
            // banking.
            float tiltAngle = Vector3.SignedAngle(forward, new Vector3(delta.x, 0, delta.z), Vector3.up);

            Vector3 forwardVelocity = speed * forward;

            // Turns the body toward the target at a fraction of fixedDeltaTime * turnSpeed each
            // step.
            animator.rigidbody.rotation = Quaternion.Slerp(animator.rigidbody.rotation, Quaternion.LookRotation(delta, Vector3.up), Time.fixedDeltaTime * turnSpeed);

            // Bank is the tilt angle times tiltAmount, clamped to ±60, for example 20 × 5 = 100,
            // which clamps to 60.
            animator.rootBone.localEulerAngles = new Vector3(animator.rootBone.localEulerAngles.x, Mathf.LerpAngle(animator.rootBone.localEulerAngles.y, Mathf.Clamp(tiltAngle * tiltAmount, -60, 60), Time.fixedDeltaTime * tiltSpeed), animator.rootBone.localEulerAngles.z);

            // Together with the next line this replaces the forward component rather than adding
            // to it: it becomes min(maxForwardForce, (speed + forwardForce) × distance), so with
            // the defaults it is at most 2.
            velocity -= forwardVelocity;
            velocity += Mathf.Min(maxForwardForce, (speed + forwardForce) * delta.magnitude) * forward;

            // When an override is active, the head direction is left to SetLookOverrideDirection.
            if (!animator.lookOverride)
            {
                animator.head.SetLookDirection(velocity, animator.transform.up);
            }

            // The setter only acts on a change, so assigning the same value each step does not
            // restart the flap cycle.
            if (targetPosition.y - animator.rigidbody.position.y > flapHeight)
            {
                animator.Flapping = true;
            }
            else
            {
                animator.Flapping = false;
            }
        }

        public override void Exit(BirdAnimation animator)
        {

        }
    }

    [SerializeField]
    private LandAnimation land;
    [Serializable]
    private class LandAnimation : AnimationState
    {
        [SerializeField]
        private float moveSpeed = 10f;
        [SerializeField]
        private float pitchDegrees = 40f;
        [SerializeField]
        private float landTime = 8f;

        /// <summary>
        /// Entry values captured in Enter so the whole landing can be interpolated by t.
        /// </summary>
        private Quaternion initialRotation;
        private Quaternion rotation;
        private float initialRoll;

        private Vector3 initialVelo;
        private float t;

        /// <summary>
        /// base.Enter runs first to load this state's wing mode and profile, then flapping is
        /// turned on.
        /// </summary>
        public override void Enter(BirdAnimation animator)
        {
            base.Enter(animator);

            t = 0;
            initialRotation = animator.rigidbody.rotation;
            initialRoll = animator.rootBone.localEulerAngles.y;

            animator.Flapping = true;

            initialVelo = animator.velocity;
            // The final facing points against the perch normal.
            rotation = Quaternion.LookRotation(-animator.perch.Normal, Vector3.up);
        }

        public override void FixedTick(ref Vector3 velocity, Vector3 targetPosition, BirdAnimation animator)
        {
            // Uses the same point as targetPosition, since FixedUpdate passes target.position.
            Vector3 dir = animator.target.position - animator.rigidbody.position;
            float distance = dir.magnitude;

            // t reaches 1 after landTime seconds, 400 steps with the default 8 at 50 Hz.
            t += Time.fixedDeltaTime / landTime;
            // Blends from the entry velocity to moveSpeed toward the target; dividing by max(1,
            // distance) gives full speed beyond 1 unit and proportionally less inside it.
            velocity = Vector3.Lerp(initialVelo, moveSpeed * dir / Mathf.Max(1, distance), t);
            
            // Ends facing the perch with pitchDegrees added about the local x axis.
            animator.rigidbody.rotation = Quaternion.Slerp(initialRotation, rotation * Quaternion.AngleAxis(pitchDegrees, Vector3.right), t);
            animator.rootBone.localEulerAngles = new Vector3(animator.rootBone.localEulerAngles.x, Mathf.LerpAngle(initialRoll, 0, t), animator.rootBone.localEulerAngles.z);

            animator.head.SetLookDirection(dir, Vector3.up);

            // Holds t at 1 once the landing time is over; Lerp and Slerp also clamp their
            // argument.
            t = Mathf.Clamp01(t);

            // Within 5 units the state switches to Landed before OnLand is raised.
            if (distance < 5)
            {
                animator.ChangeState(AnimationStateType.Landed);

                animator.OnLand?.Invoke();
            }
        }

        public override void Exit(BirdAnimation animator)
        {
        }
    }

    [SerializeField]
    private LandedAnimation landed;
    [Serializable]
    private class LandedAnimation : AnimationState
    {
        [SerializeField]
        private float pitchDegrees = -45f;

        [SerializeField]
        private float turnSpeed = 0.5f;

        /// <summary>
        /// Flapping off with Raising on makes FlapTick hold the wings at zero while the wing mode
        /// is Flap.
        /// </summary>
        public override void Enter(BirdAnimation animator)
        {
            animator.Flapping = false;

            animator.Raising = true;

            base.Enter(animator);
        }

        public override void FixedTick(ref Vector3 velocity, Vector3 targetPosition, BirdAnimation animator)
        {
            // Zeroing velocity each step keeps the bird still on the perch.
            velocity = Vector3.zero;

            Vector3 dir = targetPosition - animator.rigidbody.position;

            // Look forward at target and rotate downwards.
            animator.rigidbody.rotation = Quaternion.Slerp(animator.rigidbody.rotation, Quaternion.LookRotation(dir, Vector3.up) * Quaternion.AngleAxis(pitchDegrees, Vector3.right), turnSpeed * Time.fixedDeltaTime);

            animator.head.SetLookDirection(dir, Vector3.up);
        }

        public override void Exit(BirdAnimation animator)
        {
        }
    }

    [SerializeField]
    private TakeOff takeOff;
    [Serializable]
    private class TakeOff : AnimationState
    {
        [SerializeField]
        private float time = 4;
        [SerializeField]
        private float speed = 20;
        [SerializeField]
        private float rotateSpeed = 0.5f;

        private float t;

        /// <summary>
        /// Setting Flapping restarts the cycle at t = 0 and clears Raising, which is then set again
        /// so the cycle begins with a raise.
        /// </summary>
        public override void Enter(BirdAnimation animator)
        {
            t = 0;

            animator.Flapping = true;

            animator.Raising = true;

            base.Enter(animator);
        }

        public override void FixedTick(ref Vector3 velocity, Vector3 targetPosition, BirdAnimation animator)
        {
            // t reaches 1 after time seconds.
            t += Time.deltaTime / time;

            // Speed grows linearly along the perch normal, for example 10 at t = 0.5 with speed
            // 20.
            velocity = animator.perch.Normal * t * speed;

            animator.rigidbody.rotation = Quaternion.Slerp(animator.rigidbody.rotation, Quaternion.LookRotation(animator.perch.Normal, Vector3.up), Time.fixedDeltaTime * rotateSpeed);

            animator.head.SetLookDirection(animator.perch.Normal, animator.transform.up);

            // On completion the perch is notified, the state switches to Glide and OnFly is
            // raised, in that order.
            if (t >= 1)
            {
                animator.birdPerch.OnTakeoff();

                animator.ChangeState(AnimationStateType.Glide);

                animator.OnFly?.Invoke();
            }
        }

        public override void Exit(BirdAnimation animator)
        {
        }
    }

    [SerializeField]
    private DiveAnimation dive;
    [Serializable]
    private class DiveAnimation : AnimationState
    {
        [SerializeField]
        private float gravity = -5f;
        [SerializeField]
        private float swimHeight = -50f;
        [SerializeField]
        private float drag = 0.7f;

        private Quaternion initialRotation;
        private float initialRoll;

        private float initialHeight;

        /// <summary>
        /// Records the entry height, rotation and bank that progress is measured against.
        /// </summary>
        public override void Enter(BirdAnimation animator)
        {
            animator.Flapping = false;
            initialRotation = animator.rigidbody.rotation;

            initialHeight = animator.rigidbody.position.y;

            initialRoll = animator.rootBone.localEulerAngles.y;

            base.Enter(animator);
        }

        public override void FixedTick(ref Vector3 velocity, Vector3 targetPosition, BirdAnimation animator)
        {
            // Progress runs from 0 at the entry height to 1 at y = 0 and beyond; for example from
            // 100, y = 50 gives 0.5 and y = -20 gives 1.2.
            float progress = 1 - animator.rigidbody.position.y / initialHeight;
            // The bank fades out with progress; LerpAngle clamps progress to 0..1.
            animator.rootBone.localEulerAngles = new Vector3(animator.rootBone.localEulerAngles.x, Mathf.LerpAngle(initialRoll, 0, progress), animator.rootBone.localEulerAngles.z);

            // Drag applies only to horizontal velocity, so the fall speed is kept.
            velocity = new Vector3(Mathf.Lerp(velocity.x, 0, Time.fixedDeltaTime * drag), velocity.y, Mathf.Lerp(velocity.z, 0, Time.fixedDeltaTime * drag));

            animator.head.SetLookDirection(animator.transform.forward, animator.transform.up);

            // Below swimHeight the state switches to Swim before OnSwim is raised.
            if (animator.rigidbody.position.y <= swimHeight)
            {
                animator.ChangeState(AnimationStateType.Swim);

                animator.OnSwim?.Invoke();
            }
            else
            {
                // Past 1.2 progress gravity stops, the vertical speed already gained is kept, and
                // the body turns toward the target.
                if (progress >= 1.2f)
                {
                    // Rotate towards target
                    animator.rigidbody.rotation = Quaternion.Slerp(animator.rigidbody.rotation, Quaternion.LookRotation(targetPosition - animator.rigidbody.position, Vector3.up), Time.fixedDeltaTime / 2);
                }
                else
                {
                    // Fall down
                    velocity.y += gravity * Time.fixedDeltaTime;
                    // The body turns from its entry rotation toward the direction of travel as
                    // progress grows.
                    animator.rigidbody.rotation = Quaternion.Slerp(initialRotation, Quaternion.LookRotation(velocity, Vector3.up), progress);
                }
            }
        }

        public override void Exit(BirdAnimation animator)
        {
        }
    }

    [SerializeField]
    private SwimAnimation swim;
    [Serializable]
    private class SwimAnimation : AnimationState
    {
        [SerializeField]
        private float speed = 2f;
        [SerializeField]
        private float rotateSpeed = 1f;
        [SerializeField]
        private float dampen = 0.8f;
        [SerializeField]
        private float flyHeight = 10f;

        /// <summary>
        /// Starts flapping with a raise, as in take-off.
        /// </summary>
        public override void Enter(BirdAnimation animator)
        {
            animator.Flapping = true;
            animator.Raising = true;

            base.Enter(animator);
        }

        public override void FixedTick(ref Vector3 velocity, Vector3 targetPosition, BirdAnimation animator)
        {
            // Normalised so the acceleration toward the target does not depend on distance.
            Vector3 dir = targetPosition - animator.rigidbody.position;
            dir.Normalize();

            velocity += dir * speed * Time.fixedDeltaTime;
            // Damping removes fixedDeltaTime * dampen of the velocity each step, 1.6% with the
            // defaults at 50 Hz.
            velocity = Vector3.Lerp(velocity, Vector3.zero, Time.fixedDeltaTime * dampen);

            animator.head.SetLookDirection(velocity, animator.transform.up);

            animator.rigidbody.rotation = Quaternion.Slerp(animator.rigidbody.rotation, Quaternion.LookRotation(dir, Vector3.up), Time.fixedDeltaTime * rotateSpeed);

            // Rising above flyHeight switches back to Glide before OnFly is raised.
            if (animator.rigidbody.position.y > flyHeight)
            {
                animator.ChangeState(AnimationStateType.Glide);

                animator.OnFly?.Invoke();
            }
        }

        public override void Exit(BirdAnimation animator)
        {

        }
    }

    /// <summary>
    /// Base for every state. Enter copies the serialized wing mode, flap profile and leg angle onto
    /// the component, so an override must call base.Enter; Glide uses it unchanged.
    /// </summary>
    [Serializable]
    private abstract class AnimationState
    {
        [SerializeField]
        private WingAnimationType wingAnimation;
        [SerializeField]
        private FlapProfile flapProfile = new FlapProfile(1, 1, 1, 20, 20, 10, -10);
        [SerializeField]
        private float legAngle;

        public abstract void FixedTick(ref Vector3 velocity, Vector3 targetPosition, BirdAnimation animator);

        public abstract void Exit(BirdAnimation animator);

        public virtual void Enter(BirdAnimation animator)
        {
            animator.wingAnimation = wingAnimation;
            animator.SetFlapProfile(flapProfile);
            animator.legAngle = legAngle;
        }
    }

    #endregion

    #region Fold

    /// <summary>
    /// Must have at least as many entries as wingAngles, since it is indexed over that length.
    /// </summary>
    [Header("Fold")]
    [SerializeField]
    private float[] foldAngles;

    #endregion

    #region Dive

    /// <summary>
    /// Also indexed over the length of wingAngles.
    /// </summary>
    [Header("Dive Fold")]
    [SerializeField]
    private float[] diveAngles;

    #endregion

    /// <summary>
    /// The velocity the states update through ref and FixedUpdate writes to the Rigidbody; the
    /// Rigidbody's own velocity is never read back.
    /// </summary>
    private Vector3 velocity;
    /// <summary>
    /// Progress from 0 to 1 through the current flap phase, shared by the raise and the downstroke.
    /// </summary>
    private float t;

    private bool flapping = false;
    /// <summary>
    /// Turning flapping on restarts at t = 0 in the downstroke phase; turning it off leaves t and
    /// Raising as they are.
    /// </summary>
    public bool Flapping
    {
        set
        {
            if (flapping != value)
            {
                if (value)
                {
                    t = 0;
                    Raising = false;
                }

                flapping = value;
            }
        }
        get
        {
            return flapping;
        }
    }

    /// <summary>
    /// True during the raise phase of the flap cycle.
    /// </summary>
    public bool Raising { get; set; }

    /// <summary>
    /// Target angles per wing bone: 0 chest, 1 wing, 2 tip. FlapTick writes all three, so the wings
    /// need at least three bones.
    /// </summary>
    private float[] wingAngles;
    private float chestAngle;

    private AnimationState currentState;

    private BirdController controller;

    /// <summary>
    /// Hides the inherited Component member and is filled in Start.
    /// </summary>
    private new Rigidbody rigidbody;

    /// <summary>
    /// Set by Land and read by the land and take-off states.
    /// </summary>
    private BirdPerch.Perch perch;

    private float legAngle;
    private float initialLegAngle;

    private WingAnimationType wingAnimation;

    private FlapProfile flapProfile = new FlapProfile(1, 1, 1, 20, 20, 10, -10);

    bool lookOverride = false;

    /// <summary>
    /// Rotations at the end of the previous step, used as the start of the momentum slerps.
    /// </summary>
    private Quaternion[] lastSpineRotation;

    private Quaternion lastRot;
    private Quaternion[] lastLegRot;

    private BirdPerch birdPerch;

    /// <summary>
    /// rigidbody must be set before any state ticks. wingAngles is sized from the left wing only,
    /// and a SeaMonster component must be present for the damage subscription.
    /// </summary>
    private void Start()
    {
        rigidbody = GetComponent<Rigidbody>();

        wingAngles = new float[leftWing.BoneLength];
        leftWing.Initialise();
        rightWing.Initialise();

        ChangeState(AnimationStateType.Glide);

        // Set after entering Glide so the bird starts moving forward at 20.
        velocity = transform.forward * 20;

        controller = GetComponent<BirdController>();

        lastRot = rootBone.rotation;

        // Only the first leg's start angle is kept and is used as the base for every leg.
        initialLegAngle = quadBones[0].localEulerAngles.x;

        lastLegRot = new Quaternion[quadBones.Length];
        for (int i = 0; i < quadBones.Length; i++)
        {
            lastLegRot[i] = quadBones[i].rotation;
        }

        lastSpineRotation = new Quaternion[spineBones.Length];
        for (int i = 0; i < spineBones.Length; i++)
        {
            lastSpineRotation[i] = spineBones[i].rotation;
        }

        GetComponent<SeaMonster>().OnTakeDamage += OnTakeDamage;
    }

    /// <summary>
    /// Order per step: pose targets for the wing mode, ease the legs, apply momentum, spring the
    /// wings, tick the state, write the velocity, pose the wing bones, then snapshot rotations for
    /// the next step.
    /// </summary>
    private void FixedUpdate()
    {
        switch(wingAnimation)
        {
            case WingAnimationType.Flap:
                FlapTick();
                break;
            case WingAnimationType.Folded:
                for (int i = 0; i < wingAngles.Length; i++)
                {
                    wingAngles[i] = Mathf.MoveTowardsAngle(wingAngles[i], foldAngles[i], foldSpeed * Time.fixedDeltaTime);

                }
                // Stop the spine movement
                for (int i = 0; i < spineBones.Length; i++)
                {
                    // Eases spine pitch to zero by 20% per step at 50 Hz and forces y and z to
                    // zero.
                    spineBones[i].localEulerAngles = new Vector3(Mathf.LerpAngle(spineBones[i].localEulerAngles.x, 0, Time.fixedDeltaTime * 10), 0, 0);
                }

                chestAngle = Mathf.MoveTowardsAngle(chestAngle, chestFoldAngle, foldSpeed * Time.fixedDeltaTime);
                break;
            case WingAnimationType.Dive:
                for(int i = 0; i < wingAngles.Length; i++)
                {
                    wingAngles[i] = Mathf.MoveTowardsAngle(wingAngles[i], diveAngles[i], diveSpeed * Time.fixedDeltaTime);
                }
                for (int i = 0; i < spineBones.Length; i++)
                {
                    spineBones[i].localEulerAngles = new Vector3(Mathf.LerpAngle(spineBones[i].localEulerAngles.x, 0, Time.fixedDeltaTime * 10), 0, 0);
                }

                chestAngle = Mathf.MoveTowardsAngle(chestAngle, chestDiveAngle, diveSpeed * Time.fixedDeltaTime);
                break;
        }

        foreach(Transform t in quadBones)
        {
            // Eases each leg toward its base plus the state's leg angle by fixedDeltaTime, 2% per
            // step at 50 Hz.
            t.localEulerAngles = new Vector3(Mathf.LerpAngle(t.localEulerAngles.x, initialLegAngle + legAngle, Time.fixedDeltaTime), t.localEulerAngles.y, t.localEulerAngles.z);
        }

        for (int i = 0; i < spineBones.Length; i++)
        {
            // Blends from last step's rotation toward the pose just set; this must come after
            // posing and before the snapshot below.
            spineBones[i].rotation = Quaternion.Slerp(lastSpineRotation[i], spineBones[i].rotation, spineMomentum * Time.fixedDeltaTime);
        }
        for (int i = 0; i < quadBones.Length; i++)
        {
            quadBones[i].rotation = Quaternion.Slerp(lastLegRot[i], quadBones[i].rotation, legMomentum * Time.fixedDeltaTime);
        }

        // Springs step toward this step's targets before the state runs.
        leftWing.SetWingAngles(wingAngles, chestAngle);
        rightWing.SetWingAngles(wingAngles, chestAngle);

        // A state may switch states here; the new state's Enter runs at once, but its FixedTick
        // starts next step.
        currentState.FixedTick(ref velocity, target.position, this);

        rigidbody.velocity = velocity;

        // Wind push uses the velocity after the state has updated it.
        leftWing.ApplyAngles(transform, velocity);
        rightWing.ApplyAngles(transform, velocity);

        // Snapshots taken after all posing become the momentum start points for the next step.
        for (int i = 0; i < spineBones.Length; i++)
        {
            lastSpineRotation[i] = spineBones[i].rotation;
        }
        for (int i = 0; i < quadBones.Length; i++)
        {
            lastLegRot[i] = quadBones[i].rotation;
        }

        lastRot = rootBone.rotation;



        // For one second after a critical hit, noise added to twice the forward vector makes the
        // head wander; this runs after the state's own look call.
        if (damageT > 0)
        {
            damageT -= Time.deltaTime;

            head.SetLookDirection(transform.forward * 2 + new Vector3(Mathf.PerlinNoise(Time.time * 3, 0), Mathf.PerlinNoise(Time.time * 2, 12.2f), Mathf.PerlinNoise(Time.time * 3, 27.7f)), Vector3.up);
        }
    }

    public void SetBeak(bool open)
    {
        head.SetBeak(open);
    }

    /// <summary>
    /// StopAllCoroutines cancels any earlier timer, so the latest call decides when the beak
    /// closes; it also stops every other coroutine on this component.
    /// </summary>
    public void OpenBeakForSeconds(float seconds)
    {
        StopAllCoroutines();

        StartCoroutine(OpenForSeconds(seconds));
    }

    private IEnumerator OpenForSeconds(float seconds)
    {
        head.SetBeak(true);

        yield return new WaitForSeconds(seconds);

        head.SetBeak(false);
    }

    private float damageT;

    /// <summary>
    /// Only critical hits start the head shake, and each one resets it to a full second.
    /// </summary>
    private void OnTakeDamage(bool crit, DamageData data)
    {
        if (crit)
        {
            damageT = 1;
        }
    }

    /// <summary>
    /// The perch is stored before the state change because LandAnimation.Enter reads perch.Normal.
    /// </summary>
    public void Land(BirdPerch.Perch perch, BirdPerch birdPerch)
    {
        this.perch = perch;
        this.birdPerch = birdPerch;
        ChangeState(land);
    }

    /// <summary>
    /// Relies on the perch and birdPerch stored by an earlier Land call.
    /// </summary>
    public void Takeoff()
    {
        ChangeState(takeOff);
    }

    public void Dive()
    {
        ChangeState(dive);
    }

    /// <summary>
    /// Values without a case leave the state unchanged.
    /// </summary>
    private void ChangeState(AnimationStateType newState)
    {
        switch(newState)
        {
            case AnimationStateType.Glide: ChangeState(glide); break;
            case AnimationStateType.Land: ChangeState(land); break;
            case AnimationStateType.Landed: ChangeState(landed); break;
            case AnimationStateType.TakeOff: ChangeState(takeOff); break;
            case AnimationStateType.Dive: ChangeState(dive); break;
            case AnimationStateType.Swim: ChangeState(swim); break;
        }
    }

    /// <summary>
    /// Requesting the current state again does nothing, so it is not restarted; Exit is skipped
    /// when there is no previous state.
    /// </summary>
    private void ChangeState(AnimationState newState)
    {
        if(newState != currentState)
        {
            currentState?.Exit(this);
            currentState = newState;
            newState.Enter(this);
        }
    }

    /// <summary>
    /// Allows outside code to set the look direction.
    /// </summary>
    public void SetLookOverride(bool lookOverride)
    {
        this.lookOverride = lookOverride;
    }

    /// <summary>
    /// Only the glide state checks lookOverride; the other states and the damage shake still set
    /// the head direction on every physics step.
    /// </summary>
    public void SetLookOverrideDirection(Vector3 dir, Vector3 up)
    {
        head.SetLookDirection(dir, up);
    }

    private void SetFlapProfile(FlapProfile flapProfile)
    {
        this.flapProfile = flapProfile;
    }

    #region Flap

    /// <summary>
    /// Three cases: not flapping while raising holds the wings at zero; raising lifts the chest and
    /// wings with a spine wave; otherwise a downstroke pushes them down and adds thrust. With
    /// raiseTime 5 and speed 1, t grows by 0.004 per step, and at t = 0.5 on a linear curve
    /// wingAngles[1] is 15.
    /// </summary>
    private void FlapTick()
    {        
        if (!flapping && Raising)
        {
            t = 0;
            for(int i = 0; i < wingAngles.Length; i++)
            {
                wingAngles[i] = 0;
            }
        }
        else if (Raising)
        {
            for (int i = 0; i < spineBones.Length; i++)
            {
                // The phase steps through (i + 1)/n of a full cycle, for example with 4 bones π/2,
                // π, 3π/2 and 2π give sines of 1, 0, -1 and 0.
                float spineOffset = ((2 * Mathf.PI) * (i + 1)) / spineBones.Length;
                spineBones[i].localEulerAngles = new Vector3(Mathf.LerpAngle(spineBones[i].localEulerAngles.x, Mathf.Sin(spineOffset) * spineAmplitude * (1 - Mathf.Abs(2 * t - 1)), Time.fixedDeltaTime * 10), 0, 0);
            }

            float height = raiseCurve.Evaluate(t);

            // Move only chest and wings
            wingAngles[0] = height * chestRaiseHeight * flapProfile.raiseAmplitude;
            wingAngles[1] = height * wingHeight * flapProfile.raiseAmplitude;
            wingAngles[2] = height * wingTipHeight * flapProfile.raiseAmplitude;

            chestAngle = height * flapProfile.chestForward;
            t += flapProfile.speed * Time.fixedDeltaTime / raiseTime;
        }
        else
        {
            for (int i = 0; i < spineBones.Length; i++)
            {
                // The downstroke wave uses i/(n - 1), so the first and last bones get sine 0, and
                // its sign is flipped from the raise.
                float spineOffset = ((2 * Mathf.PI) * (i)) / (spineBones.Length - 1);
                spineBones[i].localEulerAngles = new Vector3(Mathf.LerpAngle(spineBones[i].localEulerAngles.x, -Mathf.Sin(spineOffset) * spineAmplitude * (1 - Mathf.Abs(2 * t - 1)), Time.fixedDeltaTime * 10), 0, 0);
            }

            float height = flapCurve.Evaluate(t);

            wingAngles[0] = height * chestFlapDepth * flapProfile.flapAmplitude;
            wingAngles[1] = height * wingDepth * flapProfile.flapAmplitude;
            wingAngles[2] = height * wingTipDepth * flapProfile.flapAmplitude;

            chestAngle = height * flapProfile.chestBack;

            // Thrust is added only during the downstroke, along the bird's up and forward axes,
            // 0.4 per axis per step with the default forces at 50 Hz.
            velocity += (transform.up * flapProfile.upwardFlapForce + transform.forward * flapProfile.forwardFlapForce) * Time.fixedDeltaTime;
            t += flapProfile.speed * Time.fixedDeltaTime / flapTime;
        }

        // With flapping off, a downstroke already under way still completes with thrust while the
        // spine eases toward zero; once t reaches 1 Raising turns on and the first case holds the
        // wings.
        if(!flapping)
        {
            for (int i = 0; i < spineBones.Length; i++)
            {
                spineBones[i].localEulerAngles = new Vector3(Mathf.LerpAngle(spineBones[i].localEulerAngles.x, 0, Time.fixedDeltaTime * 10), 0, 0);
            }
        }

        // Finishing a phase flips between raise and downstroke and restarts t.
        if (t >= 1)
        {
            Raising = !Raising;
            t = 0;
        }
    }

    #endregion
}
