/*
 * Drives a boss turtle through a small state machine fed by SeaMonster damage and state events.
 * Start places the boss 200 units lower, wires up the bridges and events, and blacks out the
 * emissive materials. StartIntroduction then enters Circle, and each frame Update lets the current
 * state place the follow transform unless the player was just hurt. A second critical hit moves
 * the boss to a final stage: the shell flattens, each ITurtleEnable collected at Start is switched
 * on and the damage rules change. In that stage, explosive hits on two enabled cannons open the
 * weak points and start an offensive state. Two bridge groups take turns, and the next group is
 * placed behind the target once the current one is destroyed.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class TurtleController : MonoBehaviour, IIntroduction
{
    [SerializeField] private Transform follow;
    [SerializeField] private CircleState circle;
    [SerializeField] private ChaseState chase;
    [SerializeField] private JumpState jump;
    [SerializeField, Space] private SpinState spin;
    [SerializeField] private FloatSO playerHealth;
    [SerializeField] private Transform shellBone;
    [SerializeField, Space] private Transform environmentParent;
    [SerializeField, Space] private Transform machineParent;
    [SerializeField] private Transform machineBone;

    [SerializeField] private TurtleCannon[] cannons;
    [SerializeField, Space, ColorUsage(false, true)] private Color emission;
    [SerializeField] private Material[] emissionMaterials;

    [SerializeField] private Collider mouthCollider;

    /// <summary>
    /// Holds two bridge groups; bridgeIndex selects the active one, and CreateBridges switches
    /// between them.
    /// </summary>
    [SerializeField] private Transform[] bridgeParent = new Transform[2];

    [SerializeField] private ParticleGroup debrisCollisionGroup;

    [SerializeField, Space] private PostProcessProfile finalStageColors;
    [SerializeField] private float finalAtmoThick = 1f;
    [SerializeField] private Material eyeMaterial;
    [SerializeField, ColorUsage(false, true)] private Color finalEyeColor;
    [SerializeField, ColorUsage(false, true)] private Color chargeEyeColor;
    [SerializeField] private ParticleGroup smokeParticles;
    [SerializeField] private ParticleGroup fireParticles;
    [SerializeField] private ParticleGroup deathParticles;
    [SerializeField] private CurrentSong song;

    [SerializeField, Space] private Transform headBone;
    [SerializeField] private OneShotData transitionRoar;
    [SerializeField] private OneShotData vulnerableRoar;
    [SerializeField] private OneShotData deathExplosions;
    
    private SeaMonster monster;
    private TurtleAnimation animator;
    private Transform attacker;
    private TurtleState currentState;
    private readonly int emissionID = Shader.PropertyToID("_EmissionColor");
    /// <summary>
    /// Health fraction after the previous damage event, compared with the current one so that death
    /// and the 0.3 and 0.15 thresholds each trigger only on the crossing hit.
    /// </summary>
    private float lastHealth = 1f;

    private ITurtleEnable[] enables;

    /// <summary>
    /// destroyedBridges counts destruction events and is compared with the active group's child
    /// count.
    /// </summary>
    private int destroyedBridges, bridgeIndex;
    
    /// <summary>
    /// finalForm is set only by EnterFinalStage and is never cleared; hitCount counts crits before
    /// that stage.
    /// </summary>
    private bool finalForm;
    private int hitCount;
    /// <summary>
    /// Reset by SetWeakPoints, so each exposure cycle needs two fresh cannon kills.
    /// </summary>
    private int destroyedCannons;
    /// <summary>
    /// True for eight seconds after each PlayerDamageMove starts.
    /// </summary>
    private bool damagedPlayer;

    private void Start()
    {
        monster = GetComponent<SeaMonster>();
        monster.OnChangeState += OnChangeState;
        monster.OnTakeDamage += OnTakeDamage;
        playerHealth.ChangedByAmount += OnPlayerDamage;
        animator = GetComponent<TurtleAnimation>();
        foreach (Material m in emissionMaterials)
            m.SetColor(emissionID, Color.black);

        // Both groups are initialised and subscribed only here; CreateBridges later just moves a
        // group and respawns its bridges.
        foreach (TurtleBridge tb in bridgeParent[0].GetComponentsInChildren<TurtleBridge>())
        {
            tb.Initialise();
            tb.OnDestroy += OnBridgeDestroy;
        }
        
        foreach (TurtleBridge tb in bridgeParent[1].GetComponentsInChildren<TurtleBridge>())
        {
            tb.Initialise();
            tb.OnDestroy += OnBridgeDestroy;
        }
        // The machine parts are reparented onto the animated bone so they follow its motion.
        machineParent.parent = machineBone;
        // The boss starts 200 units lower, and follow is snapped to that point so the first state
        // begins from there.
        transform.position += Vector3.down * 200f;
        follow.position = transform.position;
        // Collected once here; by default GetComponentsInChildren skips inactive children, and
        // objects added later are not included.
        enables = GetComponentsInChildren<ITurtleEnable>();
        eyeMaterial.SetColor(emissionID, Color.black);
    }

    private void OnDestroy()
    {
        monster.OnChangeState -= OnChangeState;
        monster.OnTakeDamage -= OnTakeDamage;
        playerHealth.ChangedByAmount -= OnPlayerDamage;
    }
    
    private void Update()
    {
        // No state exists before StartIntroduction, nor after Death or OnDisable clears it.
        if (currentState != null)
        {
            // For the eight seconds after the player is hit, the state is paused and the follow
            // target is placed 300 units out along the attacker-to-boss direction, measured from
            // the boss.
            if (damagedPlayer)
            {
                follow.position = transform.position + (transform.position - attacker.position).normalized * 300f;
            }
            else
            {
                currentState.Tick(follow, this);
            }
        }
    }

    /// <summary>
    /// Switches to the other bridge group and moves it horizontally to 1500 units behind the
    /// target, or behind the boss when no target is known yet. The group keeps its own height, is
    /// turned by a random yaw added to its current one, and each of its bridges is respawned.
    /// </summary>
    private void CreateBridges()
    {
        bridgeIndex = bridgeIndex == 0 ? 1 : 0;
        Vector3 spawnPosition;
        if (attacker == null)
        {
            spawnPosition = transform.position - transform.forward * 1500f;
        }
        else
        {
            spawnPosition = attacker.position - attacker.forward * 1500f;
        }

        spawnPosition.y = bridgeParent[bridgeIndex].position.y;
        Vector3 diff = spawnPosition - bridgeParent[bridgeIndex].position;
        bridgeParent[bridgeIndex].gameObject.SetActive(true);
        // Adding diff puts the group at spawnPosition; y was copied from the group, so its height
        // does not change.
        bridgeParent[bridgeIndex].position += diff;
        // The int overload of Random.Range returns 0 to 359, and the turn adds to the existing
        // yaw.
        bridgeParent[bridgeIndex].localEulerAngles += new Vector3(0f, UnityEngine.Random.Range(0, 360), 0f);
        foreach (TurtleBridge tb in bridgeParent[bridgeIndex].GetComponentsInChildren<TurtleBridge>())
        {
            tb.OnRespawn();
        }
    }
    
    private void OnBridgeDestroy()
    {
        destroyedBridges++;
        // Once the count reaches the active group's child count, the counter resets and the other
        // group is spawned. After the final stage no new group is made.
        if (destroyedBridges == bridgeParent[bridgeIndex].childCount)
        {
            if (!finalForm)
            {
                destroyedBridges = 0;
                CreateBridges();
            }
        }
    }
    
    /// <summary>
    /// The old state exits before the new one enters, even when both are the same object, so Enter
    /// always resets the state's fields.
    /// </summary>
    private void ChangeState(State newState)
    {
        if (currentState != null)
            currentState.Exit(this);
        switch (newState)
        {
            case State.Circle:
                currentState = circle;
                break;
            case State.Chase:
                currentState = chase;
                break;
            case State.Jump:
                currentState = jump;
                break;
            case State.Spin:
                currentState = spin;
                break;
        }
        currentState.Enter(this);
    }
    
    private void OnChangeState(SeaMonster.MonsterState state, Transform attacker)
    {
        // Only the Angry transition is handled: it stores the target and initialises every cannon
        // with it, the environment parent for projectiles, the monster and the song.
        if (state == SeaMonster.MonsterState.Angry)
        {
            this.attacker = attacker;
            foreach (TurtleCannon tCannon in cannons)
                tCannon.Initialise(attacker, environmentParent, monster, song);
        }
    }

    /// <summary>
    /// lastHealth is written only at the end, so Death starts once, on the hit that first brings
    /// health to zero or below. The smoke and fire thresholds likewise trigger only on the hit that
    /// crosses them.
    /// </summary>
    private void OnTakeDamage(bool crit, DamageData data)
    {
        if (monster.HealthFraction <= 0f)
        {
            if (lastHealth > 0f)
            {
                StartCoroutine(Death());
            }
        }else
        {
            if (crit)
            {
                animator.Bite();
                if (!finalForm)
                {
                    // On the second crit before the final stage, EnterFinalStage runs. Bite is
                    // triggered twice on these hits.
                    hitCount++;
                    debrisCollisionGroup.Play();
                    animator.Bite();
                    if (hitCount == 2)
                    {
                        EnterFinalStage();
                    }
                }

                // In the final stage, debris crits are ignored by the state. Other crits go to it;
                // for example, Chase and Jump fall back to idle.
                if (!finalForm || data.DamageType != DamageType.Debris)
                    currentState.OnTakeDamage(this);
            }
            else if (finalForm)
            {
                // Only explosive hits on a collider that carries a still-enabled cannon count.
                // Disabling the cannon stops the same one from counting twice. The second kill
                // roars, opens the weak points and starts an offensive state.
                if (data.DamageType == DamageType.Explosive && data.HitCollider.TryGetComponent(out TurtleCannon tCannon) && tCannon.Enabled)
                {
                    tCannon.Enabled = false;
                    destroyedCannons++;
                    animator.Bite();
                    if (destroyedCannons == 2)
                    {
                        OneShotAudio os = AudioPool.Instance.PopOneShot();
                        os.transform.parent = transform;
                        os.PlayOneShot(vulnerableRoar, headBone.position);
                        StartCoroutine(SetWeakPoints(true));
                        ChooseOffensiveState();
                    }
                }
            }

            // Because of the else-if, a single hit from 0.35 to 0.1 plays only the smoke; the fire
            // plays only on a later hit that crosses 0.15 alone.
            if (lastHealth > 0.3f && monster.HealthFraction <= 0.3f)
            {
                smokeParticles.Play();
            }
            else if (lastHealth > 0.15f && monster.HealthFraction <= 0.15f)
            {
                fireParticles.Play();
            }
        }
        lastHealth = monster.HealthFraction;
    }

    /// <summary>
    /// Stops the cannons and the state, then loops for as long as this component is active and
    /// enabled. Every 0.1 to 0.5 seconds it shakes the camera and plays an explosion at a random
    /// point within 100 units of the machine bone. After 8 seconds the death particles are
    /// reparented to the environment.
    /// </summary>
    private IEnumerator Death()
    {
        deathParticles.Play();
        ShowCredits.credits = true;
        foreach (TurtleCannon tc in cannons)
            tc.Enabled = false;
        if (currentState != null)
        {
            currentState.Exit(this);
            currentState = null;
        }

        float time = Time.time + 8f;
        while (isActiveAndEnabled)
        {
            if (Time.time > time)
            {
                deathParticles.transform.parent = environmentParent;
            }
            CameraShake.Instance.AddShake(0.8f);
            AudioPool.Instance.PopOneShot().PlayOneShot(deathExplosions, machineBone.position + UnityEngine.Random.insideUnitSphere * 100f);
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.5f));
        }
    }

    private void ChooseOffensiveState()
    {
        // In the final stage the boss jumps below 30% health and chases otherwise; before that it
        // always chases.
        if (finalForm)
            ChangeState(monster.HealthFraction < 0.3f ? State.Jump : State.Chase);
        else ChangeState(State.Chase);
    }

    private void ChooseIdleState()
    {
        // In the final stage, idle means closing the weak points through Recover and spinning
        // around the bridge group; before that it circles the bridges.
        if (finalForm)
        {
            Recover();
            ChangeState(State.Spin);
        }
        else ChangeState(State.Circle);
    }
    
    /// <summary>
    /// Runs on the second crit. It switches on every collected ITurtleEnable (cannons fire only
    /// after their five-second delay) and flattens the shell over four seconds. It also disables
    /// the shell collider, demolishes the active bridges, clears weakDamageTypes, limits damage to
    /// harpoons, opens the mouth collider and moves music, weather and colour grading to the final
    /// stage.
    /// </summary>
    private void EnterFinalStage()
    {
        foreach (ITurtleEnable enable in enables)
            enable.Enabled = true;
        StartCoroutine(LerpShell(0.15f));
        shellBone.GetComponent<Collider>().enabled = false;
        finalForm = true;
        foreach (TurtleBridge tb in bridgeParent[bridgeIndex].GetComponentsInChildren<TurtleBridge>())
        {
            tb.Demolish(transform);
        }
        monster.weakDamageTypes = 0;
        monster.damageTypes = DamageType.Harpoon;

        mouthCollider.enabled = true;

        OneShotAudio os = AudioPool.Instance.PopOneShot();
        os.transform.parent = transform;
        os.PlayOneShot(transitionRoar, headBone.position);
        MusicManager.Instance.NextSegment();
        WeatherManager.Instance.OverrideUpdate(3, 0.45f);
        DynamicColourGrading.Instance.SetColours(finalStageColors);
        DynamicColourGrading.Instance.FadeColours();
        WeatherManager.Instance.SetAtmosphericThickness(finalAtmoThick);
    }

    /// <summary>
    /// Moves only the Y scale from its start value to amount over four seconds and adds a small
    /// shake each frame. On the last frame t can pass 1, and Mathf.Lerp clamps it.
    /// </summary>
    private IEnumerator LerpShell(float amount)
    {
        float t = 0f;
        float init = shellBone.localScale.y;
        while (t < 1f)
        {
            t += Time.deltaTime / 4f;
            CameraShake.Instance.AddShake(0.01f);
            shellBone.localScale = new Vector3(shellBone.localScale.x, Mathf.Lerp(init, amount, t), shellBone.localScale.z);
            yield return null;
        }
    }
    
    private void OnPlayerDamage(float diff)
    {
        // Only a drop in health counts: it starts the eight-second retreat and lets the state
        // react.
        if (diff < 0f)
        {
            StartCoroutine(PlayerDamageMove());
            currentState.OnPlayerDamage(this);
        }
    }

    private enum State{Circle, Chase, Jump, Spin}

    /// <summary>
    /// Each state receives the controller and, as a nested class, reads its private fields. Tick
    /// places the follow transform each frame.
    /// </summary>
    [System.Serializable]
    private abstract class TurtleState
    {
        public abstract void Enter(TurtleController controller);
        public abstract void Tick(Transform followTarget, TurtleController controller);
        public abstract void Exit(TurtleController controller);
        public abstract void OnTakeDamage(TurtleController controller);
        public abstract void OnPlayerDamage(TurtleController controller);
    }

    [Serializable]
    private class CircleState:TurtleState
    {
        [SerializeField] private float depth = -40f;

        private int focussedBridge;
        private Transform bridge;
        public override void Enter(TurtleController controller)
        {
            // Passing -1 excludes no index, so the best-aligned bridge among all children is
            // chosen.
            focussedBridge = controller.GetBestBridge(-1);
            bridge = controller.bridgeParent[controller.bridgeIndex].GetChild(focussedBridge);
            controller.follow.position = bridge.position;
        }

        public override void Tick(Transform followTarget, TurtleController controller)
        {
            if (bridge != null)
            {
                Vector3 diff = new Vector3(bridge.position.x - controller.transform.position.x, 0f, bridge.position.z - controller.transform.position.z);
                float mag = diff.sqrMagnitude;
                // Shifts the goal along the bridge's right axis toward the side the follow target
                // is on, by (0.5 − s)·800, where s is the horizontal squared distance over 500²
                // (clamped). At distance 0 the shift is +400; at 500 or more it is −400, the other
                // side.
                Vector3 sidestep = bridge.position + bridge.right * Mathf.Sign(Vector3.Dot(bridge.right, followTarget.position - controller.transform.position)) * (0.5f - Mathf.InverseLerp(0f, 500 * 500, mag)) * 800;

                followTarget.position = new Vector3(sidestep.x, depth, sidestep.z);
                // Within 50 units of the goal, the next bridge in child order becomes the focus,
                // wrapping to 0 after the last one.
                if ((followTarget.position - controller.transform.position).sqrMagnitude < 50f * 50f)
                {
                    focussedBridge = (focussedBridge + 1) % controller.bridgeParent[controller.bridgeIndex].childCount;
                    bridge = controller.bridgeParent[controller.bridgeIndex].GetChild(focussedBridge);
                    followTarget.position = bridge.position;
                }
            }
        }

        public override void Exit(TurtleController controller)
        {
            
        }

        public override void OnTakeDamage(TurtleController controller)
        {
            // Reacts only before the final stage, and only by going offensive.
            if (!controller.finalForm)
                controller.ChooseOffensiveState();
        }

        public override void OnPlayerDamage(TurtleController controller)
        {
        }
    }
    
    [Serializable]
    private class SpinState:TurtleState
    {
        [SerializeField] private float depth = -40f;
        [SerializeField] private float radius = 100f;
        [SerializeField] private float time = 10f;
        
        public override void Enter(TurtleController controller)
        {
            
        }

        public override void Tick(Transform followTarget, TurtleController controller)
        {
            // Circles the active bridge group at radius, with depth added to the group's height.
            // The angle advances one radian every `time` seconds, so a lap takes about 63 seconds
            // with the defaults.
            followTarget.position = controller.bridgeParent[controller.bridgeIndex].position + new Vector3(Mathf.Sin(Time.time / time) * radius, depth, Mathf.Cos(Time.time / time) * radius);
        }

        public override void Exit(TurtleController controller)
        {
            
        }

        public override void OnTakeDamage(TurtleController controller)
        {
            if (!controller.finalForm)
                controller.ChooseOffensiveState();
        }

        public override void OnPlayerDamage(TurtleController controller)
        {
        }
    }
    
    [Serializable]
    private class ChaseState:TurtleState
    {
        [SerializeField] private float maxTime = 20f;
        [SerializeField] private float followThrough = 10f;
        [SerializeField] private float depth = 15f;

        private float time;
        public override void Enter(TurtleController controller)
        {
            // The chase ends after maxTime seconds through ChooseIdleState.
            time = Time.time + maxTime;
        }

        public override void Tick(Transform followTarget, TurtleController controller)
        {
            // Aims followThrough units past the target along the line from boss to target, at the
            // fixed height depth, and bites continuously.
            Vector3 position = (controller.attacker.position - controller.transform.position).normalized * followThrough + controller.attacker.position;
            followTarget.position = new Vector3(position.x, depth, position.z);
            if (!controller.animator.Biting)
                controller.animator.Bite();
            
            if (Time.time > time)
            {
                controller.ChooseIdleState();
            }
        }

        public override void Exit(TurtleController controller)
        {
            
        }

        public override void OnTakeDamage(TurtleController controller)
        {
            // Any hit taken, and hurting the player below, ends the chase.
            controller.ChooseIdleState();
        }

        public override void OnPlayerDamage(TurtleController controller)
        {
            controller.ChooseIdleState();
        }
    }

    [Serializable]
    private class JumpState : TurtleState
    {
        [SerializeField] private float prepareDistance = 800f;
        [SerializeField] private float prepareDepth = -200f;
        [SerializeField] private float maxPrepareTime = 12f;
        [Space]
        [SerializeField] private float jumpDistance = 200f;
        [SerializeField] private float jumpHeight = 200f;
        [SerializeField] private float maxJumpTime = 12f;
        
        [SerializeField] private ParticleSystem splash;
        
        [SerializeField] private OneShotData jumpRoar;
        [SerializeField] private OneShotData landSplash;

        private bool attacking;
        private bool jumping;
        private float endTime;
        public override void Enter(TurtleController controller)
        {
            attacking = false;
            jumping = false;
            endTime = Time.time + maxPrepareTime;
        }

        /// <summary>
        /// Preparing holds the boss prepareDistance from the target at prepareDepth until it is
        /// within 50 units or maxPrepareTime passes. Attacking then runs at 5× animation speed.
        /// While the boss is underwater and not yet jumping, it rises under the target only when
        /// within jumpDistance horizontally. Leaving the water marks the jump and plays its sounds
        /// once, and going back underwater ends in Chase.
        /// </summary>
        public override void Tick(Transform followTarget, TurtleController controller)
        {
            if (attacking)
            {
                if (controller.animator.Underwater)
                {
                    if (jumping)
                    {
                        splash.Play();
                        controller.ChangeState(State.Chase);
                        OneShotAudio os = AudioPool.Instance.PopOneShot();
                        os.transform.parent = controller.transform;
                        os.PlayOneShot(landSplash, controller.shellBone.position);
                    }
                    else
                    {
                        Vector3 diff = controller.attacker.position - controller.transform.position;
                        diff.y = 0f;
                        if (diff.sqrMagnitude < jumpDistance * jumpDistance)
                            followTarget.position = new Vector3(
                                controller.attacker.position.x,
                                jumpHeight,
                                controller.attacker.position.z);
                        else
                            followTarget.position = new Vector3(
                                controller.attacker.position.x,
                                prepareDepth,
                                controller.attacker.position.z);
                    }
                }
                else
                {
                    if (!jumping)
                    {
                        jumping = true;
                        OneShotAudio os = AudioPool.Instance.PopOneShot();
                        os.transform.parent = controller.transform;
                        os.PlayOneShot(jumpRoar, controller.headBone.position);
                        OneShotAudio os2 = AudioPool.Instance.PopOneShot();
                        os2.transform.parent = controller.transform;
                        os2.PlayOneShot(landSplash, controller.shellBone.position);
                    }
                    followTarget.position = controller.attacker.position;
                    if (!controller.animator.Biting)
                    {
                        controller.animator.Bite();
                    }
                    // endTime was moved maxJumpTime ahead when the attack began, so this caps time
                    // spent airborne.
                    if (Time.time > endTime)
                    {
                        controller.ChangeState(State.Chase);
                    }
                }
            }
            else
            {
                Vector3 diff = controller.transform.position - controller.attacker.position;
                float mag = diff.magnitude;
                // diff / mag is the unit direction from the target to the boss. For example, a
                // boss 1000 units east gets a goal 800 units east of the target at height −200.
                followTarget.position = new Vector3(diff.x * prepareDistance / mag, prepareDepth, diff.z * prepareDistance / mag) + controller.attacker.position;
                
                if (mag < 50f || Time.time > endTime)
                {
                    controller.animator.SpeedMultiplier = 5f;
                    attacking = true;
                    endTime = Time.time + maxJumpTime;
                }
            }
        }

        public override void Exit(TurtleController controller)
        {
            // Restores the animation speed that the attack phase raised to 5.
            controller.animator.SpeedMultiplier = 1f;
        }

        public override void OnTakeDamage(TurtleController controller)
        {
            controller.ChooseIdleState();
        }

        public override void OnPlayerDamage(TurtleController controller)
        {
            controller.ChooseIdleState();
        }
    }

    /// <summary>
    /// Scores each child except block by |forward·right|, a bridge lying across the boss's heading,
    /// times forward·(direction to the bridge), a bridge ahead. Ties go to the later index because
    /// of &gt;=. Returns −1 only when no child is scored, for example with an empty group.
    /// </summary>
    private int GetBestBridge(int block)
    {
        float highestDot = float.MinValue;
        int bestBridge = -1;
        for (int i = 0; i < bridgeParent[bridgeIndex].childCount; i++)
        {
            if (i != block)
            {
                Transform next = bridgeParent[bridgeIndex].GetChild(i);
                float dot = Mathf.Abs(Vector3.Dot(transform.forward, next.right)) *
                            Vector3.Dot(transform.forward, (next.position - transform.position).normalized);
                if (dot >= highestDot)
                {
                    bestBridge = i;
                    highestDot = dot;
                }
            }
        }
        return bestBridge;
    }

    private void Recover()
    {
        StartCoroutine(SetWeakPoints(false));
    }

    /// <summary>
    /// Each call sets the flag and clears it eight seconds later. Calls that overlap run
    /// independently, so an earlier one clears the flag before a later one's eight seconds are
    /// over.
    /// </summary>
    private IEnumerator PlayerDamageMove()
    {
        damagedPlayer = true;
        yield return new WaitForSeconds(8f);
        damagedPlayer = false;
    }

    /// <summary>
    /// Passing true switches every ITurtleEnable off and opens the mouth collider. Over two seconds
    /// it then fades the body emission from black to emission and the eye from finalEyeColor to
    /// chargeEyeColor; false reverses each step.
    /// </summary>
    private IEnumerator SetWeakPoints(bool weak)
    {
        foreach (ITurtleEnable enable in enables)
            enable.Enabled = !weak;

        destroyedCannons = 0;
        mouthCollider.enabled = weak;
        Color from = weak ? Color.black : emission;
        Color to = weak ? emission : Color.black;
        Color eyeFrom = !weak ? chargeEyeColor : finalEyeColor;
        Color eyeTo = weak ? chargeEyeColor : finalEyeColor;
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / 2f;
            foreach (Material m in emissionMaterials)
                m.SetColor(emissionID, Color.Lerp(from, to, t));
            eyeMaterial.SetColor(emissionID, Color.Lerp(eyeFrom, eyeTo, t));
            yield return null;
        }
    }

    private void OnDisable()
    {
        // Exits and clears the state so Update stops ticking.
        if (currentState != null)
        {
            currentState.Exit(this);
            currentState = null;
        }
    }

    public void StartIntroduction()
    {
        // Until this runs, Update does nothing because no state exists.
        ChangeState(State.Circle);
    }
}
