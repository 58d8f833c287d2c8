/*
 * Runs a scripted playthrough of the play scene and prints what it shows at each step. Main fixes
 * the culture and the random seed, builds the scene and hands it to Play with console output. Play
 * taps actions on the scene's PlayerInput, aims the camera with Aim and clicks UI through
 * PlayScene.Click. After most inputs it advances simulated time with scene.Run before reading
 * state, because the effects of an input play out over later frames. Each step relies on the one
 * before it: steering needs the helm taken, reeling needs a cast bait, and selling needs a fish in
 * the hold.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The start: loads the play scene and plays it through the input stand-in, printing what the game
/// computes at each step.
/// </summary>
public static class Program
{
    public static int Main()
    {
        // Invariant culture makes formatted numbers use a decimal point on any machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // A fixed seed makes the random draws, such as which fish a bite brings, repeat from run
        // to run.
        UnityEngine.Random.InitState(1);
        Play(PlayScene.Build(), Console.WriteLine);
        return 0;
    }

    /// <summary>
    /// Drives to the shop, fishes, sells the catch and buys an engine upgrade; returns the fish caught.
    /// </summary>
    public static FishData Play(PlayScene scene, Action<string> print)
    {
        PlayerInput.PlayerActions player = scene.input.Player;
        PlayerInput.BoatActions boat = scene.input.Boat;

        scene.Run(1f);
        print($"start: boat floats at {At(scene.boat.transform.position)}, health {scene.healthText.text}, money {scene.moneyText.text}, journal rows {scene.journal.GetComponentsInChildren<JournalEntryUI>(true).Length}");

        scene.Aim(scene.helm.transform.position);
        Press(player.UseInteract);
        print($"helm: took the controls {scene.boatController.Controlled}, player at the helm {scene.player.transform.parent == scene.helmAnchor}, equipment usable {scene.equipment.Get("canUse")}");

        boat.Throttle.SetValue(1f);
        boat.Steer.SetValue(0f);
        scene.Run(4f);
        print($"drive: boat at {At(scene.boat.transform.position)}, {scene.boatBody.velocity.magnitude:0.0} m/s, heading {scene.boat.transform.eulerAngles.y:0.0}, throttle {scene.engine.ThrottleInput}");

        // Throttle goes to zero and one short step runs before the second use press lets go of the
        // helm.
        boat.Throttle.SetValue(0f);
        scene.Run(0.1f);
        scene.Aim(scene.helm.transform.position);
        Press(player.UseInteract);
        scene.Run(2f);
        print($"let go: boat coasts at {scene.boatBody.velocity.magnitude:0.0} m/s, at {At(scene.boat.transform.position)}, player on deck {scene.player.transform.parent == scene.engine.COM}, in the shop's water {scene.storage.InShop}");

        Press(player.SwitchTool);
        scene.Run(0.3f);
        scene.Aim(scene.camera.transform.position + new Vector3(-1f, 0.4f, 0.4f));
        Press(player.Fire);
        scene.Run(1.5f);
        print($"cast: {scene.rod.name} out, bait at {At(scene.bait.transform.position)}");

        // Polls in 0.1 s steps of simulated time for up to 120 s, so waited is the simulated time
        // until the bite.
        float waited = 0f;
        while (scene.bait.AttachedFish == null && waited < 120f)
        {
            scene.Run(0.1f);
            waited += 0.1f;
        }
        FishData caught = scene.bait.AttachedFish;
        print($"bite: a {caught.name} bites after {waited:0.0} s");
        // With the bait out and active, a second Fire reels it in, which stores the hooked fish if
        // the hold has room.
        Press(player.Fire);
        scene.Run(1f);
        print($"catch: {caught.name} {caught.Mass}kg stored, hold {scene.storage.StoredMass}kg/{scene.storage.MaxMass}kg, shown \"{scene.fishInfoText.text.Replace("\n", " ")}\"");

        scene.Aim(scene.storage.transform.position);
        Press(player.UseInteract);
        StorageSlotUI slot = scene.storageUI.GetComponentInChildren<StorageSlotUI>();
        print($"storage: open {scene.storageUI.Open}, {Texts(slot.gameObject)}, hold {Texts(scene.storageUI.gameObject, "Hold")}");

        Vector3 eye = scene.camera.transform.position;
        // Aims at x 2.7 at the eye's depth, with the height capped at 2.8.
        scene.Aim(new Vector3(2.7f, Mathf.Min(eye.y, 2.8f), eye.z));
        Press(player.UseInteract);
        scene.Run(1f);
        print($"dock: boat moored at {At(scene.boat.transform.position)}, kinematic {scene.boatBody.isKinematic}, player on the quay at {At(scene.player.transform.position)}, in shop {scene.storage.InShop}");

        PlayScene.Click(scene.storageUI, slot.gameObject);
        PlayScene.Click(scene.allButton, scene.allButton.gameObject);
        // The drop field is read after All fills it and before Sell, so the count printed is the
        // amount sold.
        string count = scene.dropInput.text;
        PlayScene.Click(scene.sellButton, scene.sellButton.gameObject);
        scene.Run(0.1f);
        print($"sell: sold {count} {caught.name}, money {scene.money.Value:0.00}, HUD {scene.moneyText.text}, hold {scene.storage.StoredMass}kg");

        scene.Aim(scene.shop.transform.position);
        Press(player.UseInteract);
        print($"shop: open, {Texts(scene.shopDetails.gameObject)}, storage open {scene.storageUI.Open}");

        PlayScene.Click(scene.buyButton, scene.buyButton.gameObject);
        scene.Run(0.1f);
        print($"upgrade: Engine level {scene.upgrades.EngineLevel}, thrust {scene.engine.Thrust:0.0}, money {scene.money.Value:0.00}, HUD {scene.moneyText.text}, shop shows {Texts(scene.shopDetails.gameObject)}");
        return caught;
    }

    /// <summary>
    /// Press then release straight away gives a single tap.
    /// </summary>
    private static void Press(InputAction action)
    {
        action.Press();
        action.Release();
    }

    /// <summary>
    /// One decimal per axis, so (1.24, 0, -3) prints as "(1.2, 0.0, -3.0)".
    /// </summary>
    private static string At(Vector3 p) => $"({p.x:0.0}, {p.y:0.0}, {p.z:0.0})";

    // The texts an object and its children show, or only those of the named child.
    private static string Texts(GameObject go, string only = null)
    {
        // Joins matching texts with " | " and flattens line breaks. With only set to "Hold", only
        // children named Hold are kept, and no match gives an empty string.
        string shown = "";
        foreach (UnityEngine.UI.Text text in go.GetComponentsInChildren<UnityEngine.UI.Text>())
        {
            if (only == null || text.name == only)
            {
                shown += (shown.Length > 0 ? " | " : "") + text.text.Replace("\n", " ");
            }
        }
        return shown;
    }
}
