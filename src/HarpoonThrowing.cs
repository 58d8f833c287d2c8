/*
 * A tool that charges and throws harpoons drawn from per-type object pools. Holding the mouse
 * ramps Charge from 0 to 1 over chargeTime, which moves the holder along curves and updates the
 * zoom. Releasing throws the held harpoon at a speed scaled by charge plus the player's velocity,
 * advances that type's pool slot and starts a reload. When not charging, Charge eases back to zero
 * each frame. With the explosive unlock, the alternate button cycles the harpoon type and invokes
 * the tutorial finish callback.
 */
using System.Collections;
using UnityEngine;

public class HarpoonThrowing : Tool, ITutorialFinish
{
    [SerializeField] private GameObject[] harpoonPrefab;
    [SerializeField] private float reloadTime = 1f;
    [SerializeField] private float throwSpeed = 15f;
    [Space]
    [SerializeField] private Transform parent;
    [SerializeField] private Transform thrownParent;
    [Space]
    [SerializeField] private Transform boat;
    [SerializeField] private OneShotData throwAudio;
    [SerializeField] private CameraZoom zoom;
    [SerializeField] private OneShotData breathOut;
    [Space]
    [SerializeField] private BoolSO hasExplosiveHarpoon;
    [Space]
    [SerializeField] private float chargeTime = 1.5f;
    [Space]
    [SerializeField] private int toolMask = default;
    [SerializeField] private float zChargeOffset = 0.3f;
    [SerializeField] private AnimationCurve zCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    [SerializeField] private float yChargeOffset = 0.3f;
    [SerializeField] private AnimationCurve yCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    private Harpoon holdingHarpoon;
    private PlayerEquipment equipment;
    private bool reloading;
    private GameObject[][] harpoonPool;
    private int harpoonIndex;
    private int[] currentIndex;
    private System.Action finish;
    private float charge;
    private bool charging;
    private float parentZ;
    private float parentY;
    public float Charge
    {
        get
        {
            return charge;
        }
        set
        {
            charge = value;
            // With linear curves, offsets of 0.3 and a charge of 0.5, the holder sits 0.15 above
            // and 0.15 forward of its rest position.
            parent.localPosition = new Vector3(parent.localPosition.x, parentY + (yCurve.Evaluate(charge) * yChargeOffset), parentZ + (zCurve.Evaluate(charge) * zChargeOffset));
            zoom.SetCharge(charge);
        }
    }
    
    private void Update()
    {
        if(!charging)
        {
            // Decays toward zero at a rate of 8 per second and stops only while charging.
            Charge = Mathf.Lerp(charge, 0f, Time.deltaTime * 8f);
        }
    }
    private void NewHarpoon()
    {
        GameObject harpoon = GetHarpoonGO();
        holdingHarpoon = harpoon.GetComponent<Harpoon>();
        InitialiseHarpoon();
    }
    private GameObject GetHarpoonGO()
    {
        // If the object in the current slot has been destroyed, a fresh instance is created in its
        // place.
        GameObject harp = harpoonPool[harpoonIndex][currentIndex[harpoonIndex]];
        if (harp == null)
        {
            harp = Instantiate(harpoonPrefab[harpoonIndex], parent);
            harpoonPool[harpoonIndex][currentIndex[harpoonIndex]] = harp;
        }

        return harp;
    }
    private void InitialiseHarpoon()
    {
        holdingHarpoon.transform.parent = parent;
        holdingHarpoon.transform.localPosition = Vector3.zero;
        holdingHarpoon.transform.localRotation = Quaternion.identity;
        holdingHarpoon.gameObject.layer = toolMask;
        foreach (Transform child in transform)
        {
            child.gameObject.layer = toolMask;
        }
        holdingHarpoon.gameObject.SetActive(true);
        holdingHarpoon.Reset();
    }
    public override void Equip(PlayerEquipment playerEquipment, Vector3 initPos)
    {
        base.Equip(playerEquipment, initPos);
        charging = false;
        equipment = playerEquipment;
        // Pools are built once, on the first equip, with 10 inactive harpoons per prefab. The
        // holder's rest offsets are cached here, before any charge moves it.
        if(harpoonPool == null)
        {
            harpoonPool = new GameObject[harpoonPrefab.Length][];
            for (int j = 0; j < harpoonPrefab.Length; j++)
            {
                harpoonPool[j] = new GameObject[10];
                for (int i = 0; i < 10; i++)
                {
                    harpoonPool[j][i] = Instantiate(harpoonPrefab[j], parent);
                    harpoonPool[j][i].SetActive(false);
                }
            }
            parentZ = parent.localPosition.z;
            parentY = parent.localPosition.y;
            currentIndex = new int[harpoonPrefab.Length];
            NewHarpoon();
        }
        // Restarts the reload when nothing is held, for example when the tool was put away and
        // deactivated partway through Reload.
        if(holdingHarpoon == null)
        {
            StartCoroutine(Reload());
        }
    }
    public override void MouseDown()
    {
        StartCoroutine(Charging());
    }
    private IEnumerator Charging()
    {
        charging = true;
        Charge = 0f;
        // Ends at full charge, on release, or when the tool is disabled. At full charge, Update's
        // decay stays off until MouseUp clears charging.
        while (charging && isActiveAndEnabled && Charge < 1f)
        {
            if (holdingHarpoon != null)
            {
                // Charge only grows while a harpoon is held, so it stays at 0 during a reload.
                Charge += Time.deltaTime / chargeTime;
                Charge = Mathf.Clamp01(Charge);
            }
            yield return null;
        }
    }
    private IEnumerator Reload()
    {
       reloading = true;
       yield return new WaitForSeconds(reloadTime);
       reloading = false;
       NewHarpoon();
    }

    public override void MouseUp()
    {
        if (holdingHarpoon != null && charging)
        {
            holdingHarpoon.transform.parent = thrownParent;
            // Moves the thrown harpoon off the tool layer (toolMask is used as a layer index) so
            // it renders and collides like world objects.
            holdingHarpoon.gameObject.layer = 0;
            foreach (Transform child in transform)
            {
                child.gameObject.layer = 0;
            }
            AudioPool.Instance.PopOneShot().PlayOneShot(throwAudio, transform.position, charge);
            AudioPool.Instance.PopOneShot().PlayOneShot(breathOut, transform.position);
            // The boat Transform is passed as the attacker recorded in damage data.
            holdingHarpoon.Throw(transform.forward * throwSpeed * Charge + equipment.PlayerVelocity, transform.forward, boat, Charge);
            holdingHarpoon = null;
            // Round-robin slots: the 11th throw of a type reuses the first harpoon, pulling it
            // back even if it is still stuck somewhere.
            currentIndex[harpoonIndex]++;
            currentIndex[harpoonIndex] %= harpoonPool[harpoonIndex].Length;
            StartCoroutine(Reload());
        }
        charging = false;
    }
    public override void AltMouseDown()
    {
        if(hasExplosiveHarpoon.Value)
        {
            finish?.Invoke();
            if(holdingHarpoon != null)
            {
                holdingHarpoon.gameObject.SetActive(false);
            }
            // If a reload is in progress, only the index changes, and Reload's NewHarpoon then
            // picks up the newly selected type.
            harpoonIndex = (harpoonIndex + 1) % harpoonPool.Length;
            if(!reloading)
            {
                holdingHarpoon = GetHarpoonGO().GetComponent<Harpoon>();
                InitialiseHarpoon();
            }
        }
    }

    public override void UnEquip(Vector3 unequipPos)
    {
        base.UnEquip(unequipPos);
        Charge = 0f;
    }

    public override void ResetTool()
    {
        charging = false;
    }

    public System.Action OnFinishAction { get => finish; set => finish = value; }
}
