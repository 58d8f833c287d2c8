/*
 * Runs a boss monster's health, hit classification, battle state and death. TakeDamage sorts each
 * hit by its damage-type flags, scales it on weak spots, records harpoon marks and can switch the
 * monster to Angry; Update then feeds those marks to marked materials and drops back to Idle when
 * the target is gone. While Idle a coroutine plays idle noises, ending with a battle cry once the
 * state changes. Start overrides weather, fog and colour grading, and Die reverts them before
 * DieRoutine dissolves the body, invokes the callback from Initialise and destroys the object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

public class SeaMonster : MonoBehaviour, IDamageable, IIntroduction
{
    /// <summary>
    /// Renderers that share one dissolve material, so a single material write drives them all.
    /// </summary>
    [System.Serializable]
    private struct DissolveGroup
    {
        public MeshRenderer[] meshRenderers;
        public SkinnedMeshRenderer[] skinnedMeshRenderers;
        public Material dissolveMaterial;

        private static readonly int dissolveAmountID = Shader.PropertyToID("_DissolveAmount");
        private static readonly int dissolvePositionID = Shader.PropertyToID("_DissolvePosition");

        public DissolveGroup(MeshRenderer[] meshRenderers, SkinnedMeshRenderer[] skinnedMeshRenderers, Material dissolveMaterial)
        {
            this.meshRenderers = meshRenderers;
            this.skinnedMeshRenderers = skinnedMeshRenderers;
            this.dissolveMaterial = dissolveMaterial;
        }

        /// <summary>
        /// Swaps every renderer in the group onto the dissolve material, so the values Dissolve
        /// writes reach them.
        /// </summary>
        public void StartDissolve()
        {
            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                meshRenderer.sharedMaterial = dissolveMaterial;
            }
            foreach (var skinnedMeshRenderer in skinnedMeshRenderers)
            {
                skinnedMeshRenderer.sharedMaterial = dissolveMaterial;
            }
        }

        /// <summary>
        /// t is the dissolve progress DieRoutine passes, 0 to 1, and pos the hit point in world
        /// space.
        /// </summary>
        public void Dissolve(Vector3 pos, float t)
        {
            dissolveMaterial.SetFloat(dissolveAmountID, t);
            dissolveMaterial.SetVector(dissolvePositionID, pos);
        }
    }

    public enum MonsterState { Idle, Angry }

    /// <summary>
    /// Raised by ChangeState, TakeDamage (with the crit flag) and Heal respectively.
    /// </summary>
    public System.Action<MonsterState, Transform> OnChangeState;
    public System.Action<bool, DamageData> OnTakeDamage;
    public System.Action OnHeal;

    /// <summary>
    /// Detached to the monster's parent in Start, so it survives when the monster's object is
    /// destroyed.
    /// </summary>
    public Transform environment;

    [SerializeField] private string monsterName = "Monster";
    [SerializeField] private float minIdleFrequency = 1f;
    [SerializeField] private float maxIdleFrequency = 3f;
    /// <summary>
    /// Multiplies damage on critical hits; a 5-damage crit does 50 at the default 10.
    /// </summary>
    [SerializeField] private float weakSpotMultiplier = 10f;
    [SerializeField] private Material[] markedMaterials;
    private static readonly int harpoonPositionsID = Shader.PropertyToID("_HarpoonPositions");

    [Space]
    [SerializeField, Header("Audio")]
    private DynamicSong song;
    [Space]
    [SerializeField] private OneShotData idleNoises;
    [SerializeField] private OneShotData startBattleNoise;
    [SerializeField] private OneShotData minorHurtNoises;
    [SerializeField] private OneShotData hurtNoises;

    [Space]
    [SerializeField] private GameObject bloodParticlePrefab;
    [Space]
    [SerializeField] private float maxHealth;
    [Range(0, 24)] public int initialPeriod;
    [Range(0, 24)] public int hourPeriod;
    [Space]
    [SerializeField] private DissolveGroup[] dissolveGroups;
    [Space]
    [SerializeField] private float collisionThreshold = 40;
    [SerializeField] private float collisionDamage = 20f;
    [Space]
    [SerializeField] private OneShotData stabAudio;
    [SerializeField] private OneShotData stabCritAudio;
    [SerializeField] private PostProcessProfile enterColours;

    [Space]
    [SerializeField] private int weatherIndex = 3;
    [SerializeField] private float storminess = 1f;
    [SerializeField] private float atmosphericThickenss = 1f;

    [SerializeField] private float noCollisionTime = 1f;
    /// <summary>
    /// When set, the monster's contacting collider is switched off for noCollisionTime after it
    /// damages something.
    /// </summary>
    [SerializeField] private bool noCollision;
    [SerializeField] private float fogDensity = 0.001f;

    [Space]
    [SerializeField] private Transform[] eyes;
    [Space]
    [SerializeField] private FocussedMonster focussed;

    [SerializeField] private float introDistance = 100;
    public float IntroDistance => introDistance;
    /// <summary>
    /// A hit deals health damage only if its type contains every flag set here.
    /// </summary>
    public DamageType damageTypes = DamageType.Harpoon;
    /// <summary>
    /// Hit types that fall wholly within these flags count as critical.
    /// </summary>
    public DamageType weakDamageTypes;
    [Space]
    [SerializeField] private GameObject leakyBlood;
    [SerializeField] private int leakyBloodAmount = 5;
    /// <summary>
    /// Ring of leaky-blood emitters reused oldest-first on harpoon crits.
    /// </summary>
    private ParticleSystem[] bloodQueue;
    private int bloodQueueIndex;

    [Space]
    [SerializeField] private bool startOnCrit;

    [Space]
    [SerializeField] private BoolSO unlock;
    private bool dead;

    public string MonsterName => monsterName;

    private float damageMultiplier = 1;

    private float health;
    public float HealthFraction => health / maxHealth;
    private GameObjectPool bloodParticlePool;
    private Rigidbody rb;

    private MonsterState state;
    public MonsterState State => state;
    private Transform attacking;
    public Transform Attacking => attacking;

    /// <summary>
    /// Ring buffers of up to 10 harpoon marks: the collider hit and the point in its local space,
    /// so each mark moves with that part.
    /// </summary>
    private Transform[] hitColliders = new Transform[10];
    private Vector3[] hitPositions = new Vector3[10];
    private Vector4[] harpoonPositions = new Vector4[10];
    /// <summary>
    /// Advanced before each write, so the first mark lands in slot 1 and slot 0 fills on the tenth.
    /// </summary>
    private int hitIndex;

    public float DamageMultiplier { set => damageMultiplier = value; }

    private void Start()
    {
        bloodParticlePool = new GameObjectPool(bloodParticlePrefab, transform, 2, 5);

        rb = GetComponent<Rigidbody>();
        bloodQueue = new ParticleSystem[leakyBloodAmount];
        for (int a = 0; a < leakyBloodAmount; a++)
        {
            // Instantiated as children keeping world position, and parked inactive until a crit
            // uses them.
            var go = Instantiate(leakyBlood, transform, true);
            go.SetActive(false);
            bloodQueue[a] = go.GetComponent<ParticleSystem>();
        }

        PauseManager.OnPause += OnPause;
        PauseManager.OnResume += OnResume;

        if (environment != null)
        {
            environment.parent = transform.parent;
        }

        foreach (var mat in markedMaterials)
        {
            // Uploads the all-zero array, every w being 0, so no slot is flagged before the first
            // hit.
            mat.SetVectorArray(harpoonPositionsID, harpoonPositions);
        }

        SetWeather();
        StartCoroutine(IdleNoises());
    }

    private void OnEnable()
    {
        // Health refills whenever the object is enabled; on the first enable this runs before
        // Start.
        health = maxHealth;
    }

    private void Update()
    {
        if(state == MonsterState.Angry)
        {
            for (int a = 0; a < 10; a++)
            {
                // Converts each stored local hit point back to world space; empty slots become
                // zero.
                harpoonPositions[a] = hitColliders[a] != null ? hitColliders[a].TransformPoint(hitPositions[a]) : Vector3.zero;
                // w is 1 for a filled slot and 0 for an empty one.
                harpoonPositions[a].w = hitColliders[a] != null ? 1 : 0;
                foreach (var mat in markedMaterials)
                {
                    mat.SetVectorArray(harpoonPositionsID, harpoonPositions);
                }
            }

            // A destroyed or cleared attacker compares equal to null and sends the monster back to
            // Idle.
            if(attacking == null)
            {
                ChangeState(MonsterState.Idle, null);
            }

            foreach (var t in eyes)
            {
                t.LookAt(attacking);
            }
        }
    }

    public void Initialise(System.Action onMonsterDeath)
    {
        onDeath   = onMonsterDeath;
    }

    private IEnumerator IdleNoises()
    {
        // Loops only while Idle; once the state changes it falls through to the battle cry and
        // ends.
        while (state == MonsterState.Idle)
        {
            yield return new WaitForSeconds(Random.Range(minIdleFrequency, maxIdleFrequency));

            var audio = AudioPool.Instance.PopOneShot();
            audio.transform.parent = transform;
            audio.PlayOneShot(idleNoises, transform.position);
        }

        var battleAudio = AudioPool.Instance.PopOneShot();
        battleAudio.transform.parent = transform;
        battleAudio.PlayOneShot(startBattleNoise, transform.position);
    }

    public void Heal(float amount)
    {
        if (!dead)
        {
            health += amount;
            health = Mathf.Clamp(health, 0f, maxHealth);
            OnHeal?.Invoke();
        }
    }

    public void TakeDamage(DamageData data)
    {
        // Any hit on a monster not yet introduced starts its introduction first.
        if(!IsEnabled)
        {
            StartIntroduction();
        }

        // Worked case: damageTypes Harpoon with a Harpoon hit gives weak true; a hit lacking any
        // flag of damageTypes gives weak false and zero damage.
        bool weak = (data.DamageType | damageTypes) == data.DamageType;
        float damage = data.Damage * (weak ? 1 : 0);
        bool crit = false;

        // Shake scales with raw damage, even when the hit deals none to health.
        CameraShake.Instance.AddShake(data.Damage / 25f);
        OneShotAudio audio = AudioPool.Instance.PopOneShot();
        // Local function sharing damage and audio with the enclosing method; it multiplies damage,
        // so it must run before health is reduced.
        void Crit()
        {
            damage *= weakSpotMultiplier;
            if (data.DamageType == DamageType.Harpoon)
            {
                var pPart = bloodParticlePool.Pop().transform;
                // Parented to the struck collider so the spray follows that part.
                pPart.parent = data.HitCollider.transform;
                pPart.transform.position = data.HitPosition;
                pPart.transform.up = data.Force;
                pPart.GetComponent<PooledParticleSystem>().Play();

                // Post-increment then wrap: with 5 emitters, index 4 is used, becomes 5, then
                // wraps to 0, so the oldest emitter is moved.
                var part = bloodQueue[bloodQueueIndex++];
                part.gameObject.SetActive(true);
                part.transform.parent = data.HitCollider.transform;
                part.transform.position = data.HitPosition;
                part.transform.forward = -data.Force;
                part.Play();
                bloodQueueIndex %= leakyBloodAmount;
            }
            audio.PlayOneShot(hurtNoises, transform.position);
            CameraShake.Instance.AddShake(6f * data.Damage);
            MusicManager.Instance.DipMusic(1);
            TimeManager.DipTime(0.5f);
        }

        audio.transform.parent = transform;
        if (weak && data.HitCollider != null)
        {
            // Weak hits with a collider record a mark, overwriting the oldest after 10.
            hitIndex = (hitIndex + 1) % 10;
            hitColliders[hitIndex] = data.HitCollider.transform;
            hitPositions[hitIndex] = data.HitCollider.transform.InverseTransformPoint(data.HitPosition);
        }


        if (data.DamageType == DamageType.Harpoon)
        {
            var critAudio = AudioPool.Instance.PopOneShot();
            // In this branch a hit on a WeakSpotCollider is a crit, and records a mark even when
            // the hit type isn't weak, since the branch above skipped it.
            if (data.HitCollider.GetComponent<WeakSpotCollider>())
            {
                if (!weak)
                {
                    hitIndex = (hitIndex + 1) % 10;
                    hitColliders[hitIndex] = data.HitCollider.transform;
                    hitPositions[hitIndex] = data.HitCollider.transform.InverseTransformPoint(data.HitPosition);
                }
                crit = true;
                critAudio.PlayOneShot(stabCritAudio, transform.position);
                Crit();
            }
            else
            {
                critAudio.PlayOneShot(stabAudio, transform.position);
            }
        }
        else if ((data.DamageType | weakDamageTypes) == weakDamageTypes)
        {
            // Non-harpoon hits whose type lies within weakDamageTypes are crits; since Crit only
            // multiplies, they still leave health alone unless weak.
            crit = true;
            Crit();
        }
        else
        {
            audio.PlayOneShot(minorHurtNoises, transform.position);
        }
        // Health can go negative here; death fires on any value at or below 0.
        health -= damage;
        OnTakeDamage?.Invoke(crit, data);
        if (health <= 0)
        {
            // Die guards with dead, so repeated lethal hits during the dissolve do nothing more. A
            // hit with no collider dissolves from the monster's own transform.
            Die(data.HitPosition, data.HitCollider != null ? data.HitCollider.transform : transform);
        }

        if(state != MonsterState.Angry)
        {
            // Without startOnCrit any hit starts the battle; with it, only a crit does.
            if(!startOnCrit || (startOnCrit & crit))
            {
                StartBattle(data);
            }
        }
    }

    private void StartBattle(DamageData data)
    {
        ChangeState(MonsterState.Angry, data.Attacker);
        TimeManager.DipTime(1.5f);
        CameraShake.Instance.AddShake(200f);
        MusicManager.Instance.SetDynamicSong(song);
    }

    private void SetWeather()
    {
        WeatherManager.Instance.Override(weatherIndex, storminess);
        DynamicColourGrading.Instance.SetColours(enterColours);
        WeatherManager.Instance.SetAtmosphericThickness(atmosphericThickenss);
        EnvironmentManager.Instance.OverrideFog(fogDensity);
    }

    private void ChangeState(MonsterState newState, Transform target)
    {
        // Target and state are set before the event fires, so listeners reading Attacking or State
        // see the new values.
        attacking = target;
        state     = newState;
        OnChangeState?.Invoke(newState, target);
        focussed.TryFocus(this);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if(rb != null)
        {
            // Destructibles are smashed using the monster's velocity rather than damaged.
            IDestructible destructible = collision.collider.transform.GetComponent<IDestructible>();
            if (destructible == null)
            {
                // Only impacts past the threshold hurt an IDamageable; weaker bumps do nothing.
                if ((collision.impulse.sqrMagnitude > collisionThreshold) && collision.transform.TryGetComponent<IDamageable>(out IDamageable damageable))
                {
                    if (noCollision)
                    {
                        StartCoroutine(DisableCollider(collision.GetContact(0).thisCollider));
                    }
                    // Knockback force is 10000 times the first contact normal; damage is
                    // collisionDamage scaled by damageMultiplier.
                    damageable.TakeDamage(new DamageData(DamageType.Collision, collisionDamage * damageMultiplier, 10000f * collision.GetContact(0).normal, collision.contacts[0].point, collision.collider, transform));
                }
            }

            if (destructible != null)
            {
                destructible.Destroy(collision.contacts[0].point, rb.velocity);
            }
        }

    }

    private IEnumerator DisableCollider(Collider collider)
    {
        // WaitForSeconds follows Time.timeScale, so the collider stays off for noCollisionTime of
        // scaled time.
        collider.enabled = false;
        yield return new WaitForSeconds(noCollisionTime);
        collider.enabled = true;
    }

    private void Die(Vector3 hitPos, Transform hit)
    {
        if(!dead)
        {
            // Reverts fog, music, weather and colour grading; atmospheric thickness is reset
            // later, in OnDestroy.
            EnvironmentManager.Instance.UnOverrideFog();
            MusicManager.Instance.StopDynamicSong();

            foreach (var eye in eyes)
            {
                eye.gameObject.SetActive(false);
            }

            WeatherManager.Instance.UnOverride();
            // Disabling every child collider stops further hits and collisions during the
            // dissolve.
            foreach (var c in GetComponentsInChildren<Collider>())
            {
                c.enabled = false;
            }
            TimeManager.DipTime(0.75f);
            DynamicColourGrading.Instance.ResetColours();
            if (unlock != null)
            {
                unlock.Value = true;
            }
            // StartCoroutine runs DieRoutine up to its first yield at once, so dead is already
            // true when Die returns.
            StartCoroutine(DieRoutine(hitPos, hit));
        }
    }

    private System.Action onDeath;
    private IEnumerator DieRoutine(Vector3 hitPos, Transform hit)
    {
        dead = true;
        float t = 0f;
        foreach (var dissolveGroup in dissolveGroups)
        {
            dissolveGroup.StartDissolve();
        }
        // Hit point in the hit transform's local space, so the dissolve origin follows that part
        // as it moves.
        Vector3 localPos = hit.InverseTransformPoint(hitPos);
        while(t < 1f)
        {
            // Advances a tenth per second, so the dissolve takes about 10 seconds of scaled time.
            t += Time.deltaTime / 10f;

            Vector3 pos = hit.TransformPoint(localPos);
            foreach (var dissolveGroup in dissolveGroups)
            {
                dissolveGroup.Dissolve(pos, t);
            }
            yield return null;
        }

        // Set by Initialise, which MonsterFight calls on Start; a monster without it throws here
        // and is not destroyed.
        onDeath.Invoke();
        Destroy(gameObject);
    }

    private bool wasKinematic;
    public void OnPause()
    {
        // Remembers whether the body was already kinematic so OnResume restores it rather than
        // forcing it dynamic.
        wasKinematic  = rb.isKinematic;
        rb.isKinematic = true;
    }

    public void OnResume()
    {
        rb.isKinematic = wasKinematic;
    }

    private void OnDestroy()
    {
        PauseManager.OnPause -= OnPause;
        PauseManager.OnResume -= OnResume;

        // Undoes the atmospheric thickness set in SetWeather, which Die leaves in place.
        WeatherManager.Instance.ResetAtmosphericThickness();
    }

    private bool isEnabled;
    public bool IsEnabled => isEnabled;
    public void StartIntroduction()
    {
        // GetComponentsInChildren includes this component, so it is skipped to avoid recursing
        // into itself.
        foreach (var introduction in GetComponentsInChildren<IIntroduction>())
        {
            if(introduction != this)
            {
                introduction.StartIntroduction();
            }
        }
        // TakeDamage reads this through IsEnabled, so only the first hit triggers the
        // introduction.
        isEnabled = true;
    }
}
