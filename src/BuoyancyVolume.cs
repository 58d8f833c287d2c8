/*
 * Base for components that float a Rigidbody on the ocean. Each physics step it asks the subclass
 * to apply buoyancy, then compares the in-water state before and after to raise enter and exit
 * events. Entering plays a splash on a hard landing and activates the configured objects, and
 * exiting deactivates them. Subclasses use rb and ocean, which Start fills in.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public abstract class BuoyancyVolume : MonoBehaviour
{
    [SerializeField] private OneShotData splashAudio;
    [SerializeField] private GameObject[] enableOnEnterWater = new GameObject[0];

    protected Rigidbody rb;
    protected Ocean ocean;

    public abstract bool IsInWater { get; }

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        ocean = Ocean.Instance;
    }

    protected virtual void FixedUpdate()
    {
        // IsInWater is read before ApplyBuoyancy recomputes it, so the comparison covers exactly
        // one step.
        bool wasInWater = IsInWater;

        ApplyBuoyancy();

        if (wasInWater != IsInWater)
        {
            if (IsInWater)
            {
                OnEnterWater();
            }
            else
            {
                OnExitWater();
            }
        }
    }

    public abstract void ApplyBuoyancy();

    protected void OnEnterWater()
    {
        // The splash plays only when the body falls faster than 15 units per second.
        if (splashAudio != null && rb.velocity.y < -15)
        {
            OneShotAudio playingAudio = AudioPool.Instance.PopOneShot();
            playingAudio.transform.parent = transform;
            playingAudio.PlayOneShot(splashAudio, transform.position);
        }

        foreach (GameObject g in enableOnEnterWater)
        {
            g.SetActive(true);
        }
    }

    protected void OnExitWater()
    {
        foreach (GameObject g in enableOnEnterWater)
        {
            g.SetActive(false);
        }
    }
}
