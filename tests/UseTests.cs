/*
 * Drives a built PlayScene the way a player would. Each test places the boat at sea or alongside
 * the quay, points the camera with Aim, then presses and releases the UseInteract input. It then
 * checks parenting, highlight keywords, open panels and the equipment's canUse flag. Every test
 * builds its own scene and advances time through scene.Run. Fields such as canUse, radarPoints and
 * clickSource are read and written by name through Get and Set.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>J11–J17, J35–J38: using things aboard and on the quay; radar, compass, speedometer.</summary>
public class UseTests : GameTest
{
    /// <summary>
    /// Shader keyword a target's material carries while it is highlighted; the tests read it on
    /// each renderer's own material instance.
    /// </summary>
    private const string Lit = "USE_HIGHLIGHT";

    [Fact]
    public void AimHighlightsAndUseTakesAndReleasesTheFocus()
    {
        // At z -10 the boat lies at sea, away from the quay, so only the things aboard are used
        // here.
        PlayScene scene = Scene(-10f);
        // Reading .material gives each renderer its own instance, so the keyword checks below see
        // only that object's highlight.
        Material hold = scene.storage.GetComponent<MeshRenderer>().material;
        Material helm = scene.helm.GetComponent<MeshRenderer>().material;
        // Aiming alone lights the hold; no press is needed for the highlight.
        scene.Aim(scene.storage.transform.position);
        Assert.True(hold.IsKeywordEnabled(Lit));
        // Taking the helm moves the highlight from the hold to the helm, parents the player to the
        // helm anchor and clears canUse.
        Use(scene, scene.helm);
        Assert.False(hold.IsKeywordEnabled(Lit));
        Assert.True(helm.IsKeywordEnabled(Lit));
        Assert.Same(scene.helmAnchor, scene.player.transform.parent);
        Assert.False(Usable(scene));
        // Using the focussed helm again lets go of it.
        Use(scene);
        // Letting go puts the player back under the engine's COM transform and frees the tools
        // again.
        Assert.Same(scene.engine.COM, scene.player.transform.parent);
        Assert.True(Usable(scene));

        // So does a use aimed at the sky; one more, with nothing held, does nothing.
        Use(scene);
        // The use just before this, still aimed at the helm, took it once more; this aim, 10 units
        // up and 1 ahead in world axes, meets nothing, so the next use lets go and the one after
        // has nothing to act on.
        scene.Aim(scene.camera.transform.position + new Vector3(0f, 10f, 1f));
        Assert.False(helm.IsKeywordEnabled(Lit));
        Use(scene);
        Use(scene);
        Assert.False(scene.boatController.Controlled);
    }

    [Fact]
    public void TheDockIsRefusedInAFightElseMooresAndCastsOff()
    {
        // At z 20 the boat lies alongside the shop, so the quay can be aimed at from the deck.
        PlayScene scene = Scene(20f);
        // Counters for the dock's callbacks: mooring should fire the trigger once and casting off
        // the finish once.
        int triggered = 0, finished = 0;
        scene.dock.OnTriggerAction = () => triggered++;
        scene.dock.OnFinishAction = () => finished++;
        // The dock's first child is the sign that shows while the boat is moored.
        GameObject sign = scene.dock.transform.GetChild(0).gameObject;
        // Deck position before mooring, compared after casting off to show the walk back ends
        // where it began.
        Vector3 deck = scene.player.transform.localPosition;
        // A focussed SeaMonster counts as a fight: the use is refused, so the boat stays dynamic
        // and the sign hidden.
        scene.focussedMonster.Focussed = Node(null, Vector3.zero).AddComponent<SeaMonster>();
        Dock(scene);
        Assert.False(scene.boatBody.isKinematic || sign.activeSelf);

        scene.focussedMonster.Focussed = null;
        Dock(scene);
        // Mooring makes the boat body kinematic and shows the sign and the rope.
        Assert.True(sign.activeSelf && scene.boatBody.isKinematic && scene.rope.gameObject.activeSelf);
        Assert.Same(scene.dock.transform, scene.boat.transform.parent);
        Assert.Same(scene.dock.transform, scene.player.transform.parent);
        // After the one-second move the player stands at local (1.5, 3.5, 0) under the dock.
        Near(new Vector3(1.5f, 3.5f, 0f), scene.player.transform.localPosition);
        Assert.False(Usable(scene));
        Assert.Equal((1, 0), (triggered, finished));

        // Casting off with no wait: the finish callback fires at once and the sign goes, while the
        // player is still on the way back.
        Dock(scene, 0f);
        Assert.Equal(1, finished);
        Assert.False(sign.activeSelf);
        // A use while the player is still on the way back does not dock again.
        Use(scene);
        scene.Run(1f);
        // A second later the boat is dynamic again, the rope hidden and the player back on the
        // deck under the engine's COM.
        Assert.False(scene.boatBody.isKinematic || scene.rope.gameObject.activeSelf);
        Assert.Same(scene.engine.COM, scene.player.transform.parent);
        Near(deck, scene.player.transform.localPosition);
        Assert.True(Usable(scene));
    }

    [Fact]
    public void AUseDuringTheDockingMoveChangesNothing()
    {
        PlayScene scene = Scene(20f);
        int finished = 0;
        scene.dock.OnFinishAction = () => finished++;
        // A zero wait leaves the docking move running, so the second Dock below lands in the
        // middle of it.
        Dock(scene, 0f);
        Dock(scene);
        // The second use neither cast off nor fired the finish callback; the boat stays moored.
        Assert.True(scene.dock.transform.GetChild(0).gameObject.activeSelf && scene.boatBody.isKinematic);
        Assert.Equal(0, finished);
    }

    [Fact]
    public void ALightSwitchTogglesTheLampAndKeepsTheHelm()
    {
        PlayScene scene = Scene(-10f);
        // An inactive child under the headlight; the switch is expected to show and hide it along
        // with the light.
        GameObject glow = Node(scene.headlight.transform, Vector3.zero);
        // A small box on the boat that the aim ray can hit while the player holds the helm.
        GameObject button = Node(scene.boat.transform, new Vector3(-0.9f, 2f, -0.5f));
        button.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.1f);
        // The switch needs a renderer and material to carry the highlight keyword.
        button.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        LightInteraction lamp = button.AddComponent<LightInteraction>().Set("toggleLight", scene.headlight);
        // Activating after Set wakes the LightInteraction with its light already assigned.
        button.SetActive(true);

        Use(scene, scene.helm);
        // Using the switch from the helm lights the lamp without giving up the helm.
        Use(scene, lamp);
        Assert.True(scene.headlight.enabled && glow.activeSelf);
        Assert.True(scene.boatController.Controlled);
        // The aim still rests on the switch, so this plain use toggles the lamp back off.
        Use(scene);
        Assert.False(scene.headlight.enabled || glow.activeSelf);
    }

    [Fact]
    public void TheRadarButtonClicksThroughTheZoomLevels()
    {
        PlayScene scene = Scene(-10f);
        int finished = 0;
        scene.radarButton.OnFinishAction = () => finished++;
        // Emissive renderers of the radar; once the zoom wraps back to the base range the test
        // expects the first lit white and the third dark.
        MeshRenderer[] lights = (MeshRenderer[])scene.radar.Get("radarMaterials");
        // Without the upgrade the zoom stays at the base range.
        Use(scene, scene.radarButton);
        Assert.Equal(100f, scene.radar.RadarRange);
        // The click sound plays even when the zoom cannot change.
        Assert.True(((AudioSource)scene.radarButton.Get("clickSource")).isPlaying);

        scene.upgrades.RadarDistanceLevel = 2;
        // The first press gives 100 + 1 * 1.5 * 100 = 250; the press after the top level wraps
        // back to 100.
        float[] ranges = new float[3];
        for (int i = 0; i < ranges.Length; i++)
        {
            Use(scene);
            ranges[i] = scene.radar.RadarRange;
        }
        // 100 + 2 * 1.5 * 100 = 400, then back to the start.
        Assert.Equal(new[] { 250f, 400f, 100f }, ranges);
        Assert.Equal(Color.white, lights[0].material.GetColor("_EmissionColor"));
        Assert.Equal(Color.black, lights[2].material.GetColor("_EmissionColor"));
        // The finish callback fires on every press, counting the one made before the upgrade: 1 +
        // 3 = 4.
        Assert.Equal(4, finished);
    }

    [Fact]
    public void TheRadarPingsEachSecondAsLoudAsItIsFaced()
    {
        PlayScene scene = PlayScene.Build();
        Transform eye = scene.camera.transform;
        // Unit direction from the camera to the radar button; the ping volume follows how closely
        // the camera faces along it.
        Vector3 to = (scene.radarButton.transform.position - eye.position).normalized;
        // 25.8 degrees off the radar the dot is 0.9, so the volume is 5 * 0.9 - 4 = 0.5.
        eye.rotation = Quaternion.LookRotation(Quaternion.AngleAxis(25.842f, Vector3.Cross(to, Vector3.up)) * to);
        // A quarter second is enough for the first ping to have spawned under the button.
        scene.Run(0.25f);
        Assert.Equal(0.5f, Ping(scene).volume, 3);
        // Facing straight away gives a dot of -1, so 5 * -1 - 4 = -9.
        eye.rotation = Quaternion.LookRotation(-to);
        // The next ping, facing away, gets a negative volume and plays silent.
        scene.Run(1f);
        // An AudioSource holds a negative volume as 0.
        Assert.Equal(0f, Ping(scene).volume);
    }

    [Fact]
    public void TheShopTakesTheFocusAndKeepsTheToolsBlocked()
    {
        PlayScene scene = Scene(20f);
        GameObject window = scene.shopUI.transform.GetChild(0).gameObject;
        // The sparkles under the storage play while it sits in the shop's trigger.
        ParticleSystem sparkles = scene.storage.GetComponentInChildren<ParticleSystem>();
        Assert.True(scene.storage.InShop && sparkles.isPlaying);
        // The storage is opened first, so the dock use below can be shown not to close it.
        Use(scene, scene.storage);
        // The dock takes no focus, so the storage stays open.
        Dock(scene);
        Assert.True(scene.storageUI.Open);

        // Using the shop closes the storage panel, opens the shop window and blocks the tools.
        Use(scene, scene.shop);
        Assert.True(window.activeSelf);
        Assert.False(scene.storageUI.Open);
        Assert.False(Usable(scene));
        // A plain use closes the shop window and frees the tools.
        Use(scene);
        Assert.True(!window.activeSelf && Usable(scene));

        // Only a collider holding the storage clears the flag as it leaves the trigger.
        scene.shop.SendMessage("OnTriggerExit", scene.helm.GetComponent<Collider>());
        Assert.True(scene.storage.InShop);
        // The hull holds the storage, so its exit clears InShop and stops the sparkles.
        scene.shop.SendMessage("OnTriggerExit", scene.hull);
        Assert.False(scene.storage.InShop || sparkles.isPlaying);
    }

    [Fact]
    public void TheHoldOpensItsStorageInPlaceOfTheHelm()
    {
        PlayScene scene = Scene(-10f);
        Use(scene, scene.helm);
        // Using the hold from the helm gives up the helm: the storage opens and the controller is
        // no longer controlled.
        Use(scene, scene.storage);
        Assert.True(scene.storageUI.Open);
        Assert.False(scene.boatController.Controlled || Usable(scene));
        // A plain use closes the storage and frees the tools.
        Use(scene);
        Assert.True(!scene.storageUI.Open && Usable(scene));
    }

    [Fact]
    public void TalkingBlocksTheToolsUntilUsedAgain()
    {
        PlayScene scene = Scene(20f);
        GameObject box = scene.dialogueManager.transform.GetChild(0).gameObject;
        // Mooring first puts the player on the quay, where the shop and the npc are then used.
        Dock(scene);
        Use(scene, scene.shop);
        // Talking to the npc closes the shop window, opens the dialogue box with the speaker's
        // name in its first child's Text and disables the player camera.
        Use(scene, scene.npc);
        Assert.True(box.activeSelf);
        Assert.Equal("Old Fisher", box.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text);
        Assert.False(scene.playerCamera.enabled || scene.shopUI.transform.GetChild(0).gameObject.activeSelf);
        Assert.False(Usable(scene));
        // A plain use closes the box and gives back the camera and the tools.
        Use(scene);
        Assert.False(box.activeSelf);
        Assert.True(scene.playerCamera.enabled && Usable(scene));
    }

    [Fact]
    public void TheRadarShowsEightBeaconsUntilTheBoatSinks()
    {
        PlayScene scene = Scene(-10f);
        // Map from each Beacon to its UI point on the radar screen.
        Dictionary<Beacon, RectTransform> points = (Dictionary<Beacon, RectTransform>)scene.radar.Get("radarPoints");
        Beacon shop = scene.shop.GetComponent<Beacon>();
        GameObject shopPoint = points[shop].gameObject;
        // Disabling the shop's beacon hides its point at once, before any frame runs.
        shop.enabled = false;
        Assert.False(shopPoint.activeSelf);

        // One beacon two ranges out, past the kill distance, then nine in range.
        Beacon[] beacons = new Beacon[10];
        for (int i = 0; i < beacons.Length; i++)
        {
            // Beacon 0 sits at local x 200 and the others at (5i, 0, 40) under the boat, each
            // coloured with red 0.1i and green 0.5.
            GameObject go = Node(scene.boat.transform, i == 0 ? new Vector3(200f, 0f, 0f) : new Vector3(5f * i, 0f, 40f));
            beacons[i] = go.AddComponent<Beacon>().Set("colour", new Color(0.1f * i, 0.5f, 0f));
            go.SetActive(true);
        }
        // One frame lets the radar pick up the new beacons.
        scene.Run(1f / 60f);
        Vector4[] pulse = Pulse(scene);
        // Each pulse slot packs the position over the 100 range with the colour: beacon 1 at (5,
        // 40) with colour (0.1, 0.5) gives (0.05, 0.4, 0.1, 0.5), and slot 7 holds beacon 8.
        Near(new Vector4(0.05f, 0.4f, 0.1f, 0.5f), pulse[0]);
        Near(new Vector4(0.4f, 0.4f, 0.8f, 0.5f), pulse[7]);
        // The UI point uses the same fractions of the screen size.
        Near(new Vector2(0.05f * Screen.width, 0.4f * Screen.height), points[beacons[1]].anchoredPosition);

        // With a monster focussed, 500 lightning damage is dealt; beacon 1 is then moved, and the
        // first pulse slot is expected to stay unchanged.
        scene.focussedMonster.Focussed = Node(null, Vector3.zero).AddComponent<SeaMonster>();
        scene.boatController.TakeDamage(new DamageData(DamageType.Lightning, 500f, Vector3.down, Vector3.zero, null, null));
        beacons[1].transform.localPosition = new Vector3(50f, 0f, 0f);
        scene.Run(1f / 60f);
        Assert.Equal(pulse[0], Pulse(scene)[0]);
    }

    [Fact]
    public void TheCompassAndSpeedometerReadTheHeadingAndSpeed()
    {
        PlayScene scene = Scene(-10f);
        Transform needle = (Transform)scene.compass.Get("needlePivot");
        Transform dial = (Transform)scene.speedometer.Get("needle");
        // With a rest angle of -90 the dial reads -90 plus speed times 80 degrees.
        scene.speedometer.Set("restAngle", -90f);
        // Paused frames, so the needles read the heading and velocity as set.
        Time.timeScale = 0f;
        // The needle turns by minus the heading, so 30 shows as -30, wrapping to 330.
        scene.boat.transform.rotation = Quaternion.Euler(0f, 30f, 0f);
        scene.boatBody.velocity = new Vector3(3f, 0f, 4f);
        scene.Run(1f / 60f);
        Assert.Equal(330f, needle.localEulerAngles.y, 2);
        // 5 units/s at 80 adds 400 degrees: -90 + 400 = 310.
        Assert.Equal(310f, dial.localEulerAngles.z, 2);

        // Going astern counts as speed too.
        scene.boat.transform.rotation = Quaternion.Euler(0f, -120f, 0f);
        // A speed of 1 astern reads like forward: -90 + 1 * 80 = -10, shown as 350, while heading
        // -120 puts the needle at 120.
        scene.boatBody.velocity = -scene.boat.transform.forward;
        scene.Run(1f / 60f);
        Assert.Equal(120f, needle.localEulerAngles.y, 2);
        Assert.Equal(350f, dial.localEulerAngles.z, 2);
    }

    // The boat starts at z: -10 at sea, 20 alongside the shop.
    private static PlayScene Scene(float z)
    {
        // The scene is stepped for one second after the boat is placed, so every test starts from
        // a scene that has already run.
        PlayScene scene = PlayScene.Build();
        scene.boat.transform.position = new Vector3(0f, 0f, z);
        scene.Run(1f);
        return scene;
    }

    /// <summary>
    /// With no target the aim stays where it last was, so a plain Use acts on whatever was aimed at
    /// last; the press and release make one full click.
    /// </summary>
    private static void Use(PlayScene scene, Component target = null)
    {
        if (target != null)
            scene.Aim(target.transform.position);
        scene.input.Player.UseInteract.Press();
        scene.input.Player.UseInteract.Release();
    }

    // Uses the quay (aiming level from the boat, down from the quay) and waits for the move.
    private static void Dock(PlayScene scene, float wait = 1f)
    {
        Vector3 eye = scene.camera.transform.position;
        scene.Aim(new Vector3(2.7f, Mathf.Min(eye.y, 2.8f), eye.z));
        Use(scene);
        // The wait lets the docking move run; a zero wait leaves it unfinished.
        scene.Run(wait);
    }

    /// <summary>
    /// The equipment's canUse flag, false while a focus blocks the tools.
    /// </summary>
    private static bool Usable(PlayScene scene) => (bool)scene.equipment.Get("canUse");

    // Inactive, so fields are set before it wakes.
    private static GameObject Node(Transform parent, Vector3 local)
    {
        GameObject go = new GameObject("Node");
        go.SetActive(false);
        // With worldPositionStays false the local position is relative to the parent; a null
        // parent leaves the node at the scene root.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = local;
        return go;
    }

    /// <summary>
    /// The ping is a OneShotAudio spawned under the radar button; with none yet, the
    /// null-conditional gives null.
    /// </summary>
    private static AudioSource Ping(PlayScene scene) => scene.radarButton.GetComponentInChildren<OneShotAudio>()?.GetComponent<AudioSource>();

    /// <summary>
    /// The positions array read back from the radar's pulse material.
    /// </summary>
    private static Vector4[] Pulse(PlayScene scene) => ((Material)scene.radar.Get("pulseMaterial")).GetVectorArray("_Positions");

    /// <summary>
    /// Sums the absolute differences of all four components against a 0.01 tolerance; Vector2 and
    /// Vector3 arguments widen to Vector4 with zero in the extra components.
    /// </summary>
    private static void Near(Vector4 e, Vector4 a) => Assert.True(Mathf.Abs(e.x - a.x) + Mathf.Abs(e.y - a.y) + Mathf.Abs(e.z - a.z) + Mathf.Abs(e.w - a.w) < 0.01f, $"{e} != {a}");
}
