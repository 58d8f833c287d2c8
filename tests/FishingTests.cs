/*
 * Drives the play scene through PlayScene and its input actions to check fishing and the fish
 * hold. A cast bait waits for a bite, and reeling in stores the catch in the storage component up
 * to its mass cap. The storage window's rows, count field and Sell and Dump buttons then change
 * the stored fish and the money value. Cast and Hold build the two starting states most tests
 * share, and the small helpers find rows and labels by name in the UI hierarchy. Two tests use a
 * bare inactive Ocean instead, so children can be added before it starts.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Fishing, the hold, the storage window, the shop and the money readout on the play scene; dropped
/// items and the fish school on a bare ocean.
/// </summary>
public class FishingTests : GameTest
{
    [Fact]
    public void ABiteNotReeledInTimeEscapesAndAnUnequippedBaitIsCastAfresh()
    {
        // Cast leaves the bait on the water. The loop then steps in 0.1 s slices, at most 200 of
        // them (20 s), until a fish attaches, so the run ends even if no bite comes.
        PlayScene scene = Cast();
        int escapes = 0;
        scene.bait.OnEscape += () => escapes++;
        for (int i = 0; i < 200 && scene.bait.AttachedFish == null; i++)
        {
            scene.Run(0.1f);
        }
        // The exclamation object is read from its private field through Get; it should be shown
        // while a fish is attached.
        GameObject bite = ((RectTransform)scene.bait.Get("exclamation")).gameObject;
        Assert.True(bite.activeSelf);
        Assert.Contains(scene.bait.AttachedFish, scene.fish);

        // catchTime 1 s passes without a reel: the fish escapes.
        scene.Run(1.1f);
        // Exactly one escape: the counter would read higher if the escape fired again during the
        // extra 0.1 s.
        Assert.Equal(1, escapes);
        Assert.Null(scene.bait.AttachedFish);
        Assert.False(bite.activeSelf);

        // Unequipped while out, the bait is put away; back on the rod, Fire casts it anew.
        Press(scene.input.Player.SwitchTool);
        // Each 0.3 s wait after SwitchTool gives the switch time to take effect before the bait or
        // rod is used.
        scene.Run(0.3f);
        Assert.False(scene.bait.gameObject.activeSelf);
        // After one press away from the rod, three more bring it back, so SwitchTool steps through
        // a cycle of four tools.
        for (int i = 0; i < 3; i++)
        {
            Press(scene.input.Player.SwitchTool);
        }
        scene.Run(0.3f);
        Press(scene.input.Player.Fire);
        Assert.True(scene.bait.gameObject.activeSelf);

        // Reeled in with nothing on the line, nothing is stored.
        scene.Run(0.5f);
        // Fire while the bait is out reels it in; 0.6 s later it sits exactly on the rod tip.
        Press(scene.input.Player.Fire);
        scene.Run(0.6f);
        Assert.True(scene.bait.Reeled);
        Assert.Equal(Tip(scene).position, scene.bait.transform.position);
        Assert.Empty(scene.storage.Storage);
        // An empty info text means no catch was announced.
        Assert.Equal("", scene.fishInfoText.text);
    }

    /// <summary>
    /// The hold starts with one Cargo fish of 998 or 999 kg and the cod adds 2 kg: 998 + 2 = 1000
    /// is within the cap, 999 + 2 = 1001 is not.
    /// </summary>
    [Theory]
    [InlineData(998f, true)]
    [InlineData(999f, false)]
    public void AHookedItemGoesToTheHoldOrComesBackWhenTheHoldIsFull(float cargo, bool fits)
    {
        PlayScene scene = Cast();
        FishData cod = scene.fish[0];
        // Fish builds a FishData with the given mass and value, so one call can nearly fill the
        // hold.
        scene.storage.StoreFish(Fish("Cargo", cargo, 0f));
        GameObject item = new GameObject("Floating Cod");
        // The collision is delivered by SendMessage with one contact point on the bait's collider,
        // so no physics step is needed to hook the item.
        item.AddComponent<DroppedItem>().Set("data", cod);
        scene.bait.SendMessage("OnCollisionEnter", new Collision(item.AddComponent<SphereCollider>(),
            new[] { new ContactPoint(Vector3.zero, Vector3.up, scene.bait.GetComponent<Collider>()) }, Vector3.zero));
        // The hooked item is hidden, not destroyed, so it can come back if the hold refuses it.
        Assert.False(item.activeSelf);
        Assert.Equal(cod, scene.bait.AttachedFish);

        // Reeling in stores the 2 kg cod only while the hold stays within 1000 kg.
        Press(scene.input.Player.Fire);
        scene.Run(0.6f);
        Assert.Equal(fits ? 1000f : 999f, scene.storage.StoredMass);
        Assert.Equal(fits, scene.storage.Storage.ContainsKey(cod));
        Assert.Equal(fits ? null : cod, scene.bait.AttachedFish);
        // The info text gives the cod's name, mass and value on three lines; the scene's cod is 2
        // kg worth £24.
        Assert.Equal(fits ? "Cod\n2kg\n£24" : "", scene.fishInfoText.text);

        // The next cast destroys a stored item (left at the origin); a refused one reappears 20
        // ahead of the rod tip.
        Transform tip = Tip(scene);
        Press(scene.input.Player.Fire);
        // Checked before any frame runs, so a refused item is placed during the Fire press itself,
        // while a stored one is still at the origin where it was created.
        Assert.Equal(fits ? Vector3.zero : tip.position + tip.forward * 20f, item.transform.position);
        scene.Run(0.1f);
        // Unity's overloaded == makes a destroyed object compare equal to null, which is how the
        // stored item's removal shows after a frame.
        Assert.Equal(fits, item == null);
        Assert.True(fits || item.activeSelf);
        Assert.Null(scene.bait.AttachedFish);
    }

    [Fact]
    public void StorageRowsShowEachKindAndTheTypedCountIsClampedToStock()
    {
        // Hold(false) opens the storage window with the boat outside the shop.
        PlayScene scene = Hold(false);
        // A row joins its Text children with spaces: kind, count, total mass and total value. Here
        // 3 × 2 kg = 6 kg and 3 × £1.50 = £4.50, shown with two decimals.
        Assert.Equal("Bass x3 6kg £4.50", Texts(Row(scene, "Bass")));
        Assert.Equal("Cod x1 2kg £24.00", Texts(Row(scene, "Cod")));
        // The hold total is 3 × 2 + 2 = 8 kg against the 1000 kg cap.
        Assert.Equal("8kg/1000kg", Label(scene.storageUI, "Hold").text);

        // Clicking a row selects that kind and fills the details panel with the whole stock's
        // quantity and totals.
        PlayScene.Click(scene.storageUI, Row(scene, "Bass"));
        Assert.Equal("x3", Label(scene.selectedDetails, "Quantity").text);
        Assert.Equal("6kg\n£4.50", Label(scene.selectedDetails, "Total").text);
        // The count field keeps only the number, so "7 fish" becomes 7, and it is clamped to the 3
        // bass in stock; + then cannot pass 3 and - steps down by one.
        scene.dropInput.text = "7 fish";
        Assert.Equal("3", scene.dropInput.text);
        Tap(scene, "+");
        Assert.Equal("3", scene.dropInput.text);
        Tap(scene, "-");
        Assert.Equal("2", scene.dropInput.text);
        // None sets the count to 0, and - does not take it below zero.
        Tap(scene, "None");
        Tap(scene, "-");
        Assert.Equal("0", scene.dropInput.text);

        // Out of the shop the Sell button is not interactable, so its click sells nothing.
        Tap(scene, "All");
        Assert.False(scene.sellButton.interactable);
        Tap(scene, "Sell");
        Assert.Equal(0f, scene.money.Value);
        Assert.Equal(8f, scene.storage.StoredMass);
    }

    [Fact]
    public void ANewKindUpdatesTheHoldAndAnEmptiedCountReadsAsNone()
    {
        // Hold(true) first sends the hull into the shop's trigger, so selling works here.
        PlayScene scene = Hold(true);
        // fish[1] is a kind not yet in the hold. Its mass shows in the readout at once: 8 kg
        // becomes 9 kg, so it weighs 1 kg.
        scene.storage.StoreFish(scene.fish[1]);
        Assert.Equal("9kg/1000kg", Label(scene.storageUI, "Hold").text);

        PlayScene.Click(scene.storageUI, Row(scene, "Bass"));
        // An empty count sells nothing and reads back as 0.
        scene.dropInput.text = "";
        Tap(scene, "Sell");
        Assert.Equal((0f, "0"), (scene.money.Value, scene.dropInput.text));
        // A count with no digits is taken as 0, so + gives 1.
        scene.dropInput.text = "fish";
        Tap(scene, "+");
        Assert.Equal("1", scene.dropInput.text);
    }

    [Fact]
    public void SellingPaysValueTimesCountAndUpdatesRowsAndMass()
    {
        PlayScene scene = Hold(true);
        PlayScene.Click(scene.storageUI, Row(scene, "Bass"));
        Assert.True(scene.sellButton.interactable);
        // Selling 2 of the 3 bass pays 2 × 1.5 = 3 and leaves one row of 2 kg and £1.50. The hold
        // falls from 8 to 4 kg, and the count drops to the 1 left.
        scene.dropInput.text = "2";
        Tap(scene, "Sell");
        Assert.Equal(3f, scene.money.Value);
        Assert.Equal("Bass x1 2kg £1.50", Texts(Row(scene, "Bass")));
        Assert.Equal("4kg/1000kg", Label(scene.storageUI, "Hold").text);
        Assert.Equal("1", scene.dropInput.text);

        PlayScene.Click(scene.storageUI, Row(scene, "Cod"));
        // All on the single cod sells it for £24, so money goes from 3 to 27. The cod row is
        // removed and the hold falls from 4 to 2 kg.
        Tap(scene, "All");
        Tap(scene, "Sell");
        Assert.Equal(27f, scene.money.Value);
        Assert.Null(Row(scene, "Cod"));
        Assert.False(Label(scene.selectedDetails, "Total").gameObject.activeInHierarchy);
        Assert.Equal("2kg/1000kg", Label(scene.storageUI, "Hold").text);
    }

    [Fact]
    public void DumpingRemovesFishWithoutPay()
    {
        PlayScene scene = Hold(false);
        PlayScene.Click(scene.storageUI, Row(scene, "Bass"));
        // Dump before any count is chosen leaves the row as it was. Only after All does it remove
        // the three bass (6 kg), leaving the cod's 2 kg and paying nothing.
        Tap(scene, "Dump");
        Assert.Equal("Bass x3 6kg £4.50", Texts(Row(scene, "Bass")));

        Tap(scene, "All");
        Tap(scene, "Dump");
        Assert.Null(Row(scene, "Bass"));
        Assert.Equal(2f, scene.storage.StoredMass);
        Assert.Equal("2kg/1000kg", Label(scene.storageUI, "Hold").text);
        Assert.Equal(0f, scene.money.Value);
    }

    [Fact]
    public void ADroppedItemRidesTheWaves()
    {
        Ocean ocean = Sea();
        Transform item = new GameObject("Crate").transform;
        // The crate is parented under the still-inactive ocean and given DroppedItem before the
        // ocean starts.
        item.SetParent(ocean.transform);
        item.position = new Vector3(5f, 10f, 5f);
        item.gameObject.AddComponent<DroppedItem>();
        ocean.gameObject.SetActive(true);
        float first = 0f;
        for (int i = 0; i < 2; i++)
        {
            EngineLoop.Run(0.5f);
            // After each half second the crate's y matches the ocean height at its position to
            // four decimals, and its up axis is within 0.1° of the surface normal. NotEqual shows
            // the surface moved between the two samples.
            Assert.Equal(ocean.GetHeightAtPos(item.position), item.position.y, 4);
            Assert.True(Vector3.Angle(ocean.GetNormalAtPos(item.position), item.up) < 0.1f);
            Assert.NotEqual(first, item.position.y);
            first = item.position.y;
        }
    }

    [Fact]
    public void AFishSchoolSwimsAndAFishOutOfWaterFallsUnderGravity()
    {
        Ocean ocean = Sea();
        // Set gives the spawner a bare GameObject as its prefab and returns the spawner, so the
        // call chains.
        FishSpawner school = new GameObject("School").AddComponent<FishSpawner>().Set("prefab", new GameObject("Fish"));
        school.transform.SetParent(ocean.transform);
        school.transform.position = new Vector3(0f, -20f, 0f);
        ocean.gameObject.SetActive(true);
        // One 0.02 s step spawns the school's five fish as children.
        EngineLoop.Step(0.02f);
        Assert.Equal(5, school.transform.childCount);

        Transform fish = school.transform.GetChild(0);
        // The velocity array is a reference to the spawner's own array, so writing element 0
        // changes fish 0's motion on the next step.
        Vector3[] velocity = (Vector3[])school.Get("velocity");
        fish.position = new Vector3(0f, 30f, 0f);
        velocity[0] = new Vector3(2f, 0f, 0f);
        EngineLoop.Step(0.1f);
        // Out of water only gravity -7 acts, with no drag.
        Assert.Equal(new Vector3(2f, -0.7f, 0f), velocity[0]);
        // Worked step of 0.1 s: vy = 0 − 7 × 0.1 = −0.7, then x = 0 + 2 × 0.1 = 0.2 and y = 30 −
        // 0.7 × 0.1 = 29.93. Velocity is therefore updated before position.
        Assert.Equal(new Vector3(0.2f, 29.93f, 0f), fish.position);
        EngineLoop.Run(4f);
        // Four seconds later the fish has fallen back below the surface height that GetHeightAtPos
        // reports.
        Assert.True(fish.position.y < ocean.GetHeightAtPos(fish.position, 2));
    }

    [Fact]
    public void BuyingChargesTheDoublingPriceOnlyWhenMoneyAllows()
    {
        PlayScene scene = PlayScene.Build();
        scene.Run(0.1f);
        // Money is set to 40 after one frame. Using the shop opens its window with five slots in
        // this order and Engine selected first.
        scene.money.Value = 40f;
        scene.shop.Use(scene.use, out bool focus);
        ShopUpgradeSlot[] slots = scene.shopUI.GetComponentsInChildren<ShopUpgradeSlot>();
        Assert.Equal("Engine Damage Health Radar Range", string.Join(" ", slots.Select(s => Label(s, "Title").text)));
        Assert.Equal("Engine", Label(scene.shopDetails, "Title").text);

        // slots[2] is Health: level 1 costs 20, leaving 20, and the next level then shows $40.00,
        // double the first.
        PlayScene.Click(scene.shopUI, slots[2].gameObject);
        PlayScene.Click(scene.buyButton, scene.buyButton.gameObject);
        Assert.Equal(20f, scene.money.Value);
        Assert.Equal("1", Label(slots[2], "Level").text);
        Assert.Equal("$40.00", Label(scene.shopDetails, "Price").text);
        // Health level 1 raises the repair cap to 110 at once.
        scene.boatController.Repair(50f);
        Assert.Equal(110f, scene.health.Value);

        // slots[3] is Radar, also 20 at level 1, which spends the remaining 20.
        PlayScene.Click(scene.shopUI, slots[3].gameObject);
        PlayScene.Click(scene.buyButton, scene.buyButton.gameObject);
        scene.radar.Increment();
        Assert.Equal(250f, scene.radar.RadarRange);

        // The exact $20 paid for Radar level 1; nothing is left for Health level 2 at $40.
        PlayScene.Click(scene.shopUI, slots[2].gameObject);
        // With no money left, buying Health again is refused and the level stays 1.
        PlayScene.Click(scene.buyButton, scene.buyButton.gameObject);
        Assert.Equal(0f, scene.money.Value);
        Assert.Equal(1, scene.upgrades.HealthLevel);
    }

    [Fact]
    public void FloatTextShowsTheValueWithItsDecimalsAndFollowsChanges()
    {
        PlayScene scene = PlayScene.Build();
        // One frame lets the money text show its starting value.
        scene.Run(1f / 60f);
        Assert.Equal("$0.00", scene.moneyText.text);
        // The text follows the value at once, with no extra frame, and shows two decimals: 3.14159
        // reads $3.14.
        scene.money.Value = 3.14159f;
        Assert.Equal("$3.14", scene.moneyText.text);
        scene.money.Value += 20f;
        Assert.Equal("$23.14", scene.moneyText.text);
        // Health shows no decimals, so 99.6 rounds to 100.
        scene.health.Value = 99.6f;
        Assert.Equal("100 hp", scene.healthText.text);
    }

    /// <summary>
    /// Builds the scene and waits 1 s, then switches from the starting tool to the rod. It aims a
    /// little left and up from the camera, casts, and gives the bait 1.5 s to land.
    /// </summary>
    private static PlayScene Cast()
    {
        PlayScene scene = PlayScene.Build();
        scene.Run(1f);
        Press(scene.input.Player.SwitchTool);
        scene.Run(0.3f);
        scene.Aim(scene.camera.transform.position + new Vector3(-1f, 0.4f, 0.4f));
        Press(scene.input.Player.Fire);
        scene.Run(1.5f);
        return scene;
    }

    // Three bass of 2 kg at 1.5 and a cod in the hold, the storage window open.
    private static PlayScene Hold(bool inShop)
    {
        PlayScene scene = PlayScene.Build();
        scene.Run(0.1f);
        FishData bass = Fish("Bass", 2f, 1.5f);
        for (int i = 0; i < 3; i++)
        {
            scene.storage.StoreFish(bass);
        }
        // scene.fish[0] is the cod: 2 kg at £24.
        scene.storage.StoreFish(scene.fish[0]);
        if (inShop)
        {
            // OnTriggerEnter is sent straight to the shop with the hull collider, placing the boat
            // in the shop without moving it.
            scene.shop.SendMessage("OnTriggerEnter", scene.hull);
        }
        // Using the storage opens its window; the focus flag is not needed.
        scene.storage.Use(scene.use, out bool focus);
        return scene;
    }

    // An inactive Ocean; a small rig goes under it before it is activated.
    private static Ocean Sea()
    {
        GameObject sea = new GameObject("Sea");
        sea.SetActive(false);
        return sea.AddComponent<Ocean>();
    }

    /// <summary>
    /// rodTip is a private field of the rod, read through Get.
    /// </summary>
    private static Transform Tip(PlayScene scene) => (Transform)scene.rod.Get("rodTip");

    private static void Press(InputAction action)
    {
        // Press then Release with no frame between makes one full click of the action.
        action.Press();
        action.Release();
    }

    private static FishData Fish(string name, float mass, float value)
    {
        // Set writes the private mass and value fields and returns the same FishData, so the calls
        // chain.
        FishData data = ScriptableObject.CreateInstance<FishData>().Set("mass", mass).Set("value", value);
        data.name = name;
        return data;
    }

    /// <summary>
    /// Returns null when no row shows that kind; the sell and dump checks use this to see a row
    /// removed.
    /// </summary>
    private static GameObject Row(PlayScene scene, string fish) =>
        scene.storageUI.GetComponentsInChildren<StorageSlotUI>().FirstOrDefault(s => s.StoredFishData.name == fish)?.gameObject;

    private static string Texts(GameObject go) => string.Join(" ", go.GetComponentsInChildren<Text>().Select(t => t.text));

    /// <summary>
    /// Inactive Text objects are included, so hidden labels can still be read. First throws if no
    /// label has that name.
    /// </summary>
    private static Text Label(Component parent, string name) => parent.GetComponentsInChildren<Text>(true).First(t => t.name == name);

    private static void Tap(PlayScene scene, string button)
    {
        // Buttons are found by name in the details panel, inactive ones included, and clicked
        // through PlayScene.Click.
        Button b = scene.selectedDetails.GetComponentsInChildren<Button>(true).First(x => x.name == button);
        PlayScene.Click(b, b.gameObject);
    }
}
