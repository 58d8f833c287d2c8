using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The Serpent main script controlling their position and which stage they are in, also handles the different stages
/// </summary>
public class SerpentFollow : MonoBehaviour, IIntroduction
{
    #region SerpentStage

    /// <summary>
    /// Abstract class for a generic stage of the Serpent
    /// </summary>
    [System.Serializable]
    private abstract class SerpentStage
    {
        /// <summary>
        /// Max time that the monster can stay at this stage
        /// </summary>
        public float maxStageTime = 60f;

        /// <summary>
        /// Fraction of the monsters health the change stages
        /// </summary>
        [SerializeField] private float changeStageFraction = 0.2f;
        /// <summary>
        /// Variation multiplier for this stage
        /// </summary>
        [SerializeField, Range(0, 1)] protected float variationMultiplier = 1f;
        /// <summary>
        /// Variation multiplier for final phase
        /// </summary>
        [SerializeField, Range(0, 2)] protected float finalVariationMultiplier = 1f;
        /// <summary>
        /// Can the monster retreat from this stage
        /// </summary>
        [SerializeField] private bool retreat = true;
        /// <summary>
        /// Can the monster rage from this stage
        /// </summary>
        [SerializeField] private bool rage = true;
        /// <summary>
        /// Does this stage dodge obstacles
        /// </summary>
        [SerializeField] private bool dodgesObstacles = true;
        /// <summary>
        /// AN EMP signifier
        /// </summary>
        [SerializeField] private bool emp = default;
        /// <summary>
        /// DPS multiplier
        /// </summary>
        [SerializeField] private float damageMultiplier = 1f;
        /// <summary>
        /// Chance of EMP competing
        /// </summary>
        [SerializeField] private float empChance = 1f;

        /// <summary>
        /// Fraction of health the stage enter at
        /// </summary>
        protected float enterFraction;
        /// <summary>
        /// Reference to the monster
        /// </summary>
        protected SeaMonster serpent;
        /// <summary>
        /// A refernce to the control component for the monster
        /// </summary>
        protected SerpentFollow controller;
        /// <summary>
        /// The timer for how long obstacles should be avoided for
        /// </summary>
        protected float avoidTimer;

        /// <summary>
        /// Performs neccisary setup for the stage
        /// </summary>
        /// <param name="serpent">A reference to the monster</param>
        /// <param name="controller">A reference to the monster control component</param>
        public virtual void EnterStage(SeaMonster serpent, SerpentFollow controller)
        {
            this.serpent = serpent;
            this.controller = controller;
            enterFraction = serpent.HealthFraction;
            serpent.DamageMultiplier = damageMultiplier;

            // EMP is subscribed to the next song beat, not fired now, so the blast lands on the
            // music; EMP unsubscribes itself, so each subscription fires once.
            if (controller.finalForm && emp && Random.value <= empChance)
            {
                controller.currentSong.OnBeat += controller.EMP;
            }

            // Return runs last because it needs controller set above and resets avoidTimer and the
            // variation multiplier for this stage.
            Return();
        }

        /// <summary>
        /// Called every frame to update the stage
        /// </summary>
        /// <param name="targetPosition">The monsters target position</param>
        /// <param name="attacker">Rigidbody of the player (or the attacker)</param>
        /// <param name="avoid">Obstacles to avoid</param>
        public virtual void Tick(Transform targetPosition, Rigidbody attacker, bool avoid)
        {
            if (dodgesObstacles)
            {
                // The timer keeps counting down past zero; only a positive value has any effect.
                avoidTimer -= Time.deltaTime;

                // While the timer runs, the target is pushed 50 units to the side of the monster's
                // heading plus a sideways offset from the attacker, overriding the stage's own
                // target for up to 3 seconds after the last avoid signal.
                if (avoidTimer > 0)
                {
                    targetPosition.position = serpent.transform.position + Vector3.Cross(serpent.transform.forward, Vector3.up) * 50
                        + Vector3.Cross(attacker.position - serpent.transform.position, Vector3.up);
                }

                if (avoid)
                {
                    avoidTimer = 3f;
                }
            }
                
        }

        /// <summary>
        /// Called when returning to this stage
        /// </summary>
        public virtual void Return()
        {
            avoidTimer = 0f;
            controller.SetVariationMultiplier(controller.finalForm ? finalVariationMultiplier : variationMultiplier);
        }

        /// <summary>
        /// Called when exiting stage
        /// </summary>
        public virtual void ExitStage()
        {

        }

        /// <summary>
        /// Called when the monster takes damage in this stage
        /// </summary>
        /// <param name="crit">is critical hit</param>
        public virtual void OnTakeDamage(bool crit)
        {
            // The stage advances once health has fallen more than changeStageFraction below where
            // it was on entry; with 0.2, entering at 0.9 moves on after health drops below 0.7.
            if (enterFraction - serpent.HealthFraction > changeStageFraction)
            {
                controller.NextStage();
            }
            else
            {
                // A crit makes the monster retreat and a normal hit makes it rage, each only when
                // this stage allows that special.
                if (crit)
                {
                    if (retreat)
                    {
                        controller.SetSpecial(Special.Retreat);
                    }
                }
                else
                {
                    if (rage)
                    {
                        controller.SetSpecial(Special.Rage);
                    }
                }
            }
        }
    }
    #endregion

    #region SerpentStages
    /// <summary>
    /// Follow stage of the Serpent
    /// </summary>
    [System.Serializable]
    private class FollowStage : SerpentStage
    {
        /// <summary>
        /// Distance in the players movement direction where the monster notices
        /// </summary>
        [SerializeField] private float velocityDistance = 1;
        /// <summary>
        /// Distance away from the player the monster starts its attack
        /// </summary>
        [SerializeField] private float exitWaterDistance = 6;
        /// <summary>
        /// Speed of the animation
        /// </summary>
        [SerializeField] private float stageSpeed = 15f;
        /// <summary>
        /// Height of the attack jump
        /// </summary>
        [SerializeField] private float jumpHeight = 60f;
        /// <summary>
        /// The depth of the monster under the water
        /// </summary>
        [SerializeField] private float depth = 30f;
        /// <summary>
        /// AnimationCurve for the jump up
        /// </summary>
        [SerializeField] private AnimationCurve jumpCurve = new AnimationCurve();
        /// <summary>
        /// AnimationCurve for the jump down
        /// </summary>
        [SerializeField] private AnimationCurve landCurve = new AnimationCurve();
        /// <summary>
        /// Audio to play on jump
        /// </summary>
        [SerializeField] private OneShotData heightAudio;
        /// <summary>
        /// Audio to play on emp jump
        /// </summary>
        [SerializeField] private OneShotData empAudio;

        /// <summary>
        /// The timer for the animation on a scale of (0, 1)
        /// </summary>
        private float t;
        /// <summary>
        /// If an EMP happend
        /// </summary>
        private bool hasEmped;
        /// <summary>
        /// Used to delay the roar until the player is in an ok position
        /// </summary>
        private bool roared;

        public override void EnterStage(SeaMonster serpent, SerpentFollow controller)
        {
            // roared is cleared before base.EnterStage because base calls Return, and it stays
            // false until the jump passes its apex.
            roared = false;
            base.EnterStage(serpent, controller);
            // Cleared after base.EnterStage, so each entry into this stage allows one mid-air EMP.
            hasEmped = false;
        }

        ///<inheritdoc/>
        public override void Tick(Transform targetPosition, Rigidbody attacker, bool avoid)
        {
            // t wraps to 0 once a jump completes, so the leap repeats for as long as the stage
            // runs.
            if (t >= 1)
            {
                t = 0f;
            }
            // One full jump takes stageSpeed seconds; with the default 15, the rise takes 7.5 s
            // and the fall 7.5 s.
            t += Time.deltaTime / stageSpeed;
            Vector3 newPos;
            Vector3 apex = attacker.position + Vector3.up * jumpHeight;

            // Upwards jump
            if (t <= 0.5f)
            {
                // The rise starts behind the attacker along its velocity and depth units below
                // them, and ends jumpHeight above the attacker; the curve input is t doubled so
                // the first half of t covers the whole 0..1 curve.
                newPos = Vector3.Lerp(attacker.position - attacker.velocity * exitWaterDistance + Vector3.down * depth, apex, jumpCurve.Evaluate(t * 2));
            }
            else
            {
                if (!roared)
                {
                    roared = true;
                    OneShotAudio au = AudioPool.Instance.PopOneShot();
                    au.transform.parent = serpent.transform; // head position
                    au.PlayOneShot(heightAudio, serpent.transform.position);
                }

                // Fires at three quarters of the jump and only once per stage entry, and only in
                // final form.
                if (t >= 0.75f && !hasEmped && controller.finalForm)
                {
                    OneShotAudio au = AudioPool.Instance.PopOneShot();
                    au.transform.parent = serpent.transform; // head position
                    au.PlayOneShot(empAudio, serpent.transform.position);
                    controller.currentSong.OnBeat += controller.EMP;
                    hasEmped = true;
                }

                // Downwards jump
                newPos = Vector3.Lerp(apex, attacker.position + Vector3.down * depth, landCurve.Evaluate(t * 2 - 1));
                // The lead offset grows with the monster's own height, so it leads the player more
                // when high in the air and reverses when below the surface.
                Vector3 offset = attacker.velocity * velocityDistance * serpent.transform.position.y;
                // Kept horizontal so the lead does not change the landing height.
                offset.y = 0;
                newPos += offset;
            }
            targetPosition.position = newPos;
            base.Tick(targetPosition, attacker, avoid);

        }

        ///<inheritdoc/>
        public override void Return()
        {
            base.Return();

            t = 0f;
            // Replaces the value base.Return just set, so wobble scales with remaining health; at
            // half health with a multiplier of 1 the wobble is 0.5.
            controller.SetVariationMultiplier(serpent.HealthFraction * (controller.finalForm ? finalVariationMultiplier : variationMultiplier));
        }

        ///<inheritdoc/>
        public override void OnTakeDamage(bool crit)
        {
            // The variation is only rescaled by health outside the final form; the ternary inside
            // therefore always takes variationMultiplier here.
            if (!controller.finalForm)
            {
                controller.SetVariationMultiplier(serpent.HealthFraction * (controller.finalForm ? finalVariationMultiplier : variationMultiplier));
            }
            base.OnTakeDamage(crit);
        }
    }

    /// <summary>
    /// Charge up stage
    /// </summary>
    [System.Serializable]
    private class ChargeStage : SerpentStage
    {
        /// <summary>
        /// Time to take to charge before dashing
        /// </summary>
        [SerializeField] private float chargeTime = 2f;
        /// <summary>
        /// Distance away from the player to set the monster
        /// </summary>
        [SerializeField] private float waitDistance = 50f;
        /// <summary>
        /// AnimationCurve between set points
        /// </summary>
        [SerializeField] private AnimationCurve chargeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        #region Variation
        /// <summary>
        /// Multiplier for the velocity offset 
        /// </summary>
        [Space, SerializeField] private float velocityDistance = 1;
        /// <summary>
        /// Time in charge to play roar animation
        /// </summary>
        [SerializeField, Range(0, 1)] private float roarChargeTime = 0.3f;
        /// <summary>
        /// Sound played on the roar
        /// </summary>
        [Space, SerializeField] private OneShotData chargeAudio;

        #endregion

        /// <summary>
        /// Direction to charge in
        /// </summary>
        private Vector3 direction;
        /// <summary>
        /// Timer for the animation
        /// </summary>
        private float t;
        /// <summary>
        /// Used to trigger roar if the charge delay time has not ellapsed
        /// </summary>
        private bool roar;

        public override void Return()
        {
            base.Return();
            // The first charge starts in a random horizontal direction; later charges aim from the
            // monster at the attacker.
            Vector3 newDirection = Random.onUnitSphere;
            newDirection.y = 0;
            NewDirection(newDirection);
            controller.SetVariationMultiplier(serpent.HealthFraction * (controller.finalForm ? finalVariationMultiplier : variationMultiplier));
        }

        ///<inheritdoc/>
        public override void Tick(Transform targetPosition, Rigidbody attacker, bool avoid)
        {
            t += Time.deltaTime / chargeTime;

            // Go towards the player through a fixed point making a pendulem
            targetPosition.position = Vector3.Lerp(attacker.position - direction * waitDistance, attacker.position + direction * waitDistance, Mathf.Clamp01(chargeCurve.Evaluate(t))) + attacker.velocity * velocityDistance;
            // Height follows a sine arch from 5 up to 20 and back over one charge, at t = 0.5 it
            // is 20.
            targetPosition.position = new Vector3(targetPosition.position.x, Mathf.Abs(Mathf.Sin(t * Mathf.PI)) * 15 + 5, targetPosition.position.z);

            // The roar sounds once per charge, the first frame t passes roarChargeTime.
            if (roar && t >= roarChargeTime)
            {
                roar = false;
                OneShotAudio au = AudioPool.Instance.PopOneShot();
                au.transform.parent = serpent.transform; // head position
                au.PlayOneShot(chargeAudio, serpent.transform.position);
            }

            // At the end of a swing a new one starts through the attacker, so the monster swings
            // back and forth across them.
            if (t >= 1)
            {
                NewDirection(attacker.position - serpent.transform.position);
            }
            base.Tick(targetPosition, attacker, avoid);

        }

        /// <summary>
        /// Starts a new charge in the direction
        /// </summary>
        /// <param name="newDirection">Direction to charge in</param>
        private void NewDirection(Vector3 newDirection)
        {
            // Flattened and normalised so the swing stays horizontal and always spans twice
            // waitDistance.
            newDirection.y = 0;
            newDirection.Normalize();
            direction = newDirection;

            t = 0;
            roar = true;
        }

        ///<inheritdoc/>
        public override void OnTakeDamage(bool crit)
        {
            if (!controller.finalForm)
            {
                controller.SetVariationMultiplier(serpent.HealthFraction * (controller.finalForm ? finalVariationMultiplier : variationMultiplier));
            }
            base.OnTakeDamage(crit);
        }
    }

    /// <summary>
    /// Simply follows the player (obviously)
    /// </summary>
    [System.Serializable]
    private class TailStage : SerpentStage
    {
        /// <summary>
        /// Speed multiplier, greater is faster, less is stupid
        /// </summary>
        [SerializeField] private float veloMultiplier = 5f;
        /// <summary>
        /// Max distance away the serpent will try to stay
        /// </summary>
        [SerializeField] private float maxFollowDistance = 20f;

        ///<inheritdoc/>
        public override void Tick(Transform targetPosition, Rigidbody attacker, bool avoid)
        {
            // Simply move towards the player on the tip of their velocity
            float velo = attacker.velocity.magnitude * veloMultiplier;
            // dist caps the lead: the target stays at most maxFollowDistance ahead, and 0 speed
            // avoids a divide by zero. With speed 10 and multiplier 5, velo is 50, dist is 0.4 and
            // the lead is 10 * 0.4 * 5 = 20.
            float dist = velo == 0 ? 0 : Mathf.Min(velo, maxFollowDistance) / velo;
            Vector3 targetPos = attacker.position + attacker.velocity * dist * veloMultiplier;
            // Aims 10 units above the player.
            targetPos += Vector3.up * 10;

            targetPosition.position = (targetPos);

            base.Tick(targetPosition, attacker, avoid);

        }
    }

    /// <summary>
    /// Monster goes underground and pops up behind the player, can't be damaged
    /// </summary>
    [System.Serializable]
    private class TransitionStage : SerpentStage
    {
        /// <summary>
        /// Distance to travel to behind
        /// </summary>
        [SerializeField] private float distance = 4f;
        /// <summary>
        /// Time it takes to jump out the ground
        /// </summary>
        [SerializeField] private float time = 20f;
        /// <summary>
        /// Height to jump up in the air
        /// </summary>
        [SerializeField] private float height = 150f;
        /// <summary>
        /// Depth of the monster
        /// </summary>
        [SerializeField] private float depth = 50f;
        /// <summary>
        /// Curve for the jump
        /// </summary>
        [SerializeField] private AnimationCurve jumpCurve = new AnimationCurve();
        [SerializeField] private OneShotData hitAudio;

        /// <summary>
        /// Timer for this animation on a scale of (0, 1)
        /// </summary>
        private float t;
        /// <summary>
        /// Used to subscribe the final form to the beat only once
        /// </summary>
        private bool initial;


        /// <inheritdoc/>
        public override void Tick(Transform targetPosition, Rigidbody attacker, bool avoid)
        {
            // The jump runs once over time seconds; after that t stays above 1 and the monster
            // sinks instead.
            if (t <= 1)
            {
                t += Time.deltaTime / time;
                // Pops up ahead of the player along their horizontal motion; a stationary player
                // gives a zero direction and it rises right under them.
                Vector3 direction = attacker.velocity;
                direction.y = 0;
                direction.Normalize();

                targetPosition.position = attacker.position + direction * distance + Vector3.up * Mathf.Lerp(-depth, height, jumpCurve.Evaluate(t));
            }
            else
            {
                // FinalForm is subscribed on the next beat only once per stage instance, since
                // initial is never cleared.
                if (!initial)
                {
                    controller.currentSong.OnBeat += FinalForm;
                    initial = true;
                }
                // The stage ends once the body has sunk below -10.
                if (serpent.transform.position.y < -10)
                {
                    controller.NextStage();
                }

                targetPosition.position = attacker.position + attacker.velocity + Vector3.down * depth;
            }
        }

        /// <summary>
        /// Called when this stage ends
        /// </summary>
        /// <param name="i">[unused] Param for adding event to song</param>
        private void FinalForm(int i)
        {
            controller.EnterFinalForm();
            AudioPool.Instance.PopOneShot().PlayOneShot(hitAudio, controller.transform.position);
            controller.currentSong.OnBeat -= FinalForm;
        }

        ///<inheritdoc/>
        public override void OnTakeDamage(bool crit)
        {

        }
    }

    /// <summary>
    /// Lightning attack stage
    /// </summary>
    [System.Serializable]
    private class LightningStage : SerpentStage
    {
        /// <summary>
        /// Time the stage lasts for
        /// </summary>
        [SerializeField] private float time = 8f;

        /// <summary>
        /// Sound to play on spawning
        /// </summary>
        [SerializeField] private OneShotData lightningAudio;

        /// <summary>
        /// Used for animation timer
        /// </summary>
        private float t;
        /// <summary>
        /// How many lightning bolts have been spawned
        /// </summary>
        private int spawned;
        /// <summary>
        /// Direction to move in
        /// </summary>
        private Vector3 dir;
        /// <summary>
        /// Used for starting the timer
        /// </summary>
        private bool start;

        public override void EnterStage(SeaMonster serpent, SerpentFollow controller)
        {
            t = 0f;
            start = false;
            spawned = 0;

            OneShotAudio au = AudioPool.Instance.PopOneShot();
            au.transform.parent = serpent.transform; // head position
            au.PlayOneShot(lightningAudio, serpent.transform.position);

            base.EnterStage(serpent, controller);
        }

        ///<inheritdoc/>
        public override void Tick(Transform targetPosition, Rigidbody attacker, bool avoid)
        {
            if (!start)
            {
                start = true;
                // Fixed on the first tick, not on entry, and points opposite the player's motion
                // at that moment.
                dir = -attacker.velocity;
                dir.y = 0f;
                dir.Normalize();
            }
            t += Time.deltaTime / time;

            // Bolts are spawned at t = 0, 0.2, 0.4, 0.6, 0.8 and 1.0; with an 8 s stage that is
            // one every 1.6 s.
            if (t >= spawned / 5f)
            {
                spawned++;
                controller.SpawnAttackLightning();
            }

            if (t >= 1)
            {
                controller.NextStage();
            }

            // The monster holds 120 units away opposite the player's earlier heading, at surface
            // height.
            Vector3 targetPos = attacker.position + dir * 120;
            targetPos.y = 0;
            targetPosition.position = targetPos;
            base.Tick(targetPosition, attacker, avoid);
        }

        ///<inheritdoc/>
        public override void OnTakeDamage(bool crit)
        {

        }

    }
    #endregion

    #region Variables
    private Special special;
    private Coroutine resetSpecial;
    /// <summary>
    /// Used for determining if the follow script should be updating the monsters procedural position
    /// </summary>
    private bool attacking;
    /// <summary>
    /// The monsters target
    /// </summary>
    private Rigidbody targetRb;
    /// <summary>
    /// Used to decide where the attack stage should start
    /// </summary>
    private Vector3 velo;
    /// <summary>
    /// seed value for perlin noise
    /// </summary>
    private float seed;
    /// <summary>
    /// Used to know which stage does what behaviour
    /// </summary>
    private enum Stage
    {
        Follow,
        Charge,
        Tail,
        Transition,
        Lightning
    }

    /// <summary>
    /// Used to represent how angry the monster seems by its eye colour
    /// </summary>
    private enum Anger
    {
        Idle,
        Angry,
        VeryAngry
    }

    /// <summary>
    /// Extra effects
    /// </summary>
    private enum Special
    {
        None,
        Rage,
        Retreat
    }
    #endregion

    #region SerializeFields
    [SerializeField] private SeaMonster monster;
    [SerializeField] private SerpentHead head;
    /// <summary>
    /// Monsters final stage attacks
    /// </summary>
    [SerializeField] private SerpentFollow.FollowStage follow;
    [SerializeField] private SerpentFollow.ChargeStage charge;
    [SerializeField] private SerpentFollow.TailStage tail;
    [SerializeField] private SerpentFollow.LightningStage lightning;
    [SerializeField] private SerpentFollow.TransitionStage transition;
    /// <summary>
    /// The order to do the states in
    /// </summary>
    [Space, SerializeField] private SerpentFollow.Stage[] stageOrder;
    /// <summary>
    /// The order for the final attack
    /// </summary>
    [SerializeField] private Stage[] finalStageOrder;

    #region EyeVariables
    /// <summary>
    /// Material of the eye to change colour of
    /// </summary>
    [Space, Header("Eye"), SerializeField] private Material eye;
    /// <summary>
    /// Idle colour
    /// </summary>
    [SerializeField, ColorUsage(false, true)] private Color idleColour;
    /// <summary>
    /// Angry colour
    /// </summary>
    [SerializeField, ColorUsage(false, true)] private Color angryColour;
    /// <summary>
    /// Final stage colour
    /// </summary>
    [SerializeField, ColorUsage(false, true)] private Color veryAngryColour;
    #endregion

    /// <summary>
    /// Fraction of health when the final stage starts
    /// </summary>
    [Header("States"), SerializeField, Range(0f, 1f)] private float finalFormFract = 0.5f;
    /// <summary>
    /// Time it takes to go under the water in round 2
    /// </summary>
    [SerializeField] private float transitionTime = 5f;

    /// <summary>
    /// Parameters for attack lightning
    /// </summary>
    [Header("Lightning"), SerializeField] private GameObject electrocute;
    [SerializeField] private GameObject lightningPrefab;
    [SerializeField] private GameObject glowPrefab;
    [SerializeField] private Transform lightningParent;
    [SerializeField] private OneShotData lightningAudio;
    [SerializeField] private OneShotData chargeAudio;

    #region Variation
    [Header("Variation")]
    /// <summary>
    /// Period of the sins
    /// </summary>
    [SerializeField] private Vector3 sinFreq = Vector3.one;
    /// <summary>
    /// Period of the noises
    /// </summary>
    [SerializeField] private Vector4 noiseFreq = Vector4.one;
    /// <summary>
    /// Amplitude of all the variations
    /// </summary>
    [SerializeField] private Vector4 amplitude = Vector3.one;
    /// <summary>
    /// Multiplier to the variation applied by the stages
    /// </summary>
    private float variationMultiplier = 1f;

    /// <summary>
    /// Applied to every input <see cref="Time.deltaTime"/> achieving a slowdown on the sins and noises
    /// </summary>
    private float frequencyMultiplier = 1;
    /// <summary>
    /// How slow or fast the variation stops after moving
    /// </summary>
    [SerializeField] private float dampen = 1;

    /// <summary>
    /// The speed of the monster when doing the passive long range movement
    /// </summary>
    [SerializeField] private float speed = 1f;
    #endregion

    /// <summary>
    /// Curve for emp animation
    /// </summary>
    [SerializeField] private AnimationCurve empCurve = AnimationCurve.Linear(0, 0, 1, 1);

    /// <summary>
    /// Time between spawning and hitting on attack lightning
    /// </summary>
    [SerializeField] private float attackLightningDelay = 1.5f;
    /// <summary>
    ///Variation in position of the lightning
    /// </summary>
    [SerializeField] private float attackLightningVariation = 6f;

    #region FinalStage
    /// <summary>
    /// The profile used in the final stage
    /// </summary>
    [Space, SerializeField] private UnityEngine.Rendering.PostProcessing.PostProcessProfile finalProfile;
    /// <summary>
    /// The time data switched to
    /// </summary>
    [SerializeField] private TimeData time;
    /// <summary>
    /// Hour to when the monster spawns on
    /// </summary>
    [SerializeField, Range(0, 24)] private int finalStageHour;
    /// <summary>
    /// Thickness of the atmosphere as the fog clears
    /// </summary>
    [SerializeField] private float finalAtmoThick = 1f;
    #endregion

    #region EMP
    [Space, SerializeField] private Transform empBlast;
    [SerializeField] private Material empMaterial;
    [SerializeField] private ParticleGroup empParticles;
    [SerializeField] private OneShotData empSound;
    private int empID = Shader.PropertyToID("_Lerp");
    #endregion
    [SerializeField] private CurrentSong currentSong;

    #endregion

    /// <summary>
    /// Current stage of the monster
    /// </summary>
    private SerpentStage currentStage;
    /// <summary>
    /// Is the monsters final attack mechanics
    /// </summary>
    private bool finalForm;
    private GameObjectPool lightningPool;
    private GameObjectPool glowPool;
    private Coroutine stageTimerRoutine;
    private int stageIndex;
    private bool stageTransition;
    private Vector3 transitionDirection;
    private bool isEnabled;
    #region Functions
    private void OnEnable()
    {
        seed = Random.Range(-1000, 1000);
        monster.OnChangeState += ChangeState;
        monster.OnTakeDamage += OnTakeDamage;
        ChangeEyeColour(Anger.Idle);

        lightningPool = new GameObjectPool(lightningPrefab, lightningParent, 5, 5);
        glowPool = new GameObjectPool(glowPrefab, lightningParent, 5, 5);

        Disable();
    }

    private void Update()
    {
        if (isEnabled)
        {
            PositionVariationUpdate();

            if (attacking)
            {
                if (stageTransition)
                {
                    // During a stage change the monster is held deep below and 60 units to one
                    // side of the target, which makes it dive.
                    transform.position = transitionDirection * 60f +targetRb.position + Vector3.down * 50f;
                }
                else
                {
                    switch (special)
                    {
                        case Special.None:
                            currentStage.Tick(transform, targetRb, Avoid(transform.GetChild(0).position));
                            break;
                        case Special.Rage:
                            // Rage puts the target 15 units beyond the player on the line from the
                            // monster, so it charges through them.
                            transform.position = (targetRb.position - monster.transform.position).normalized * 15f + targetRb.position;
                            break;
                        case Special.Retreat:
                            // Retreat aims sideways, perpendicular to the line to the player, at a
                            // distance equal to that line's length.
                            transform.position = Vector3.Cross(targetRb.position - monster.transform.position, Vector3.up) + monster.transform.position;
                            break;
                    }
                }
            }
            else
            {
                PassiveMovement();
            }
        }
    }
    private void ChangeEyeColour(Anger anger)
    {
        Color newCol;
        switch (anger)
        {
            case Anger.Idle:
                newCol = idleColour;
                break;
            case Anger.Angry:
                newCol = angryColour;
                break;
            case Anger.VeryAngry:
                newCol = veryAngryColour;
                break;
            default:
                newCol = Color.clear;
                break;
        }

        // Final form brightens every eye colour by 1.5.
        eye.SetColor("_Colour", newCol * (finalForm ? 1.5f : 1));
    }

    /// <summary>
    /// Oveerall movement that weaves around in idle mode
    /// </summary>
    private void PassiveMovement()
    {
        // Heading drifts by Perlin noise; both samples are non-negative, so the drift always
        // pushes toward positive x and z.
        transform.forward += new Vector3(Mathf.PerlinNoise(seed * 1.5f, Time.time * noiseFreq.w), 0f, Mathf.PerlinNoise(seed + 100, Time.time * noiseFreq.w)) * amplitude.w * Time.deltaTime;
        Vector3 newPos = monster.transform.position + transform.forward * speed;

        if (Avoid(transform.GetChild(0).position))
        {
            newPos += Vector3.Cross(transform.forward, Vector3.up) * 50;
        }
        // Idle movement is kept at water level.
        transform.position = new Vector3(newPos.x, 0, newPos.z);
    }
    
    private bool Avoid(Vector3 pos)
    {
        return false;
    }

    /// <summary>
    /// Creates the idle variation movements
    /// </summary>
    private void PositionVariationUpdate()
    {
        // Change in velocity over time making it smooth
        velo += new Vector3(Mathf.Sin(sinFreq.x * Time.time * frequencyMultiplier) * Mathf.PerlinNoise(seed, noiseFreq.x * Time.time * frequencyMultiplier) * amplitude.x,
            Mathf.Sin(sinFreq.y * Time.time * frequencyMultiplier) * Mathf.PerlinNoise(seed - 10.25f, noiseFreq.y * Time.time * frequencyMultiplier) * amplitude.y,
            Mathf.Sin(sinFreq.z * Time.time * frequencyMultiplier) * Mathf.PerlinNoise(seed + 40.1f, noiseFreq.z * Time.time * frequencyMultiplier) * amplitude.z) * Time.deltaTime;

        // Damping pulls the wobble back toward zero each frame; higher dampen settles it faster.
        velo = Vector3.Lerp(velo, Vector3.zero, Time.deltaTime * dampen);

        // Move in velocity direction
        transform.GetChild(0).localPosition = velo * variationMultiplier;
    }

    /// <summary>
    /// If monster was triggered to attack
    /// </summary>
    /// <param name="state">monster state</param>
    /// <param name="attacker">potential attacker</param>
    private void ChangeState(SeaMonster.MonsterState state, Transform attacker)
    {
        // Only a change between attacking and not attacking acts, so repeated alerts do not
        // restart the Follow stage.
        if (attacking != (attacker != null)) // Same as attacking ^ (attacker != null)
        {
            attacking = attacker != null;
            if (attacking)
            {
                targetRb = attacker.GetComponent<Rigidbody>();
                ChangeStage(Stage.Follow);
            }
        }
    }

    /// <summary>
    /// Performs neccisary checks before switching the stage
    /// </summary>
    /// <param name="newStage">Stage to change to</param>
    private void ChangeStage(Stage newStage)
    {
        if (currentStage != null)
        {
            currentStage.ExitStage();
        }

        ChangeEyeColour(Anger.Angry);

        switch (newStage)
        {
            case Stage.Follow:
                currentStage = follow;
                break;
            case Stage.Charge:
                currentStage = charge;
                break;
            case Stage.Tail:
                currentStage = tail;
                break;
            case Stage.Transition:
                DynamicColourGrading.Instance.SetColours(finalProfile);
                DynamicColourGrading.Instance.FadeColours();
                WeatherManager.Instance.SetAtmosphericThickness(finalAtmoThick);
                // Set before the transition stage is entered, so EnterStage and Return on that
                // stage already read the final variation multiplier and may subscribe EMP.
                finalForm = true;
                // Reset to -1 so the next NextStage call increments to index 0 of finalStageOrder
                // rather than carrying over the position in stageOrder.
                stageIndex = -1;
                currentStage = transition;
                break;
            case Stage.Lightning:
                currentStage = lightning;
                break;
        }
        // Only one timer may run; a leftover routine would call NextStage on its own schedule and
        // skip stages.
        if (stageTimerRoutine  != null)
        {
            StopCoroutine(stageTimerRoutine);
            stageTimerRoutine = null;
        }
        stageTimerRoutine = StartCoroutine(StageTimer());
        // EnterStage runs after the timer starts, and the timer's first frame sets stageTransition
        // before any Tick happens.
        currentStage.EnterStage(monster, this);
    }

    /// <summary>
    /// Decides when the monster should do the next stage
    /// </summary>
    private IEnumerator StageTimer()
    {
        // While stageTransition is true, Update pins the monster 60 units out along
        // transitionDirection and 50 below the target instead of ticking the stage, so every stage
        // change starts with a dive.
        stageTransition = true;
        transitionDirection = Random.onUnitSphere;
        transitionDirection.y = 0;
        transitionDirection.Normalize();
        // Waits until the body is actually below -10 before counting transitionTime, so the dive
        // length depends on how fast the monster sinks, not on a fixed delay.
        while (monster.transform.position.y > -10)
        {
            yield return null;
        }

        yield return new WaitForSeconds(transitionTime);

        stageTransition = false;
        // maxStageTime is counted only after the dive and transitionTime have passed, so a stage
        // lasts up to dive + transitionTime + maxStageTime before being forced on.
        yield return new WaitForSeconds(currentStage.maxStageTime);
        NextStage();
    }

    /// <summary>
    /// Called when the monster takes damage
    /// </summary>
    /// <param name="crit">if it was a crit</param>
    private void OnTakeDamage(bool crit, DamageData data)
    {
        if (currentStage != null)
        {
            float fract = monster.HealthFraction;
            // Moves the music on once when health first reaches three quarters.
            if (!musicAdvanced && fract <= 0.75f)
            {
                musicAdvanced = true;
                MusicManager.Instance.NextSegment();
            }

            // At zero health attacking stops, no stage stays active and the timer is stopped.
            if (fract <= 0)
            {
                ChangeState(SeaMonster.MonsterState.Idle, null);
                currentStage = null;
                StopCoroutine(stageTimerRoutine);
            }
            else if (!finalForm && fract < finalFormFract)
            {
                TimeManager.Instance.LerpTimeHour(finalStageHour);
                ChangeStage(Stage.Transition);
            }
            else
            {
                currentStage.OnTakeDamage(crit);
            }
        }
    }

    private bool musicAdvanced;

    /// <summary>
    /// The monster enters its final form and turns on electrocution
    /// </summary>
    private void EnterFinalForm()
    {
        // Guarded by the electrocute object's active state, so a repeat call does nothing.
        if (!electrocute.activeInHierarchy)
        {
            electrocute.SetActive(true);
            ChangeEyeColour(Anger.Angry);
            SetFrequencyMultiplier(1.4f);
            TimeManager.DipTime(0.2f);
            MusicManager.Instance.DipMusic(1f);
            MusicManager.Instance.NextSegment();
            StartCoroutine(Lightning(monster.transform.position, false));
            head.EnterFinalStage();
        }
    }

    /// <summary>
    /// Spawns lightning blast
    /// </summary>
    /// <param name="pos">Position to spawn it</param>
    /// <returns>Routine</returns>
    private IEnumerator Lightning(Vector3 pos, bool damages)
    {
        Transform lightning = lightningPool.Pop().transform;
        // The material is given the strike time so its shader can animate from that moment.
        lightning.GetComponent<MeshRenderer>().material.SetFloat("_TimeWhenHit", Time.time);
        lightning.parent = null;
        lightning.SetPositionAndRotation(pos, Quaternion.Euler(new Vector3(-90, 0, 0)));
        lightning.GetComponent<LightningDamage>().Damages = damages;
        CameraShake.Instance.AddShake(1500, pos);
        TimeManager.DipTime(0.35f);
        AudioPool.Instance.PopOneShot().PlayOneShot(lightningAudio, pos);
        CameraShake.Instance.AddShake(0.5f);

        // Each bolt returns to the pool after one second.
        yield return new WaitForSeconds(1f);
        lightningPool.Push(lightning.gameObject);
    }

    /// <summary>
    /// Begins the coroutine to spawn a warning then lightning blast
    /// </summary>
    private void SpawnAttackLightning()
    {
        StartCoroutine(AttackLightning());
    }

    /// <summary>
    /// Warns then shoots a lightning blast at the player
    /// </summary>
    /// <returns></returns>
    private IEnumerator AttackLightning()
    {
        // Aims where the player will be after the warning, plus 0.6 s extra, scattered by up to
        // attackLightningVariation.
        Vector3 targetPos = targetRb.position + targetRb.velocity * (attackLightningDelay + 0.6f) + Random.onUnitSphere * attackLightningVariation;
        targetPos.y = -5f;
        Transform glow = glowPool.Pop().transform;
        glow.GetComponent<LookAtTransform>().LookAt(targetRb.transform);
        AudioPool.Instance.PopOneShot().PlayOneShot(chargeAudio, targetPos);
        glow.position = targetPos;
        glow.parent = null;
        float t = 0f;
        while ( t < 1)
        {
            t += Time.deltaTime / attackLightningDelay;
            
            // The warning glow narrows from 8 to 0 across the delay.
            glow.localScale = new Vector3(Mathf.Lerp(8, 0, t), glow.localScale.y, glow.localScale.z);
            yield return null;
        }

        StartCoroutine(Lightning(glow.position, true));

        glowPool.Push(glow.gameObject);
    }

    /// <summary>
    /// Sets the variation multiplier
    /// </summary>
    /// <param name="variationMultiplier">Multiplier of variation, lower means more stability, higher more chaos</param>
    private void SetVariationMultiplier(float variationMultiplier)
    {
        this.variationMultiplier = variationMultiplier;
    }

    /// <summary>
    /// Sets the frequency multiplier variable
    /// </summary>
    /// <param name="frequencyMultiplier">Multiplier applied to passed deltaTime</param>
    private void SetFrequencyMultiplier(float frequencyMultiplier)
    {
        this.frequencyMultiplier = frequencyMultiplier;
    }

    /// <summary>
    /// Changes the special depending on its other value
    /// </summary>
    /// <param name="special">The special to change to</param>
    private void SetSpecial(Special special)
    {
        switch (special)
        {
            case Special.None:
                ChangeEyeColour(Anger.Angry);
                break;
            case Special.Rage:
                ChangeEyeColour(Anger.VeryAngry);
                break;
            case Special.Retreat:
                ChangeEyeColour(Anger.Idle);
                break;
        }
        // While retreating, new specials only change the eye colour; the retreat runs out its own
        // timer.
        if (this.special != Special.Retreat)
        {
            this.special = special;
            // Each accepted special restarts the 1.5 s reset, replacing an earlier one still
            // waiting.
            if (resetSpecial != null)
                StopCoroutine(resetSpecial);
            resetSpecial = StartCoroutine(ResetSpecial());
        }
    }

    /// <summary>
    /// Puts special back to None
    /// </summary>
    private IEnumerator ResetSpecial()
    {
        yield return new WaitForSeconds(1.5f);
        special = Special.None;
        ChangeEyeColour(Anger.Angry);
        if (currentStage != null)
        {
            currentStage.Return();
        }
    }

    /// <summary>
    /// Changes to the next stage in the order
    /// </summary>
    private void NextStage()
    {
        // The pre-increment runs before the modulo, so the index wraps to 0 after the last entry;
        // with 3 stages the sequence is 1, 2, 0, 1. Transition sets stageIndex to -1 so the first
        // NextStage in final form lands on finalStageOrder[0]. An empty order array makes the
        // modulo divide by zero.
        stageIndex = ++stageIndex % (finalForm ? finalStageOrder.Length : stageOrder.Length);
        // finalForm is read again here, so it selects the same array the index was just wrapped
        // against.
        ChangeStage(finalForm ? finalStageOrder[stageIndex] : stageOrder[stageIndex]);
    }

    private void EMP(int beat)
    {
        // Unsubscribes first so each beat subscription triggers a single blast.
        currentSong.OnBeat -= EMP;
        if (gameObject != null)
        {
            CameraShake.Instance.AddShake(0.5f);
            TimeManager.DipTime(0.5f);
            MusicManager.Instance.DipMusic(3f);
            var au = AudioPool.Instance.PopOneShot();
            au.transform.parent = transform;
            au.PlayOneShot(empSound, transform.position);
            StartCoroutine(EMPRoutine());
        }
    }

    private IEnumerator EMPRoutine()
    {
        empBlast.gameObject.SetActive(true);
        empBlast.localScale = Vector3.one;
        float t = 0f;
        bool emped = false;
        empParticles.Play();

        // The ring grows from 1 to 1000 over 3 seconds and stops early if the monster dies.
        while (t < 1 && monster.HealthFraction > 0)
        {
            t += Time.deltaTime / 3f;
            float empLerp = empCurve.Evaluate(t);
            float scale = Mathf.Lerp(1, 1000f, empLerp);
            empMaterial.SetFloat(empID, empLerp);
            empBlast.localScale = Vector3.one * scale;

            if (!emped)
            {
                Vector3 dir = targetRb.position - monster.transform.position;
                // The player is hit once, when the ring radius first reaches their distance.
                if (dir.sqrMagnitude <= scale * scale)
                {
                    emped = true;
                    targetRb.GetComponent<EMPParent>().EMPHit();
                }
            }

            yield return null;
        }
        empBlast.gameObject.SetActive(false);

        // A dead monster releases the player at once; otherwise the effect lasts 8 more seconds.
        if (monster.HealthFraction <= 0)
        {
            targetRb.GetComponent<EMPParent>().EMPRecover();
        }
        else
        {
            yield return new WaitForSeconds(8f);
            targetRb.GetComponent<EMPParent>().EMPRecover();
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.GetChild(0).position, 5f);
    }
    #endregion

    #region Introduction
    public bool IsEnabled => isEnabled;
    public void StartIntroduction()
    {
        isEnabled = true;
    }

    public void Disable()
    {
        isEnabled = false;
    }
    #endregion
}
