/*
 * Drives a sea-serpent body. At Start it walks a single-child bone chain from rootBone and spawns
 * one SerpentNode per bone, each following the one before it. It then moves itself far below and
 * stays off until StartIntroduction turns physics on. Each frame the head steers toward its
 * velocity and every node updates in chain order; each physics step the head floats when submerged
 * and is pulled toward target, more weakly when the tail is out of the water. When SeaMonster
 * reports health at or below zero, a death routine freezes the physics, lifts the body and grows a
 * glow.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class SerpentHead : SerpentNode, IIntroduction
{
    [SerializeField] private Transform target;
    [SerializeField] private float speed = 800f, airSpeed = 100f;
    [SerializeField] private float buoyancy = 1, waterDrag = 4;
    [Space]
    [SerializeField] private float maxMagnitude = 20f;
    [Space]
    [SerializeField] private GameObject nodePrefab;
    [SerializeField] private Transform rootBone;
    [SerializeField] private Transform[] eyes;
    [SerializeField] private Transform tail;
    [SerializeField] private GameObject bones;
    [SerializeField] private AnimationCurve glowCurve = AnimationCurve.Linear(0, 0, 1, 1);
    [SerializeField] private Light finalStageLight;
    [SerializeField] private AudioSource finalStageAudio;
    [Space]
    [SerializeField] private ParticleGroup deathParticles;
    [SerializeField] private ParticleGroup dieParticles;
    [SerializeField] private Transform glow;

    private Vector3[] eyeOffsets;

    private SerpentNode[] nodes;
    private Rigidbody rb;
    private SeaMonster monster;

    private bool dead;
    private bool isEnabled;

    protected void Start()
    {
        eyeOffsets = new Vector3[eyes.Length];
        // Eye positions are stored in rootBone's local space so that Update can reattach them
        // after the bones turn.
        for (int i = 0; i < eyes.Length; i++) eyeOffsets[i] = rootBone.InverseTransformPoint(eyes[i].position);

        rb = GetComponent<Rigidbody>();
        rb.centerOfMass = Vector3.zero;

        monster = GetComponent<SeaMonster>();
        monster.OnTakeDamage += TakeDamage;

        List<SerpentNode> n = new List<SerpentNode>();

        Transform curr = rootBone;

        curr = curr.GetChild(0);
        // Spacing is the distance from rootBone to its first child, and every node uses this
        // single value.
        float spacing = (curr.position - rootBone.position).magnitude;

        // The head is itself the first node; it has no parent and drives rootBone.
        Initialise(rootBone, spacing, null);
        float pos = spacing * 2f;

        n.Add(this);

        while (curr.childCount > 0)
        {
            SerpentNode node = Instantiate(nodePrefab, transform).GetComponent<SerpentNode>();

            // New nodes start laid back along −Z at twice the spacing per step, e.g. 2s, 4s, 6s
            // for spacing s; UpdateDirection later pulls each one to a single spacing behind its
            // parent.
            node.transform.position = transform.position - Vector3.forward * pos;

            node.Initialise(curr, spacing, n[n.Count - 1]);
            n.Add(node);

            pos += spacing * 2f;
            curr = curr.GetChild(0);
        }

        // The last bone, which has no children, also gets a node as the tail tip.
        SerpentNode tailNode = Instantiate(nodePrefab, transform).GetComponent<SerpentNode>();
        tailNode.Initialise(curr, spacing, n[n.Count - 1]);
        n.Add(tailNode);

        nodes = n.ToArray();

        Disable();
    }

    public override void UpdateDirection()
    {
        if (!dead)
        {
            // While alive, the head direction eases toward its travel direction at adjustSpeed;
            // after death it turns upward.
            direction = Vector3.Lerp(direction, rb.velocity.normalized, Time.deltaTime * adjustSpeed);
        }
        else
        {
            direction = Vector3.Lerp(direction, Vector3.up, Time.deltaTime);
        }

        UpdateBone();
    }

    protected void Update()
    {
        if (!isEnabled) return;

        // Nodes update in array order, head first, so each one reads a parent direction and
        // position that are already set for this frame.
        foreach(SerpentNode node in nodes)
        {
            node.UpdateDirection();
        }

        for (int i = 0; i < eyes.Length; i++) eyes[i].position = rootBone.TransformPoint(eyeOffsets[i]);
    }

    private void FixedUpdate()
    {
        if (!isEnabled) return;

        if (!dead) {
            // Positive values mean below the ocean surface: tailDif chooses between water and air
            // thrust, and depth scales buoyancy.
            float tailDif = ocean.GetHeightAtPos(tail.position) - tail.position.y;
            float depth = ocean.GetHeightAtPos(transform.position) - transform.position.y;
            if (depth > 0) {
                rb.AddForce(Vector3.up * buoyancy * depth);
                rb.velocity = Vector3.Lerp(rb.velocity, Vector3.zero, Time.fixedDeltaTime * waterDrag);
            }

            Vector3 dir = target.position - transform.position;
            float mag = dir.magnitude;

            // Normalises without dividing by zero, then caps the pull at maxMagnitude; e.g. a
            // target 50 away with maxMagnitude 20 gives a length of 20, while one 5 away stays at
            // 5.
            dir /= mag == 0 ? 1 : mag;
            dir *= Mathf.Min(maxMagnitude, mag);

            rb.AddForce(dir * (tailDif > 0 ? speed : airSpeed));
        } else {
            // After death rb is kinematic, so it is moved directly upward at 25 units per second.
            rb.position += Vector3.up * Time.fixedDeltaTime * 25f;
        }
    }

    private void TakeDamage(bool crit, DamageData data)
    {
        // The dead check keeps later hits from starting the routine a second time.
        if(monster.HealthFraction <= 0 && !dead)
        {
            StartCoroutine(DeathRoutine());
        }
    }

    private IEnumerator DeathRoutine()
    {
        dead = true;
        rb.isKinematic = true;
        rb.velocity = Vector3.up;
        bones.SetActive(true);

        deathParticles.Play();
        glow.gameObject.SetActive(true);
        glow.GetComponent<LookAtTransform>().LookAt(monster.Attacking);

        Transform environment = deathParticles.transform.parent;

        float t = 0;
        while (t < 1f)
        {
            // Keeps the particles' parent object on the head for the whole routine.
            environment.SetPositionAndRotation(transform.position, transform.rotation);

            // t reaches 1 after about 10 seconds, and the glow's x scale follows glowCurve from 0
            // to 50.
            t += Time.deltaTime / 10;
            glow.localScale = new Vector3(Mathf.Lerp(0, 50, glowCurve.Evaluate(t)), glow.localScale.y, glow.localScale.z);

            yield return null;
        }


    }

    public void EnterFinalStage()
    {
        finalStageLight.enabled = true;
        finalStageAudio.Play();
    }

    public void StartIntroduction()
    {
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        rb.isKinematic = false;
        isEnabled = true;
    }

    public void Disable()
    {
        if(rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }
        rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
        rb.isKinematic = true;
        isEnabled = false;
        // Drops the body 100 units while it is switched off.
        rb.position += Vector3.down * 100;
    }

    private void OnDisable()
    {
        // Only a dead serpent swaps its death particles for the final burst when it is disabled.
        if (!dead) return;

        if (deathParticles != null) deathParticles.Stop();
        if (dieParticles != null) dieParticles.Play();
    }
}
