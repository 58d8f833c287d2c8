/*
 * Runs a tentacled boss fight. When the attached SeaMonster reports the Angry state, the target's
 * Rigidbody is stored, every tentacle is initialised with its index, and the StateController
 * coroutine starts. That coroutine steps through an ordered list of attack states, holding each
 * for its stageTime and then resting. Update sways the head bones, swaps to the out-of-range state
 * when the target stays too far away, and ticks the current state with a multiplier that rises as
 * health falls. Damage events can stagger busy tentacles, start a one-time final stage with
 * volcanoes, or end the fight on death. Tentacles call back for pooled islands, volcanoes and
 * rocks, and mark themselves busy or free in a shared array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class OctopusController : MonoBehaviour, IIntroduction
{
    /// <summary>
    /// Seconds with no active state between one attack state's Exit and the next state's Enter in
    /// StateController.
    /// </summary>
    [SerializeField] private float stateRest = 5f;
    [SerializeField] private Tentacle[] tentacles;
    [SerializeField] private Transform environment;
    [Space]
    [SerializeField] private GameObject islandPrefab;
    [SerializeField] private GameObject volcanoPrefab;
    /// <summary>
    /// Horizontal offset along a tentacle root bone's up axis used to place a new island, before
    /// RaiseIsland takes over its height.
    /// </summary>
    [SerializeField] private float islandDistance = 600f;
    [SerializeField] private float volcanoDistance = 600f;
    [SerializeField] private float eruptVolcanoDistance = 600f;
    [SerializeField] private float islandTime = 2f;
    /// <summary>
    /// Y that raised islands and volcanoes start from and that MoveAndPush sinks them back to
    /// before pooling.
    /// </summary>
    [SerializeField] private float islandDepth = -200f;
    [SerializeField] private float islandHeight;
    [SerializeField] private AnimationCurve islandCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    [SerializeField] private GameObject rockPrefab;
    [SerializeField] private Transform rockParent;
    [SerializeField] private Transform[] headBones;
    [SerializeField] private float headAmplitude = 40f;
    [SerializeField] private float headFrequency = 0.5f;
    [Header("States")]
    [SerializeField] private float range = 300f;
    /// <summary>
    /// Seconds the target must stay outside range without a break before the OutOfRange state is
    /// forced.
    /// </summary>
    [SerializeField] private float rangeTimer = 4f;
    /// <summary>
    /// Played in order and wrapping around; stateIndex indexes whichever of these two lists is
    /// active, chosen by finalStage.
    /// </summary>
    [SerializeField] private State[] stateOrder;
    [SerializeField] private State[] finalStateOrder;
    [SerializeField] private RepeatState slap;
    [SerializeField] private RepeatState slice;
    [SerializeField] private RepeatState throwState;
    [SerializeField] private RepeatState underwater;
    [SerializeField] private RepeatState erupt;
    [SerializeField] private RepeatState heal;
    [SerializeField] private AllState flail;
    [SerializeField] private GrabState grab;
    [SerializeField] private GrabState grabRock;
    [SerializeField] private RepeatState outOfRange;
    /// <summary>
    /// Health fraction at or below which damage starts StageTransition, once only.
    /// </summary>
    [SerializeField][Range(0f, 1f)] private float finalThreshold = 0.4f;
    [SerializeField] private Material[] volcanoMaterials;
    [SerializeField] private PostProcessProfile finalStageColours;
    [SerializeField] private float finalAtmoThick = 1f;
    [SerializeField] private OneShotData transitionAudio;
    [SerializeField] private OneShotData deathAudio;
    [SerializeField] private Transform eruptionTransform;
    [SerializeField] private Material eruptionMaterial;
    [SerializeField] private Vector3 eruptionPosition;
    [SerializeField] private CurrentSong currentSong;

    [Space]
    [SerializeField] private Transform arena;
    [SerializeField] private Transform[] introIslands;

    private int colorID = Shader.PropertyToID("_Color");
    private bool finalStage = false;
    private bool inRange = true;

    private int stateIndex;
    /// <summary>
    /// One flag per tentacle, in the same order as tentacles and set through SetBusy/SetFree. The
    /// target-selection helpers skip busy entries.
    /// </summary>
    private bool[] busy;
    private SeaMonster monster;
    private Rigidbody target;
    private OctopusState currentState;
    private GameObjectPool rockPool;
    private GameObjectPool islandPool;
    private GameObjectPool volcanoPool;
    private Coroutine stateRoutine;
    private Color eruptionColor;

    /// <summary>
    /// t counts seconds the target has been out of range and is reset to zero as soon as it
    /// returns; sqrRange caches range squared.
    /// </summary>
    private float t, sqrRange;
    private bool transitioning;

    private Vector3[] headInitRot;

    private bool isEnabled;
    /// <summary>
    /// Raised by the music beat callback; StageTransition clears it and then waits for it.
    /// </summary>
    private bool beat;
    /// <summary>
    /// Resting arena position that the introduction raises the arena back to.
    /// </summary>
    private Vector3 arenaPos;

    private void Start()
    {
        // The eruption colour is saved and then replaced with clear, so the eruption stays
        // invisible until death puts the saved colour back.
        eruptionColor = eruptionMaterial.GetColor(colorID);
        eruptionMaterial.SetColor(colorID, Color.clear);
        foreach(Material m in volcanoMaterials)
        {
            m.SetFloat("_Lerp", 0f);
        }

        // Each head bone's starting rotation is stored so the noise in Update is an offset from it
        // rather than a growing sum.
        headInitRot = new Vector3[headBones.Length];
        for(int i = 0; i < headBones.Length; i++)
        {
            headInitRot[i] = headBones[i].localEulerAngles;
        }
        sqrRange = range * range;
        // Pools take prefab, parent and two counts; rocks get their own parent while islands and
        // volcanoes share the environment transform.
        rockPool = new GameObjectPool(rockPrefab, rockParent, 10, 16);
        islandPool = new GameObjectPool(islandPrefab, environment, 4, 8);
        volcanoPool = new GameObjectPool(volcanoPrefab, environment, 4, 8);
        busy = new bool[tentacles.Length];
        monster = GetComponent<SeaMonster>();
        monster.OnChangeState += OnChangeState;
        monster.OnTakeDamage += OnDamage;
        arenaPos = arena.localPosition;
        // The arena starts 40 units below its stored position; Introduction lifts it back over
        // four seconds.
        arena.transform.localPosition += Vector3.down * 40f;

        foreach (Material m in volcanoMaterials)
        {
            m.SetFloat("_Lerp", 0f);
        }
    }

    private void Update()
    {
        // isEnabled is only set by StartIntroduction, so nothing below runs before the
        // introduction, including range checks and state ticking.
        if (!isEnabled)
            return;
        for (int i = 0; i < headBones.Length; i++)
        {
            // Each bone and each axis reads a different Perlin row that scrolls with time. Noise
            // minus 0.5 is roughly −0.5 to 0.5, so with amplitude 40 each axis sways about ±20
            // degrees around the rest rotation.
            headBones[i].localEulerAngles = headInitRot[i] + new Vector3((Mathf.PerlinNoise(i * 2.23f, Time.time * headFrequency) - 0.5f) * headAmplitude, (Mathf.PerlinNoise(i * 3.23f + 12.5f, Time.time * headFrequency) - 0.5f) * headAmplitude,
                (Mathf.PerlinNoise(i * 4.23f + 5.3f, Time.time * headFrequency) - 0.5f) * headAmplitude);
        }

        if(target != null)
        {
            Vector3 toTarget = target.position - transform.position;
            if (toTarget.x * toTarget.x + toTarget.z * toTarget.z > sqrRange)
            {
                t += Time.deltaTime;
                // The inRange check makes the switch happen once per absence; t keeps growing
                // while the target stays away. With rangeTimer 4, the change comes after four
                // unbroken seconds outside.
                if (inRange && t >= rangeTimer)
                {
                    inRange = false;
                    ChangeState(State.OutOfRange);
                }
            }
            else
            {
                if (inRange == false)
                {
                    inRange = true;
                    // Resumes from stateIndex, which StateController already moved past the state
                    // that was running, so the next state in the list is entered.
                    ChangeState(finalStage ? finalStateOrder[stateIndex] : stateOrder[stateIndex]);
                }

                t = 0f;
            }
        }

        if (currentState != null)
        {
            // With 0.35 / health clamped to 1–2, the multiplier is 1 at 35% health or more, 1.4 at
            // 25%, and 2 at 17.5% or below, so states fire faster as the monster weakens.
            currentState.Tick(tentacles, busy, target, Mathf.Clamp(0.35f / monster.HealthFraction, 1f, 2f));
        }
    }

    private void OnEnable()
    {
        // Beat subscription follows the component's enabled state so StageTransition's wait only
        // hears beats while active.
        currentSong.OnBeat += OnBeat;
    }

    private void OnDisable()
    {
        currentSong.OnBeat -= OnBeat;
    }

    public void Heal(float amount)
    {
        monster.Heal(amount);
    }

    /// <summary>
    /// Only Angry does anything. The transform passed with it supplies the target, and each
    /// tentacle gets its array index, which is the index later used with SetBusy/SetFree.
    /// </summary>
    private void OnChangeState(SeaMonster.MonsterState state, Transform t)
    {
        switch (state)
        {
            case SeaMonster.MonsterState.Idle:
                break;
            case SeaMonster.MonsterState.Angry:
                Rigidbody rb = t.GetComponent<Rigidbody>();
                target = rb;
                for(int i = 0; i < tentacles.Length; i++)
                {
                    tentacles[i].Initialise(this, rb, i);
                }
                stateRoutine = StartCoroutine(StateController());
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Each pass enters the next state, waits its stageTime, waits for the target to be back in
    /// range, exits, then rests for stateRest. stateIndex restarts at 0 each time this coroutine
    /// starts, so after the final transition the final list begins at its first entry.
    /// </summary>
    private IEnumerator StateController()
    {
        stateIndex = 0;
        while (isActiveAndEnabled)
        {
            if(!inRange)
            {
                yield return null;
                continue;
            }

            ChangeState(finalStage ? finalStateOrder[stateIndex] : stateOrder[stateIndex]);
            // The modulus uses the active list's length. For example, with three entries the index
            // goes 0, 1, 2, 0.
            stateIndex = (stateIndex + 1) % (finalStage ? finalStateOrder.Length : stateOrder.Length);
            yield return new WaitForSeconds(currentState.stageTime);
            // While out of range, Update has replaced the state with OutOfRange; this holds until
            // Update has swapped back, so the Exit below hits the resumed state.
            while(!inRange)
            {
                yield return null;
            }

            currentState.Exit(tentacles);
            currentState = null;
            yield return new WaitForSeconds(stateRest);
        }
    }

    /// <summary>
    /// Exits the previous state before entering the new one, so no two states drive tentacles at
    /// once. Each enum value maps to one serialized instance that is reused, and Enter is where
    /// per-use counters are reset.
    /// </summary>
    private void ChangeState(State newState)
    {
        if(currentState != null)
        {
            currentState.Exit(tentacles);
        }

        switch (newState)
        {
            case State.Slap:
                currentState = slap;
                break;
            case State.Slice:
                currentState = slice;
                break;
            case State.Throw:
                currentState = throwState;
                break;
            case State.Underwater:
                currentState = underwater;
                break;
            case State.Grab:
                currentState = grab;
                break;
            case State.OutOfRange:
                currentState = outOfRange;
                break;
            case State.Erupt:
                currentState = erupt;
                break;
            case State.GrabRock:
                currentState = grabRock;
                break;
            case State.Flail:
                currentState = flail;
                break;
            case State.Heal:
                currentState = heal;
                break;
            default:
                break;
        }

        currentState.Enter(tentacles, busy, target);
    }

    private void OnDamage(bool crit, DamageData data)
    {
        if(crit)
        {
            // A critical hit on a tentacle's collider interrupts that tentacle with the Damage
            // state, but only while it is marked busy.
            if(data.HitCollider.TryGetComponent(out TentacleCollider col))
            {
                if(busy[col.Connected.Index])
                {
                    col.Connected.ChangeState(Tentacle.StateType.Damage);
                }
            }
        }

        // At zero health the attack cycle stops, volcano materials blend back to 0 while the
        // eruption moves into place, the eruption colour reappears and the tentacles go limp
        // without collisions. Clearing target stops the range checks in Update.
        if (monster.HealthFraction <= 0f)
        {
            StopCoroutine(stateRoutine);
            StartCoroutine(LerpVolc(0f, true));
            OneShotAudio os = AudioPool.Instance.PopOneShot();
            os.transform.parent = transform;
            os.PlayOneShot(deathAudio, transform.position);

            eruptionMaterial.SetColor(colorID, eruptionColor);
            if (currentState != null)
            {
                currentState.Exit(tentacles);
                currentState = null;
            }
            foreach (Tentacle t in tentacles)
            {
                t.ChangeState(Tentacle.StateType.Transition);
                t.DisableCollisions();
            }
            this.target = null;
            return;

        }
        // finalStage is set at the top of StageTransition, so later hits below the threshold do
        // not start it again.
        if (!finalStage && monster.HealthFraction <= finalThreshold)
        {
            StartCoroutine(StageTransition());
        }

    }

    private IEnumerator StageTransition()
    {
        // Set first so OnDamage cannot launch a second transition while this one waits.
        finalStage = true;
        MusicManager.Instance.NextSegment();
        transitioning = true;

        if (currentState != null)
        {
            currentState.Exit(tentacles);
            currentState = null;
        }
        StopCoroutine(stateRoutine);

        // Three volcanoes are taken from the pool for the stage change, independent of those
        // tentacles request through GetVolcano.
        Volcano[] volcanoes = new Volcano[3];
        volcanoes[0] = volcanoPool.Pop().GetComponent<Volcano>();
        volcanoes[1] = volcanoPool.Pop().GetComponent<Volcano>();
        volcanoes[2] = volcanoPool.Pop().GetComponent<Volcano>();

        // cross is horizontal and perpendicular to the direction toward the target, giving a
        // sideways axis for the row of volcanoes.
        Vector3 toTarget = (target.position - transform.position).normalized;
        Vector3 cross = Vector3.Cross(toTarget, Vector3.up);

        // With eruptVolcanoDistance 600, the middle volcano sits 600 units from the octopus on the
        // side away from the target, shifted sideways by a random amount up to ±300. The other two
        // sit 600 units to either side of it.
        volcanoes[0].transform.position = transform.position - toTarget * eruptVolcanoDistance + cross * Random.Range(-eruptVolcanoDistance, eruptVolcanoDistance) / 2f;
        volcanoes[1].transform.position = volcanoes[0].transform.position + cross * eruptVolcanoDistance;
        volcanoes[2].transform.position = volcanoes[0].transform.position - cross * eruptVolcanoDistance;

        for(int i =0; i < volcanoes.Length; i ++)
        {
            StartCoroutine(RaiseIsland(volcanoes[i].transform));

        }
        foreach (Tentacle t in tentacles)
        {
            t.ChangeState(Tentacle.StateType.Transition);
        }
        DynamicColourGrading.Instance.SetColours(finalStageColours);
        DynamicColourGrading.Instance.FadeColours();
        WeatherManager.Instance.SetAtmosphericThickness(finalAtmoThick);
        // Six seconds for colour grading and the risen volcanoes, then the transition sound
        // parented to the octopus.
        yield return new WaitForSeconds(6f);
        {
            OneShotAudio os = AudioPool.Instance.PopOneShot();
            os.transform.parent = transform;
            os.PlayOneShot(transitionAudio, transform.position);
        }

        // Cleared first so only a beat that arrives after this point releases the eruption.
        beat = false;
        while (!beat)
            yield return null;

        for(int i = 0; i < volcanoes.Length; i ++)
        {
            volcanoes[i].EruptRocks(0);
            // Each volcano erupts on the beat, then sinks and returns to the pool after 5 seconds.
            StartCoroutine(MoveAndPush(volcanoes[i].transform, volcanoPool, 5f));
        }
        TimeManager.DipTime(0.5f);

        // A death during the waits has stopped the fight, so the attack cycle stays stopped.
        if (monster.HealthFraction <= 0f)
            yield break;
        // Restarting the coroutine resets stateIndex to 0, and finalStage now makes it read
        // finalStateOrder.
        stateRoutine = StartCoroutine(StateController());
        transitioning = false;
        StartCoroutine(LerpVolc(1f, false));
    }

    private void OnBeat(int bar)
    {
        beat = true;
    }

    public Transform GetIsland(Transform rootBone)
    {
        Transform islandTransform = islandPool.Pop().transform;
        // X and Z come from the root bone's offset; the Y set here is replaced on RaiseIsland's
        // first frame.
        islandTransform.position = (rootBone.position + rootBone.up* islandDistance) + Vector3.up * islandDepth;
        StartCoroutine(RaiseIsland(islandTransform));
        return islandTransform;
    }

    /// <summary>
    /// Raises the object from islandDepth to islandHeight over islandTime seconds, shaped by
    /// islandCurve, and leaves X and Z alone.
    /// </summary>
    private IEnumerator RaiseIsland(Transform islandTransform)
    {
        float t = 0f;
        while(t < 1f)
        {
            t += Time.deltaTime / islandTime;
            // Shake factor 1 − 8(2t − 1)² is 1 at t = 0.5, 0 near t ≈ 0.32 and 0.68, and −7 at
            // both ends, scaled by the frame time.
            CameraShake.Instance.AddShake((1f - 8f * ((2f * t - 1f) * (2f * t - 1f))) * Time.deltaTime);
            islandTransform.position = new Vector3(islandTransform.position.x, Mathf.Lerp(islandDepth, islandHeight, islandCurve.Evaluate(t)), islandTransform.position.z);
            yield return null;
        }
    }

    public void PushIsland(GameObject go) => StartCoroutine(MoveAndPush(go.transform, islandPool, 0.0f));

    /// <summary>
    /// After the delay, the object sinks linearly from its current height to islandDepth over one
    /// second, then goes back to the given pool. Mathf.Lerp clamps, so an overshoot of t past 1
    /// still stops at islandDepth.
    /// </summary>
    private IEnumerator MoveAndPush(Transform islandT, GameObjectPool pool, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);
        float t = 0f;
        float initY = islandT.position.y;
        while (t < 1f)
        {
            t += Time.deltaTime;
            islandT.position = new Vector3(islandT.position.x, Mathf.Lerp(initY, islandDepth, t), islandT.position.z);
            yield return null;
        }
        pool.Push(islandT.gameObject);
    }

    public Volcano GetVolcano(Transform rootBone)
    {
        Volcano volcano = volcanoPool.Pop().GetComponent<Volcano>();
        // Placed like an island, then handed this controller and the current target before it
        // rises.
        volcano.transform.position = rootBone.position + rootBone.up * volcanoDistance + Vector3.up * islandDepth;
        volcano.Initialise(this, target);
        StartCoroutine(RaiseIsland(volcano.transform));
        return volcano;
    }

    /// <summary>
    /// Sinking starts 4 seconds after the call, so the volcano stays visible a while after a
    /// tentacle releases it.
    /// </summary>
    public void PushVolcano(GameObject go) => StartCoroutine(MoveAndPush(go.transform, volcanoPool, 4f));

    public Transform GetRock()
    {
        Transform rockTransform = rockPool.Pop().transform;
        // Detached from the pool parent so a thrown rock moves in world space.
        rockTransform.parent = null;
        return rockTransform;
    }

    /// <summary>
    /// index is the value each tentacle received in Initialise.
    /// </summary>
    public void SetBusy(int index) => busy[index] = true;

    public void SetFree(int index) => busy[index] = false;

    /// <summary>
    /// Blends every volcano material's _Lerp from the first material's current value to lerp over
    /// about one second. With erupt set, it also moves the eruption object into place, waits 5
    /// seconds, fades its alpha out over about a second, and destroys it.
    /// </summary>
    private IEnumerator LerpVolc(float lerp, bool erupt)
    {
        float t = 0f;
        int id = Shader.PropertyToID("_Lerp");
        float initLerp = volcanoMaterials[0].GetFloat(id);
        Vector3 initErupt = eruptionTransform.localPosition;
        while (t <= 1f)
        {
            t += Time.deltaTime;
            foreach(Material m in volcanoMaterials)
            {
                m.SetFloat(id, Mathf.Lerp(initLerp, lerp, t));
            }
            if (erupt)
            {
                eruptionTransform.localPosition = Vector3.Lerp(initErupt, eruptionPosition, t);
            }
            yield return null;
        }
        if (erupt)
        {
            t = 0f;
            yield return new WaitForSeconds(5f);
            Color targetColor = eruptionColor;
            targetColor.a = 0f;
            
            while (t <= 1f)
            {
                t += Time.deltaTime;
                eruptionMaterial.SetColor(colorID, Color.Lerp(eruptionColor, targetColor, t));
                yield return null;
            }
            Destroy(eruptionTransform.gameObject);
        }
    }

    public bool IsEnabled => isEnabled;

    /// <summary>
    /// Enables Update's head motion, range checks and state ticking as the introduction starts.
    /// </summary>
    public void StartIntroduction()
    {
        isEnabled = true;
        StartCoroutine(Introduction());
    }

    private IEnumerator Introduction()
    {
        float t = 0f;
        float[] offsets = new float[introIslands.Length];
        for(int i = 0; i < offsets.Length; i ++)
        {
            offsets[i] = Random.value;
        }

        Vector3[] initPos = new Vector3[introIslands.Length];
        for (int i = 0; i < offsets.Length; i ++)
        {
            initPos[i] = introIslands[i].localPosition;
        }
        Vector3 initArenaPos = arena.localPosition;

        while(t <= 1f)
        {
            // Runs for four seconds, with t going from 0 to 1.
            t += Time.deltaTime / 4f;

            for(int i = 0; i < introIslands.Length; i++)
            {
                // Lerp(−offset, 1, t) starts negative and Vector3.Lerp clamps it to 0, so each
                // island waits a random head start before sinking 150 units. For example, offset
                // 0.5 gives −0.5 + 1.5t, which stays still until t = 1/3 and reaches the bottom at
                // t = 1.
                introIslands[i].localPosition = Vector3.Lerp(initPos[i], (initPos[i] + Vector3.down * 150f), Mathf.Lerp(-offsets[i], 1f, t));
            }
            arena.localPosition = Vector3.Lerp(initArenaPos, arenaPos, t);
            CameraShake.Instance.AddShake(Time.deltaTime * 4f);
            yield return null;
        }

        foreach(Transform t1 in introIslands)
        {
            Destroy(t1.gameObject);
        }
    }

    /// <summary>
    /// Stops everything gated on isEnabled in Update; coroutines already running continue.
    /// </summary>
    public void Disable()
    {
        isEnabled = false;
    }

    /// <summary>
    /// Puts the eruption colour and volcano blend on the referenced materials back to their
    /// starting values when the object goes away.
    /// </summary>
    private void OnDestroy()
    {
        eruptionMaterial.SetColor(colorID, eruptionColor);
        foreach (Material m in volcanoMaterials)
        {
            m.SetFloat("_Lerp", 0f);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.2f, 0.2f, 0.8f, 0.1f);
        Gizmos.DrawSphere(transform.position, range);
    }

    /// <summary>
    /// Base for attack states. ChangeState calls Enter once, Update calls Tick every frame while
    /// the state is current, and Exit runs when it is replaced or finished. stageTime is how long
    /// StateController holds it.
    /// </summary>
    [System.Serializable]
    private abstract class OctopusState
    {
        public float stageTime = 15.0f;
        public abstract void Enter(Tentacle[] tentacles, bool[] busy, Rigidbody target);
        public abstract void Tick(Tentacle[] tentacles, bool[] busy, Rigidbody target, float attackMult);
        public abstract void Exit(Tentacle[] tentacles);

        /// <summary>
        /// Scores each free tentacle by the dot product of its root bone's up axis with the
        /// direction to the target, where 1 means pointing straight at it. It returns the second
        /// best, the only one if just one is free, or null. For example, free scores 0.9, 0.5 and
        /// 0.7 return the 0.7 tentacle.
        /// </summary>
        protected Tentacle GetSecondClosestTentacle(Tentacle[] tentacles, bool[] busy, Rigidbody target)
        {
            float maxDot = float.MinValue;
            int maxIndex = -1;
            float secondDot = float.MinValue;
            int secondIndex = -1;
            for(int i =0; i < tentacles.Length; i ++)
            {
                float dot = Vector3.Dot((target.position - tentacles[i].RootBone.position).normalized,
                    tentacles[i].RootBone.up);
                if(busy[i] == false)
                {
                    if (dot > maxDot)
                    {
                        secondIndex = maxIndex;
                        secondDot = maxDot;
                        maxIndex = i;
                        maxDot = dot;
                    } else if(dot > secondDot)
                    {
                        secondIndex = i;
                        secondDot = dot;
                    }
                }
            }

            if(maxIndex != -1)
                return tentacles[secondIndex == -1 ? maxIndex : secondIndex];
            return null;
        }
        /// <summary>
        /// Same score as above, but returns the highest-scoring free tentacle, or null when every
        /// tentacle is busy.
        /// </summary>
        protected Tentacle GetClosestTentacle(Tentacle[] tentacles, bool[] busy, Rigidbody target)
        {
            float maxDot = float.MinValue;
            int maxIndex = -1;
            for (int i = 0; i < tentacles.Length; i++)
            {
                float dot = Vector3.Dot((target.position - tentacles[i].RootBone.position).normalized,
                    tentacles[i].RootBone.up);
                if (busy[i] == false)
                {
                    if (dot > maxDot)
                    {
                        maxIndex = i;
                        maxDot = dot;
                    }
                }
            }

            if (maxIndex != -1)
                return tentacles[maxIndex];
            return null;
        }
    }

    /// <summary>
    /// Every repeatTime / attackMult seconds, sends the next tentacle state in its sequence to the
    /// second-closest free tentacle. For example, repeatTime 4 with multiplier 2 fires every 2
    /// seconds.
    /// </summary>
    [System.Serializable]
    private class RepeatState : OctopusState
    {
        [SerializeField] private float repeatTime = 4f;
        [SerializeField] private Tentacle.StateType[] tentacleState;
        private float t;
        private int currentIndex;

        public override void Enter(Tentacle[] tentacles, bool[] busy, Rigidbody target)
        {
            currentIndex = 0;
            // Starting at 1 makes the first action fire on the first Tick.
            t = 1f;
        }

        public override void Tick(Tentacle[] tentacles, bool[] busy, Rigidbody target, float attackMult)
        {
            t += attackMult * Time.deltaTime / repeatTime;

            if(t >= 1f)
            {
                // The timer resets even when no tentacle is free, so a missed turn waits a full
                // period and the sequence index does not advance.
                t = 0f;
                Tentacle secondClosest = GetSecondClosestTentacle(tentacles, busy, target);
                if(secondClosest != null)
                {
                    secondClosest.ChangeState(tentacleState[currentIndex]);
                    currentIndex = (currentIndex + 1) % tentacleState.Length;
                }
            }

        }

        /// <summary>
        /// Nothing is stopped here; tentacles finish whatever action they were given.
        /// </summary>
        public override void Exit(Tentacle[] tentacles)
        {
        }
    }

    /// <summary>
    /// Puts every tentacle, busy or not, into one state on Enter and returns all of them to Idle on
    /// Exit.
    /// </summary>
    [System.Serializable]
    private class AllState : OctopusState
    {
        [SerializeField] private Tentacle.StateType tentacleState = Tentacle.StateType.Slap;

        public override void Enter(Tentacle[] tentacles, bool[] busy, Rigidbody target)
        {
            foreach(Tentacle t in tentacles)
            {
                t.ChangeState(tentacleState);
            }
        }

        public override void Exit(Tentacle[] tentacles)
        {
            foreach (Tentacle t in tentacles)
            {
                t.ChangeState(Tentacle.StateType.Idle);
            }
        }

        public override void Tick(Tentacle[] tentacles, bool[] busy, Rigidbody target, float attackMult)
        {
        }
    }

    /// <summary>
    /// One tentacle nearest the target is set to Grab on Enter. Other free tentacles then attack
    /// with attackType each attackTime / attackMult seconds.
    /// </summary>
    [System.Serializable]
    private class GrabState : OctopusState
    {
        [SerializeField] private Tentacle.StateType attackType;
        [SerializeField] private float attackTime = 4f;
        private float t;
        private Tentacle grab;

        public override void Enter(Tentacle[] tentacles, bool[] busy, Rigidbody target)
        {           
            grab = GetClosestTentacle(tentacles, busy, target);
            grab.ChangeState(Tentacle.StateType.Grab);
        }


        public override void Tick(Tentacle[] tentacles, bool[] busy, Rigidbody target, float attackMult)
        {
            // t is not reset in Enter, so it carries over between uses. If no tentacle is free, t
            // stays at or above 1 and the check repeats each frame.
            t += attackMult * Time.deltaTime / attackTime;
            if (t >= 1f)
            {
                Tentacle closest = GetClosestTentacle(tentacles, busy, target);
                if(closest != null)
                {
                    closest.ChangeState(attackType);
                    t = 0f;
                }

            }
        }

        /// <summary>
        /// Only the grabbing tentacle is set back to Idle; the attackers are left as they are.
        /// </summary>
        public override void Exit(Tentacle[] tentacles)
        {
            grab.ChangeState(Tentacle.StateType.Idle);
        }
    }

    private enum State
    {
        Slap, Slice, Throw, Underwater, Grab, OutOfRange, Erupt, GrabRock, Flail, Heal
    }
}
