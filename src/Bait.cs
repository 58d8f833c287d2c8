/*
 * Simulates a thrown fishing bait. Throw launches it with a physics velocity and starts two
 * coroutines: one floats it and tethers it to the rod, and the other rolls for fish bites while it
 * sits underwater. A random bite raises OnBite and then OnEscape once catchTime passes. Touching a
 * DroppedItem hooks that item and raises OnBite. Reel stops all of this, moves the bait back to
 * the rod kinematically, and then keeps it pinned to the rod until the next Throw. A hooked item
 * stays hidden until the next Throw, which destroys it if AttachedFish is null or shows it again
 * 20 units ahead of the rod otherwise.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Bait : MonoBehaviour
{
    public System.Action OnBite;
    public System.Action OnEscape;
    [SerializeField] private float reelTime = 0.5f;

    [SerializeField] private float buoyancy = 1f;
    [SerializeField] private float waterDrag = 2f;
    [SerializeField] private float maxLineLength = 100f;
    [SerializeField] private float pullForce = 10f;
    [Space]
    [SerializeField] private float catchChance = 0.1f;
    [SerializeField] private float catchTime = 1f;
    [SerializeField] private float missDelay = 1f;
    [Space]
    [SerializeField] private RectTransform exclamation;
    [SerializeField] private Camera cam;

    /// <summary>
    /// Starts true, so collisions before the first throw attach nothing and FollowPosition can
    /// loop.
    /// </summary>
    private bool reeled = true;
    public bool Reeled { get => reeled; }
    /// <summary>
    /// Squared length lets Throwing compare distances without a square root.
    /// </summary>
    private float sqrMaxLine;
    private Rigidbody rb;
    private bool underwater;

    [SerializeField] private CaughtFish fish;
    private bool attachedItem;
    private GameObject item;
    /// <summary>
    /// Null means nothing is hooked, and both Throw and OnCollisionEnter branch on that.
    /// </summary>
    public FishData AttachedFish { get => fish.FishData; set => fish.FishData = value; }

    public void Throw(Vector3 pos, Vector3 dir, Transform rod)
    {
        reeled = false;
        // Ends FollowPosition and any loops from an earlier throw, so only one Throwing and one
        // CheckForFish run at a time.
        StopAllCoroutines();
        if(attachedItem)
        {
            if(AttachedFish == null)
            {
                Destroy(item);
            }
            else {
                item.transform.position = rod.transform.position + rod.transform.forward * 20f;
                item.SetActive(true);
            }
            attachedItem = false;
        }

        fish.FishData = null;
        rb = GetComponent<Rigidbody>();
        rb.isKinematic = false;
        transform.position = pos;
        rb.velocity = dir;
        sqrMaxLine = maxLineLength * maxLineLength;
        gameObject.SetActive(true);
        StartCoroutine(Throwing(rod));
        StartCoroutine(CheckForFish());
    }

    private IEnumerator CheckForFish()
    {
        WaitForSeconds wait = new WaitForSeconds(1f);
        // Rolls once a second, so with catchChance 0.1 a bite comes about every ten seconds
        // underwater. The loop waits out Bite and missDelay, so bites never overlap.
        while(isActiveAndEnabled)
        {
            if(underwater && fish.FishData == null && Random.value < catchChance)
            {
                exclamation.gameObject.SetActive(true);
                yield return StartCoroutine(Bite());
                exclamation.gameObject.SetActive(false);
                yield return new WaitForSeconds(missDelay);
            }
            yield return wait;
        }
    }
    private IEnumerator Bite()
    {
        OnBite?.Invoke();
        yield return new WaitForSeconds(catchTime);
        OnEscape?.Invoke();
        // Reel calls StopAllCoroutines, so reeling inside the catchTime window skips this clear.
        fish.FishData = null;
    }
    private IEnumerator Throwing(Transform rod)
    {
        GetComponent<Collider>().enabled = true;
        // Equal to sqrMaxLine means the bait has not yet touched water. On first contact the
        // tether locks to the current distance: landing 30 units out gives a limit of 900.
        float currentLineSqr = sqrMaxLine;
        Ocean ocean = Ocean.Instance;
        while (isActiveAndEnabled)
        {
            // Positive when the bait is below the wave surface, and it doubles as the depth used
            // for buoyancy.
            float height = ocean.GetHeightAtPos(transform.position) - transform.position.y;
            // Keeps the bite marker on screen 2 units above the water surface at the bait.
            exclamation.position = cam.WorldToScreenPoint(transform.position + Vector3.up * (height + 2f));
            float sqrDist = (rod.position - transform.position).sqrMagnitude;
            if(height > 0f)
            {
                if(currentLineSqr == sqrMaxLine)
                {
                    currentLineSqr = sqrDist;
                }
                // Lift grows with depth, and the lerp that follows damps the velocity toward zero
                // at waterDrag per second.
                rb.velocity += Vector3.up * height * buoyancy * Time.deltaTime;
                rb.velocity = Vector3.Lerp(rb.velocity, Vector3.zero, Time.deltaTime * waterDrag);
                underwater = true;
            }
            else
            {
                underwater = false;
            }
            if (sqrDist > currentLineSqr)
            {
                // The pull scales with the squared-distance excess. Drifting from 30 to 31 units
                // gives 961 minus 900, which is 61 times pullForce per second, toward the rod.
                rb.velocity += Time.deltaTime * pullForce * (sqrDist - currentLineSqr) * (rod.position - transform.position).normalized;
            }
            yield return null;
        }
    }
    private void OnCollisionEnter(Collision collision)
    {
        // Hooks an item only while the bait is out and nothing is attached yet.
        if(AttachedFish == null && !reeled && collision.transform.TryGetComponent(out DroppedItem dropped))
        {
            attachedItem = true;
            item = collision.gameObject;
            item.SetActive(false);
            fish.ChangeFish(dropped.Fish);
            OnBite?.Invoke();
        }
    }
    public void Reel(Transform reelPosition)
    {
        StopAllCoroutines();
        StartCoroutine(Reeling(reelPosition));
        exclamation.gameObject.SetActive(false);
    }

    private IEnumerator Reeling(Transform rod)
    {
        // Kinematic mode stops physics from fighting the lerp, and disabling the collider stops
        // items being hooked on the way back.
        rb.isKinematic = true;
        Vector3 initialPos = transform.position;
        float t = 0f;
        GetComponent<Collider>().enabled = false;
        transform.rotation = Quaternion.identity;
        while(t < 1f)
        {
            // t reaches 1 after reelTime seconds. Any overshoot is harmless because Vector3.Lerp
            // clamps t.
            t += Time.deltaTime / reelTime;
            transform.position = Vector3.Lerp(initialPos, rod.transform.position, t);
            yield return null;
        }
        // Must be set before FollowRod, or FollowPosition's loop would exit immediately.
        reeled = true;
        FollowRod(rod.transform);
    }

    public void FollowRod(Transform rod)
    {
        StartCoroutine(FollowPosition(rod));
    }
    private IEnumerator FollowPosition(Transform p)
    {
        // Runs until Throw clears reeled, though Throw's StopAllCoroutines already ends it.
        while (reeled)
        {
            transform.position = p.position;
            yield return null;
        }
    }
    public void OnUnEquip()
    {
        gameObject.SetActive(false);
    }
}
