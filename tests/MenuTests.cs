/*
 * Exercises the menu and interface behaviours by building small scene hierarchies by hand and
 * stepping the engine loop. Each widget is wired under a root that starts inactive, so its
 * components only wake once every field is set. Shared settings assets (integer, bool, float and
 * graphics objects) connect the widgets: the tests change an asset's value and check that the
 * screen follows. Some tests also reach the persisted save file, the static screen resolution
 * list, the active scene, input devices and the time scale, and restore or reset these where later
 * tests depend on them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    // A tutorial step's trigger and finish, fired by the test as the player's action would.
    private sealed class Cue : MonoBehaviour, ITutorialTrigger, ITutorialFinish
    {
        /// <summary>
        /// Left null until the tutorial step under test subscribes, so a null here means that step
        /// has not started.
        /// </summary>
        public Action OnTriggerAction { get; set; }
        public Action OnFinishAction { get; set; }
    }

    /// <summary>
    /// The root is created inactive so that Awake and OnEnable on children added later wait until
    /// the caller activates it, after all fields are set.
    /// </summary>
    private static GameObject Root()
    {
        var root = new GameObject("Scene");
        root.SetActive(false);
        return root;
    }

    /// <summary>
    /// Inactive children are used for objects that a component is expected to switch on.
    /// </summary>
    private static GameObject Child(GameObject parent, bool active = true)
    {
        var go = new GameObject("Child");
        go.transform.parent = parent.transform;
        go.SetActive(active);
        return go;
    }

    private static T Child<T>(GameObject parent) where T : Component => Child(parent).AddComponent<T>();

    private static IntegerSO Int(int value) => ScriptableObject.CreateInstance<IntegerSO>().Set("value", value);

    private static BoolSO Bool(bool value) => ScriptableObject.CreateInstance<BoolSO>().Set("value", value);

    /// <summary>
    /// Builds one locked button per unlocked flag, each with its padlock, its padlock parts and its
    /// label, plus one object the menu should show and one it should hide. The root is only
    /// activated once the menu holds every reference.
    /// </summary>
    private static LockedButton[] BossMenu(BoolSO[] unlocked, out GameObject shown, out GameObject hidden)
    {
        GameObject root = Root();
        var buttons = new LockedButton[unlocked.Length];
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i] = Child<LockedButton>(root);
            buttons[i].gameObject.AddComponent<Button>();
            GameObject padlock = Child(buttons[i].gameObject);
            buttons[i].Set("padlock", padlock).Set("padlockAlpha", padlock.AddComponent<CanvasGroup>())
                .Set("padlockBody", Child(padlock).transform).Set("padlockLock", Child(padlock).transform)
                .Set("text", Child<Text>(buttons[i].gameObject));
        }
        shown = Child(root, false);
        hidden = Child(root);
        root.AddComponent<BossMenu>().Set("unlocked", unlocked).Set("buttons", buttons)
            .Set("enable", new[] { shown }).Set("disable", new[] { hidden });
        root.SetActive(true);
        return buttons;
    }

    // Whether the button can be pressed, and whether its padlock shows.
    private static (bool, bool) State(LockedButton b) => (b.GetComponent<Button>().interactable, ((GameObject)b.Get("padlock")).activeSelf);

    [Fact]
    public void BossMenuLoadsTheSaveThenUnlocksANewBossAfterAFight()
    {
        // Starting with no save file forces the menu down its first-run path.
        string save = Path.Combine(Application.persistentDataPath, "Unlocked.json");
        if (File.Exists(save))
        {
            File.Delete(save);
        }
        // The menu's private static init flag persists across scene objects, so it is cleared here
        // to make the menu read the save again.
        typeof(BossMenu).GetField("init", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        BoolSO[] unlocked = { Bool(true), Bool(true), Bool(true), Bool(false) };
        LockedButton[] buttons = BossMenu(unlocked, out GameObject shown, out _);
        EngineLoop.Step();
        // Nothing saved: only the first boss; the assets' stale values are overwritten.
        Assert.Equal(new[] { true, false, false, false }, unlocked.Select(u => u.Value));
        // Every boss after the first is locked: not pressable, padlock showing.
        Assert.All(buttons.Skip(1), b => Assert.Equal((false, true), State(b)));
        Assert.False(shown.activeSelf);
        Assert.Equal("{\"unlocked\":[true,false,false,false]}", File.ReadAllText(save));

        // The second boss falls; the menu scene loads again.
        unlocked[2].Value = true;
        // The unlock is set before the reload, so the menu sees a flag that the save does not yet
        // have.
        SceneManager.LoadScene(0);
        buttons = BossMenu(unlocked, out shown, out GameObject hidden);
        EngineLoop.Step();
        // A newly unlocked boss swaps the shown and hidden objects, and the save is rewritten
        // straight away.
        Assert.Equal((true, false), (shown.activeSelf, hidden.activeSelf));
        Assert.Equal("{\"unlocked\":[true,false,true,false]}", File.ReadAllText(save));
        // The padlock stays until just under 3 s and is gone by 3.1 s, which brackets the unlock
        // animation.
        EngineLoop.Run(2.9f);
        Assert.Equal((false, true), State(buttons[2]));
        EngineLoop.Run(0.2f);
        Assert.Equal((true, false), State(buttons[2]));
        // Boss 1 was never unlocked and remains locked.
        Assert.Equal((false, true), State(buttons[1]));
    }

    private static Resolution Res(int w, int h, int hz) => new Resolution { width = w, height = h, refreshRate = hz };

    [Theory]
    [InlineData(1600, 900, 2)] // of two 1600 x 900 entries the last wins
    [InlineData(2560, 1440, 3)] // an unknown size keeps the stored index
    public void ResolutionDropdownSelectsTheCurrentSizeAndAppliesAChoice(int width, int height, int selected)
    {
        // Screen state is static and shared, so it is saved here and restored in the finally block
        // even if an assertion fails.
        Resolution[] list = Screen.resolutions;
        Resolution current = Screen.currentResolution;
        // Two entries share 1600 x 900 at different refresh rates, to show which one the dropdown
        // matches.
        Screen.resolutions = new[] { Res(1280, 720, 60), Res(1600, 900, 60), Res(1600, 900, 144), Res(1920, 1080, 60) };
        Screen.currentResolution = Res(width, height, 60);
        try
        {
            IntegerSO index = Int(3);
            GameObject root = Root();
            Dropdown dropdown = Child<Dropdown>(root);
            dropdown.gameObject.AddComponent<ResolutionDropdown>().Set("resolutionIndex", index);
            // Keeps the stored index in step with the dropdown, as a settings listener would.
            dropdown.onValueChanged.AddListener(v => index.Value = v);
            root.SetActive(true);
            EngineLoop.Step();
            // One option per listed resolution, labelled with size and refresh rate.
            Assert.Equal((4, "1600 x 900 @ 144Hz"), (dropdown.options.Count, dropdown.options[2].text));
            Assert.Equal((selected, selected), (dropdown.value, index.Value));

            // Setting the value fires onValueChanged, which applies option 0 as a full-screen
            // resolution.
            dropdown.value = 0;
            Assert.Equal((1280, 720, true), (Screen.width, Screen.height, Screen.fullScreen));
        }
        finally
        {
            Screen.resolutions = list;
            Screen.SetResolution(current.width, current.height, true);
        }
    }

    [Fact]
    public void SettingsWidgetsFollowTheirSettings()
    {
        FloatSO volume = ScriptableObject.CreateInstance<FloatSO>().Set("value", 0.8f);
        BoolSO subtitles = Bool(true);
        IntegerSO quality = Int(2);
        GameObject root = Root();
        // Each Set* component reads its settings asset before the UI control is added beside it.
        Slider slider = Child<SetDefaultSlider>(root).Set("init", volume).gameObject.AddComponent<Slider>();
        Toggle toggle = Child<SetDefaultToggle>(root).Set("init", subtitles).gameObject.AddComponent<Toggle>();
        Dropdown dropdown = Child<SetDefaultDropdown>(root).Set("init", quality).gameObject.AddComponent<Dropdown>();
        dropdown.AddOptions(new List<string> { "Low", "Medium", "High" });
        root.SetActive(true);
        EngineLoop.Step();
        Assert.Equal((0.8f, true, 2), (slider.value, toggle.isOn, dropdown.value));

        volume.Value = 0.3f;
        subtitles.Value = false;
        quality.Value = 0;
        // No engine step runs between the asset changes and these assertions, so the widgets
        // update as the values change, not on the next frame.
        Assert.Equal((0.3f, false, 0), (slider.value, toggle.isOn, dropdown.value));
    }

    [Fact]
    public void GraphicsSettingsReachCloudsAndGodRays()
    {
        // The graphics asset is the only input; the camera effects read their values from it
        // through GraphicsSettings.
        GraphicsSO graphics = ScriptableObject.CreateInstance<GraphicsSO>().Set("cloudDownsamples", 2);
        Material clouds = new Material(Shader.Find("Clouds")), rays = new Material(Shader.Find("Rays"));
        GameObject cam = Root();
        cam.AddComponent<Camera>();
        CloudsPostProcess cloudEffect = cam.AddComponent<CloudsPostProcess>().Set("clouds", clouds).Set("blur", clouds);
        GodRays rayEffect = cam.AddComponent<GodRays>().Set("sun", new GameObject("Sun").AddComponent<Light>())
            .Set("rayMaterial", rays).Set("blur", rays);
        cam.AddComponent<GraphicsSettings>().Set("graphics", graphics);
        cam.SetActive(true);
        EngineLoop.Step();
        // CloudSteps 0.5 gives 62.5 between 120 and 5; GodRaySteps 0.5 with 100 gives 50.
        Assert.Equal((62.5f, 60f, 4), (clouds.GetFloat("_StepDistance"), clouds.GetFloat("_SunStepDistance"), (int)cloudEffect.Get("down")));
        Assert.Equal((50f, 2), (rays.GetFloat("_Steps"), (int)rayEffect.Get("downsampling")));

        // Switching raytraced clouds off disables the cloud effect, and halving the god ray steps
        // halves _Steps from 50 to 25.
        graphics.RaytracedClouds = false;
        graphics.GodRaySteps = 0.25f;
        EngineLoop.Step();
        Assert.Equal((false, 25f), (cloudEffect.enabled, rays.GetFloat("_Steps")));
    }

    /// <summary>
    /// Two hint sets of three and two strings; the chosen set comes from the given asset, and the
    /// place in the set starts at 0.
    /// </summary>
    private static HintsUI Hints(GameObject parent, IntegerSO set)
    {
        StringArraySO a = ScriptableObject.CreateInstance<StringArraySO>().Set("strings", new[] { "a0", "a1", "a2" });
        StringArraySO b = ScriptableObject.CreateInstance<StringArraySO>().Set("strings", new[] { "b0", "b1" });
        return Child<Text>(parent).gameObject.AddComponent<HintsUI>().Set("hints", new[] { a, b })
            .Set("hintArrayIndex", set).Set("hintIndex", Int(0));
    }

    [Fact]
    public void LoadingScreenShowsAHintLoadsTheSceneAndWaitsForAKey()
    {
        // Scene index 0 at start; the loading screen waits for this value to change.
        IntegerSO loadScene = Int(0);
        GameObject root = Root();
        HintsUI hints = Hints(root, Int(1));
        CanvasGroup group = root.AddComponent<CanvasGroup>();
        Slider bar = Child<Slider>(root);
        Image fill = Child<Image>(root);
        GameObject press = Child(root);
        root.AddComponent<LoadingScreen>().Set("loadScene", loadScene).Set("loadingSceneGroup", group).Set("loadingBar", bar)
            .Set("fill", fill).Set("hints", hints).Set("pressToContinue", press);
        GameObject startScene = new GameObject("Start scene");
        root.SetActive(true);
        Keyboard keyboard = InputSystem.AddDevice<Keyboard>();
        EngineLoop.Step();
        // Activating the screen moves to build index 1; the start scene's object is destroyed
        // while the loading screen's own root survives the load.
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.True(startScene == null && root != null);

        loadScene.Value = 3;
        // Hint set 1 gives "b0", and time is frozen while the screen shows.
        Assert.Equal(("b0", 0f), (hints.GetComponent<Text>().text, Time.timeScale));
        // A key pressed during the fade-in does not skip the wait.
        keyboard.anyKey.Press();
        EngineLoop.Step(0.1f);
        keyboard.anyKey.Release();
        var bars = new List<float>();
        // The cap of 50 frames keeps a screen that never shows its prompt from looping forever.
        while (!press.activeSelf && bars.Count < 50)
        {
            EngineLoop.Step(0.1f);
            bars.Add(MathF.Round(bar.value, 3));
        }
        // The bar moves in thirds from empty to full before the prompt appears.
        Assert.Equal(new[] { 0f, 0.333f, 0.667f, 1f }, bars.Distinct());
        // The target scene is active, yet time stays frozen and the screen stays fully opaque
        // until a key is pressed.
        Assert.Equal((3, 0f, 1f), (SceneManager.GetActiveScene().buildIndex, Time.timeScale, group.alpha));

        // The prompt tints on unscaled time while time is frozen: 0.5 s goes half way to red.
        EngineLoop.Run(0.4f, 0.1f);
        Assert.Equal(0.5f, fill.color.g, 3);

        keyboard.anyKey.Press();
        EngineLoop.Step(0.1f);
        // The press restores time and hides the prompt at once.
        Assert.Equal((1f, false), (Time.timeScale, press.activeSelf));
        EngineLoop.Run(1.2f, 0.1f);
        // Within 1.2 s the screen has faded out and the fill is back to white.
        Assert.Equal((0f, Color.white), (group.alpha, fill.color));
        // The keyboard is removed so it does not carry into other tests.
        InputSystem.RemoveDevice(keyboard);
    }

    [Fact]
    public void HintsCycleThroughTheChosenSetAndRestartOnANewSet()
    {
        IntegerSO set = Int(0);
        GameObject root = Root();
        HintsUI hints = Hints(root, set);
        root.SetActive(true);
        EngineLoop.Step();
        var shown = new List<string>();
        // Five picks from set 0 wrap from a2 back to a0; the sixth changes to set 1 and restarts
        // at b0.
        for (int i = 0; i < 6; i++)
        {
            // Choosing the same set again keeps the place; a new set starts at its first hint.
            set.Value = i < 5 ? 0 : 1;
            hints.NewHint();
            shown.Add(hints.GetComponent<Text>().text);
        }
        Assert.Equal(new[] { "a0", "a1", "a2", "a0", "a1", "b0" }, shown);
    }

    // Group 0 is done before; group 1 shows "Take the wheel", then "Sail to the dock" once inside the dock zone.
    private static (Cue first, InsideZone dock, Cue moored, Text text, Text history) Tutorial(int index, out GameObject box)
    {
        // The step and group types are private and nested, so they are built by reflection and
        // filled by field name.
        GameObject root = Root();
        Cue first = Child<Cue>(root), moored = Child<Cue>(root);
        InsideZone dock = Child<InsideZone>(root).Set("cam", Child(root).transform).Set("outsideAudio", new AudioMixer());
        Type stepType = typeof(TutorialText).GetNestedType("Tutorial", BindingFlags.NonPublic);
        Type groupType = typeof(TutorialText).GetNestedType("TutorialGroup", BindingFlags.NonPublic);
        object Group(params (string text, Component trigger, Component finish)[] steps)
        {
            Array array = Array.CreateInstance(stepType, steps.Length);
            for (int i = 0; i < steps.Length; i++)
            {
                array.SetValue(Activator.CreateInstance(stepType).Set("text", steps[i].text)
                    .Set("trigger", steps[i].trigger.gameObject).Set("finish", steps[i].finish.gameObject), i);
            }
            // The true argument lets Activator use a non-public constructor.
            return Activator.CreateInstance(groupType, true).Set("tutorials", array);
        }
        Array groups = Array.CreateInstance(groupType, 2);
        // Group 0 reuses the moored cue, so any stray start of that group would show up as a
        // subscription on it.
        groups.SetValue(Group(("Done before", moored, moored)), 0);
        groups.SetValue(Group(("Take the wheel", first, first), ("Sail to the dock", dock, moored)), 1);
        Text text = Child<Text>(root), history = Child<Text>(root);
        box = Child(root);
        // The index asset picks the group to run; 1 starts the second group and 2 lies past both.
        root.AddComponent<TutorialText>().Set("tutorialIndex", Int(index)).Set("tutorials", groups)
            .Set("text", text).Set("image", box).Set("hintHistory", history);
        root.SetActive(true);
        return (first, dock, moored, text, history);
    }

    [Fact]
    public void TutorialShowsEachStepBetweenItsTriggerAndFinishInOrder()
    {
        var (first, dock, moored, text, history) = Tutorial(1, out GameObject box);
        EngineLoop.Step();
        // The player stands in the dock zone already, but the first step has not run yet.
        Assert.Equal((null, null, ""), (moored.OnTriggerAction, dock.OnTriggerAction, text.text));

        // Invoking the subscribed action stands in for the player doing the trigger; the step text
        // and box appear.
        first.OnTriggerAction();
        Assert.Equal(("Take the wheel", true), (text.text, box.activeSelf));
        first.OnFinishAction();
        Assert.Equal(("", false), (text.text, box.activeSelf));
        // The next step starts only after a later frame, not inside the finish call.
        EngineLoop.Run(0.1f);
        Assert.Equal("Sail to the dock", text.text);
        moored.OnFinishAction();
        // Each finished step of the group is appended to the history, one per line with a leading
        // dash.
        Assert.Equal(("", "\n-Take the wheel\n-Sail to the dock"), (text.text, history.text));
    }

    [Fact]
    public void TutorialPastTheLastGroupStartsNothing()
    {
        var (first, dock, moored, _, history) = Tutorial(2, out _);
        EngineLoop.Run(0.1f);
        // With no group at index 2, no cue gets a subscription and the history stays empty.
        Assert.Equal((null, null, null, ""), (first.OnTriggerAction, moored.OnTriggerAction, dock.OnTriggerAction, history.text));
    }

    [Fact]
    public void CreditsShowTheFeedbackOnceAfterTheTurtle()
    {
        // The static flag is set once before both visits and is not reset between them.
        ShowCredits.credits = true;
        for (int visit = 0; visit < 2; visit++)
        {
            GameObject root = Root();
            GameObject feedback = Child(root, false), credits = Child(root);
            GameObject[] menus = { Child(root), Child(root) };
            credits.AddComponent<ShowCredits>().Set("feedback", feedback).Set("disable", menus);
            root.SetActive(true);
            EngineLoop.Step();
            bool first = visit == 0;
            // The first visit shows feedback and credits and hides the menus; the second shows the
            // menus instead, so the first visit consumes the flag.
            Assert.Equal((first, first, !first, !first), (feedback.activeSelf, credits.activeSelf, menus[0].activeSelf, menus[1].activeSelf));
        }
    }

    [Fact]
    public void EquipSlotsFadeAsToolsAreSwitched()
    {
        InputSO input = ScriptableObject.CreateInstance<InputSO>();
        GameObject root = Root();
        // The input manager and the equipment share one input asset, which is the source of the
        // SwitchTool action pressed below.
        root.AddComponent<InputManager>().Set("playerInput", input);
        var tools = new List<Tool>();
        var slots = new List<Image>();
        for (int i = 0; i < 2; i++)
        {
            tools.Add(Child<PlayerPhysicsInteraction>(root).Set("interactUIParent", Child(root)));
            slots.Add(Child<Image>(root));
            // Slots start transparent; their colour is otherwise fixed, so only alpha changes.
            slots[i].color = new Color(1f, 0.8f, 0.2f, 0f);
            // The child image's colour is expected to mirror its slot's colour.
            Child<Image>(slots[i].gameObject);
        }
        root.AddComponent<PlayerEquipment>().Set("tools", tools).Set("inputSO", input)
            .Set("slots", slots.Select(s => s.gameObject.AddComponent<EquipSlotUI>()).ToList());
        root.SetActive(true);
        InputAction switchTool = ((PlayerInput)input.Input).Player.SwitchTool;

        EngineLoop.Run(0.5f, 0.1f);
        // Slot 0, the equipped tool, fades in to 0.5 alpha after 0.5 s while slot 1 stays hidden.
        Assert.Equal(0.5f, slots[0].color.a, 3);
        Assert.Equal(0f, slots[1].color.a);
        Assert.Equal(slots[0].color, slots[0].transform.GetChild(0).GetComponent<Image>().color);

        switchTool.Press();
        EngineLoop.Run(0.4f, 0.1f);
        // After the switch, slot 0 has dropped to 0.1 and slot 1 has risen to 0.5 within 0.4 s.
        Assert.Equal(0.1f, slots[0].color.a, 3);
        Assert.Equal(0.5f, slots[1].color.a, 3);
        // Held for 0.5 s, then faded out over 0.2 s.
        EngineLoop.Run(1f, 0.1f);
        Assert.Equal((0f, 0f), (slots[0].color.a, slots[1].color.a));
    }

    [Fact]
    public void FramerateAveragesTheLastTwoFramesOnUnscaledTime()
    {
        GameObject root = Root();
        Text text = Child<Text>(root);
        text.gameObject.AddComponent<FramerateUI>();
        root.SetActive(true);
        // With time frozen the counter still updates, so it reads unscaled time. 125 matches 2 /
        // 0.016 and 60.6 matches 2 / (0.016 + 0.017).
        Time.timeScale = 0;
        EngineLoop.Step(0.016f);
        Assert.Equal("125", text.text);
        EngineLoop.Step(0.017f);
        Assert.Equal("60.6", text.text);
    }
}
