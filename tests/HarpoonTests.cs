using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// J27–J30 and J73 on the play scene: the harpoon gun and the grab tool, driven through PlayerEquipment by
/// the Player map's Fire, AltFire and SwitchTool actions.
/// </summary>
public class HarpoonTests : GameTest
{
    private static readonly Vector3 WallSize = new Vector3(8f, 8f, 0.5f);

    private class Target : MonoBehaviour, IDamageable
    {
        public readonly List<DamageData> hits = new List<DamageData>();

        public void TakeDamage(DamageData data) => hits.Add(data);
    }

    private class Crate : RigidbodyInteraction
    {
        public int drops;
        public int resets;

        public override void Drop() => drops++;

        public override void ResetInteraction() => resets++;
    }

    private readonly PlayScene scene;

    public HarpoonTests()
    {
        scene = PlayScene.Build();
        scene.Run(2f);
    }

    private PlayerInput.PlayerActions Input => scene.input.Player;

    private Harpoon Held => (Harpoon)scene.harpoon.Get("holdingHarpoon");

    private GameObject Pooled(int type, int slot) => ((GameObject[][])scene.harpoon.Get("harpoonPool"))[type][slot];

    private static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            EngineLoop.Step(1f / 60f);
        }
    }

    private static void Click(InputAction action)
    {
        action.Press();
        action.Release();
    }

    // A point off the camera: right x, up y, ahead z (the boat heads +z; left and up is open sky).
    private Vector3 Ahead(float x, float y, float z) => scene.camera.transform.position + new Vector3(x, y, z);

    private T Box<T>(Vector3 position, Vector3 size) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = size;
        return go.AddComponent<T>();
    }

    // Aims, holds Fire for the frames (each adds 1/60 s of the 1.5 s charge) and lets go; returns the harpoon.
    private Harpoon Throw(Vector3 aim, int frames)
    {
        scene.Aim(aim);
        Harpoon held = Held;
        Input.Fire.Press();
        Frames(frames - 1);
        Input.Fire.Release();
        return held;
    }

    private Crate GrabToolAndCrate(float ahead)
    {
        for (int i = 0; i < 3; i++)
        {
            Click(Input.SwitchTool);
        }
        Crate crate = Box<Crate>(Ahead(0f, 1f, ahead), Vector3.one);
        crate.GetComponent<Rigidbody>().useGravity = false;
        scene.Aim(crate.transform.position);
        return crate;
    }

    [Fact]
    public void FireChargesZoomsAndThrowsThenTheNextSlotReloadsAfterASecond()
    {
        scene.Aim(Ahead(0f, 6f, 8f));
        Harpoon first = Held;
        Input.Fire.Press();
        Frames(44);
        // The press and 44 frames add 1/90 each: half charge, half way from 60 to 50 degrees.
        Assert.Equal(0.5f, scene.harpoon.Charge, 4);
        Assert.Equal(55f, scene.camera.fieldOfView, 3);
        Vector3 launch = scene.harpoon.transform.forward * 15f * scene.harpoon.Charge + scene.boatBody.velocity;
        Input.Fire.Release();

        Assert.Same(Pooled(0, 0), first.gameObject);
        Assert.True(((Vector3)first.Get("velocity") - launch).magnitude < 1e-5f);
        Assert.Equal("Thrown Harpoons", first.transform.parent.name);
        Assert.Null(Held);
        // Fire while reloading neither charges nor throws.
        Input.Fire.Press();
        Frames(30);
        Assert.Equal(0f, scene.harpoon.Charge);
        Input.Fire.Release();
        Frames(25);
        Assert.Null(Held);
        Frames(8);
        Assert.Same(Pooled(0, 1), Held.gameObject);
        Assert.True(Held.gameObject.activeSelf);
    }

    [Fact]
    public void TheEleventhHarpoonIsTheFirstSlotAgainThoughStillFlying()
    {
        for (int i = 0; i < 10; i++)
        {
            Assert.Same(Pooled(0, i), Held.gameObject);
            Throw(Ahead(-4f, 6f, 4f), 20);
            Frames(62);
        }
        Assert.Same(Pooled(0, 0), Held.gameObject);
        Assert.Equal("Holder", Held.transform.parent.name);
        Assert.Equal(Vector3.zero, Held.transform.localPosition);
        Assert.False((bool)Held.Get("thrown"));
    }

    [Fact]
    public void AltFireSwitchesToExplosiveHarpoonsOnlyOnceTheyAreOwned()
    {
        int finished = 0;
        scene.harpoon.OnFinishAction = () => finished++;
        Harpoon plain = Held;
        Click(Input.AltFire);
        Assert.Same(plain, Held);

        scene.hasExplosiveHarpoon.Value = true;
        Click(Input.AltFire);
        Assert.Same(Pooled(1, 0), Held.gameObject);
        Assert.False(plain.gameObject.activeSelf);
        Assert.Equal(1, finished);

        // Switching back while reloading only turns the type: the reload brings the plain harpoon back.
        Throw(Ahead(-4f, 6f, 4f), 20);
        Click(Input.AltFire);
        Assert.Null(Held);
        Frames(63);
        Assert.Same(plain, Held);
        Assert.True(plain.gameObject.activeSelf);
        Assert.Equal(2, finished);
    }

    [Fact]
    public void TakingTheHelmDropsTheChargeAndFireIsIgnoredThere()
    {
        Harpoon held = Held;
        Input.Fire.Press();
        Frames(30);
        scene.Aim(scene.helm.transform.position);
        Click(Input.UseInteract);
        Frames(30);
        Input.Fire.Release();
        Input.Fire.Press();
        Frames(30);
        Input.Fire.Release();

        Assert.Same(held, Held);
        Assert.True(scene.harpoon.Charge < 0.01f);
        Assert.False((bool)held.Get("thrown"));
    }

    [Fact]
    public void AFullChargeRaisesTheSfxAndDipsTheMusicUntilTheThrow()
    {
        AudioMixer mixer = (AudioMixer)scene.audioManager.Get("sfxMixer");
        float Volume() => mixer.GetFloat("Volume", out float v) ? v : float.NaN;
        float Dip() => (float)scene.musicManager.Get("dipLerp");
        // Two thirds of a charge: no dip.
        Throw(Ahead(-4f, 6f, 4f), 60);
        Frames(70);
        Assert.Equal(0f, Volume());

        scene.Aim(Ahead(-4f, 6f, 4f));
        Input.Fire.Press();
        Frames(150);
        // Volume 1 is 0 dB; the −5 dB dip raises it 5 dB within 1/1.5 s of full charge, and holds it.
        Assert.Equal(1f, scene.harpoon.Charge);
        Assert.Equal(5f, Volume());
        Assert.True(Dip() >= 1f);
        Input.Fire.Release();
        // The charge eases off at once, and the dip ramps back four times faster.
        Frames(20);
        Assert.Equal(0f, Volume());
        Assert.True(Dip() <= 0f);
    }

    [Fact]
    public void AHitDealsDamageByUpgradeAndChargeAndSticksWhileAMissFallsAndIsRecycledAfter30Seconds()
    {
        scene.upgrades.Set("damagePerLevel", 0.5f).DamageLevel = 1;
        Target wall = Box<Target>(Ahead(0f, 0f, 8f), WallSize);
        Harpoon stuck = Throw(Ahead(0f, 2f, 8f), 72);
        Vector3 forward = stuck.transform.forward;
        Frames(60);

        DamageData hit = Assert.Single(wall.hits);
        // "10 damage, upgrade multiplier 1.5 and charge 0.8 give 12".
        Assert.Equal(12f, hit.Damage, 3);
        Assert.Equal(DamageType.Harpoon, hit.DamageType);
        Assert.Equal(forward * 0.1f, hit.Force);
        Assert.Same(wall.GetComponent<Collider>(), hit.HitCollider);
        Assert.Same(scene.boat.transform, hit.Attacker);
        Assert.Same(wall.transform, stuck.transform.parent);
        Assert.Equal(hit.HitPosition, stuck.transform.position);

        Frames(5);
        Harpoon missed = Throw(Ahead(-4f, 6f, 4f), 30);
        Vector3 launch = (Vector3)missed.Get("velocity");
        scene.Run(29.8f);
        Vector3 fall = (Vector3)missed.Get("velocity") - launch;
        Assert.InRange(fall.y, -8f * 29.85f, -8f * 29.75f);
        Assert.Equal(0f, fall.x + fall.z, 4);
        Assert.True(missed.gameObject.activeSelf);
        scene.Run(0.3f);
        Assert.False(missed.gameObject.activeSelf);
        Assert.True(stuck.gameObject.activeSelf);
    }

    [Fact]
    public void AnExplosiveHarpoonThroughAFlameBurnsAndTheNextExplodes()
    {
        scene.hasExplosiveHarpoon.Value = true;
        Click(Input.AltFire);
        Target wall = Box<Target>(Ahead(0f, 0f, 8f), WallSize);
        GameObject flame = Box<FlameTrigger>(Ahead(0f, 0f, 4f), WallSize).gameObject;
        flame.GetComponent<BoxCollider>().isTrigger = true;
        Harpoon fire = Throw(Ahead(0f, 2f, 8f), 72);
        Light light = (Light)fire.Get("harpoonLight");
        Frames(15);
        Assert.Equal(new Color(1f, 0.5f, 0.1f), light.color);
        Assert.Empty(wall.hits);
        Frames(45);
        flame.SetActive(false);
        Frames(5);
        Harpoon explosive = Throw(Ahead(0f, 2f, 8f), 72);
        Frames(60);

        Assert.Equal(new[] { DamageType.Fire, DamageType.Explosive }, wall.hits.ConvertAll(h => h.DamageType));
        AssertBurst(fire, "fireExplosionParticles", wall.hits[0]);
        AssertBurst(explosive, "explosionParticles", wall.hits[1]);
        // Each resets at once (electric again) and hides instead of sticking.
        Assert.Equal(new Color(0.4f, 0.7f, 1f), light.color);
        Assert.False(fire.gameObject.activeSelf || explosive.gameObject.activeSelf);
        Assert.Equal("Thrown Harpoons", fire.transform.parent.name);
    }

    // The effect plays at the hit, moved out to the thrown harpoons' parent so it outlives the hidden harpoon.
    private static void AssertBurst(Harpoon harpoon, string field, DamageData hit)
    {
        ParticleGroup group = (ParticleGroup)harpoon.Get(field);
        Assert.True(group.GetComponentInChildren<ParticleSystem>().isPlaying);
        Assert.Equal(hit.HitPosition, group.transform.position);
        Assert.Same(harpoon.transform.parent, group.transform.parent);
    }

    [Fact]
    public void TheGrabToolPullsACrateInReachAtItsGrabPointUntilFireIsReleased()
    {
        Crate crate = GrabToolAndCrate(6f);
        Rigidbody body = crate.GetComponent<Rigidbody>();
        Input.Fire.Press();
        scene.Run(0.1f);
        Input.Fire.Release();
        Assert.Null(scene.grabTool.Get("holding"));

        crate.transform.position = Ahead(0f, 1f, 3f);
        scene.Aim(crate.transform.position);
        Input.Fire.Press();
        scene.Run(0.1f);
        Assert.Same(crate, scene.grabTool.Get("holding"));
        scene.Aim(Ahead(1.5f, 1f, 3f));
        scene.Run(0.5f);
        // Pulled toward the turned aim, and spun, as the force acts at the grab point below the centre.
        Assert.True(body.velocity.x > 0.1f);
        Assert.NotEqual(Vector3.zero, body.angularVelocity);
        Input.Fire.Release();
        scene.Run(0.1f);
        Assert.Null(scene.grabTool.Get("holding"));
        Assert.Equal(1, crate.drops);
    }

    [Fact]
    public void AltFireResetsTheCrateLookedAtOrHeldAndDraggingPastFourUnitsLetsGoUntilTheNextGrab()
    {
        Crate crate = GrabToolAndCrate(3f);
        crate.GetComponent<Rigidbody>().isKinematic = true;
        Click(Input.AltFire);
        scene.Run(0.1f);
        Assert.Equal((1, 0), (crate.resets, crate.drops));

        Input.Fire.Press();
        scene.Run(0.1f);
        Click(Input.AltFire);
        scene.Run(0.1f);
        Assert.Equal((2, 1), (crate.resets, crate.drops));
        Input.Fire.Release();
        scene.Run(0.1f);
        // A reset aimed at a box that can't be reset is dropped, not kept for the next grab.
        scene.Aim(Box<Target>(Ahead(-2f, 1f, 3f), Vector3.one).transform.position);
        Click(Input.AltFire);
        scene.Run(0.1f);
        scene.Aim(crate.transform.position);

        Input.Fire.Press();
        scene.Run(0.1f);
        Assert.Same(crate, scene.grabTool.Get("holding"));
        scene.Aim(Ahead(0f, 1f, -3f));
        scene.Run(0.1f);
        Assert.Equal((2, 2), (crate.resets, crate.drops));
        // Let go far apart, the next grab still holds.
        Input.Fire.Release();
        scene.Aim(crate.transform.position);
        Input.Fire.Press();
        scene.Run(0.1f);
        Assert.Same(crate, scene.grabTool.Get("holding"));
    }
}
