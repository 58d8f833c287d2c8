using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// The play scene, made as Unity loads it: the project's assets, then every object built inactive
/// with its components and serialized fields, then activated so Awake runs after the fields are set.
/// The boat starts at (0, 0, -10) heading +z along a quay at x 2.6..3.4; the shop on the quay is at
/// z 30 and its trigger covers the water from z 5 to 65.
/// </summary>
public class PlayScene
{
    // Assets
    public InputSO inputSO;
    public PlayerInput input;
    public Upgrades upgrades;
    public FloatSO money;
    public FloatSO health;
    public FocussedMonster focussedMonster;
    public BoolSO hasExplosiveHarpoon;
    public FishData[] fish;
    public MonsterJournal monsterEntry;
    public FishJournal[] fishEntries;
    public DialogueData dialogue;

    // Managers
    public Ocean ocean;
    public AudioPool audioPool;
    public AudioManager audioManager;
    public MusicManager musicManager;
    public TimeManager timeManager;
    public WeatherManager weatherManager;
    public LightningSpawner lightning;
    public EnvironmentManager environmentManager;
    public DynamicColourGrading colourGrading;
    public PauseManager pauseManager;
    public Radar radar;
    public DiscoverAlert discoverAlert;
    public DialogueManager dialogueManager;

    // Boat
    public GameObject boat;
    public Rigidbody boatBody;
    public BoxCollider hull;
    public PlayerBoatController boatController;
    public BoatEngine engine;
    public BuoyancyVolumeApproximation buoyancy;
    public EMPParent emp;
    public UseControls helm;
    public Transform helmAnchor;
    public RotationControlInteraction wheel;
    public RotationControlInteraction throttleLever;
    public BoatStorage storage;
    public RadarInteraction radarButton;
    public RepairCollider repairPoint;
    public Speedometer speedometer;
    public Compass compass;
    public Light headlight;
    public LineRenderer rope;

    // Player
    public PlayerController player;
    public CameraShake cameraShake;
    public Camera camera;
    public PlayerCamera playerCamera;
    public PlayerUseInteraction use;
    public CameraZoom zoom;
    public ScreenDrops screenDrops;
    public PlayerEquipment equipment;
    public HarpoonThrowing harpoon;
    public FishingRod rod;
    public Bait bait;
    public RepairTool repairTool;
    public PlayerPhysicsInteraction grabTool;

    // World
    public UseDock dock;
    public Shop shop;
    public BoxCollider shopTrigger;
    public DialogueInteraction npc;

    // UI
    public StorageUI storageUI;
    public SelectedDetailsUI selectedDetails;
    public InputField dropInput;
    public Button sellButton;
    public Button dumpButton;
    public Button allButton;
    public ShopUI shopUI;
    public ShopItemDetails shopDetails;
    public Button buyButton;
    public Text moneyText;
    public Text healthText;
    public FishInfoUI fishInfo;
    public Text fishInfoText;
    public EquipSlotUI[] equipSlots;
    public Journal journal;
    public Button journalButton;
    public Button closeJournalButton;
    public JournalEntryDetailsUI journalDetails;

    private readonly List<GameObject> roots = new List<GameObject>();
    private Transform prefabs;
    private bool boatInShop;

    public static PlayScene Build()
    {
        PlayScene scene = new PlayScene();
        scene.prefabs = new GameObject("Prefabs").transform;
        scene.prefabs.gameObject.SetActive(false);
        scene.BuildAssets();
        scene.BuildManagers();
        scene.BuildBoat();
        scene.BuildPlayer();
        scene.BuildWorld();
        scene.BuildUI();
        foreach (GameObject root in scene.roots)
        {
            root.SetActive(true);
        }
        scene.input = (PlayerInput)scene.inputSO.Input;
        return scene;
    }

    /// <summary>
    /// Runs frames of 1/60 s; as the engine would, it tells the shop's trigger when the boat's hull
    /// enters or leaves it.
    /// </summary>
    public void Run(float seconds)
    {
        for (float t = 0f; t < seconds - 1e-5f; t += 1f / 60f)
        {
            EngineLoop.Step(1f / 60f);
            Vector3 p = shopTrigger.transform.InverseTransformPoint(hull.transform.TransformPoint(hull.center)) - shopTrigger.center;
            Vector3 half = shopTrigger.size * 0.5f;
            bool inside = Mathf.Abs(p.x) <= half.x && Mathf.Abs(p.y) <= half.y && Mathf.Abs(p.z) <= half.z;
            if (inside != boatInShop)
            {
                boatInShop = inside;
                shop.SendMessage(inside ? "OnTriggerEnter" : "OnTriggerExit", hull);
            }
        }
    }

    /// <summary>
    /// Turns the camera toward a point for a few frames, so the physics steps' raycasts see it.
    /// </summary>
    public void Aim(Vector3 point)
    {
        for (int i = 0; i < 3; i++)
        {
            camera.transform.rotation = Quaternion.LookRotation(point - camera.transform.position);
            Run(1f / 60f);
        }
    }

    /// <summary>
    /// A left click on a UI object, as the event system sends it to the handler under the pointer.
    /// </summary>
    public static void Click(IPointerClickHandler handler, GameObject hovered)
    {
        PointerEventData data = new PointerEventData(null) { button = PointerEventData.InputButton.Left };
        data.hovered.Add(hovered);
        handler.OnPointerClick(data);
    }

    private void BuildAssets()
    {
        inputSO = ScriptableObject.CreateInstance<InputSO>();
        upgrades = ScriptableObject.CreateInstance<Upgrades>();
        money = ScriptableObject.CreateInstance<FloatSO>();
        health = ScriptableObject.CreateInstance<FloatSO>();
        focussedMonster = ScriptableObject.CreateInstance<FocussedMonster>();
        hasExplosiveHarpoon = ScriptableObject.CreateInstance<BoolSO>();
        fish = new[] { Fish("Cod", 2f, 24f), Fish("Mackerel", 1f, 20f), Fish("Tuna", 12f, 60f) };

        monsterEntry = ScriptableObject.CreateInstance<MonsterJournal>()
            .Set("title", "Octopus").Set("description", "A giant that sleeps under the reef.")
            .Set("knowsWeakPoints", new bool[2]).Set("weakPoints", new[] { "Eyes", "Tentacle tips" });
        Resources.Add("Journal", monsterEntry);
        fishEntries = new FishJournal[fish.Length];
        for (int i = 0; i < fish.Length; i++)
        {
            fishEntries[i] = ScriptableObject.CreateInstance<FishJournal>().Set("title", fish[i].name).Set("data", fish[i]);
            Resources.Add("Journal", fishEntries[i]);
        }

        DialogueData lore = Dialogue(new[] { "Strike its eyes with a harpoon." }, new[] { new DialogueData.Option("Thanks", null) });
        dialogue = Dialogue(new[] { "Ahoy there.", "They say a great octopus sleeps under the reef." },
            new[] { new DialogueData.Option("Tell me more", lore), new DialogueData.Option("Goodbye", null) })
            .Set("discover", monsterEntry).Set("weakPointDiscover", new[] { 0 });
    }

    private void BuildManagers()
    {
        Transform m = Root("Managers").transform;
        Add<InputManager>("Input", m).Set("playerInput", inputSO);
        ocean = Add<Ocean>("Ocean", m).Set("oceanMaterial", Mat());

        GameObject oneShot = Prefab("One Shot Audio");
        audioPool = Add<AudioPool>("Audio Pool", m).Set("oneShotPrefab", oneShot.AddComponent<OneShotAudio>());
        FloatSO volume = ScriptableObject.CreateInstance<FloatSO>().Set("value", 1f);
        audioManager = Add<AudioManager>("Audio", m).Set("sfxMixer", new AudioMixer()).Set("volume", volume);
        musicManager = Add<MusicManager>("Music", m).Set("currentSong", ScriptableObject.CreateInstance<CurrentSong>());
        timeManager = Add<TimeManager>("Time", m).Set("sun", Add<Light>("Sun", m));

        Material clouds = Mat();
        GameObject line = Prefab("Line Lightning");
        line.AddComponent<LineRenderer>().sharedMaterial = Mat();
        line.AddComponent<LineLightning>().Set("thunder", Sound("Thunder"));
        GameObject flash = Prefab("Lightning Light");
        flash.AddComponent<Light>();
        GameObject strike = Prefab("Lightning Strike");
        strike.AddComponent<MeshRenderer>().sharedMaterial = Mat();
        strike.AddComponent<Lightning>().Set("audioData", Sound("Far Thunder")).Set("lightningLight", Add<Light>("Light", strike.transform))
            .Set("cloud", Solid("Cloud", strike.transform, new Vector3(0f, 100f, 0f), Vector3.zero).GetComponent<MeshRenderer>());
        lightning = Add<LightningSpawner>("Lightning", m).Set("clouds", clouds)
            .Set("lineLightningPrefab", line).Set("lightPrefab", flash).Set("strikePrefab", strike);
        weatherManager = Add<WeatherManager>("Weather", m).Set("clouds", clouds).Set("atmosphere", Mat()).Set("lightning", lightning);

        environmentManager = Add<EnvironmentManager>("Environment", m);
        colourGrading = Add<DynamicColourGrading>("Colour Grading", m).Set("defaultProfile", ScriptableObject.CreateInstance<PostProcessProfile>());
        colourGrading.Set("volume", colourGrading.gameObject.AddComponent<PostProcessVolume>()).Set("previousVolume", colourGrading.gameObject.AddComponent<PostProcessVolume>());
        pauseManager = Add<PauseManager>("Pause", m);
        radar = Add<Radar>("Radar", m).Set("pulseMaterial", Mat()).Set("upgrades", upgrades);
    }

    private void BuildBoat()
    {
        boat = Root("Boat");
        Transform b = boat.transform;
        b.position = new Vector3(0f, 0f, -10f);
        boatBody = boat.AddComponent<Rigidbody>();
        boatBody.mass = 10f;
        boatBody.drag = 0.5f;
        boatBody.angularDrag = 2f;
        hull = boat.AddComponent<BoxCollider>();
        hull.size = new Vector3(3f, 1.5f, 8f);
        boat.AddComponent<MeshRenderer>().sharedMaterial = Mat();
        Transform com = Node("COM", b, new Vector3(0f, -0.3f, 0f)).transform;

        // Three slices of four points under the hull; it floats with the lowest two under water.
        List<BuoyancyVolumeApproximation.Slice> slices = new List<BuoyancyVolumeApproximation.Slice>();
        for (int i = 0; i < 3; i++)
        {
            BuoyancyVolumeApproximation.Slice slice = new BuoyancyVolumeApproximation.Slice().Set("volumePerPoint", 18f);
            slice.Points.AddRange(new[] { new Vector2(-1.2f, -3f), new Vector2(1.2f, -3f), new Vector2(-1.2f, 3f), new Vector2(1.2f, 3f) });
            slices.Add(slice);
        }
        buoyancy = boat.AddComponent<BuoyancyVolumeApproximation>().Set("splashAudio", Sound("Splash")).Set("volumeSlices", slices)
            .Set("lowBounds", -0.75f).Set("highBounds", 0.25f).Set("torqueMult", 0.5f).Set("dragCoefficients", new Vector3(1f, 1f, 0.5f).normalized);

        GameObject engineRoom = Node("Engine", b, new Vector3(0.8f, 1f, -3.6f));
        AudioSource running = Source(engineRoom, Clip("Engine Running"), true);
        AudioSource idle = Source(engineRoom, Clip("Engine Idle"), true);
        wheel = Lever("Wheel", b, new Vector3(-0.3f, 1.95f, -0.6f), BoatEngine.ControlType.Wheel, Vector3.forward);
        throttleLever = Lever("Throttle", b, new Vector3(0.3f, 1.95f, -0.6f), BoatEngine.ControlType.Throttle, Vector3.right);
        // A turnFactor of 12 turns the boat about 30 degrees in 3 s of full steer at cruising speed.
        engine = boat.AddComponent<BoatEngine>().Set("rb", boatBody).Set("buoyancy", buoyancy).Set("com", com)
            .Set("engineSource", running).Set("idleEngineSource", idle).Set("engineStart", Sound("Engine Start"))
            .Set("upgrades", upgrades).Set("wheelInteraction", wheel).Set("throttleInteraction", throttleLever).Set("turnFactor", 12f);
        wheel.Set("engine", engine);
        throttleLever.Set("engine", engine);

        helmAnchor = Node("Helm Anchor", b, new Vector3(0f, 0.75f, -1.5f)).transform;
        headlight = Add<Light>("Headlight", b, new Vector3(0f, 1.2f, 3.9f));
        headlight.enabled = false;
        rope = Add<LineRenderer>("Rope", b, new Vector3(0f, 0.8f, 3.8f));
        rope.sharedMaterial = Mat();
        rope.gameObject.SetActive(false);
        boatController = boat.AddComponent<PlayerBoatController>().Set("engine", engine).Set("buoyancy", buoyancy).Set("rope", rope)
            .Set("fireParticles", Add<ParticleSystem>("Fire", engineRoom.transform)).Set("playerParent", helmAnchor)
            .Set("upgrades", upgrades).Set("headlight", headlight).Set("playerHealth", health).Set("focussed", focussedMonster)
            .Set("crashParticles", Effect("Crash", b)).Set("landParticles", Effect("Land Splash", b))
            .Set("damageSound", Sound("Damage")).Set("crashSound", Sound("Crash")).Set("landSound", Sound("Land")).Set("input", inputSO);
        emp = boat.AddComponent<EMPParent>();

        helm = Solid("Helm", b, new Vector3(0f, 1.3f, -0.5f), new Vector3(1.2f, 1.1f, 0.4f)).AddComponent<UseControls>().Set("controller", boatController);
        GameObject hold = Solid("Fish Hold", b, new Vector3(-0.8f, 1f, -2.9f), new Vector3(1.2f, 0.5f, 1.2f));
        storage = hold.AddComponent<BoatStorage>().Set("money", money).Set("shopParticles", Add<ParticleSystem>("Shop Sparkles", hold.transform));

        GameObject screen = Solid("Radar", b, new Vector3(0.8f, 1.7f, -0.5f), new Vector3(0.5f, 0.4f, 0.1f));
        MeshRenderer[] zoomLights = new MeshRenderer[4];
        for (int i = 0; i < zoomLights.Length; i++)
        {
            zoomLights[i] = Add<MeshRenderer>("Zoom " + i, screen.transform, new Vector3(-0.15f + 0.1f * i, -0.25f, 0f));
            zoomLights[i].sharedMaterial = Mat();
        }
        Camera radarCamera = Add<Camera>("Radar Camera", b, new Vector3(0f, 50f, 0f));
        radarCamera.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        radar.Set("boat", b).Set("radarCamera", radarCamera).Set("radarMaterials", zoomLights);
        radarButton = screen.AddComponent<RadarInteraction>().Set("radar", radar).Set("clickSource", Source(screen, null, false))
            .Set("click", Clip("Click")).Set("meshRenderer", screen.GetComponent<MeshRenderer>()).Set("empMaterial", Mat())
            .Set("radarPing", Sound("Ping"));

        EngineRepair repair = engineRoom.AddComponent<EngineRepair>().Set("boat", boatController);
        repairPoint = Solid("Repair Point", engineRoom.transform, Vector3.zero, new Vector3(0.8f, 0.6f, 0.6f)).AddComponent<RepairCollider>().Set("repair", repair);
        speedometer = Add<Speedometer>("Speedometer", b, new Vector3(0.4f, 1.7f, -0.5f));
        speedometer.Set("boat", boatBody).Set("needle", Node("Needle", speedometer.transform, Vector3.zero).transform);
        compass = Add<Compass>("Compass", b, new Vector3(-0.4f, 1.7f, -0.5f));
        compass.Set("needlePivot", Node("Needle", compass.transform, Vector3.zero).transform);
    }

    private void BuildPlayer()
    {
        // The player stands on the deck, under the boat's centre of mass, which undocking returns it to.
        GameObject body = Node("Player", engine.COM, new Vector3(0f, 1.05f, -2f));
        player = body.AddComponent<PlayerController>();
        cameraShake = Add<CameraShake>("Camera Shake", body.transform, new Vector3(0f, 1.6f, 0f)).Set("offset", new Vector3(0f, 1.6f, 0f));
        GameObject cam = Node("Camera", cameraShake.transform, Vector3.zero);
        camera = cam.AddComponent<Camera>();
        playerCamera = cam.AddComponent<PlayerCamera>();
        zoom = cam.AddComponent<CameraZoom>().Set("cam", camera);
        use = cam.AddComponent<PlayerUseInteraction>().Set("controller", player).Set("hitMask", (LayerMask)(-1))
            .Set("boat", boatController).Set("inputSO", inputSO);
        InsideZone cabin = Add<InsideZone>("Cabin", boat.transform, new Vector3(0f, 1.5f, -0.8f))
            .Set("radius", 2f).Set("cam", cam.transform).Set("outsideAudio", new AudioMixer());
        screenDrops = cam.AddComponent<ScreenDrops>().Set("zone", cabin).Set("splashMaterial", Mat()).Set("boat", boatBody).Set("buoyancy", buoyancy);
        boatController.Set("screenDrops", screenDrops);
        radarButton.Set("playerCamera", cam.transform);

        Transform tools = Node("Equipment", cam.transform, Vector3.zero).transform;
        harpoon = Add<HarpoonThrowing>("Harpoon Gun", tools, new Vector3(0.35f, -0.3f, 0.6f));
        harpoon.Set("harpoonPrefab", new[] { HarpoonPrefab(false), HarpoonPrefab(true) }).Set("parent", Node("Holder", harpoon.transform, Vector3.zero).transform)
            .Set("thrownParent", Root("Thrown Harpoons").transform).Set("boat", boat.transform).Set("throwAudio", Sound("Throw"))
            .Set("zoom", zoom).Set("breathOut", Sound("Breath")).Set("hasExplosiveHarpoon", hasExplosiveHarpoon);

        // The bait is put away (inactive) until the rod casts it.
        GameObject baitGO = new GameObject("Bait");
        baitGO.SetActive(false);
        bait = baitGO.AddComponent<Bait>();
        Rigidbody baitBody = bait.GetComponent<Rigidbody>();
        baitBody.mass = 0.1f;
        baitBody.isKinematic = true;
        bait.gameObject.AddComponent<SphereCollider>().radius = 0.1f;
        GameObject caught = Solid("Caught Fish", bait.transform, new Vector3(0f, -0.3f, 0f), Vector3.zero);
        caught.SetActive(false);
        bait.Set("cam", camera).Set("fish", caught.AddComponent<CaughtFish>());
        rod = Add<FishingRod>("Fishing Rod", tools, new Vector3(0.3f, -0.35f, 0.6f));
        rod.Set("bait", bait).Set("rodTip", Node("Tip", rod.transform, new Vector3(0f, 0.4f, 1.2f)).transform).Set("storage", storage).Set("fish", fish);

        GameObject repair = Node("Repair Tool", tools, new Vector3(0.3f, -0.3f, 0.5f));
        repair.AddComponent<Animator>();
        repairTool = repair.AddComponent<RepairTool>().Set("repairMask", (LayerMask)(-1)).Set("sparksMaterial", Mat())
            .Set("generalColour", new Color(1f, 0.8f, 0.4f)).Set("repairColour", new Color(0.3f, 1f, 0.4f))
            .Set("sparkLight", Add<Light>("Spark Light", repair.transform)).Set("sparks", Add<ParticleSystem>("Sparks", repair.transform))
            .Set("hitSparks", Add<ParticleSystem>("Hit Sparks", repair.transform)).Set("source", Source(repair, Clip("Welding"), true));

        GameObject grab = Node("Grab Tool", tools, new Vector3(0.3f, -0.3f, 0.5f));
        GameObject grabLine = Node("Grab Line", grab.transform, Vector3.zero);
        LineRenderer line = grabLine.AddComponent<LineRenderer>();
        line.sharedMaterial = Mat();
        grabTool = grab.AddComponent<PlayerPhysicsInteraction>().Set("interactUIParent", grabLine).Set("line", line)
            .Set("grabPoint", Node("Grab Point", grabLine.transform, Vector3.zero).transform)
            .Set("pullPoint", Node("Pull Point", grabLine.transform, Vector3.zero).transform).Set("hitMask", (LayerMask)(-1));

        equipment = tools.gameObject.AddComponent<PlayerEquipment>().Set("inputSO", inputSO)
            .Set("tools", new List<Tool> { harpoon, rod, repairTool, grabTool });
        player.Set("equipment", equipment);
        lightning.Set("player", body.transform);
    }

    private void BuildWorld()
    {
        // A quay wall along the boat's course, from the sea floor to 3 above the water.
        GameObject quayRoot = Root("Quay Side");
        GameObject quay = Solid("Quay", quayRoot.transform, new Vector3(3f, -0.5f, 30f), new Vector3(0.8f, 7f, 80f));
        GameObject moored = Node("Moored Sign", quay.transform, new Vector3(0f, 4f, 0f));
        moored.SetActive(false);
        dock = quay.AddComponent<UseDock>().Set("playerOffset", new Vector3(1.5f, 3.5f, 0f)).Set("ropeOffset", new Vector3(-0.3f, 3.5f, -15f))
            .Set("focussed", focussedMonster).Set("parent", quay.transform).Set("toggle", new[] { moored });

        // The shop's counter on the quay, and its trigger over the water from z 5 to 65.
        GameObject shopGO = Solid("Shop", quayRoot.transform, new Vector3(6.5f, 4f, 30f), new Vector3(1f, 1.2f, 3f));
        shop = shopGO.AddComponent<Shop>();
        shopTrigger = shopGO.AddComponent<BoxCollider>();
        shopTrigger.isTrigger = true;
        shopTrigger.center = new Vector3(-6.5f, -4f, 5f);
        shopTrigger.size = new Vector3(10f, 20f, 60f);
        shopGO.AddComponent<Beacon>().Set("colour", new Color(1f, 0.9f, 0.2f));

        npc = Solid("Old Fisher", quayRoot.transform, new Vector3(4.5f, 3.9f, 33f), new Vector3(0.6f, 1.8f, 0.6f))
            .AddComponent<DialogueInteraction>().Set("npcName", "Old Fisher").Set("dialogue", dialogue);

        // The floating origin moves everything but the managers back around the player.
        Add<OriginShifting>("Origin Shifting", ocean.transform.parent).Set("player", player.transform)
            .Set("world", new[] { boat.transform, (Transform)harpoon.Get("thrownParent"), quayRoot.transform, bait.transform });
    }

    private void BuildUI()
    {
        Transform ui = Root("Canvas", true).transform;
        UINode("Event System", ui).AddComponent<EventSystem>();

        // HUD
        moneyText = Label("Money", ui);
        moneyText.gameObject.AddComponent<FloatText>().Set("amount", money).Set("prefix", "$");
        healthText = Label("Health", ui);
        healthText.gameObject.AddComponent<FloatText>().Set("amount", health).Set("decimalPlaces", 0).Set("suffix", " hp");
        GameObject infoPanel = UINode("Fish Info Panel", ui);
        infoPanel.SetActive(false);
        fishInfoText = Label("Text", infoPanel.transform);
        fishInfo = UINode("Fish Info", ui).AddComponent<FishInfoUI>().Set("text", fishInfoText).Set("parent", infoPanel);
        rod.Set("fishInfo", fishInfo);
        equipSlots = new EquipSlotUI[4];
        for (int i = 0; i < equipSlots.Length; i++)
        {
            GameObject slot = UINode("Equip Slot " + i, ui);
            slot.AddComponent<Image>();
            UINode("Icon", slot.transform).AddComponent<Image>();
            equipSlots[i] = slot.AddComponent<EquipSlotUI>();
        }
        equipment.Set("slots", new List<EquipSlotUI>(equipSlots));
        GameObject bite = UINode("Bite", ui);
        bite.AddComponent<Text>().text = "!";
        bite.SetActive(false);
        bait.Set("exclamation", (RectTransform)bite.transform);
        GameObject radarPoint = Prefab("Radar Point", true);
        radarPoint.AddComponent<Image>();
        radar.Set("radarPointParent", UINode("Radar Points", ui).transform).Set("radarPointPrefab", radarPoint);

        // Storage window
        GameObject storageRoot = UINode("Storage", ui);
        GameObject window = UINode("Window", storageRoot.transform);
        window.SetActive(false);
        GameObject slotPrefab = Prefab("Storage Slot", true);
        slotPrefab.AddComponent<StorageSlotUI>().Set("fishName", Label("Name", slotPrefab.transform)).Set("quantityText", Label("Quantity", slotPrefab.transform))
            .Set("massText", Label("Mass", slotPrefab.transform)).Set("valueText", Label("Value", slotPrefab.transform));
        GameObject selected = UINode("Selected", window.transform);
        selectedDetails = selected.AddComponent<SelectedDetailsUI>();
        GameObject details = UINode("Details", selected.transform);
        dropInput = UINode("Drop Count", details.transform).AddComponent<InputField>();
        dropInput.text = "0";
        dropInput.onValueChanged.AddPersistentListener(selectedDetails, "OnDropValueChange");
        Press("+", details.transform, selectedDetails, "Increment");
        Press("-", details.transform, selectedDetails, "Decrement");
        Press("None", details.transform, selectedDetails, "None");
        allButton = Press("All", details.transform, selectedDetails, "All");
        dumpButton = Press("Dump", details.transform, selectedDetails, "Dump");
        sellButton = Press("Sell", details.transform, selectedDetails, "Sell");
        selectedDetails.Set("detailsParent", details).Set("nameText", Label("Name", details.transform)).Set("quantityText", Label("Quantity", details.transform))
            .Set("totalText", Label("Total", details.transform)).Set("detailsText", Label("Details", details.transform))
            .Set("dropInput", dropInput).Set("sellButton", sellButton);
        storageUI = storageRoot.AddComponent<StorageUI>().Set("uiParent", window).Set("slotParent", UINode("Slots", window.transform).transform)
            .Set("slotPrefab", slotPrefab).Set("massText", Label("Hold", window.transform)).Set("selectedDetails", selectedDetails);
        use.Set("storageUI", storageUI);

        // Shop window
        GameObject shopRoot = UINode("Shop", ui);
        GameObject shopWindow = UINode("Window", shopRoot.transform);
        shopWindow.SetActive(false);
        GameObject upgradeSlot = Prefab("Upgrade Slot", true);
        upgradeSlot.AddComponent<ShopUpgradeSlot>().Set("title", Label("Title", upgradeSlot.transform))
            .Set("level", Label("Level", upgradeSlot.transform)).Set("upgrades", upgrades);
        GameObject item = UINode("Item", shopWindow.transform);
        shopDetails = item.AddComponent<ShopItemDetails>().Set("upgrades", upgrades).Set("money", money)
            .Set("title", Label("Title", item.transform)).Set("description", Label("Description", item.transform))
            .Set("current", Label("Current", item.transform)).Set("price", Label("Price", item.transform));
        buyButton = Press("Buy", item.transform, shopDetails, "Buy");
        shopUI = shopRoot.AddComponent<ShopUI>().Set("parent", shopWindow).Set("slotParent", UINode("Upgrades", shopWindow.transform).transform)
            .Set("slotPrefab", upgradeSlot).Set("detailsUI", shopDetails);
        use.Set("shopUI", shopUI);

        // Journal
        GameObject journalRoot = UINode("Journal", ui);
        GameObject book = UINode("Book", journalRoot.transform);
        GameObject entry = Prefab("Journal Entry", true);
        entry.AddComponent<JournalEntryUI>().Set("text", Label("Title", entry.transform));
        GameObject page = UINode("Details", book.transform);
        GameObject monsterPage = UINode("Monster", page.transform);
        GameObject fishPage = UINode("Fish", page.transform);
        journalDetails = page.AddComponent<JournalEntryDetailsUI>().Set("monsterDetails", monsterPage).Set("fishDetails", fishPage)
            .Set("title", Label("Title", page.transform)).Set("description", Label("Description", page.transform))
            .Set("weakPoints", Label("Weak Points", monsterPage.transform)).Set("mass", Label("Mass", fishPage.transform))
            .Set("value", Label("Value", fishPage.transform));
        journal = journalRoot.AddComponent<Journal>().Set("parent", book).Set("entryPrefab", entry)
            .Set("monsterParent", UINode("Monsters", book.transform).transform).Set("fishParent", UINode("Fishes", book.transform).transform)
            .Set("detailsUI", journalDetails).Set("pause", pauseManager);
        // The HUD's button opens the journal, the book's own button closes it.
        journalButton = Press("Journal Button", ui, journal, "Open");
        closeJournalButton = Press("Close", book.transform, journal, "Close");

        GameObject alert = UINode("Discover Alert", ui);
        discoverAlert = alert.AddComponent<DiscoverAlert>().Set("discoverText", Label("Discovered", alert.transform, "Discovered"))
            .Set("nameText", Label("Name", alert.transform)).Set("images", new[] { UINode("Banner", alert.transform).AddComponent<Image>() });

        // Dialogue: the manager shows its first child while a dialogue runs.
        GameObject talk = UINode("Dialogue", ui);
        GameObject box = UINode("Box", talk.transform);
        box.SetActive(false);
        GameObject option = Prefab("Dialogue Option", true);
        DialogueOption optionScript = option.AddComponent<DialogueOption>().Set("text", Label("Text", option.transform));
        option.AddComponent<Button>().onClick.AddPersistentListener(optionScript, "Select");
        dialogueManager = talk.AddComponent<DialogueManager>().Set("nameText", Label("Name", box.transform))
            .Set("dialogueText", Label("Text", box.transform)).Set("optionPrefab", option)
            .Set("optionParent", UINode("Options", box.transform).transform).Set("cam", playerCamera)
            .Set("clips", new[] { Clip("Voice") }).Set("source", Source(talk, null, false));
    }

    private GameObject Root(string name, bool ui = false)
    {
        GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    // A project asset: kept under the inactive prefab holder, so it never runs and its copies come out active.
    private GameObject Prefab(string name, bool ui = false)
    {
        GameObject go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(prefabs, false);
        return go;
    }

    private GameObject HarpoonPrefab(bool explosive)
    {
        GameObject go = Prefab(explosive ? "Explosive Harpoon" : "Harpoon");
        go.AddComponent<TrailRenderer>().sharedMaterial = Mat();
        Harpoon h = explosive ? go.AddComponent<ExplosiveHarpoon>() : go.AddComponent<Harpoon>();
        h.Set("upgrades", upgrades).Set("hitMask", (LayerMask)(-1)).Set("hitAudio", Sound("Harpoon Hit"))
            .Set("harpoonLight", Add<Light>("Light", go.transform)).Set("trail", go.GetComponent<TrailRenderer>());
        if (explosive)
        {
            h.Set("explosionParticles", Effect("Explosion", go.transform)).Set("fireExplosionParticles", Effect("Fire Explosion", go.transform))
                .Set("electricColor", new Color(0.4f, 0.7f, 1f)).Set("fireLightColor", new Color(1f, 0.5f, 0.1f));
        }
        return go;
    }

    private RotationControlInteraction Lever(string name, Transform parent, Vector3 position, BoatEngine.ControlType type, Vector3 axis)
    {
        GameObject go = Node(name, parent, position);
        go.AddComponent<SphereCollider>().radius = 0.2f;
        return go.AddComponent<RotationControlInteraction>().Set("controlType", type).Set("rotateAxis", axis)
            .Set("rotateTransform", Node("Handle", go.transform, Vector3.zero).transform).Set("source", Source(go, Clip("Creak"), true));
    }

    private static ParticleGroup Effect(string name, Transform parent)
    {
        ParticleGroup group = Add<ParticleGroup>(name, parent);
        Add<ParticleSystem>("Particles", group.transform);
        return group;
    }

    private static GameObject Node(string name, Transform parent, Vector3 position)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }

    private static T Add<T>(string name, Transform parent, Vector3 position = default) where T : Component
    {
        return Node(name, parent, position).AddComponent<T>();
    }

    // A visible box the player's rays can hit.
    private static GameObject Solid(string name, Transform parent, Vector3 position, Vector3 size)
    {
        GameObject go = Node(name, parent, position);
        go.AddComponent<MeshRenderer>().sharedMaterial = Mat();
        if (size != Vector3.zero)
        {
            go.AddComponent<BoxCollider>().size = size;
        }
        return go;
    }

    private static GameObject UINode(string name, Transform parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    private static Text Label(string name, Transform parent, string text = "")
    {
        Text label = UINode(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    // A button whose onClick calls the handler as the scene wires it.
    private static Button Press(string name, Transform parent, Object target, string method)
    {
        Button button = UINode(name, parent).AddComponent<Button>();
        button.onClick.AddPersistentListener(target, method);
        return button;
    }

    private static AudioSource Source(GameObject go, AudioClip clip, bool loop)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.loop = loop;
        return source;
    }

    private static Material Mat() => new Material(Shader.Find("Standard"));

    private static AudioClip Clip(string name) => AudioClip.Create(name, 22050, 1, 44100, false);

    private static OneShotData Sound(string name)
    {
        OneShotData data = ScriptableObject.CreateInstance<OneShotData>().Set("clips", new[] { Clip(name) });
        data.name = name;
        return data;
    }

    private static FishData Fish(string name, float mass, float value)
    {
        FishData data = ScriptableObject.CreateInstance<FishData>().Set("mass", mass).Set("value", value);
        data.name = name;
        return data;
    }

    private static DialogueData Dialogue(string[] lines, DialogueData.Option[] options)
    {
        return ScriptableObject.CreateInstance<DialogueData>().Set("dialogue", lines).Set("options", options).Set("weakPointDiscover", new int[0]);
    }
}
