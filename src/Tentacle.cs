/*
 * Drives a chain of bones toward a set of IK guide transforms with a damped, velocity-based
 * simulation, while a swappable state object decides where those guides go. ChangeState exits the
 * current state, picks one of the serialized state instances, marks this tentacle busy or free on
 * the controller by Index, and enters the new state with the root bone. Each state ticks from
 * Update or FixedUpdate according to its fixedUpdate flag and writes guide positions. Update then
 * jitters each guide's first child with Perlin noise, and FixedUpdate bends the bones toward those
 * children. Initialise must supply a controller before any state other than Idle or Damage is
 * chosen, because those cases call it without a null check. Most states return to Idle on their
 * own when their timer completes.
 */
using UnityEngine;

public class Tentacle : MonoBehaviour
{
    public enum StateType
    {
        Idle,
        Slap,
        Slice,
        Damage,
        Throw,
        Underwater,
        Grab,
        GrabAttack,
        Erupt,
        Transition,
        Flail,
        Heal
    }

    /// <summary>
    /// Ordered from root to tip; index 0 is the root and is never rotated by the simulation, and
    /// the last bone's first child is the tip.
    /// </summary>
    [SerializeField] Transform[] bones;
    /// <summary>
    /// Guides whose first child is the actual pull point; states move the guide and Update adds
    /// noise to the child.
    /// </summary>
    [SerializeField] Transform[] ikFollow;
    /// <summary>
    /// Exponent sharpening the per-guide influence curve; larger values confine each guide's pull
    /// to bones nearer its ikPos.
    /// </summary>
    [SerializeField] float influencePow = 5;
    /// <summary>
    /// One entry per guide, as a normalized spot along the chain (0 at bone 1, 1 at the last bone)
    /// where that guide pulls hardest.
    /// </summary>
    [Range(0.0f, 1.0f)]
    [SerializeField] float[] ikPos;
    /// <summary>
    /// Base raised to the squared distance from ikPos; values closer to 0 make influence drop
    /// faster away from that spot.
    /// </summary>
    [Range(0.0f, 1.0f)]
    [SerializeField] float influenceFalloff = 0.1f;
    [SerializeField] float tentacleAcceleration = 5;
    [SerializeField] float tentacleDeacceleration = 5;
    /// <summary>
    /// Added per bone index to the damping rate, so with a negative value bones nearer the tip are
    /// damped less.
    /// </summary>
    [SerializeField] float deaccelerationMultiplier = -0.2f;
    /// <summary>
    /// Distance along a bone's up axis to its end point, used both for the pull origin and for the
    /// parent's end when aiming.
    /// </summary>
    [SerializeField] float offset = 2;
    [SerializeField] float parentVelocityInfluence = 0.5f;
    [SerializeField] float momentum = 0.5f;

    [Space] [SerializeField] TentacleIdle idle;
    [SerializeField] TentacleSlap slap;
    [SerializeField] TentacleSlap slice;
    [SerializeField] TentacleSlap grabAttack;
    [SerializeField] TentacleThrow throwRock;
    [SerializeField] TentacleDamaged damage;
    [SerializeField] TentacleUnderwater underwater;
    [SerializeField] TentacleGrab grab;
    [SerializeField] TentacleErupt erupt;
    [SerializeField] TentacleTransition transition;
    [SerializeField] TentacleFlail flail;
    [SerializeField] TentacleHeal heal;

    /// <summary>
    /// Whole number from 0 to 99, because Random.Range is called with integer arguments; it offsets
    /// noise time so tentacles don't move in step.
    /// </summary>
    private float seed;
    /// <summary>
    /// Accumulated per-bone displacement applied each physics step; entry 0 stays unused since the
    /// loop stops at bone 1.
    /// </summary>
    private Vector3[] boneVelocity;
    /// <summary>
    /// Each bone's position relative to the root at the previous step, so momentum ignores movement
    /// of the whole tentacle.
    /// </summary>
    private Vector3[] lastBonePos;

    /// <summary>
    /// Noise speed and strength for the guide jitter; every state's Enter overwrites both.
    /// </summary>
    public float Frequency { get; set; } = 1;
    public float Amplitude { get; set; }

    public Transform RootBone => bones[0];
    public Transform TipBone => bones[bones.Length - 1].GetChild(0);

    public int Index { get; private set; }

    Rigidbody target;
    TentacleState state;
    OctopusController controller;
    private bool isEnabled = true;

    void Start()
    {
        // Must run before the first noise sample; Update reads seed from its first frame.
        seed = Random.Range(0, 100);
        boneVelocity = new Vector3[bones.Length];
        lastBonePos = new Vector3[bones.Length];
        // Seeded with the current pose so the first momentum step sees no deviation.
        for (int i = 0; i < bones.Length; i++)
            lastBonePos[i] = bones[i].position - RootBone.position;

        // Runs possibly before Initialise, which is why the Idle branch of ChangeState tolerates a
        // null controller.
        ChangeState(StateType.Idle);
    }

    void Update()
    {
        if (!isEnabled)
            return;

        // Non-physics states tick here at frame rate; the flag keeps a state from ticking in both
        // loops.
        if (!state.fixedUpdate)
            state.Tick(this, ikFollow, target);

        for (int i = 0; i < ikFollow.Length; i++)
        {
            // Each axis and each guide uses a different Perlin row so the three axes drift
            // independently; subtracting 0.5 centres the roughly 0..1 noise, giving about
            // ±Amplitude/2 per axis around the guide.
            ikFollow[i].GetChild(0).localPosition = new Vector3(Mathf.PerlinNoise(i * 15.5f + 2, Time.time * Frequency + seed) - 0.5f,
                Mathf.PerlinNoise(i * 2.5f + 5, Time.time * Frequency + seed) - 0.5f,
                Mathf.PerlinNoise(i * 5.2f, Time.time * Frequency + seed) - 0.5f) * Amplitude;
        }
    }

    private void FixedUpdate()
    {
        if (!isEnabled)
            return;

        // Physics-paced states tick before the bones read the guides, so this step uses their
        // fresh positions.
        if (state.fixedUpdate)
            state.Tick(this, ikFollow, target);

        // Walks from tip to root so each bone's tip-side neighbour is already solved when it is
        // reached.
        for (int i = bones.Length - 1; i > 0; i--)
        {
            Vector3 pos = bones[i].position;
            // Normalized position of this bone along the movable chain, 0 at bone 1 and 1 at the
            // last; with 5 bones, bone 3 gets 2/3. Needs at least three bones for a nonzero
            // divisor.
            float influence = (i - 1) / (float)(bones.Length - 2);

            // Influence is falloff^(pow·d²) with d the gap between this bone's spot and the
            // guide's ikPos; with falloff 0.1 and pow 5, d = 0 gives 1, d = 0.2 gives about 0.63
            // and d = 0.5 about 0.056.
            for (int j = 0; j < ikFollow.Length; j++)
            {
                //Target
                Vector3 targetDir = ikFollow[j].GetChild(0).position - (pos + bones[i].up * offset);

                //Parent influence
                float influencePercentage = Mathf.Pow(Mathf.Pow(influenceFalloff, Mathf.Pow(influence - ikPos[j], 2)), influencePow);
                // Each guide adds acceleration toward its pull point from this bone's end, scaled
                // by how strongly it affects this bone.
                boneVelocity[i] += targetDir * Time.fixedDeltaTime * tentacleAcceleration * influencePercentage;
            }

            //Momentum
            Vector3 velDeviation = bones[i].position - RootBone.position - lastBonePos[i];
            boneVelocity[i] += velDeviation * momentum;

            // Exponential-style damping: the factor is a fraction of velocity removed per step.
            // With rate 5, i = 4, multiplier −0.2 and a 0.02 s step it is 0.084, so about 8.4% is
            // removed; Lerp clamps factors above 1 to a full stop.
            boneVelocity[i] = Vector3.Lerp(boneVelocity[i], Vector3.zero, Time.fixedDeltaTime * (tentacleDeacceleration + i * deaccelerationMultiplier));

            // The velocity is treated as a displacement, giving the spot this bone should point
            // toward.
            Vector3 targetWorld = bones[i].position + boneVelocity[i];
            // Measured from the previous bone's end, since that is the pivot this bone swings
            // around.
            Vector3 localTarget = targetWorld - (bones[i - 1].position + bones[i - 1].up * offset);
            // Perpendicular to the aim, so LookRotation can use it as forward and set the bone's
            // up axis exactly along localTarget.
            Vector3 localUp = Vector3.Cross(localTarget, -bones[i - 1].right);

            // Only non-tip bones take the tip-side neighbour's velocity; it is added after
            // targetWorld was computed, so it shows up in the next step's aim rather than this
            // one.
            if (i != bones.Length - 1)
            {
                //Parent velocity
                boneVelocity[i] += boneVelocity[i + 1] * Time.fixedDeltaTime * parentVelocityInfluence;

                // If the next bone is parented to this one, rotating this bone would swing it;
                // restoring its world rotation keeps the pose solved for it on the previous pass.
                var rot = bones[i + 1].rotation;
                bones[i].rotation = Quaternion.LookRotation(localUp, localTarget);
                bones[i + 1].rotation = rot;
            }
            else
                bones[i].rotation = Quaternion.LookRotation(localUp, localTarget);

            // Stored before bone i−1 rotates later in this loop, so the next step's deviation
            // includes the shift that rotation causes.
            lastBonePos[i] = bones[i].position - RootBone.position;
        }
    }

    /// <summary>
    /// Base for all behaviours: each subclass positions the guides per tick, and the shared
    /// instance is reused on every entry, so Enter resets per-use fields.
    /// </summary>
    [System.Serializable]
    abstract class TentacleState
    {
        /// <summary>
        /// Copied into the tentacle's noise settings on Enter, so each state has its own jitter.
        /// </summary>
        [SerializeField] float variationFrequency = 1;
        [SerializeField] float variationAmplitude = 1;

        public bool fixedUpdate = false;
        [SerializeField] OneShotData audio = default;
        [Space]
        protected Transform rootBone = null;

        public abstract void Tick(Tentacle tentacle, Transform[] ik, Rigidbody target);
        public abstract void Exit(Tentacle tentacle);
        /// <summary>
        /// Overrides must call this so rootBone is set before the first Tick uses it.
        /// </summary>
        public virtual void Enter(Tentacle tentacle, Transform rootBone)
        {
            this.rootBone = rootBone;
            tentacle.Amplitude = variationAmplitude;
            tentacle.Frequency = variationFrequency;
        }

        /// <summary>
        /// The pooled audio object is parented to the root so it follows the tentacle while
        /// playing.
        /// </summary>
        protected void MakeNoise()
        {
            OneShotAudio inst = AudioPool.Instance.PopOneShot();
            inst.transform.parent = rootBone;
            inst.PlayOneShot(audio, rootBone.position);
        }

        /// <summary>
        /// Pushes a guide horizontally away from the target by 200·amount units; amount 1 gives 200
        /// units, 0 gives none. A guide directly above or below the target gets no push since the
        /// flattened direction is zero.
        /// </summary>
        protected static void AvoidPlayer(Transform ik, Rigidbody target, float amount)
        {
            var dir = -target.position + ik.position;
            dir.y = 0;
            ik.position += 200 * dir.normalized * amount;
        }

        /// <summary>
        /// Guide 0 gets 1 (full reach, the tip) and later guides less; with 4 guides the values are
        /// 1, 0.75, 0.5, 0.25.
        /// </summary>
        protected float LinearPosition(int index, int length) => 1 - (index / (float)length);
        /// <summary>
        /// Parabola peaking at 1 in the middle and 0 at both ends: 0.5 gives 1, 0.75 and 0.25 give
        /// 0.75, 1 gives 0; used to bend the middle guides.
        /// </summary>
        protected float KneePosition(float linearPosition) => 1 - 4 * (linearPosition - 0.5f) * (linearPosition - 0.5f);
    }

    /// <summary>
    /// Rest pose: blends guides from where they were to a fixed arc off the root, and never leaves
    /// by itself.
    /// </summary>
    [System.Serializable]
    class TentacleIdle : TentacleState
    {
        [SerializeField] float distance = 50;
        [SerializeField] float height = 150;
        [SerializeField] float depth = -50;
        [SerializeField] float speed = 50;

        private float t;

        private Vector3[] initialDir;

        public override void Enter(Tentacle tentacle, Transform rootBone)
        {
            t = 0;
            base.Enter(tentacle, rootBone);
        }

        public override void Tick(Tentacle tentacle, Transform[] ik, Rigidbody target)
        {
            //Save initial dir
            if (t == 0)
            {
                // Only on the first tick after Enter, since t only grows afterwards.
                initialDir = new Vector3[ik.Length];
                for (int i = 0; i < ik.Length; i++)
                    initialDir[i] = ik[i].position - rootBone.position;
            }


            for (int i = 0; i < ik.Length; i++)
            {
                // After the blend each guide rests linearPosition·distance along the root's up and
                // between depth and height vertically by knee; guide 0 (linear 1, knee 0) ends 50
                // along and 50 down with defaults.
                float linearPosition = LinearPosition(i, ik.Length);
                float knee = KneePosition(linearPosition);

                // Advanced per guide, not per frame, so with n guides t grows n·dt·speed each
                // frame and later guides see a slightly larger t; with speed 50 the blend finishes
                // within a frame or two.
                t += Time.deltaTime * speed;

                //Target position
                ik[i].position = rootBone.position + Vector3.Lerp(initialDir[i], rootBone.up * linearPosition * distance + Vector3.up * Mathf.Lerp(depth, height, knee), t);
                // The push fades out as t reaches 1 and is clamped so it never pulls toward the
                // target.
                if (target != null)
                    AvoidPlayer(ik[i], target, Mathf.Clamp01(1 - t));
            }
        }

        public override void Exit(Tentacle tentacle)
        {
        }
    }

    /// <summary>
    /// Recoil: lifts the guides into a raised arc over a short curve-shaped blend, then returns to
    /// Idle.
    /// </summary>
    [System.Serializable]
    class TentacleDamaged : TentacleState
    {
        [SerializeField] float height = 200;
        [SerializeField] float kneeHeight = 100;
        [SerializeField] float distance = 100;
        [SerializeField] float speed = 50;
        [SerializeField] AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

        private float t;
        private Vector3 initialDir;

        public override void Enter(Tentacle tentacle, Transform rootBone)
        {
            t = 0;
            base.Enter(tentacle, rootBone);
        }

        public override void Tick(Tentacle tentacle, Transform[] ik, Rigidbody target)
        {
            if (t == 0)
                initialDir = ik[0].position - rootBone.position;

            // With speed 50, t passes 1 after 0.02 s of accumulated frame time.
            t += Time.deltaTime * speed;
            float percent = curve.Evaluate(t);

            for (int i = 0; i < ik.Length; i++)
            {
                float linearPosition = LinearPosition(i, ik.Length);

                Vector3 targetPos =
                    rootBone.up * distance * linearPosition              //Offset
                    + KneePosition(linearPosition) * Vector3.up * kneeHeight //Height
                    + Vector3.up * height;

                ik[i].position = rootBone.position + Vector3.Lerp(initialDir * linearPosition, targetPos, percent);

                // Checked inside the loop; the state changes once and the remaining guides are left
                // to the next state.
                if (t >= 1)
                {
                    tentacle.ChangeState(StateType.Idle);
                    return;
                }
            }
        }

        public override void Exit(Tentacle tentacle)
        {
        }
    }

    /// <summary>
    /// Two-phase strike shared by slap, slice and grab attack through separate tuned instances: a
    /// raise over raiseTime, then a swing over hitTime, then Idle.
    /// </summary>
    [System.Serializable]
    class TentacleSlap : TentacleState
    {
        [SerializeField] float height = 500;
        [SerializeField] float pullBack = 200;
        [SerializeField] float distance = 1000;
        [SerializeField] float kneeStretch = 100;
        [SerializeField] float kneeHeight = 100;
        [SerializeField] float raiseTime = 4;
        [SerializeField] float hitTime = 2;
        [SerializeField] float velocityMult = 5;
        [SerializeField] float followThrough = 1.2f;
        [SerializeField] AnimationCurve raiseCurve = new AnimationCurve();
        [SerializeField] AnimationCurve pullCurve = new AnimationCurve();
        [SerializeField] AnimationCurve hitCurve = new AnimationCurve();

        private float sign = 1;
        private float t = 0f;
        private bool ready = false;
        private Vector3 initialDir;
        private Vector3 attackDir;

        public override void Enter(Tentacle tentacle, Transform rootPos)
        {
            base.Enter(tentacle, rootPos);

            t = 0f;
            ready = false;
        }

        public override void Tick(Tentacle tentacle, Transform[] ik, Rigidbody target)
        {
            //Start
            Vector3 targetDir = (target.position + target.velocity * velocityMult - rootBone.position).normalized;
            Vector3 horizontalDir = Vector3.Cross(targetDir, Vector3.right);
            Vector3 verticalDir = Vector3.Cross(targetDir, Vector3.up);
            targetDir.y = 0;

            if (t == 0)
            {
                // Runs at the start of each phase, so the side and start offset are re-read when
                // the swing begins.
                sign = Mathf.Sign(Vector3.Dot(verticalDir, target.position - ik[0].position));
                initialDir = ik[0].position - rootBone.position;

                // Only the swing start plays a sound; at the very first tick ready is still false.
                if (ready) MakeNoise();
            }
            // Flipped so the pull-back goes away from the target's side of the tip guide.
            verticalDir *= -sign;

            Vector3 targetPosition;
            if (ready)
            {
                t += Time.deltaTime / hitTime;
                // Normalized then scaled, so the swing only rotates the tentacle at a fixed
                // length; followThrough 1.2 aims 20% past the captured attack offset when the
                // curve reaches 1.
                targetPosition = (initialDir + attackDir * hitCurve.Evaluate(t) * followThrough).normalized * distance;
            }
            else
            {
                t += Time.deltaTime / raiseTime;

                // Lerp factor t·2 reaches the full raised pose at half the raise time (2 s of the
                // default 4), while the curves keep shaping it until the end.
                targetPosition = Vector3.Lerp(
                    initialDir,
                    Vector3.up * height * raiseCurve.Evaluate(t)      //Raise
                    + verticalDir * pullBack * pullCurve.Evaluate(t)  //Pull back
                    + targetDir * distance,                           //Follow player
                    t * 2);
            }

            // 1 with the tip guide at the root, 0 at or beyond distance; adds extra bend while the
            // tentacle is short.
            float clampedT = Mathf.Clamp01(1 - (ik[0].position - rootBone.position).magnitude / distance);
            // During the swing the bend goes from −kneeStretch to +kneeStretch, flipping the knee;
            // during the raise it grows from 0 to −kneeStretch.
            Vector3 kneeOffset = (horizontalDir * height + verticalDir * sign * pullBack) * (ready ? Mathf.Lerp(-kneeStretch, kneeStretch, t) : -kneeStretch * t) + horizontalDir * clampedT * kneeHeight;

            for (int i = 0; i < ik.Length; i++)
            {
                float linearPosition = LinearPosition(i, ik.Length);
                ik[i].position = rootBone.position + targetPosition * linearPosition + kneeOffset * KneePosition(linearPosition);

                if (!ready)
                    AvoidPlayer(ik[i], target, 1 - t);
            }

            //End
            if (t >= 1)
            {
                // Finishing the raise starts the swing instead of leaving, capturing the
                // tip-to-target offset the swing aims along.
                if (ready)
                {
                    tentacle.ChangeState(StateType.Idle);
                }
                else
                {
                    t = 0;
                    ready = true;
                    attackDir = target.position - ik[0].position;
                }
            }
        }

        public override void Exit(Tentacle tentacle)
        {
        }
    }

    /// <summary>
    /// Reaches to the island assigned to this root for 4 s, takes a rock from the controller onto
    /// the tip, then swings and releases it toward a predicted target spot.
    /// </summary>
    [System.Serializable]
    class TentacleThrow : TentacleState
    {
        [SerializeField] float tentacleHeight = 200;
        [SerializeField] AnimationCurve raiseCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [Space]
        [SerializeField] float throwHeight = 200;
        [SerializeField] float stretchDistance = 250;
        [SerializeField] float throwTime = 2;
        [SerializeField] float knee = 200;
        [SerializeField] AnimationCurve kneeCurve = new AnimationCurve();
        [SerializeField] AnimationCurve throwCurve = new AnimationCurve();
        [Header("Rock")]
        [SerializeField] float speed = 10;
        [SerializeField] float height = 10;
        [SerializeField] float veloMult = 4;

        private Transform grabbed = null;
        private Transform island;
        private float t;
        private Vector3 initialDir;
        private float throwT;

        public override void Enter(Tentacle tentacle, Transform rootBone)
        {
            base.Enter(tentacle, rootBone);

            // Expects the controller to have an island for this root; the Tick reads its position
            // from the first frame.
            island = tentacle.controller.GetIsland(rootBone);
            t = 0;
            // Release point along the throw curve, varied per throw so releases aren't identical.
            throwT = Random.Range(0.6f, 1f);
        }

        public override void Tick(Tentacle tentacle, Transform[] ik, Rigidbody target)
        {
            //Grab
            if (grabbed == null)
            {
                // Fixed 4 s reach regardless of serialized timings.
                t += Time.deltaTime / 4;
                float interpolation = raiseCurve.Evaluate(t);

                for (int i = 0; i < ik.Length; i++)
                {
                    float linearPosition = LinearPosition(i, ik.Length);

                    ik[i].position = rootBone.position + (island.position - rootBone.position) * linearPosition
                        + Vector3.up * tentacleHeight * interpolation;
                    AvoidPlayer(ik[i], target, 1 - t);
                }

                if (t >= 1)
                {
                    grabbed = tentacle.GetRock();
                    grabbed.parent = tentacle.TipBone;
                    grabbed.localPosition = Vector3.zero;

                    // Cleared afterwards so Exit doesn't pass the same island to PushIsland again.
                    tentacle.controller.PushIsland(island.gameObject);
                    island = null;

                    // Resetting t makes the next tick capture the throw's start offset.
                    t = 0;
                }
            }
            //Throw
            else
            {
                if (t == 0)
                    initialDir = ik[0].position - rootBone.position;

                t += Time.deltaTime / throwTime;

                Vector3 interpolationA = initialDir;
                Vector3 offset = (ik[0].position - target.position).normalized;
                // The tip-to-target direction backs the end point off the target by
                // stretchDistance, so the swing ends short of it on the tentacle's side.
                Vector3 interpolationB = target.position - rootBone.position + offset * stretchDistance;
                // Unclamped so a curve going past 0 or 1 can wind up or overshoot.
                Vector3 targetPos = Vector3.LerpUnclamped(interpolationA, interpolationB, throwCurve.Evaluate(t));

                Vector3 kneeOffset = offset * kneeCurve.Evaluate(t) * knee;

                for (int i = 0; i < ik.Length; i++)
                {
                    float linearPosition = LinearPosition(i, ik.Length);
                    float kneePosition = KneePosition(linearPosition);

                    ik[i].position = targetPos * linearPosition + kneeOffset * kneePosition + rootBone.position + Vector3.up * throwHeight;
                }

                if (t >= throwT)
                {
                    // Horizontal distance only; it scales both the lead and the arc below.
                    float dist = Mathf.Sqrt(Mathf.Pow(grabbed.position.x - target.position.x, 2) + Mathf.Pow(grabbed.position.z - target.position.z, 2));

                    // Leads the target by its horizontal velocity times distance times veloMult,
                    // so farther throws aim further ahead.
                    Vector3 finalTarget = target.position + new Vector3(target.velocity.x, 0, target.velocity.z) * dist * veloMult - grabbed.position;
                    finalTarget = finalTarget.normalized * speed;
                    // Height is added after normalizing; with defaults, a level target 100 away
                    // gives a horizontal part of length 10 plus 1000 upward.
                    finalTarget.y += dist * height;

                    MakeNoise();

                    for (int i = 0; i < ik.Length; i++)
                    {
                        float linearPosition = LinearPosition(i, ik.Length);
                        ik[i].position = rootBone.up * 100 * linearPosition + rootBone.position;
                    }

                    grabbed.parent = null;
                    grabbed.GetComponent<RockProjectile>().Throw(finalTarget);
                    // Cleared before ChangeState so Exit doesn't release the rock a second time.
                    grabbed = null;

                    tentacle.ChangeState(StateType.Idle);
                }
            }
        }

        /// <summary>
        /// Handles being switched out mid-throw: a held rock is dropped with zero velocity and an
        /// unused island is passed back.
        /// </summary>
        public override void Exit(Tentacle tentacle)
        {
            if (grabbed != null)
            {
                grabbed.parent = null;
                grabbed.GetComponent<RockProjectile>().Throw(Vector3.zero);
                grabbed = null;
            }
            if (island != null)
            {
                tentacle.controller.PushIsland(island.gameObject);
            }
        }
    }

    /// <summary>
    /// Sinks the tentacle under the water near a predicted target spot, then bursts up there, with
    /// a steam effect that follows the tip crossing the surface.
    /// </summary>
    [System.Serializable]
    class TentacleUnderwater : TentacleState
    {
        [SerializeField] ParticleSystem steam;
        [SerializeField] float depth = -100;
        [SerializeField] float kneeDepth = -100;
        [SerializeField] float tuckDistance = 50;
        [SerializeField] AnimationCurve tuckCurve = new AnimationCurve();
        [SerializeField] float readyTime = 4;
        [SerializeField] float velocityMult = 2;
        [SerializeField] AnimationCurve hitCurve = new AnimationCurve();
        [SerializeField] float hitTime = 4;
        [SerializeField] float hitHeight = 150;
        [SerializeField] float hitKnee = 40;

        private float t;
        private bool ready;
        private Vector3 attackPos;
        private bool underwater;

        public override void Enter(Tentacle tentacle, Transform rootBone)
        {
            base.Enter(tentacle, rootBone);

            underwater = false;
            t = 0;
            ready = false;
        }

        public override void Tick(Tentacle tentacle, Transform[] ik, Rigidbody target)
        {
            // Water height is sampled at the steam's position, which moves each tick, not at the
            // tip.
            float waterHeight = Ocean.Instance.GetHeightAtPos(steam.transform.position, 3);

            // Compared with the previous tick's underwater flag so Play and Stop run only when the
            // tip crosses the surface.
            if (waterHeight > tentacle.TipBone.position.y && !underwater)
                steam.Play();
            else if (waterHeight <= tentacle.TipBone.position.y && underwater)
                steam.Stop();

            underwater = waterHeight > tentacle.TipBone.position.y;

            Vector3 spawnPos = target.position + target.velocity * velocityMult;

            // Steam marks the emergence point on the surface: the predicted spot while preparing,
            // the locked attack spot once ready.
            if (underwater)
                steam.transform.position = ready ? new Vector3(rootBone.position.x + attackPos.x, waterHeight, rootBone.position.z + attackPos.z)
                    : new Vector3(spawnPos.x, waterHeight, spawnPos.z);

            for (int i = 0; i < ik.Length; i++)
            {
                float linearPosition = LinearPosition(i, ik.Length);
                float knee = KneePosition(linearPosition);

                Vector3 horDir = target.position - rootBone.position;
                horDir.y = 0;
                horDir.Normalize();

                if (ready)
                {
                    // t grows per guide here too, so each phase lasts hitTime or readyTime divided
                    // by the number of guides; 4 guides and readyTime 4 give about 1 s.
                    t += Time.deltaTime / hitTime;
                    ik[i].position = rootBone.position + attackPos * linearPosition
                        + (Vector3.up * linearPosition * hitHeight + knee * (horDir * hitKnee + Vector3.up * kneeDepth)) * hitCurve.Evaluate(t);
                }
                else
                {
                    t += Time.deltaTime / readyTime;

                    // Starts at the predicted target offset and tucks toward a point tuckDistance
                    // from the root as the curve rises, sinking by depth as t grows.
                    Vector3 fin = Vector3.Lerp(spawnPos - rootBone.position, horDir * tuckDistance, tuckCurve.Evaluate(t));
                    fin += Vector3.up * depth * t;

                    ik[i].position = rootBone.position + fin * linearPosition + knee * Vector3.up * kneeDepth;
                }
            }

            if (t >= 1)
            {
                if (!ready)
                {
                    // Locks the strike spot to wherever the tip guide ended the preparation.
                    attackPos = ik[0].position - rootBone.position;
                    ready = true;
                    t = 0;
                }
                else tentacle.ChangeState(StateType.Idle);
            }
        }

        public override void Exit(Tentacle tentacle)
        {
            // Steam is stopped on any exit, including interruption.
            steam.Stop();
        }
    }

    /// <summary>
    /// Reaches up and over onto the target, then keeps it pinned near the tip; this state never
    /// calls ChangeState itself.
    /// </summary>
    [System.Serializable]
    class TentacleGrab : TentacleState
    {
        [SerializeField] float height = 100;
        [SerializeField] float speed = 50;
        [SerializeField] float distance = 100;
        [SerializeField] float kneeHeight = -100;

        private float t;
        private bool grabbed;
        private Vector3 initialDir;
        private Vector3 offset;

        public override void Enter(Tentacle tentacle, Transform rootBone)
        {
            base.Enter(tentacle, rootBone);

            t = 0;
            grabbed = false;
            // Bone colliders stay off for the whole hold and are turned back on only in Exit.
            tentacle.DisableCollisions();

            MakeNoise();
        }

        public override void Tick(Tentacle tentacle, Transform[] ik, Rigidbody target)
        {
            if (t == 0)
                initialDir = ik[0].position - rootBone.position;

            for (int i = 0; i < ik.Length; i++)
            {
                float linearPosition = LinearPosition(i, ik.Length);
                float knee = KneePosition(linearPosition);

                //Reach for player
                if (!grabbed)
                {
                    // Per-guide increment again, so the reach lasts 8 s divided by the number of
                    // guides.
                    t += Time.deltaTime / 8f;

                    // Starts 500 units above the initial tip offset and ends at the target.
                    Vector3 targetPos = Vector3.Lerp(initialDir + Vector3.up * 500, target.position - rootBone.position, t) * linearPosition;

                    ik[i].position = rootBone.position + targetPos
                        + Vector3.up * kneeHeight * t * knee;

                    if (t >= 1)
                    {
                        grabbed = true;
                        t = 0;

                        // Can trigger partway through the loop; later guides then run the hold
                        // branch in the same tick, and the offset keeps the target where it was
                        // relative to a point 10 above the tip.
                        offset = target.position - (tentacle.TipBone.position + Vector3.up * 10);
                    }
                }
                //Grab target
                else
                {
                    // Drives the offset Lerp only; it grows per guide, so the offset settles at 15
                    // above the tip quickly.
                    t += Time.deltaTime;
                    // Each guide steps from the current tip guide, including the one just moved
                    // for guide 0, so the pose advances by more than one step per frame.
                    Vector3 targetPos = Vector3.MoveTowards(ik[0].position - rootBone.position, Vector3.up * height + rootBone.up * distance, Time.deltaTime * speed);

                    ik[i].position = rootBone.position + targetPos * linearPosition
                        + KneePosition(linearPosition) * Vector3.up * kneeHeight;

                    offset = Vector3.Lerp(offset, Vector3.up * 15, t);
                    target.position = tentacle.TipBone.position + offset;
                    // Velocity is cleared every tick so the pinned target doesn't keep its own
                    // motion.
                    target.velocity = Vector3.zero;
                }
            }
        }

        public override void Exit(Tentacle tentacle)
        {
            tentacle.EnableCollisions();
        }
    }

    /// <summary>
    /// Reaches to the volcano assigned to this root over the set time, then makes it erupt and
    /// returns to Idle.
    /// </summary>
    [System.Serializable]
    class TentacleErupt : TentacleState
    {
        [SerializeField] float time = 3;
        [SerializeField] int rocks = 10;
        [SerializeField] float pullHeight = 70;
        [SerializeField] float kneeHeight = -40;
        [SerializeField] AnimationCurve hitCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField] AnimationCurve kneeCurve = AnimationCurve.Linear(0, 0, 1, 1);

        private Transform volcanoTransform;
        private Volcano volcano;

        private float t;

        public override void Enter(Tentacle tentacle, Transform rootBone)
        {
            base.Enter(tentacle, rootBone);

            t = 0;
            volcano = tentacle.controller.GetVolcano(rootBone);
            volcanoTransform = volcano.transform;
        }

        public override void Tick(Tentacle tentacle, Transform[] ik, Rigidbody target)
        {
            t += Time.deltaTime / time;

            // Relative to the root, with the curve adding lift on top of the volcano position.
            Vector3 targetPos = volcanoTransform.position - rootBone.position + Vector3.up * pullHeight * hitCurve.Evaluate(t);
            Vector3 kneeOffset = Vector3.up * kneeHeight * kneeCurve.Evaluate(t);

            for (int i = 0; i < ik.Length; i++)
            {
                float linearPosition = LinearPosition(i, ik.Length);
                float knee = KneePosition(linearPosition);

                ik[i].position = rootBone.position + linearPosition * targetPos + knee * kneeOffset;
                AvoidPlayer(ik[i], target, 1-t);
            }

            if (t >= 1)
            {
                // EruptRocks fires once, on the tick t reaches 1, before leaving.
                volcano.EruptRocks(rocks);

                MakeNoise();
                tentacle.ChangeState(StateType.Idle);
            }
        }

        /// <summary>
        /// Runs on the normal return to Idle and on interruption, so the volcano always goes back
        /// through PushVolcano.
        /// </summary>
        public override void Exit(Tentacle tentacle)
        {
            tentacle.controller.PushVolcano(volcano.gameObject);
        }
    }

    /// <summary>
    /// Grows the guides outward and upward by their curves over the set time, then returns to Idle;
    /// ChangeState marks it free rather than busy.
    /// </summary>
    [System.Serializable]
    class TentacleTransition : TentacleState
    {
        [SerializeField] float time = 5;
        [SerializeField] float distance = 200;
        [SerializeField] float height = 100;
        [SerializeField] float kneeHeight = 25;
        [SerializeField] AnimationCurve distanceCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField] AnimationCurve heightCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField] AnimationCurve kneeCurve = AnimationCurve.Linear(0, 0, 1, 1);

        private float t;

        public override void Enter(Tentacle tentacle, Transform rootBone)
        {
            base.Enter(tentacle, rootBone);

            t = 0;
        }

        public override void Tick(Tentacle tentacle, Transform[] ik, Rigidbody target)
        {
            t += Time.deltaTime / time;

            Vector3 targetPos = rootBone.up * distance * distanceCurve.Evaluate(t) + Vector3.up * heightCurve.Evaluate(t) * height;
            float kneeMult = kneeCurve.Evaluate(t);

            for (int i = 0; i < ik.Length; i++)
            {
                float linearPosition = LinearPosition(i, ik.Length);
                float knee = KneePosition(linearPosition);

                ik[i].position = rootBone.position + targetPos * linearPosition + knee * Vector3.up * kneeHeight * kneeMult;
            }

            if (t >= 1)
                tentacle.ChangeState(StateType.Idle);
        }

        public override void Exit(Tentacle tentacle)
        {
        }
    }

    [System.Serializable]
    class TentacleFlail : TentacleState
    {
        public override void Enter(Tentacle tentacle, Transform rootBone)
        {
            base.Enter(tentacle, rootBone);
        }

        public override void Tick(Tentacle tentacle, Transform[] ik, Rigidbody target)
        {
            for (int i = 0; i < ik.Length; i++)
            {
                float linearPosition = LinearPosition(i, ik.Length);

                ik[i].position = rootBone.up * 300 * linearPosition + rootBone.position;
            }
        }

        public override void Exit(Tentacle tentacle)
        {
        }
    }

    /// <summary>
    /// Reaches onto the assigned volcano, activates a heal object, then heals the controller at a
    /// fixed rate until switched out.
    /// </summary>
    [System.Serializable]
    class TentacleHeal : TentacleState
    {
        [SerializeField] GameObject heal;
        [SerializeField] float frequency = 1;
        [SerializeField] float healAmount = 20;
        [SerializeField] OneShotData healAudio;

        [Space]
        [SerializeField] float speed = 200;

        private Transform volcano;
        private bool healing;
        private float t;

        private Vector3 initialDir;

        public override void Enter(Tentacle tentacle, Transform rootBone)
        {
            base.Enter(tentacle, rootBone);
            volcano = tentacle.controller.GetVolcano(rootBone).transform;
            healing = false;
            t = 0;
        }

        public override void Tick(Tentacle tentacle, Transform[] ik, Rigidbody target)
        {
            if (t == 0)
                initialDir = ik[0].position - rootBone.position;

            // Computed before t advances, so the first tick uses the initial pose; the end point
            // sits 40 above the volcano, the start 120 above the initial tip offset.
            Vector3 desiredPos = Vector3.Lerp(initialDir + Vector3.up * 120, volcano.position - rootBone.position + Vector3.up * 40, t);

            // With speed 200 the reach completes within the first frame or two.
            t += Time.deltaTime * speed;

            for (int i = 0; i < ik.Length; i++)
            {
                float linearPosition = LinearPosition(i, ik.Length);
                // Offset from the root like the other states, so guides scale along the limb.
                ik[i].position = rootBone.position + linearPosition * desiredPos;
                AvoidPlayer(ik[i], target, Mathf.Clamp01(1 - t));
            }

            // Healing starts only on the tick that activates the heal object.
            if (!heal.activeInHierarchy && t >= 1)
            {
                heal.SetActive(true);
                healing = true;
            }

            // True when the fractional part of time·frequency wrapped during this frame, i.e. a
            // whole cycle boundary was crossed; with frequency 1, going from 2.98 s to 3.01 s
            // compares 0.01 < 0.98 and heals once per second.
            if (healing && Time.time * frequency % 1 < (Time.time - Time.deltaTime) * frequency % 1)
            {
                tentacle.controller.Heal(healAmount);

                //Make Sound
                OneShotAudio inst = AudioPool.Instance.PopOneShot();
                // Parented to the root like MakeNoise, but played at the volcano with the heal
                // clip.
                inst.transform.parent = rootBone;
                inst.PlayOneShot(healAudio, volcano.position);
            }
        }

        /// <summary>
        /// Both undo steps run on any exit, so the heal object never stays active after leaving.
        /// </summary>
        public override void Exit(Tentacle tentacle)
        {
            heal.SetActive(false);
            tentacle.controller.PushVolcano(volcano.gameObject);
        }
    }

    /// <summary>
    /// Index identifies this tentacle in the controller's busy/free calls.
    /// </summary>
    public void Initialise(OctopusController controller, Rigidbody target, int index)
    {
        this.controller = controller;
        this.target = target;
        Index = index;
    }

    public void ChangeState(StateType type)
    {
        // The old state's Exit runs before the switch, so states release what they hold even when
        // interrupted.
        if (state != null) state.Exit(this);

        switch (type)
        {
            case StateType.Idle:
                state = idle;
                // Null-checked because Start enters Idle before Initialise may have run.
                if (controller != null)
                    controller.SetFree(Index);
                break;
            
            case StateType.Slap:
                state = slap;
                controller.SetBusy(Index);
                break;

            case StateType.Slice:
                state = slice;
                controller.SetBusy(Index);
                break;

            case StateType.Throw:
                state = throwRock;
                controller.SetBusy(Index);
                break;

            case StateType.Damage:
                // Without a controller the current state is kept and, having been exited above, is
                // entered again below.
                if (controller != null)
                {
                    state = damage;
                    controller.SetBusy(Index);
                }
                break;

            case StateType.Underwater:
                state = underwater;
                controller.SetBusy(Index);
                break;
                
            case StateType.Grab:
                state = grab;
                controller.SetBusy(Index);
                break;

            case StateType.GrabAttack:
                state = grabAttack;
                controller.SetBusy(Index);
                break;

            case StateType.Erupt:
                state = erupt;
                controller.SetBusy(Index);
                break;

            case StateType.Transition:
                state = transition;
                controller.SetFree(Index);
                break;

            case StateType.Flail:
                state = flail;
                controller.SetBusy(Index);
                break;

            case StateType.Heal:
                state = heal;
                controller.SetBusy(Index);
                break;
        }

        // Every branch leaves state set, so Enter always has a target; it resets the state's
        // per-use fields and noise settings.
        state.Enter(this, RootBone);
    }

    private Transform GetRock() => controller.GetRock();

    /// <summary>
    /// Only bones with a Collider are touched; Grab's Exit uses this to undo DisableCollisions.
    /// </summary>
    private void EnableCollisions()
    {
        foreach (var bone in bones)
        {
            if (bone.TryGetComponent(out Collider col))
                col.enabled = true;
        }
    }

    public void DisableCollisions()
    {
        foreach (var bone in bones)
        {
            if (bone.TryGetComponent(out Collider col))
                col.enabled = false;
        }
    }

    public bool IsEnabled => isEnabled;

    /// <summary>
    /// Disabled tentacles skip both ticking and the bone simulation, keeping their last pose;
    /// ChangeState still works meanwhile.
    /// </summary>
    public void Enable() => isEnabled = true;

    public void Disable() => isEnabled = false;
}
