using UnityEngine;

/// <summary>
/// Casts the bait and reels it in; a fish still on the line when reeling starts goes into the boat's
/// storage if it fits.
/// </summary>
public class FishingRod : Tool
{
    [SerializeField] private Bait bait;
    [SerializeField] private Transform rodTip;
    [SerializeField] private float castSpeed = 10f;
    [Space]
    [SerializeField] private BoatStorage storage;
    [SerializeField] private FishInfoUI fishInfo;
    [SerializeField] private FishData[] fish;

    private void Start()
    {
        bait.OnBite += Bite;
    }

    private void OnDestroy()
    {
        bait.OnBite -= Bite;
    }

    /// <summary>
    /// A natural bite brings no fish, so one is picked here; a hooked dropped item already set its
    /// own.
    /// </summary>
    private void Bite()
    {
        if (bait.AttachedFish == null)
        {
            bait.AttachedFish = fish[Random.Range(0, fish.Length)];
        }
    }

    public override void MouseDown()
    {
        // A bait put away by unequipping is inactive and cannot reel, so it is cast afresh.
        if (bait.Reeled || !bait.gameObject.activeSelf)
        {
            bait.Throw(rodTip.position, transform.forward * castSpeed, rodTip);
            return;
        }

        bait.Reel(rodTip);
        if (bait.AttachedFish != null && storage.StoreFish(bait.AttachedFish))
        {
            // Clearing the fish means the next Throw destroys a hooked dropped item; a fish the
            // full hold refused stays on the line.
            fishInfo.Display(bait.AttachedFish);
            bait.AttachedFish = null;
        }
    }

    public override void MouseUp()
    {

    }

    public override void AltMouseDown()
    {

    }

    public override void UnEquip(Vector3 unequipPos)
    {
        bait.OnUnEquip();
        base.UnEquip(unequipPos);
    }

    public override void ResetTool()
    {

    }
}
