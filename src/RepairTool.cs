/*
 * A repair tool that, while the button is held, raycasts forward each physics step and calls
 * Repair on any RepairCollider it hits. It tints the spark material and light from repairColour
 * toward generalColour according to the value Repair returns. Sparks, hit sparks, animation and
 * audio follow whether the tool is pressed and hitting something. It subscribes to the current
 * collider's Reset event so the audio pitch ramp can restart, and the Repair coroutine waits for
 * release, then unsubscribes and stops the sound.
 */
using UnityEngine;

public class RepairTool : Tool
{
    /// <summary>
    /// The property ID is looked up once, so each colour update avoids a string lookup.
    /// </summary>
    private static int emissionID = Shader.PropertyToID("_EmissionColor");
    [SerializeField] private LayerMask repairMask;
    [SerializeField] private float repairDistance = 2f;
    [SerializeField] private Material sparksMaterial;
    [Space]
    [SerializeField] private float repairRates = 5f;
    [SerializeField] private float colourPow = 0.3f;
    [SerializeField, ColorUsage(false, true)] private Color generalColour;
    [SerializeField, ColorUsage(false, true)] private Color repairColour;
    [Space]
    [SerializeField] private Light sparkLight;
    [SerializeField] private ParticleSystem sparks;
    [SerializeField] private ParticleSystem hitSparks;
    [Space]
    [SerializeField] private AudioSource source;
    private Animator animator;
    private bool down;
    private float time;
    private bool isHit;
    private RepairCollider lastRepair;
    protected void Start()
    {
        animator = GetComponent<Animator>();
        sparksMaterial.SetColor(emissionID, generalColour);
        sparkLight.color = generalColour;
    }
    private void FixedUpdate()
    {
        if(down)
            RepairTick();
    }
    public override void MouseDown()
    {
        sparkLight.enabled = true;
        sparks.Play();
        down = true;
        animator.SetBool("Using", true);
        StartCoroutine(Repair());
        source.Play();
        source.pitch = 0.9f;
        time = 0f;
        isHit = false;
        lastRepair = null;
    }

    public override void MouseUp()
    {
        down = false;
        sparkLight.enabled = false;
        animator.SetBool("Using", false);
        sparks.Stop();
        hitSparks.Stop();
    }
    private void RepairTick()
    {
        if(Physics.Raycast(transform.position, transform.forward, out RaycastHit rayHit, repairDistance, repairMask))
        {
            if(!isHit)
            {
                isHit = true;
            }
            // Pitch starts at 0.9 and rises 0.1 per second of continuous hitting, capping at 1
            // after one second.
            source.pitch = Mathf.Min(0.9f + (time * 0.1f), 1f);
            hitSparks.transform.position = rayHit.point;
            hitSparks.transform.forward = rayHit.normal;
            if(rayHit.collider.TryGetComponent(out RepairCollider repairCollider))
            {
                // Subscribes only when the ray reaches a new collider, so each collider's Reset
                // event gets one handler at most.
                if(repairCollider != lastRepair)
                {
                    lastRepair = repairCollider;
                    lastRepair.Reset += Reset;
                    hitSparks.Play();
                }
                // The power curve lifts small values: a returned 0.1 becomes about 0.5, so the
                // colour is already halfway to generalColour.
                Color c = Color.Lerp(repairColour, generalColour, Mathf.Pow(repairCollider.Repair(repairRates), colourPow));
                sparksMaterial.SetColor(emissionID, c);
                sparkLight.color = c;
            }
            else if(lastRepair != null)
            {
                hitSparks.Stop();
                lastRepair.Reset -= Reset;
                lastRepair = null;
                sparksMaterial.SetColor(emissionID, generalColour);
                sparkLight.color = generalColour;
            }
            time += Time.deltaTime;
        }
        else if(isHit)
        {
            hitSparks.Stop();
            isHit = false;
            time = 0f;
            if(lastRepair != null)
            {
                lastRepair.Reset -= Reset;
                lastRepair = null;
                sparksMaterial.SetColor(emissionID, generalColour);
                sparkLight.color = generalColour;
            }
        }
    }
    private void Reset()
    {
        time = 0f;
    }
    private System.Collections.IEnumerator Repair()
    {
        while (down)
        {
            yield return null;
        }
        if(lastRepair != null)
        {
            lastRepair.Reset -= Reset;
            lastRepair = null;
        }
        source.Stop();
    }

    public override void AltMouseDown()
    {
        
    }

    public override void UnEquip(Vector3 unequipPos)
    {
        // Stops every effect immediately, before the base class animates the tool away and
        // deactivates it.
        sparkLight.enabled = false;
        animator.SetBool("Using", false);
        sparks.Stop();
        hitSparks.Stop();
        source.Stop();
        base.UnEquip(unequipPos);
    }
    public override void ResetTool()
    {
        
    }
}
