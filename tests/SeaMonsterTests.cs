/*
 * Builds one inactive scene holding the managers a SeaMonster reaches, a boat 20 units behind the
 * origin, and a monster with a body box, a weak-spot sphere, one eye and a skin renderer. Each
 * test first adds parts or changes fields, then wakes the scene through Begin and drives the
 * monster with Hit, Ram or direct calls. Private fields are filled through Set, and private nested
 * types such as DissolveGroup are built by reflection. Every hit names the boat's transform as its
 * source, and time moves only when EngineLoop steps it.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// J39–J43 and MonsterFight: the managers a SeaMonster calls, the monster (body box, weak spot 2
/// ahead, eye, dissolving skin) and the boat.
/// </summary>
public class SeaMonsterTests : GameTest
{
    /// <summary>
    /// Counts calls so a test can check that each IIntroduction under the monster is started
    /// exactly once, however many hits land.
    /// </summary>
    private class Intro : MonoBehaviour, IIntroduction
    {
        public int count;

        public void StartIntroduction() => count++;
    }

    private readonly GameObject root;
    private readonly SeaMonster monster;
    private readonly Collider body;
    private readonly Collider weak;
    private readonly MeshRenderer skin;
    /// <summary>
    /// The monster's only marked material; the crit test reads the harpoon marks back from its
    /// _HarpoonPositions array.
    /// </summary>
    private readonly Material marked = new Material(Shader.Find("Monster"));
    /// <summary>
    /// Material of the single dissolve group; after death the skin is expected to switch to it
    /// while its _DissolveAmount rises.
    /// </summary>
    private readonly Material dissolve = new Material(Shader.Find("Dissolve"));
    /// <summary>
    /// Shared with the health bar; the monster is expected to set itself here when the battle
    /// starts and to clear it on death.
    /// </summary>
    private readonly FocussedMonster focus = ScriptableObject.CreateInstance<FocussedMonster>();
    /// <summary>
    /// Expected to read true once the monster dies.
    /// </summary>
    private readonly BoolSO unlock = ScriptableObject.CreateInstance<BoolSO>();
    private readonly DynamicSong song = ScriptableObject.CreateInstance<DynamicSong>();
    /// <summary>
    /// Default profile of the colour grading, which death is expected to fade back to.
    /// </summary>
    private readonly PostProcessProfile sceneColours = ScriptableObject.CreateInstance<PostProcessProfile>();
    /// <summary>
    /// Idle and battle noises get priorities 1 and 2 so Playing can tell their sources apart.
    /// </summary>
    private readonly OneShotData idle = Sound(1);
    private readonly OneShotData battle = Sound(2);
    private readonly MusicManager music;
    private readonly WeatherManager weather;
    private readonly DynamicColourGrading colours;
    private readonly PauseManager pause;
    private readonly Entity boat;
    private readonly Collider boatHull;

    public SeaMonsterTests()
    {
        // Set before the scene wakes so the death test can check that the fog ends back at 0.02
        // after the fight.
        RenderSettings.fogDensity = 0.02f;
        root = new GameObject("scene");
        // The root stays inactive until Begin, so components added and fields set inside a test
        // are in place when the scene first wakes.
        root.SetActive(false);

        GameObject managers = Child("managers", root.transform);
        managers.AddComponent<CameraShake>();
        // The one-shot template comes from Prefab and stays inactive; the pool starts with two
        // instances.
        managers.AddComponent<AudioPool>().Set("oneShotPrefab", Prefab("one shot").AddComponent<OneShotAudio>()).Set("initialCount", 2);
        music = managers.AddComponent<MusicManager>().Set("currentSong", ScriptableObject.CreateInstance<CurrentSong>());
        managers.AddComponent<TimeManager>().Set("sun", managers.AddComponent<Light>());
        weather = managers.AddComponent<WeatherManager>().Set("clouds", new Material(Shader.Find("Clouds")))
            .Set("atmosphere", new Material(Shader.Find("Sky"))).Set("lightning", Prefab("lightning").AddComponent<LightningSpawner>());
        managers.AddComponent<EnvironmentManager>();
        colours = managers.AddComponent<DynamicColourGrading>().Set("defaultProfile", sceneColours)
            .Set("volume", managers.AddComponent<PostProcessVolume>()).Set("previousVolume", managers.AddComponent<PostProcessVolume>());
        pause = managers.AddComponent<PauseManager>();
        // One segment of 441000 samples at 44100 Hz, a 10 s clip.
        song.Set("segments", new[] { AudioClip.Create("song", 441000, 1, 44100, false) });

        GameObject boatGo = Child("boat", root.transform);
        boatGo.transform.position = new Vector3(0f, 0f, -20f);
        // Gravity is off so the boat stays where it was placed across steps; the monster's body is
        // handled the same way.
        boatGo.AddComponent<Rigidbody>().useGravity = false;
        boat = boatGo.AddComponent<Entity>();
        boatHull = Child("hull", boatGo.transform).AddComponent<BoxCollider>();

        GameObject m = Child("monster", root.transform);
        m.AddComponent<Rigidbody>().useGravity = false;
        body = m.AddComponent<BoxCollider>();
        GameObject weakSpot = Child("weak spot", m.transform);
        // Two units ahead in local z; the crit test expects the weak hit's mark at z 2.
        weakSpot.transform.localPosition = new Vector3(0f, 0f, 2f);
        weak = weakSpot.AddComponent<SphereCollider>();
        weakSpot.AddComponent<WeakSpotCollider>();
        skin = m.AddComponent<MeshRenderer>();
        skin.sharedMaterial = marked;
        // DissolveGroup is a non-public nested type, so the one-element array is built by
        // reflection from the skin, no skinned renderers and the dissolve material.
        Type group = typeof(SeaMonster).GetNestedType("DissolveGroup", BindingFlags.NonPublic);
        Array groups = Array.CreateInstance(group, 1);
        groups.SetValue(Activator.CreateInstance(group, new MeshRenderer[] { skin }, new SkinnedMeshRenderer[0], dissolve), 0);
        // Max health 100, so each point of damage is 0.01 of HealthFraction; each sound gets its
        // own priority from 3 to 6.
        monster = m.AddComponent<SeaMonster>().Set("monsterName", "Leviathan").Set("maxHealth", 100f)
            .Set("markedMaterials", new[] { marked }).Set("song", song).Set("idleNoises", idle).Set("startBattleNoise", battle)
            .Set("minorHurtNoises", Sound(3)).Set("hurtNoises", Sound(4)).Set("stabAudio", Sound(5)).Set("stabCritAudio", Sound(6))
            .Set("bloodParticlePrefab", Prefab("blood").AddComponent<PooledParticleSystem>().gameObject)
            .Set("leakyBlood", Prefab("leak").AddComponent<ParticleSystem>().gameObject).Set("dissolveGroups", groups)
            .Set("enterColours", ScriptableObject.CreateInstance<PostProcessProfile>())
            .Set("eyes", new[] { Child("eye", m.transform).transform }).Set("focussed", focus).Set("unlock", unlock);
    }

    [Fact]
    public void HarpoonOnAWeakSpotIsACritThatStartsTheBattle()
    {
        // With startOnCrit the battle waits for a crit. The explosive body hit leaves health at 1,
        // and harpoon 10 takes it to 0.9 but stays Idle. Harpoon 2 on the weak spot then ends at
        // 0.7, so that crit removed 20 health and started the battle.
        monster.Set("startOnCrit", true);
        Begin();
        bool crit = false;
        monster.OnTakeDamage += (c, _) => crit = c;

        Hit(DamageType.Explosive, 5f, body);
        Assert.Equal(1f, monster.HealthFraction);
        Hit(DamageType.Harpoon, 10f, body);
        Assert.Equal(SeaMonster.MonsterState.Idle, monster.State);
        Hit(DamageType.Harpoon, 2f, weak);

        Assert.True(crit);
        Assert.Equal(0.7f, monster.HealthFraction, 4);
        Assert.Equal(SeaMonster.MonsterState.Angry, monster.State);
        Assert.Equal(boat.transform, monster.Attacking);
        Assert.Equal(monster, focus.Focussed);
        Assert.Equal(song, music.Get("song"));
        // The battle start is expected to dip the music fully and slow time to 0.1.
        Assert.Equal(1f, (float)music.Get("dip"));
        Assert.Equal(0.1f, Time.timeScale, 4);
        // Both the pooled blood and the leaking blood are expected to play under the weak spot,
        // and only one of them is a pooled system.
        Assert.Equal(2, weak.GetComponentsInChildren<ParticleSystem>().Count(p => p.isPlaying));
        Assert.Single(weak.GetComponentsInChildren<PooledParticleSystem>());

        // The monster moves after the hits. The body mark (0,1,0) and the weak mark (0,1,2) are
        // then expected at x 10, so the marks follow the monster once a step has run.
        monster.transform.position = new Vector3(10f, 0f, 0f);
        EngineLoop.Step();
        Vector4[] marks = marked.GetVectorArray("_HarpoonPositions");
        Assert.Equal(new Vector4(10f, 1f, 0f, 1f), marks[1]);
        Assert.Equal(new Vector4(10f, 1f, 2f, 1f), marks[2]);
        // The rest of the array is expected to be eight unused slots with w 0.
        Assert.Equal(8, marks.Count(v => v.w == 0f));
    }

    /// <summary>
    /// Second row: 5 becomes 50 (health 0.5) and counts as a crit. Third row: a hit carrying Fire
    /// beyond the weak mask takes a plain 5 (0.95) with no crit. Fourth row: a Fire hit outside
    /// damageTypes leaves health full yet still reports a crit.
    /// </summary>
    [Theory]
    [InlineData(DamageType.Explosive, DamageType.Harpoon, DamageType.None, 1f, false)]
    [InlineData(DamageType.Explosive, DamageType.Explosive, DamageType.Explosive | DamageType.Fire, 0.5f, true)]
    [InlineData(DamageType.Explosive | DamageType.Fire, DamageType.Explosive, DamageType.Explosive, 0.95f, false)]
    [InlineData(DamageType.Fire, DamageType.Harpoon, DamageType.Fire, 1f, true)]
    public void BodyAndCritDamageFollowTheMonstersMasks(DamageType type, DamageType damageTypes, DamageType weakTypes, float health, bool expectCrit)
    {
        monster.damageTypes = damageTypes;
        monster.weakDamageTypes = weakTypes;
        Begin();
        // Starting at the opposite value means every row passes only if OnTakeDamage fires, even
        // when health does not change.
        bool crit = !expectCrit;
        monster.OnTakeDamage += (c, _) => crit = c;

        Hit(type, 5f, body);

        Assert.Equal(health, monster.HealthFraction, 4);
        Assert.Equal(expectCrit, crit);
    }

    [Fact]
    public void TheFirstHitStartsEveryIntroductionOnce()
    {
        // One introduction sits on the monster and one under the weak spot; the second hit, on the
        // weak spot, must not start either one again.
        Intro head = Child("head", monster.transform).AddComponent<Intro>();
        Intro fin = Child("fin", weak.transform).AddComponent<Intro>();
        Begin();

        Hit(DamageType.Harpoon, 1f, body);
        Hit(DamageType.Harpoon, 1f, weak);

        Assert.True(monster.IsEnabled);
        Assert.Equal(1, head.count);
        Assert.Equal(1, fin.count);
    }

    [Fact]
    public void RamsBreakPropsAndHurtBodiesStruckHardEnough()
    {
        GameObject rock = Child("rock", root.transform);
        GameObject cells = Child("cells", rock.transform);
        cells.SetActive(false);
        GameObject bottom = Child("bottom", rock.transform);
        bottom.SetActive(false);
        Collider rockCollider = rock.AddComponent<BoxCollider>();
        // The rock's cell parent and bottom start inactive; breaking is expected to disable its
        // collider and activate the cells.
        rock.AddComponent<FractureDestruction>().Set("celParent", cells).Set("meshRenderers", new MeshRenderer[0]).Set("collider", rockCollider)
            .Set("bottom", bottom).Set("root", rock).Set("particles", Child("dust", rock.transform).AddComponent<ParticleGroup>());
        Begin();
        // With DamageMultiplier 1.5, an impulse of 6 leaves the boat at 100 health while 7 is
        // expected to cost 30; an impulse of 1 is enough to break the rock.
        monster.DamageMultiplier = 1.5f;

        Ram(rockCollider, 1f);
        Ram(boatHull, 6f);
        Assert.Equal(100f, (float)boat.Get("health"));
        Ram(boatHull, 7f);

        Assert.False(rockCollider.enabled);
        Assert.True(cells.activeSelf);
        Assert.Equal(70f, (float)boat.Get("health"));
    }

    [Fact]
    public void DeathRestoresTheSceneDissolvesAndReturnsToTheMenu()
    {
        // The load counter starts at 2 and is expected to change only once the dissolve has
        // finished.
        IntegerSO load = Fight(out _, out _);
        int loads = 0;
        load.ChangedByAmount += _ => loads++;
        Begin();
        Hit(DamageType.Harpoon, 60f, body);
        Hit(DamageType.Harpoon, 60f, body);
        // A lethal hit with no collider still kills.
        monster.TakeDamage(new DamageData(DamageType.Harpoon | DamageType.Fire, 60f, Vector3.forward, Vector3.zero, null, boat.transform));

        // Right after death the weather override, the song and the battle colours are expected to
        // be gone, every monster collider off, the eye hidden and the skin on the dissolve
        // material.
        Assert.False((bool)weather.Get("overridden"));
        Assert.Null(music.Get("song"));
        Assert.Equal(sceneColours, colours.Get("profile"));
        Assert.All(monster.GetComponentsInChildren<Collider>(), c => Assert.False(c.enabled));
        Assert.False(monster.transform.Find("eye").gameObject.activeSelf);
        Assert.True(unlock.Value);
        Assert.Equal(dissolve, skin.sharedMaterial);

        // At 5 s the dissolve is expected to be partway through (0.4 to 0.5) with the fog back at
        // 0.02 and no scene change yet.
        EngineLoop.Run(5f);
        Assert.InRange(dissolve.GetFloat("_DissolveAmount"), 0.4f, 0.5f);
        Assert.Equal(0.02f, RenderSettings.fogDensity);
        Assert.Equal(2, load.Value);
        EngineLoop.Run(6f);
        // Unity's overloaded equality reports a destroyed object as null. By 11 s the monster is
        // expected to be gone and the counter to have dropped by one, in a single change.
        Assert.True(monster == null);
        Assert.Equal(1, load.Value);
        Assert.Equal(1, loads);
    }

    [Fact]
    public void TheVolumesShowTheFightsColoursAndFadeBetweenThem()
    {
        PostProcessVolume shown = (PostProcessVolume)colours.Get("volume"), replaced = (PostProcessVolume)colours.Get("previousVolume");
        PostProcessProfile enter = (PostProcessProfile)monster.Get("enterColours"), final = ScriptableObject.CreateInstance<PostProcessProfile>();
        Begin();
        // Once awake, the current volume is expected to show the monster's entering colours at
        // full weight over an empty previous volume.
        Assert.Equal((enter, 1f, 0f), (shown.sharedProfile, shown.weight, replaced.weight));

        // A final stage's colours fade in over fadeTime 3 s while the battle's fade out.
        colours.SetColours(final);
        colours.FadeColours();
        EngineLoop.Run(1.5f);
        Assert.Equal((final, enter), (shown.sharedProfile, replaced.sharedProfile));
        Assert.Equal((0.5f, 0.5f), ((float)Math.Round(shown.weight, 2), (float)Math.Round(replaced.weight, 2)));
        EngineLoop.Run(1.6f);
        Assert.Equal((1f, 0f), (shown.weight, replaced.weight));

        // Death fades back to the scene's own colours.
        for (int i = 0; i < 3; i++)
            Hit(DamageType.Harpoon, 60f, body);
        // Death swaps at once: the scene's colours go in at weight 0 and the final colours move to
        // the previous volume at 1.
        Assert.Equal((sceneColours, 0f, final, 1f), (shown.sharedProfile, shown.weight, replaced.sharedProfile, replaced.weight));
        EngineLoop.Run(6f);
        Assert.Equal((1f, 0f), (shown.weight, replaced.weight));
    }

    [Fact]
    public void PauseHoldsTheBodyAndResumeRestoresIt()
    {
        Begin();
        Rigidbody rb = monster.GetComponent<Rigidbody>();

        // A second Pause must not overwrite the saved state, or Resume would leave the body
        // kinematic.
        pause.Pause();
        Assert.True(rb.isKinematic);
        pause.Pause();
        pause.Resume();
        Assert.False(rb.isKinematic);

        // A body that was already kinematic before pausing is expected to stay kinematic after
        // Resume.
        rb.isKinematic = true;
        pause.Pause();
        pause.Resume();
        Assert.True(rb.isKinematic);
    }

    [Fact]
    public void HealthBarShowsTheFocussedMonsterAndFillsToItsHealth()
    {
        GameObject bar = Child("health bar", root.transform);
        Image image = bar.AddComponent<Image>();
        image.material = new Material(Shader.Find("Bar"));
        Text label = bar.AddComponent<Text>();
        bar.AddComponent<MonsterHealthUI>().Set("healthImage", image).Set("focussedMonster", focus).Set("monsterName", label);
        Begin();
        // Hidden until a monster is focussed.
        Assert.False(bar.activeSelf);

        Hit(DamageType.Harpoon, 50f, body);
        Assert.True(bar.activeSelf);
        Assert.Equal("Leviathan", label.text);
        // The fill starts low and is expected to ease toward health over time rather than jump.
        Assert.True(image.material.GetFloat("_FillAmount") < 0.1f);
        EngineLoop.Run(2f);
        Assert.Equal(0.341f, image.material.GetFloat("_FillAmount"), 3);

        monster.Heal(80f);
        EngineLoop.Run(1.5f);
        Assert.Equal(0.9f, image.material.GetFloat("_FillAmount"), 4);

        Hit(DamageType.Harpoon, 100f, body);
        Assert.Null(focus.Focussed);
        Assert.False(bar.activeSelf);
        // No longer shown, the monster's hits reach the bar no more.
        Hit(DamageType.Harpoon, 1f, body);
        Assert.False(bar.activeSelf);
    }

    [Fact]
    public void FightClearsTheArenaAndStartsTheIntroductionWithinRange()
    {
        Intro head = Child("head", monster.transform).AddComponent<Intro>();
        Fight(out Transform player, out Transform biomes);
        // The player starts out of range, 150 from the monster at the origin; 90 is within it.
        player.position = new Vector3(0f, 0f, 150f);
        Begin();
        EngineLoop.Step();

        // Of the nine chunks, eight are expected to hold a biome and none sits at the origin,
        // where the fight happens.
        Assert.Equal(8, biomes.childCount);
        Assert.DoesNotContain(Vector3.zero, biomes.Cast<Transform>().Select(b => b.position));
        Assert.False(monster.IsEnabled);

        player.position = new Vector3(0f, 0f, 90f);
        EngineLoop.Run(0.1f);

        Assert.True(monster.IsEnabled);
        Assert.Equal(1, head.count);
    }

    [Fact]
    public void IdleNoisesPlayUntilTheBattleStartsThenTheBattleNoiseOnce()
    {
        Begin();
        // Clips last 100 s, so every noise started is still playing when counted; 3.5 s is
        // expected to give one to three idle noises.
        EngineLoop.Run(3.5f);
        int idles = Playing(idle);
        Assert.InRange(idles, 1, 3);
        Assert.Equal(0, Playing(battle));

        Hit(DamageType.Harpoon, 1f, body);
        EngineLoop.Run(8f);

        // Over the next 8 s, exactly one more idle noise and a single battle noise are expected.
        Assert.Equal(idles + 1, Playing(idle));
        Assert.Equal(1, Playing(battle));
    }

    /// <summary>
    /// Activates the scene and runs one step so the components wake before the test acts.
    /// </summary>
    private void Begin()
    {
        root.SetActive(true);
        EngineLoop.Step();
    }

    /// <summary>
    /// The hit lands one unit above the struck collider, travels along +z and names the boat as its
    /// source, which is how the boat becomes what the monster attacks.
    /// </summary>
    private void Hit(DamageType type, float damage, Collider c)
    {
        monster.TakeDamage(new DamageData(type, damage, Vector3.forward, c.transform.position + Vector3.up, c, boat.transform));
    }

    private void Ram(Collider other, float impulse)
    {
        // No physics runs, so a collision is built by hand: one contact at the other collider with
        // normal -z on the monster's body and an impulse along +z, delivered through SendMessage.
        ContactPoint contact = new ContactPoint(other.transform.position, -Vector3.forward, body);
        monster.SendMessage("OnCollisionEnter", new Collision(other, new[] { contact }, Vector3.forward * impulse));
    }

    /// <summary>
    /// Counts playing sources under the monster whose priority matches the sound's, which is how
    /// the distinct priorities tell noises apart.
    /// </summary>
    private int Playing(OneShotData sound)
    {
        return monster.GetComponentsInChildren<AudioSource>().Count(s => s.isPlaying && s.priority == sound.Priority);
    }

    /// <summary>
    /// Biomes over 3×3 chunks of 1000, each able to hold one; loadScene starts at the boss scene, 2.
    /// </summary>
    private IntegerSO Fight(out Transform player, out Transform biomes)
    {
        GameObject world = Child("world", root.transform);
        player = Child("player", root.transform).transform;
        biomes = Child("biomes", root.transform).transform;
        // BiomeSettings is a non-public nested type, so the single entry is created by reflection;
        // the biome template spawns no props.
        Type settings = typeof(BiomeManager).GetNestedType("BiomeSettings", BindingFlags.NonPublic);
        Array list = Array.CreateInstance(settings, 1);
        GameObject biome = Prefab("biome").AddComponent<Biome>().Set("minProps", 0).Set("maxProps", 0).gameObject;
        list.SetValue(Activator.CreateInstance(settings, BiomeType.Open, 0.001f, 0f, biome, 0f, new GameObject[0], 0), 0);
        BiomeManager manager = world.AddComponent<BiomeManager>().Set("player", player).Set("biomeParent", biomes)
            .Set("poolParent", world.transform).Set("biomes", list).Set("chunkResolution", 1);
        IntegerSO load = ScriptableObject.CreateInstance<IntegerSO>();
        load.Value = 2;
        world.AddComponent<MonsterFight>().Set("monster", monster).Set("player", player).Set("biomeManager", manager).Set("loadScene", load);
        return load;
    }

    private static GameObject Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Inactive templates keep their components from waking until they are cloned or used.
    /// </summary>
    private static GameObject Prefab(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    // Told apart by priority; the 100 s clip is still playing when looked at.
    private static OneShotData Sound(int priority)
    {
        return ScriptableObject.CreateInstance<OneShotData>().Set("priority", priority)
            .Set("clips", new[] { AudioClip.Create("sound", 4410000, 1, 44100, false) });
    }
}
