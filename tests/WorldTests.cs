/*
 * Checks the open-sea systems by building small scenes from bare GameObjects, wiring fields by
 * name with Set and stepping them with EngineLoop. Each scene root is created inactive and
 * activated only after all wiring, so components wake with their fields filled. Biomes builds a
 * BiomeManager with a rock and an open biome, whose settings type is non-public and made by
 * reflection. The tests then check chunk spawning, activation, pooling of breakable rocks and
 * origin shifting. Screen and Storm set up the rain drops and the lightning spawner that the
 * weather tests drive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class WorldTests : GameTest
{
    /// <summary>
    /// Makes a named object under parent, or at the scene root when parent is null.
    /// </summary>
    private static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent?.transform;
        return go;
    }

    private static GameObject Inactive(string name, GameObject parent = null)
    {
        GameObject go = Child(name, parent);
        go.SetActive(false);
        return go;
    }

    private static Material Mat() => new Material((Shader)null);

    // A scene with an ocean and a player inside the world root.
    private static (GameObject scene, Transform player) Scene()
    {
        // The root stays inactive until the test has wired everything; the player sits under a
        // World object, so moving that object moves the player with it.
        GameObject scene = Inactive("Scene");
        Child("Ocean", scene).AddComponent<Ocean>();
        return (scene, Child("Player", Child("World", scene)).transform);
    }

    // Rock chunks (4 breakable, floating, falling props each) where the Perlin value passes threshold, else Open
    // ones (no props); 125 units a chunk.
    private static BiomeManager Biomes(GameObject scene, Transform player, int res, float threshold, int props, float range = 1000f)
    {
        // An inactive parent keeps the biome and rock templates themselves from waking.
        GameObject prefabs = Inactive("Prefabs", scene);
        GameObject rocks = Child("Rocks", prefabs);
        rocks.AddComponent<Biome>().Set("type", BiomeType.Rocks).Set("minProps", 2).Set("maxProps", 3);
        GameObject open = Child("Open", prefabs);
        open.AddComponent<Biome>().Set("type", BiomeType.Open).Set("minProps", 0).Set("maxProps", 1);
        GameObject rock = Child("Rock", prefabs);
        rock.AddComponent<PhysicsActivate>();
        rock.AddComponent<PointBuoyancy>();
        GameObject cells = Child("Cells", rock);
        // The single fracture cell rests at local (1, 0, 0); the pool test checks it is put back
        // there.
        Child("Cell", cells).transform.localPosition = Vector3.right;
        GameObject particles = Child("Particles", rock);
        particles.AddComponent<ParticleSystem>();
        // Wires every part the destruction test checks: cells, renderer, collider, bottom, root
        // and particle group.
        rock.AddComponent<FractureDestruction>().Set("celParent", cells).Set("meshRenderers", new[] { rock.AddComponent<MeshRenderer>() })
            .Set("collider", rock.AddComponent<BoxCollider>()).Set("bottom", Child("Bottom", rock)).Set("root", rock)
            .Set("particles", particles.AddComponent<ParticleGroup>());
        // BiomeSettings is a non-public nested type, so the array and its entries are made by
        // reflection with positional constructor arguments.
        Type t = typeof(BiomeManager).GetNestedType("BiomeSettings", BindingFlags.NonPublic);
        Array settings = Array.CreateInstance(t, 2);
        // As the first test recomputes, a chunk is Rocks when PerlinNoise(3.3 + x * 125 * 0.004, z
        // * 125 * 0.004) of its key passes threshold.
        settings.SetValue(Activator.CreateInstance(t, BiomeType.Rocks, 0.004f, threshold, rocks, 3.3f, new[] { rock }, props), 0);
        settings.SetValue(Activator.CreateInstance(t, BiomeType.Open, 0f, 0f, open, 0.5f, new GameObject[0], 0), 1);
        // A spawn range of res * 125 with resolution res gives a square 2 * res + 1 chunks a side:
        // res 2 makes 5 × 5, res 1 makes 3 × 3.
        return Child("Biomes", scene).AddComponent<BiomeManager>().Set("player", player).Set("biomeParent", Child("Chunks", player.parent.gameObject).transform)
            .Set("poolParent", Child("Pool", scene).transform).Set("biomes", settings).Set("spawnRange", res * 125f)
            .Set("chunkResolution", res).Set("activateRange", range);
    }

    /// <summary>
    /// Live chunk map keyed by chunk coordinates; a test holding it sees it change as the manager
    /// steps.
    /// </summary>
    private static Dictionary<Vector2Int, GameObject> Spawned(BiomeManager m) => (Dictionary<Vector2Int, GameObject>)m.Get("spawnedBiomes");

    [Fact]
    public void Biomes_spawn_around_player_activate_in_range_and_follow_chunk_crossing()
    {
        var (scene, player) = Scene();
        BiomeManager manager = Biomes(scene, player, 2, 0.5f, 64, 200f);
        scene.SetActive(true);
        // As MonsterFight.Start does; the arena at (-130, 120) is chunk (-1, 1).
        manager.AddSpawnBlock(new Vector3(-130f, 0f, 120f));
        manager.StartSpawn();

        Dictionary<Vector2Int, GameObject> spawned = Spawned(manager);
        // The 5 × 5 = 25 chunks around the origin minus the blocked (-1, 1) leave 24.
        Assert.Equal(24, spawned.Count);
        Assert.False(spawned.ContainsKey(new Vector2Int(-1, 1)));
        // A chunk's position is its key times 125: (2, -1) sits at (250, 0, -125).
        Assert.Equal(new Vector3(250f, 0f, -125f), spawned[new Vector2Int(2, -1)].transform.position);
        foreach (var pair in spawned)
        {
            // For chunk (1, 0) the sample point is (3.3 + 0.5, 0).
            bool rock = Mathf.PerlinNoise(3.3f + pair.Key.x * 125f * 0.004f, pair.Key.y * 125f * 0.004f) > 0.5f;
            Assert.Equal(rock ? BiomeType.Rocks : BiomeType.Open, pair.Value.GetComponent<Biome>().Get("type"));
            Assert.Equal(rock ? 4 : 0, pair.Value.transform.childCount);
            foreach (Transform prop in pair.Value.transform)
            {
                // Props are placed on the water, within 5 units of the ocean height under them.
                Assert.InRange(prop.position.y - Ocean.Instance.GetHeightAtPos(prop.position), -5f, 5f);
            }
        }

        // Runs 2.75 s in 0.11 s steps to give the activation pass time over every chunk.
        EngineLoop.Run(2.75f, 0.11f);
        foreach (GameObject chunk in spawned.Values)
        {
            Vector3 offset = chunk.transform.position - player.position;
            // The range is checked per axis, a square of ±200: chunk (1, 1) at (125, 125) is near,
            // (2, 0) at 250 is not.
            bool near = Mathf.Abs(offset.x) <= 200f && Mathf.Abs(offset.z) <= 200f;
            Assert.Equal(near, chunk.GetComponent<Biome>().IsEnabled);
            Assert.All(chunk.GetComponentsInChildren<PointBuoyancy>(), p => Assert.Equal(near, p.IsEnabled));
            // Props out of range are kinematic, and props in range are simulated with buoyancy on.
            Assert.All(chunk.GetComponentsInChildren<Rigidbody>(), r => Assert.Equal(!near, r.isKinematic));
        }

        // Into chunk (1, 0): column -2 goes, its props back to the pool or into column 3.
        List<GameObject> trailing = Enumerable.Range(-2, 5).Select(j => spawned[new Vector2Int(-2, j)]).ToList();
        List<Transform> props = trailing.SelectMany(c => c.transform.Cast<Transform>()).ToList();
        // Crossing into chunk 1 moves the window from columns -2..2 to -1..3.
        player.position = new Vector3(70f, 0f, 0f);
        EngineLoop.Step(0.1f);
        // Unity's == reports destroyed objects as null, so each old chunk has been destroyed.
        Assert.All(trailing, c => Assert.True(c == null));
        // A prop is either loose and inactive in the pool, or moved into a new column 3 chunk at x
        // 375 = 3 * 125.
        Assert.All(props, p => Assert.True(p.parent == null ? !p.gameObject.activeSelf : p.parent.position.x == 375f));
        Assert.All(Enumerable.Range(-2, 5), j => Assert.Equal(new Vector3(375f, 0f, j * 125f), spawned[new Vector2Int(3, j)].transform.position));
        // Diagonally into chunk (2, 1): both a column and a row move.
        player.position = new Vector3(250f, 0f, 125f);
        EngineLoop.Step(0.1f);
        // Around chunk (2, 1) the window is columns 0..4 and rows -1..3, still 25 chunks.
        Assert.Equal(25, spawned.Count);
        Assert.All(spawned.Keys, k => Assert.True(Mathf.Abs(k.x - 2) <= 2 && Mathf.Abs(k.y - 1) <= 2));
    }

    [Fact]
    public void Props_come_until_the_pool_runs_dry_and_a_broken_one_goes_back_whole_after_5_s()
    {
        var (scene, player) = Scene();
        // Resolution 1 gives 3 × 3 chunks, threshold 0 makes them rock, and the rock pool holds 6
        // props.
        BiomeManager manager = Biomes(scene, player, 1, 0f, 6);
        scene.SetActive(true);
        manager.StartSpawn();
        // Nine rock chunks want 4 props each from a pool of 6.
        Assert.Equal(new[] { 4, 2, 0, 0, 0, 0, 0, 0, 0 }, Spawned(manager).Values.Select(c => c.transform.childCount));
        // One step so the props have woken before one is broken.
        EngineLoop.Step(0.1f);
        FractureDestruction rock = player.parent.GetComponentInChildren<FractureDestruction>();
        Transform cell = rock.transform.Find("Cells").GetChild(0);
        ParticleSystem particles = rock.GetComponentInChildren<ParticleSystem>();

        // Breaking at (1, 2, 3): the rock's renderer and collider go off, the cells and bottom
        // show, and the particles play from the hit point.
        rock.Destroy(new Vector3(1f, 2f, 3f), new Vector3(0f, 0f, 5f));
        Assert.False(rock.GetComponent<MeshRenderer>().enabled || rock.GetComponent<BoxCollider>().enabled);
        Assert.True(cell.gameObject.activeInHierarchy && rock.transform.Find("Bottom").gameObject.activeSelf && particles.isPlaying);
        Assert.True(Vector3.Distance(new Vector3(1f, 2f, 3f), particles.transform.position) < 0.001f);
        // Moves the cell off its rest spot so the reset can be seen putting it back at (1, 0, 0).
        cell.localPosition = new Vector3(4f, -3f, 0f);

        // 4.9 s after breaking, the rock is still out; 0.2 s more crosses the 5 s mark.
        EngineLoop.Run(4.9f, 0.1f);
        Assert.True(rock.gameObject.activeSelf);
        EngineLoop.Run(0.2f, 0.1f);
        // The reset deactivates the rock, stops the particles, hides the cells and turns the
        // renderer and collider back on.
        Assert.False(rock.gameObject.activeSelf || particles.isPlaying || cell.parent.gameObject.activeSelf);
        Assert.True(rock.GetComponent<MeshRenderer>().enabled && rock.GetComponent<BoxCollider>().enabled);
        Assert.Equal(Vector3.right, cell.localPosition);
        // The reset rock is on top of the Rocks pool, so the next Pop returns it.
        Assert.Same(rock.gameObject, ((Dictionary<BiomeType, Pool<GameObject>>)manager.Get("pools"))[BiomeType.Rocks].Pop());
    }

    [Fact]
    public void Drifting_past_the_distance_moves_the_world_back_and_tells_every_IOnOriginShift()
    {
        var (scene, player) = Scene();
        // At 999 the player is not yet past the shift distance, so the first run leaves it in
        // place.
        player.position = new Vector3(999f, 0f, 0f);
        // OriginShifting watches the player and moves the World object, the player's parent.
        Child("Origin", scene).AddComponent<OriginShifting>().Set("player", player).Set("world", new[] { player.parent });
        // Threshold 1 with no props: only the chunk keys matter in this test.
        BiomeManager manager = Biomes(scene, player, 2, 1f, 0);
        // Wind, a sprite and a WaveObject ride on the player; after the shift the wind is off and
        // the sprite colour's red is 0.
        AudioSource wind = player.gameObject.AddComponent<AudioSource>();
        player.gameObject.AddComponent<WindAudio>().Set("windSource", wind);
        player.gameObject.AddComponent<SpriteRenderer>().sharedMaterial = Mat();
        player.gameObject.AddComponent<WaveObject>();
        GameObject harpoon = Child("Harpoon", scene);
        TrailRenderer trail = harpoon.AddComponent<TrailRenderer>();
        // A harpoon whose trail points have to move with the world.
        harpoon.AddComponent<Harpoon>().Set("harpoonLight", harpoon.AddComponent<Light>()).Set("trail", trail);
        GameObject rock = Child("Rock", scene);
        rock.AddComponent<Rigidbody>().isKinematic = true;
        // A kinematic rock projectile in flight, to show a thrown rock keeps its motion across the
        // shift.
        RockProjectile projectile = rock.AddComponent<RockProjectile>().Set("foam", Child("Foam", rock));
        GameObject view = Child("View", scene);
        view.AddComponent<Camera>();
        Material loop = Mat(), waves = Mat();
        // RenderLoop follows the player and writes its movement into loop's _DeltaPos.
        view.AddComponent<RenderLoop>().Set("buffer", new RenderTexture(512, 512, 0)).Set("loop", loop).Set("follow", player);
        GameObject eye = Child("Eye", player.gameObject);
        eye.AddComponent<Camera>();
        // WaveRendering on a camera under the player writes the same offset into the _DeltaPos of
        // waves.
        eye.AddComponent<WaveRendering>().Set("waveProcess", waves).Set("testMaterial", Mat()).Set("ocean", Mat())
            .Set("bufferTexture", new RenderTexture(512, 512, 0)).Set("outputTexture", new RenderTexture(512, 512, 0));
        scene.SetActive(true);
        manager.StartSpawn();
        // 0.1 s in 0.02 s steps at x 999 leaves the player where it was.
        EngineLoop.Run(0.1f, 0.02f);
        Assert.Equal(new Vector3(999f, 0f, 0f), player.position);
        List<Vector2Int> chunks = Spawned(manager).Keys.ToList();

        rock.transform.position = new Vector3(1000f, 50f, 0f);
        // Thrown at 10 units/s along x from x 1000.
        projectile.Throw(new Vector3(10f, 0f, 0f));
        trail.AddPosition(new Vector3(1001f, 0f, 0f));
        // Going to 1001 crosses the distance; one step shifts everything back by 1001.
        player.position = new Vector3(1001f, 0f, 0f);
        EngineLoop.Step(0.02f);
        Assert.Equal(Vector3.zero, player.position);
        // The player is back at 0 because World moved to -1001.
        Assert.Equal(new Vector3(-1001f, 0f, 0f), player.parent.position);
        Vector3[] points = new Vector3[1];
        trail.GetPositions(points);
        // The trail point at 1001 comes back as 1001 - 1001 = 0.
        Assert.Equal(Vector3.zero, points[0]);
        // Moved back 1001 after 0.02 s of flight at 10 units/s.
        Assert.Equal(-0.8f, rock.transform.position.x, 2);
        // Only the 2 units really moved reach the wave textures: 2 / 250 = 0.008.
        Assert.Equal(0.008f, loop.GetVector("_DeltaPos").x, 5);
        Assert.Equal(0.008f, waves.GetVector("_DeltaPos").x, 5);

        // The shift itself reads as no movement and no chunk crossing.
        EngineLoop.Step(0.02f);
        Assert.False(wind.enabled);
        Assert.Equal(0f, player.GetComponent<SpriteRenderer>().material.GetColor("_Color").r, 3);
        Assert.Equal(chunks, Spawned(manager).Keys);
        // Absolute x 1126 is chunk 9, so column 11 spawns at absolute 1375, in the scene 1375 - 1001 = 374.
        player.position = new Vector3(125f, 0f, 0f);
        EngineLoop.Step(0.02f);
        Assert.Equal(374f, Spawned(manager)[new Vector2Int(11, 0)].transform.position.x, 3);
    }

    // A camera at the origin with ScreenDrops, a boat at boatY (in water when deep), an InsideZone at zone.
    private static ScreenDrops Screen(GameObject scene, float boatY, Vector3 zone)
    {
        Child("Ocean", scene).AddComponent<Ocean>();
        GameObject boat = Child("Boat", scene);
        boat.transform.position = new Vector3(0f, boatY, 0f);
        Rigidbody rb = boat.AddComponent<Rigidbody>();
        var hull = new BuoyancyVolumeApproximation.Slice();
        hull.Points.Add(Vector2.zero);
        var buoyancy = boat.AddComponent<BuoyancyVolumeApproximation>().Set("volumeSlices", new List<BuoyancyVolumeApproximation.Slice> { new BuoyancyVolumeApproximation.Slice(), hull });
        GameObject cam = Child("Camera", scene);
        GameObject inside = Child("Zone", scene);
        // A zone at the origin puts the camera inside it; at (0, 0, 100) the camera is outside.
        inside.transform.position = zone;
        // ScreenDrops reads the boat body, its buoyancy and the zone; InsideZone gets the camera
        // transform and a bare AudioMixer.
        return cam.AddComponent<ScreenDrops>().Set("splashMaterial", Mat()).Set("boat", rb).Set("buoyancy", buoyancy)
            .Set("zone", inside.AddComponent<InsideZone>().Set("cam", cam.transform).Set("outsideAudio", new UnityEngine.Audio.AudioMixer()));
    }

    /// <summary>
    /// Counts live drops as _DropData entries with x of 0 or more; with no array set the count is
    /// 0.
    /// </summary>
    private static int Drops(ScreenDrops screen) => ((Material)screen.Get("splashMaterial")).GetVectorArray("_DropData")?.Count(d => d.x >= 0f) ?? 0;

    // Bolts (LineLightning) with chance boltChance, else distant strikes (Lightning), every 1 s / storminess.
    private static LightningSpawner Storm(GameObject scene, Transform player, float boltChance)
    {
        GameObject prefabs = Inactive("Prefabs", scene);
        // One thunder clip of 44100 samples at 44100 Hz, one second long.
        OneShotData thunder = ScriptableObject.CreateInstance<OneShotData>().Set("clips", new[] { AudioClip.Create("Thunder", 44100, 1, 44100, false) });
        // The AudioPool gets a OneShotAudio prefab, and Thunder counts the AudioSources playing in
        // the scene.
        Child("Audio", scene).AddComponent<AudioPool>().Set("oneShotPrefab", Child("OneShot", prefabs).AddComponent<OneShotAudio>());
        GameObject line = Child("Line", prefabs);
        line.AddComponent<LineRenderer>().sharedMaterial = Mat();
        line.AddComponent<LineLightning>().Set("thunder", thunder);
        GameObject light = Child("Light", prefabs);
        light.AddComponent<Light>();
        GameObject strike = Child("Strike", prefabs);
        strike.AddComponent<MeshRenderer>().sharedMaterial = Mat();
        MeshRenderer cloud = Child("Cloud", strike).AddComponent<MeshRenderer>();
        cloud.sharedMaterial = Mat();
        strike.AddComponent<Lightning>().Set("audioData", thunder).Set("lightningLight", Child("Flash", strike).AddComponent<Light>()).Set("cloud", cloud);
        return Child("Storm", scene).AddComponent<LightningSpawner>().Set("player", player).Set("clouds", Mat()).Set("lineLightningPrefab", line)
            .Set("lightPrefab", light).Set("strikePrefab", strike).Set("minInterval", 1f).Set("maxInterval", 1f).Set("boltChance", boltChance);
    }

    /// <summary>
    /// Counts the AudioSources playing anywhere under the scene root.
    /// </summary>
    private static int Thunder(GameObject scene) => scene.GetComponentsInChildren<AudioSource>().Count(a => a.isPlaying);

    [Fact]
    public void Monster_weather_rains_on_the_screen_and_storms_with_lightning()
    {
        GameObject scene = Inactive("Scene");
        ScreenDrops screen = Screen(scene, 20f, new Vector3(0f, 0f, 100f));
        // Pitched to face straight up, so rain falls on the lens.
        screen.transform.eulerAngles = new Vector3(-90f, 0f, 0f);
        // A bolt chance of 1 makes the strikes LineLightning bolts.
        LightningSpawner storm = Storm(scene, screen.transform, 1f);
        Material clouds = (Material)storm.Get("clouds");
        WeatherManager weather = Child("Weather", scene).AddComponent<WeatherManager>().Set("clouds", clouds).Set("atmosphere", Mat()).Set("lightning", storm);
        scene.SetActive(true);
        EngineLoop.Step(0.05f);
        weather.OverrideUpdate(3, 1f);
        EngineLoop.Run(1.1f, 0.05f);
        Assert.Equal(0, Drops(screen));

        // A turtle's 0.45 passes lightningStorminess 0.3: rain at once, a bolt after 1 / 0.45 = 2.2 s.
        weather.Override(3, 0.45f);
        EngineLoop.Run(2.1f, 0.05f);
        // Two drops after 2.1 s and no bolt yet, just short of the 2.2 s interval.
        Assert.Equal(2, Drops(screen));
        Assert.Null(storm.GetComponentInChildren<LineLightning>());
        EngineLoop.Run(0.2f, 0.05f);
        LineLightning[] bolt = storm.GetComponentsInChildren<LineLightning>();
        // The bolt is expected to hold 15 to 127 LineLightning components, with four points in the
        // first line.
        Assert.InRange(bolt.Length, 15, 127);
        Assert.Equal(4, bolt[0].GetComponent<LineRenderer>().positionCount);
        Light flash = bolt[0].GetComponentInChildren<Light>();
        Vector4 slot = clouds.GetVectorArray("_Lightning")[0];
        // The clouds material's first _Lightning slot carries the flash, its w being a third of
        // the light's intensity.
        Assert.Equal(flash.intensity, 3f * slot.w, 4);

        // 1.1 s later the bolt is gone, its light off, the cloud slot cleared and one thunder
        // playing.
        EngineLoop.Run(1.1f, 0.05f);
        Assert.Null(storm.GetComponentInChildren<LineLightning>());
        Assert.False(flash.gameObject.activeSelf);
        Assert.Equal(0f, clouds.GetVectorArray("_Lightning")[0].w);
        Assert.Equal(1, Thunder(scene));

        // A bird's 0.2 keeps the rain but brings no lightning; the scene's clear weather ends the rain.
        weather.OverrideUpdate(2, 0.2f);
        for (int i = 0; i < 4; i++)
        {
            EngineLoop.Run(0.9f, 0.05f);
            Assert.Null(storm.GetComponentInChildren<LineLightning>());
        }
        // The rain kept falling through the four 0.9 s runs, to 7 drops.
        Assert.Equal(7, Drops(screen));
        weather.UnOverride();
        EngineLoop.Run(2f, 0.05f);
        // After UnOverride the count holds at 7 over 2 s.
        Assert.Equal(7, Drops(screen));
    }

    [Fact]
    public void Distant_strike_faces_away_fades_thunders_and_goes_back_to_its_pool()
    {
        GameObject scene = Inactive("Scene");
        Transform player = Child("Player", scene).transform;
        // The player is set off the origin, so the strike's distance and facing are measured from
        // it.
        player.position = new Vector3(10f, 0f, 20f);
        // A bolt chance of 0 leaves only distant Lightning strikes.
        LightningSpawner storm = Storm(scene, player, 0f);
        scene.SetActive(true);
        // Storminess 1 gives a 1 s interval.
        storm.SetStorminess(1f);
        Lightning strike = null;
        // Steps 0.025 s at a time for up to 1.5 s until the first strike appears.
        for (int i = 0; i < 60 && strike == null; i++)
        {
            EngineLoop.Step(0.025f);
            strike = storm.GetComponentInChildren<Lightning>();
        }
        Vector3 away = strike.transform.position - player.position;
        // The strike lands 300 to 800 units from the player.
        Assert.InRange(away.magnitude, 300f, 800f);
        // Its forward points along the line from player to strike, a dot of 1.
        Assert.Equal(1f, Vector3.Dot(strike.transform.forward, away.normalized), 4);
        // The light fades from 3 over 0.1 s: 2.25 after 0.025 s.
        Light flash = strike.GetComponentInChildren<Light>();
        Assert.Equal(2.25f, flash.intensity, 3);

        // 0.1 s on, the flash is dark and no thunder plays yet.
        EngineLoop.Run(0.1f, 0.025f);
        Assert.Equal(0f, flash.intensity);
        Assert.Equal(0, Thunder(scene));
        // In the next 0.15 s thunder starts and the strike is put back.
        EngineLoop.Run(0.15f, 0.025f);
        Assert.Equal(1, Thunder(scene));
        Assert.False(strike.gameObject.activeSelf);
        // Pop returns the strike, so it sits on top of the strike pool.
        Assert.Same(strike.gameObject, ((Pool<GameObject>)storm.Get("strikePool")).Pop());
    }

    /// <summary>
    /// The boat is at -20, in water; only the 20 units/s run outside the zone adds a drop in 1.1 s,
    /// while 10 units/s or a camera inside the zone gives none.
    /// </summary>
    [Theory]
    [InlineData(20f, false, 1)]
    [InlineData(10f, false, 0)]
    [InlineData(20f, true, 0)]
    public void Fast_run_in_water_splashes_the_screen_outside_the_zone(float speed, bool inside, int drops)
    {
        GameObject scene = Inactive("Scene");
        ScreenDrops screen = Screen(scene, -20f, inside ? Vector3.zero : new Vector3(0f, 0f, 100f));
        ((Rigidbody)screen.Get("boat")).velocity = new Vector3(0f, 0f, speed);
        scene.SetActive(true);
        EngineLoop.Run(1.1f, 0.05f);
        Assert.Equal(drops, Drops(screen));
    }
}
