using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Slice = BuoyancyVolumeApproximation.Slice;

/// <summary>J1–J10, each on the play scene afloat for a second.</summary>
public class BoatTests : GameTest
{
    private readonly PlayScene scene;

    public BoatTests()
    {
        scene = PlayScene.Build();
        scene.Run(1f);
    }

    [Fact]
    public void TheHelmDrivesTheBoatOnlyInWaterAndUsingItAgainLetsGo()
    {
        UseHelm();
        Assert.True(scene.boatController.Controlled);
        // Full throttle while the boat is lifted clear of the water pushes nothing.
        scene.input.Boat.Throttle.SetValue(1f);
        Place(new Vector3(0f, 30f, -10f));
        scene.Run(0.5f);
        Assert.Equal(0f, scene.boatBody.velocity.z);
        Place(new Vector3(0f, 0f, -10f));
        scene.Run(2f);
        Assert.True(scene.boat.transform.position.z > -7f);

        UseHelm();
        Assert.False(scene.boatController.Controlled);
    }

    // Thrust is 50 and reverse 15 times the upgrade (engine level 3 at 0.2 gives 1.6); the turn
    // follows forward speed: a stationary boat cannot spin and reversing flips it.
    [Theory]
    [InlineData(0, 1f, 50f)]
    [InlineData(3, 1f, 80f)]
    [InlineData(3, -1f, 24f)]
    [InlineData(3, 0f, 0f)]
    public void ThrustGrowsWithTheEngineLevelAndSteeringWithForwardSpeed(int level, float input, float thrust)
    {
        scene.upgrades.EngineLevel = level;
        scene.boatController.enabled = false;
        scene.buoyancy.enabled = false;
        scene.boatBody.useGravity = false;
        scene.boatBody.drag = 0f;
        Place(scene.boat.transform.position);
        scene.engine.SetThrottle(input);
        scene.engine.SetTurn(1f);
        scene.Run(0.5f);
        float push = thrust * (float)scene.engine.Get("throttle");
        float speed = scene.boatBody.velocity.z;
        EngineLoop.Step(0.02f);
        Assert.Equal(push, (scene.boatBody.velocity.z - speed) * scene.boatBody.mass / 0.02f, 3);
        Assert.Equal(System.Math.Sign(input), System.Math.Sign(scene.boatBody.angularVelocity.y));
    }

    [Fact]
    public void FullSteerAtCruisingSpeedTurnsTheBoatAndFarOutTheWorldMovesBack()
    {
        UseHelm();
        scene.input.Boat.Throttle.SetValue(1f);
        scene.Run(4f);
        float heading = scene.boat.transform.eulerAngles.y;
        scene.input.Boat.Steer.SetValue(1f);
        scene.Run(3f);
        Assert.InRange(Mathf.DeltaAngle(heading, scene.boat.transform.eulerAngles.y), 20f, 60f);

        // Past 1000 from the origin the boat, player and quay move back around the player.
        scene.boat.transform.position += new Vector3(1200f, 0f, 300f);
        Vector3 quay = scene.dock.transform.position - scene.boat.transform.position;
        scene.Run(1f / 60f);
        Vector3 player = scene.player.transform.position;
        Assert.True(new Vector3(player.x, 0f, player.z).magnitude < 1f);
        Assert.True((scene.dock.transform.position - scene.boat.transform.position - quay).magnitude < 0.5f);
    }

    [Fact]
    public void TheIdleSoundFadesLinearlyOverFourSeconds()
    {
        // The running sound shut off in the first frame; the idle fades from 0.2 after it.
        AudioSource idle = (AudioSource)scene.engine.Get("idleEngineSource");
        Assert.Equal(0.15f, idle.volume, 2);
        scene.Run(1f + 1f / 60f);
        Assert.Equal(0.1f, idle.volume, 3);
    }

    [Fact]
    public void DraggingTheThrottleLeverFifteenDegreesGivesHalfThrottle()
    {
        Equip(3);
        Transform handle = scene.throttleLever.transform.GetChild(0);
        AimTool(scene.grabTool, handle.position);
        scene.input.Player.Fire.Press();
        scene.Run(0.1f);
        Drag(handle, 15f);
        scene.Run(3f);
        Assert.Equal(0.5f, scene.engine.ThrottleInput, 2);
        // Dragging on past the lever's end stops at full throttle.
        Drag(handle, 30f);
        scene.Run(3f);
        Assert.Equal(1f, scene.engine.ThrottleInput, 2);
    }

    [Fact]
    public void ABodyBelowTheSurfaceRisesAndCountsAsInWaterOnlyAboveItsKeel()
    {
        // A keel and a deck slice of one point each, 1 apart.
        GameObject wake = new GameObject("Wake");
        wake.SetActive(false);
        GameObject buoy = new GameObject("Buoy");
        List<Slice> slices = new List<Slice> { new Slice(), new Slice() };
        slices.ForEach(slice => slice.Points.Add(Vector2.zero));
        BuoyancyVolume buoyancy = buoy.AddComponent<BuoyancyVolumeApproximation>().Set("volumeSlices", slices)
            .Set("lowBounds", -0.5f).Set("highBounds", 0.5f).Set("enableOnEnterWater", new[] { wake });
        float surface = scene.ocean.GetHeightAtPos(Vector3.zero);
        buoy.transform.position = new Vector3(0f, surface - 3f, 0f);
        scene.Run(0.1f);
        Assert.True(buoy.GetComponent<Rigidbody>().velocity.y > 0f);
        Assert.True(buoyancy.IsInWater && wake.activeSelf);
        // With only the keel under water it reads as out of the water.
        buoy.transform.position = new Vector3(0f, surface, 0f);
        scene.Run(0.05f);
        Assert.False(buoyancy.IsInWater || wake.activeSelf);
    }

    [Fact]
    public void TheBoatRightsItselfTheShortWayAndADockedBoatRidesTheWavesOnItsRope()
    {
        // Tipped 30 degrees in the air, the turn back reads 330 degrees and is taken as -30.
        Place(new Vector3(0f, 40f, -10f));
        scene.boat.transform.rotation = Quaternion.Euler(0f, 0f, 30f);
        scene.Run(0.05f);
        Assert.InRange(Vector3.SignedAngle(Vector3.up, scene.boat.transform.up, scene.boat.transform.forward), 1f, 29f);

        Place(new Vector3(0f, 0f, -10f));
        scene.Run(0.45f);
        Vector3 attach = scene.dock.transform.TransformPoint(new Vector3(-0.3f, 3.5f, -15f));
        scene.dock.Use(scene.use, out bool _);
        Vector3 moored = scene.boat.transform.localPosition;
        scene.Run(0.5f);
        Vector3 at = scene.boat.transform.position;
        Assert.Equal(moored.z, scene.boat.transform.localPosition.z, 3);
        Assert.Equal(scene.ocean.GetHeightAtPos(at), at.y, 3);
        Assert.True(Vector3.Distance(scene.rope.transform.InverseTransformPoint(attach), scene.rope.GetPosition(1)) < 1e-3f);
    }

    [Fact]
    public void TheHeadlightSwitchesOnlyFromTheHelm()
    {
        InputAction toggle = scene.input.Boat.Headlight;
        Press(toggle);
        Assert.False(scene.headlight.enabled);
        UseHelm();
        Press(toggle);
        Assert.True(scene.headlight.enabled);
        Press(toggle);
        Assert.False(scene.headlight.enabled);
    }

    [Fact]
    public void AHardLandingShakesAndSplashesButABumpDoesNot()
    {
        ParticleSystem spray = ((ParticleGroup)scene.boatController.Get("landParticles")).GetComponentInChildren<ParticleSystem>();
        // A stop from 3 m/s gives a land speed of 1.5, under the threshold of 2.
        Land(3f);
        Assert.False(spray.isPlaying);
        Assert.Equal(0f, (float)scene.cameraShake.Get("shakeAmount"));
        Land(20f);
        Assert.True(spray.isPlaying);
        Assert.Equal(1f, (float)scene.cameraShake.Get("shakeAmount"), 1);
    }

    [Fact]
    public void CollisionsHurtOnlyInAFightOncePerPeakAndAtZeroTheBoatDies()
    {
        UseHelm();
        Hit(100f);
        Assert.Equal(100f, scene.health.Value);
        Focus();
        // An impulse of 100 deals 8; 1000 is capped at 20, of which 12 exceed the window's peak.
        Hit(100f);
        Assert.Equal("92 hp", scene.healthText.text);
        Hit(1000f);
        Assert.Equal(80f, scene.health.Value, 3);
        Assert.Equal(0.1f, Time.timeScale, 3);
        scene.Run(2.1f);
        scene.boatController.TakeDamage(Damage(DamageType.Explosive, 100f));
        Assert.Equal(80f, scene.health.Value, 3);
        scene.boatController.TakeDamage(Damage(DamageType.Collision, 100f));
        Assert.Equal(0f, scene.health.Value);
        Assert.False(scene.boatController.Controlled);
        Assert.False(scene.buoyancy.enabled);
        Assert.Equal(0f, scene.boatController.Repair(5f));
    }

    [Fact]
    public void TheRepairToolHealsAtFivePerSecondAndDamageRestartsItsPitch()
    {
        Equip(2);
        AimTool(scene.repairTool, scene.repairPoint.transform.position);
        Material sparks = (Material)scene.repairTool.Get("sparksMaterial");
        AudioSource weld = (AudioSource)scene.repairTool.Get("source");
        Color general = (Color)scene.repairTool.Get("generalColour");
        scene.input.Player.Fire.Press();
        scene.Run(1f);
        // At full health there is nothing to mend and the sparks keep the general colour.
        Assert.Equal(100f, scene.health.Value);
        Assert.Equal(general, sparks.GetColor("_EmissionColor"));
        Focus();
        scene.boatController.TakeDamage(Damage(DamageType.Collision, 90f));
        // The weld's pitch, near 1 after a second, starts again from 0.9.
        scene.Run(0.5f);
        Assert.True(weld.pitch < 0.95f);
        float health = scene.health.Value;
        scene.Run(1f);
        Assert.Equal(health + 5f, scene.health.Value, 3);
        Color repair = (Color)scene.repairTool.Get("repairColour");
        Assert.Equal(Color.Lerp(repair, general, Mathf.Pow(scene.health.Value / 100f, 0.3f)), sparks.GetColor("_EmissionColor"));

        scene.input.Player.Fire.Release();
        Assert.False(scene.repairTool.GetComponent<Animator>().GetBool("Using"));
    }

    [Fact]
    public void AnEmpStopsTheEngineHeadlightAndRadarUntilRecovery()
    {
        MeshRenderer screen = scene.radarButton.GetComponent<MeshRenderer>();
        Material radar = screen.sharedMaterial;
        UseHelm();
        scene.input.Boat.Throttle.SetValue(1f);
        scene.emp.EMPHit();
        Press(scene.input.Boat.Headlight);
        scene.Run(1f);
        Assert.True(scene.boatBody.velocity.z < 0.1f);
        Assert.False(scene.headlight.enabled);
        Assert.Same(scene.radarButton.Get("empMaterial"), screen.sharedMaterial);

        scene.emp.EMPRecover();
        Press(scene.input.Boat.Headlight);
        scene.Run(1f);
        Assert.True(scene.boatBody.velocity.z > 1f);
        Assert.True(scene.headlight.enabled);
        Assert.Same(radar, screen.sharedMaterial);
    }

    // Deform's caller, a hull damage hook, is missing from the game; it is called as that would.
    [Fact]
    public void DeformingPushesBonesByTheForceOverTheSquaredDistance()
    {
        Transform near = new GameObject("Near").transform;
        Transform far = new GameObject("Far").transform;
        far.position = new Vector3(3.5f, 0f, 0f);
        DamageDeform deform = new GameObject("Hull").AddComponent<DamageDeform>().Set("bones", new[] { near, far });
        deform.Deform(new DamageData(DamageType.Collision, 10f, new Vector3(0f, 0f, 9f), new Vector3(0.5f, 0f, 0f), null, null));
        // Within 1 unit the full force, capped there; 3 units away 1/9 of it.
        Assert.Equal(9f, near.position.z, 5);
        Assert.Equal(1f, far.position.z, 5);
    }

    private static void Press(InputAction action)
    {
        action.Press();
        action.Release();
    }

    private void UseHelm()
    {
        scene.Aim(scene.helm.transform.position);
        Press(scene.input.Player.UseInteract);
    }

    private void Equip(int switches)
    {
        for (int i = 0; i < switches; i++)
        {
            Press(scene.input.Player.SwitchTool);
        }
        scene.Run(0.3f);
    }

    // Turns the camera so the tool's own ray, from beside the camera, runs through the point.
    private void AimTool(Tool tool, Vector3 point)
    {
        for (int i = 0; i < 4; i++)
        {
            scene.camera.transform.rotation = Quaternion.LookRotation(point - tool.transform.position);
        }
        scene.Run(0.05f);
    }

    // Swings the camera about the lever's axis, turning the point it pulls by the angle.
    private void Drag(Transform handle, float degrees)
    {
        Quaternion turn = Quaternion.AngleAxis(degrees, handle.parent.right);
        Transform cam = scene.camera.transform;
        cam.SetPositionAndRotation(handle.position + turn * (cam.position - handle.position), turn * cam.rotation);
    }

    private void Focus()
    {
        GameObject monster = new GameObject("Monster");
        monster.SetActive(false);
        scene.focussedMonster.Focussed = monster.AddComponent<SeaMonster>();
    }

    private static DamageData Damage(DamageType type, float amount) => new DamageData(type, amount, Vector3.zero, Vector3.zero, null, null);

    // The boat strikes the quay.
    private void Hit(float impulse)
    {
        ContactPoint contact = new ContactPoint(scene.boat.transform.position, Vector3.right, scene.hull);
        scene.boat.SendMessage("OnCollisionEnter", new Collision(scene.dock.GetComponent<Collider>(), new[] { contact }, -impulse * Vector3.right));
    }

    // A fall stopped dead, as striking something solid does.
    private void Land(float speed)
    {
        scene.boatBody.velocity = Vector3.down * speed;
        scene.Run(1f / 60f);
        scene.boatBody.velocity = Vector3.zero;
        scene.Run(1f / 60f);
    }

    private void Place(Vector3 position)
    {
        scene.boat.transform.SetPositionAndRotation(position, Quaternion.identity);
        scene.boatBody.velocity = Vector3.zero;
        scene.boatBody.angularVelocity = Vector3.zero;
    }
}
