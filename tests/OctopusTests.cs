/*
 * Builds a complete sea monster rig (managers, pooled prefabs, an octopus at a fixed point with
 * three tentacles, and a target boat) and checks the octopus controller and its tentacles frame by
 * frame. Build fills serialized fields the way a scene load would, then activates the scene and
 * initialises the monster. Private state is read back by field name: In compares a current state
 * against a named state object, Busy reads the per-tentacle busy flags, and Guide reads a
 * tentacle's IK guides. Until advances game time until a condition holds or a limit passes, and
 * several tests use the time it returns as the value under test.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

// J44–J48: the octopus, its tentacles, islands, volcanoes and rocks.
public class OctopusTests : GameTest
{
    /// <summary>
    /// The octopus's position, shared by the rig and by expected positions in the assertions.
    /// </summary>
    private static readonly Vector3 P = new Vector3(200f, 0f, 200f);

    private sealed class Rig
    {
        public SeaMonster Monster;
        public OctopusController Octopus;
        public Tentacle[] Tentacles = new Tentacle[3];
        public Rigidbody Boat;
    }

    private static Transform Node(string name, Transform parent, Vector3 pos = default)
    {
        Transform t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.position = pos;
        return t;
    }

    private static T Add<T>(Transform parent) where T : Component => Node(typeof(T).Name, parent).gameObject.AddComponent<T>();

    // As Unity's loader leaves them: no serialized array or serializable class null; sounds get one clip.
    private static void Fill(object o, OneShotData sfx)
    {
        // Walks up the type chain, stopping at MonoBehaviour so engine base fields are left alone.
        for (Type t = o.GetType(); t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
        {
            // Only fields a serializer would write are touched: public ones and those marked
            // SerializeField.
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(o);
                // Nested serializable classes from the game assembly are created when null and
                // then filled recursively, so the whole state objects get their arrays and sounds
                // too.
                if (ft.IsClass && ft.Assembly == typeof(Tentacle).Assembly && ft.IsDefined(typeof(SerializableAttribute)))
                    Fill(v ??= Activator.CreateInstance(ft, true), sfx);
                // Null sound fields get the shared one-clip sound, null arrays become empty arrays
                // of the right element type, and other nulls stay null.
                f.SetValue(o, v ?? (ft == typeof(OneShotData) ? sfx : ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : null));
            }
        }
    }

    private static Array Order(params string[] names)
    {
        // The state enum is private and nested in the controller, so each name is parsed against
        // it by reflection.
        Type e = typeof(OctopusController).GetNestedType("State", BindingFlags.NonPublic);
        Array a = Array.CreateInstance(e, names.Length);
        Array.Copy(names.Select(n => Enum.Parse(e, n)).ToArray(), a, names.Length);
        return a;
    }

    // The managers, the pools' prefabs, the octopus at P with three 3-bone tentacles pointing out at 0,
    // 120 and 240 degrees, and the boat 100 u out at 20 degrees; states hold 2 s, then 1 s of rest.
    private static Rig Build(params string[] order)
    {
        Rig r = new Rig();
        // One 0.1 s clip (4410 samples at 44100 Hz) stands in for every one-shot sound.
        OneShotData sfx = ScriptableObject.CreateInstance<OneShotData>().Set("clips", new[] { AudioClip.Create("c", 4410, 1, 44100, false) });
        CurrentSong song = ScriptableObject.CreateInstance<CurrentSong>();
        Transform s = new GameObject("Scene").transform, pf = new GameObject("Prefabs").transform, o = new GameObject("Octopus").transform;
        // All three roots are inactive while the fields are set, so no component wakes before its
        // references exist.
        s.gameObject.SetActive(false);
        pf.gameObject.SetActive(false);
        o.gameObject.SetActive(false);
        // The camera shake, environment and ocean components are created with their GameObject;
        // Ocean is later reached through Ocean.Instance.
        new GameObject("Managers", typeof(CameraShake), typeof(EnvironmentManager), typeof(Ocean));
        Add<DynamicColourGrading>(s).Set("volume", Add<PostProcessVolume>(s)).Set("previousVolume", Add<PostProcessVolume>(s));
        Add<AudioPool>(s).Set("oneShotPrefab", Add<OneShotAudio>(pf));
        Add<TimeManager>(s).Set("sun", Add<Light>(s));
        Add<MusicManager>(s).Set("currentSong", song);
        Add<WeatherManager>(s).Set("clouds", new Material((Shader)null)).Set("atmosphere", new Material((Shader)null)).Set("lightning", Add<LightningSpawner>(pf));

        RockProjectile rock = Add<RockProjectile>(pf);
        rock.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        Fill(rock.Set("destroyParticles", Add<ParticleSystem>(rock.transform).gameObject.AddComponent<ParticleGroup>()).Set("splashParticles", Add<ParticleSystem>(rock.transform)).Set("foam", Node("Foam", rock.transform).gameObject), sfx);
        Volcano volcano = Add<Volcano>(pf);
        Fill(volcano.Set("lava", Node("Lava", volcano.transform)).Set("lavaPos", Vector3.up * 5f).Set("onEruption", Add<ParticleSystem>(volcano.transform).gameObject.AddComponent<ParticleGroup>()), sfx);

        o.position = P;
        o.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        o.gameObject.AddComponent<BoxCollider>();
        // A 240 bpm song beats every 0.25 s; each 441000-sample segment at 44100 Hz lasts 10 s.
        r.Monster = o.gameObject.AddComponent<SeaMonster>().Set("maxHealth", 100f).Set("focussed", ScriptableObject.CreateInstance<FocussedMonster>())
            .Set("bloodParticlePrefab", Add<PooledParticleSystem>(pf).gameObject).Set("leakyBlood", Add<ParticleSystem>(pf).gameObject)
            .Set("song", ScriptableObject.CreateInstance<DynamicSong>().Set("beatsPerMinute", 240f)
                .Set("segments", new[] { AudioClip.Create("a", 441000, 1, 44100, false), AudioClip.Create("b", 441000, 1, 44100, false) }));
        Fill(r.Monster, sfx);
        for (int i = 0; i < 3; i++)
        {
            Vector3 dir = Quaternion.Euler(0f, 120f * i, 0f) * Vector3.forward;
            Transform[] bones = new Transform[3];
            for (int b = 0; b < 3; b++)
            {
                // Bones sit 10, 30 and 50 units out along the tentacle's direction, each parented
                // to the one before, with the first on the octopus.
                bones[b] = Node("Bone", b == 0 ? o : bones[b - 1], P + dir * (10f + 20f * b));
                // The root bone's up axis points along the tentacle, which is why expected guide
                // positions use RootBone.up.
                bones[0].rotation = Quaternion.FromToRotation(Vector3.up, dir);
                bones[b].gameObject.AddComponent<BoxCollider>();
                bones[b].gameObject.AddComponent<WeakSpotCollider>();
            }
            Tentacle t = r.Tentacles[i] = bones[0].gameObject.AddComponent<Tentacle>();
            foreach (Transform bone in bones)
                bone.gameObject.AddComponent<TentacleCollider>().Set("connected", t);
            Node("Tip", bones[2], P + dir * 70f);
            // Two IK guides, at 70 and 40 units out, each with a wobble child, matched by ikPos 1
            // and 0.5.
            Transform[] ik = { Node("Ik", o, P + dir * 70f), Node("Ik", o, P + dir * 40f) };
            Node("Wobble", ik[0], ik[0].position);
            Node("Wobble", ik[1], ik[1].position);
            Fill(t.Set("bones", bones).Set("ikFollow", ik).Set("ikPos", new[] { 1f, 0.5f }), sfx);
            // Fill has already created the underwater and heal state objects, so their fields can
            // be set here.
            t.Get("underwater").Set("steam", Add<ParticleSystem>(o)).Set("hitCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Transform heal = Node("Heal", o);
            heal.gameObject.SetActive(false);
            t.Get("heal").Set("heal", heal.gameObject);
        }

        OctopusController c = r.Octopus = o.gameObject.AddComponent<OctopusController>();
        Fill(c.Set("tentacles", r.Tentacles).Set("environment", Node("Environment", s)).Set("islandPrefab", Node("Island", pf).gameObject)
            .Set("volcanoPrefab", volcano.gameObject).Set("rockPrefab", rock.gameObject).Set("rockParent", Node("Rocks", s)).Set("headBones", new[] { Node("Head", o, P) })
            .Set("arena", Node("Arena", s)).Set("introIslands", new[] { Node("Intro", s), Node("Intro", s) }).Set("currentSong", song)
            .Set("eruptionTransform", Node("Eruption", o, P)).Set("eruptionMaterial", new Material((Shader)null) { color = Color.red }).Set("eruptionPosition", Vector3.up * 50f)
            .Set("volcanoMaterials", new[] { new Material((Shader)null) }).Set("stateRest", 1f).Set("stateOrder", Order(order)).Set("finalStateOrder", Order("Flail")), sfx);
        // Every attack state runs its stage for 2 s.
        foreach (string state in new[] { "slap", "flail", "grab", "outOfRange" })
            c.Get(state).Set("stageTime", 2f);
        c.Get("slap").Set("tentacleState", new[] { Tentacle.StateType.Slap });
        c.Get("outOfRange").Set("tentacleState", new[] { Tentacle.StateType.Throw });
        c.Get("flail").Set("tentacleState", Tentacle.StateType.Flail);
        c.Get("grab").Set("attackType", Tentacle.StateType.Slap);

        // The boat floats 100 units from P at 20 degrees, with gravity off so it holds position
        // unless moved.
        r.Boat = Node("Boat", s, P + Quaternion.Euler(0f, 20f, 0f) * Vector3.forward * 100f).gameObject.AddComponent<Rigidbody>();
        r.Boat.useGravity = false;
        r.Boat.gameObject.AddComponent<BoxCollider>();
        r.Boat.gameObject.AddComponent<Entity>();
        // The scene is activated before the octopus so the managers wake first.
        s.gameObject.SetActive(true);
        o.gameObject.SetActive(true);
        r.Monster.Initialise(() => { });
        EngineLoop.Step();
        return r;
    }

    // A harpoon from the boat, on the body unless a collider is given; the first starts the battle.
    private static void Hit(Rig r, float damage, Collider c = null)
    {
        // With no collider given, the hit lands on the monster's own body collider.
        c ??= r.Monster.GetComponent<Collider>();
        r.Monster.TakeDamage(new DamageData(DamageType.Harpoon, damage, Vector3.forward, c.transform.position, c, r.Boat.transform));
    }

    /// <summary>
    /// The == on object compares references, so this holds only when the current state is the very
    /// instance stored in the named field.
    /// </summary>
    private static bool In(object owner, string state) => owner.Get(owner is Tentacle ? "state" : "currentState") == owner.Get(state);

    private static bool[] Busy(Rig r) => (bool[])r.Octopus.Get("busy");

    private static Transform Guide(Tentacle t, int i) => ((Transform[])t.Get("ikFollow"))[i];

    private static void Near(Vector3 expected, Vector3 actual, float within = 1e-3f) => Assert.True((expected - actual).magnitude < within, $"{expected} vs {actual}");

    // Runs frames until done or the limit passes; returns the game time taken.
    private static float Until(Func<bool> done, float limit = 10f, float dt = 1f / 60f)
    {
        // Elapsed game time is returned; a condition that never holds simply runs out the limit,
        // which is how fixed waits are written.
        float start = Time.time;
        while (!done() && Time.time < start + limit)
            EngineLoop.Step(dt);
        return Time.time - start;
    }

    [Fact]
    public void AngryWalksTheStateOrderAndWaitsOutOfRange()
    {
        Rig r = Build("Slap", "Flail");
        Vector3 near = r.Boat.position;
        // Height does not count toward the 300 u range.
        r.Boat.position += Vector3.up * 400f;
        Hit(r, 1f);
        EngineLoop.Step();

        Assert.True(In(r.Octopus, "slap"));
        Assert.Equal(new[] { false, true, false }, Busy(r));
        // Three seconds is the 2 s slap stage plus the 1 s rest before flail.
        Assert.Equal(3f, Until(() => In(r.Octopus, "flail")), 1);
        Assert.All(Busy(r), Assert.True);
        Until(() => false, 1.5f);
        Assert.True(In(r.Octopus, "flail"));
        Tentacle t = r.Tentacles[2];
        // Flail sends tentacle 2's tip guide 300 units out along its root bone.
        Near(t.RootBone.position + t.RootBone.up * 300f, Guide(t, 0).position);
        r.Boat.position = P + Vector3.right * 310f;
        // Four seconds out of range passes before the octopus switches to outOfRange, and then a
        // tentacle throws a rock.
        Assert.Equal(4f, Until(() => In(r.Octopus, "outOfRange")), 1);
        Assert.Contains(r.Tentacles, t => In(t, "throwRock"));
        r.Boat.position = near;
        EngineLoop.Step();
        // Coming back in range returns to flail on the very next frame.
        Assert.True(In(r.Octopus, "flail"));
    }

    [Theory]
    [InlineData(1f, 4f)]
    [InlineData(75f, 2.857f)]
    [InlineData(90f, 2f)]
    public void AttackSpeedIsClampedFromHealth(float damage, float gap)
    {
        Rig r = Build("Slap");
        // A zero final threshold keeps even the 90-damage case out of the final stage, and a 5 s
        // stage leaves room to time the gap.
        r.Octopus.Set("finalThreshold", 0f).Get("slap").Set("stageTime", 5f);
        Hit(r, damage);
        EngineLoop.Step();

        // The expected gap shortens from 4 s at 99% health to 2 s at 10%.
        Assert.Equal(gap, Until(() => Busy(r).Count(b => b) == 2), 1);
    }

    [Fact]
    public void GrabPinsTheTargetWhileTheOthersAttack()
    {
        Rig r = Build("Grab");
        r.Octopus.Get("grab").Set("stageTime", 6f);
        Hit(r, 1f);
        r.Boat.velocity = Vector3.forward * 5f;
        Tentacle grab = r.Tentacles[0];

        Assert.True(In(grab, "grab"));
        // The grabbing tentacle's colliders are all disabled for the grab.
        Assert.All(grab.GetComponentsInChildren<Collider>(), c => Assert.False(c.enabled));
        Until(() => false, 5f);
        // After 5 s the boat is held 15 units above the grabbing tip with its velocity cleared,
        // and a second tentacle attacks while the third stays free.
        Near(grab.TipBone.position + Vector3.up * 15f, r.Boat.position);
        Assert.Equal(Vector3.zero, r.Boat.velocity);
        Assert.Equal(new[] { true, true, false }, Busy(r));
    }

    [Theory]
    [InlineData(Tentacle.StateType.Slap, true, 6f)]
    [InlineData(Tentacle.StateType.Slice, true, 6f)]
    [InlineData(Tentacle.StateType.GrabAttack, true, 6f)]
    [InlineData(Tentacle.StateType.Transition, false, 5f)]
    public void MovesDriveTheGuidesAndFlags(Tentacle.StateType move, bool busy, float length)
    {
        Rig r = Build("Slap");
        Tentacle t = r.Tentacles[0];
        t.Initialise(r.Octopus, r.Boat, 0);
        Vector3 before = Guide(t, 0).position;
        t.ChangeState(move);

        // The state field name is the enum name with its first letter lowered, such as GrabAttack
        // to grabAttack.
        Assert.True(In(t, char.ToLower(move.ToString()[0]) + move.ToString().Substring(1)));
        Assert.Equal(busy, Busy(r)[0]);
        EngineLoop.Run(0.5f);
        Assert.True((Guide(t, 0).position - before).magnitude > 10f);
        // The move runs for the given length in total, so 0.5 s less remains after the half second
        // already run.
        Assert.Equal(length - 0.5f, Until(() => In(t, "idle")), 1);
        Assert.False(Busy(r)[0]);
    }

    [Fact]
    public void UnderwaterSteamMarksTheTargetThenStrikesFromBelow()
    {
        Rig r = Build("Slap");
        Tentacle t = r.Tentacles[0];
        t.Initialise(r.Octopus, r.Boat, 0);
        r.Boat.velocity = Vector3.right * 2f;
        t.ChangeState(Tentacle.StateType.Underwater);
        Transform steam = ((ParticleSystem)t.Get("underwater").Get("steam")).transform;
        EngineLoop.Run(1f);

        // The mark predicts the boat's position 2 s ahead from its velocity.
        Vector3 mark = r.Boat.position + r.Boat.velocity * 2f;
        Assert.True(steam.GetComponent<ParticleSystem>().isPlaying);
        // The steam sits on the ocean surface at the predicted mark.
        Near(new Vector3(mark.x, Ocean.Instance.GetHeightAtPos(mark, 3), mark.z), steam.position);
        Assert.Equal(3f, Until(() => In(t, "idle")), 1);
        // After 3 s the strike has pushed the tip guide to 50 units up beneath the steam.
        Near(new Vector3(steam.position.x, 50f, steam.position.z), Guide(t, 0).position, 1.5f);
    }

    [Fact]
    public void ThrowGrabsARockFromAnIslandAndThrowsIt()
    {
        Rig r = Build("Slap");
        Tentacle t = r.Tentacles[0];
        t.Initialise(r.Octopus, r.Boat, 0);
        t.ChangeState(Tentacle.StateType.Throw);
        object state = t.Get("throwRock");
        Transform island = (Transform)state.Get("island");

        EngineLoop.Run(2.1f);
        Assert.Equal(0f, island.position.y);
        Until(() => state.Get("grabbed") != null);
        Transform rock = (Transform)state.Get("grabbed");
        Assert.Equal(t.TipBone, rock.parent);
        Until(() => rock.parent == null);
        Vector3 from = rock.position, toBoat = r.Boat.position - from;
        // The tentacle is no longer busy once the rock leaves its tip.
        Assert.False(Busy(r)[0]);
        EngineLoop.Run(0.5f);
        Vector3 flight = rock.position - from;
        // Only the horizontal direction is compared, since gravity bends the vertical part of the
        // flight.
        Assert.True(Vector3.Angle(new Vector3(toBoat.x, 0f, toBoat.z), new Vector3(flight.x, 0f, flight.z)) < 0.1f);
        Assert.False(island.gameObject.activeSelf);
    }

    [Fact]
    public void EruptLaunchesTenRocksAtTheTarget()
    {
        Rig r = Build("Slap");
        Hit(r, 1f);
        Tentacle t = r.Tentacles[0];
        // The rock pool's members are collected before the eruption so that the ones launched can
        // be counted by their having no parent.
        RockProjectile[] rocks = ((Transform)r.Octopus.Get("rockParent")).GetComponentsInChildren<RockProjectile>(true);
        t.ChangeState(Tentacle.StateType.Erupt);
        Transform volcano = ((Volcano)t.Get("erupt").Get("volcano")).transform;

        // The volcano is placed 610 units from P along +z, at whatever height it chose.
        Near(P + new Vector3(0f, volcano.position.y, 610f), volcano.position);
        Until(() => !Busy(r)[0]);
        Assert.Equal(10, rocks.Count(k => k.transform.parent == null));
        foreach (RockProjectile rock in rocks)
        {
            // 2.5 to 6 across, aimed at the gap times distance 10, scaled by 0.4 to 1.
            Vector3 aim = Vector3.Scale(r.Boat.position - rock.transform.position, new Vector3(10f, 0f, 10f));
            Assert.InRange(rock.transform.localScale.x, 2.5f, 6f);
            Assert.InRange(Vector3.Dot((Vector3)rock.Get("velocity"), aim) / aim.sqrMagnitude, 0.39f, 1.01f);
        }
    }

    [Fact]
    public void HealReachesTheVolcanoAndHealsEachSecond()
    {
        Rig r = Build("Slap");
        Hit(r, 50f);
        Tentacle t = r.Tentacles[2];
        t.ChangeState(Tentacle.StateType.Heal);
        Until(() => false, 2.5f);

        // A 50-damage hit leaves half health, which has healed to 0.9 after 2.5 s.
        Assert.Equal(0.9f, r.Monster.HealthFraction, 3);
        Vector3 root = t.RootBone.position, volcano = ((Transform)t.Get("heal").Get("volcano")).position;
        // Guide 1 lies half way from the root bone to 40 units above the volcano, matching its
        // ikPos of 0.5.
        Near(root + (volcano + Vector3.up * 40f - root) * 0.5f, Guide(t, 1).position);
    }

    [Fact]
    public void CritOnABusyTentacleInterruptsIt()
    {
        Rig r = Build("Slap");
        Hit(r, 1f);
        EngineLoop.Step();
        // Tentacle 1 is slapping; tentacle 0 is free and stays so.
        Hit(r, 1f, r.Tentacles[0].RootBone.GetComponent<Collider>());
        // A hit on a busy tentacle's collider sends it into damage, then within 0.05 s back to
        // idle with its busy flag cleared.
        Hit(r, 1f, r.Tentacles[1].RootBone.GetComponent<Collider>());

        Assert.True(In(r.Tentacles[0], "idle"));
        Assert.True(In(r.Tentacles[1], "damage"));
        Until(() => false, 0.05f);
        Assert.True(In(r.Tentacles[1], "idle"));
        Assert.False(Busy(r)[1]);
    }

    [Fact]
    public void FinalStageRaisesVolcanoesAndEruptsOnTheBeat()
    {
        Rig r = Build("Slap");
        int beat = -1;
        ((CurrentSong)r.Octopus.Get("currentSong")).OnBeat += bar => beat = Time.frameCount;
        Hit(r, 1f);
        EngineLoop.Step();
        // The 1 and 60 damage hits leave 39% health, which starts the final stage.
        Hit(r, 60f);
        // A further hit in the final stage raises no more volcanoes.
        Hit(r, 1f);
        Volcano[] v = ((Transform)r.Octopus.Get("environment")).GetComponentsInChildren<Volcano>();
        Vector3 toBoat = (r.Boat.position - P).normalized;

        Assert.Equal(3, v.Length);
        // All three volcanoes sit 600 units from P on the side away from the boat.
        Assert.All(v, x => Assert.Equal(-600f, Vector3.Dot(x.transform.position - P, toBoat), 1));
        Assert.All(r.Tentacles, t => Assert.True(In(t, "transition")));
        // The lava reaches its 5-unit height between 6 and 7.05 s, on the same frame as a beat,
        // and the music has moved to segment "b".
        Assert.InRange(Until(() => ((Transform)v[0].Get("lava")).localPosition.y == 5f), 6f, 7.05f);
        Assert.Equal(Time.frameCount, beat);
        Assert.Equal("b", MusicManager.Instance.GetComponent<AudioSource>().clip.name);
        Assert.True(In(r.Octopus, "flail"));
        Until(() => false, 1.1f);
        // The volcano material's _Lerp finishes at 1 within 1.1 s.
        Assert.Equal(1f, ((Material[])r.Octopus.Get("volcanoMaterials"))[0].GetFloat("_Lerp"));
        // Back in range after a wait out of it, the final order's attack resumes.
        Vector3 near = r.Boat.position;
        r.Boat.position = P + Vector3.right * 310f;
        Until(() => In(r.Octopus, "outOfRange"));
        r.Boat.position = near;
        EngineLoop.Step();
        Assert.True(In(r.Octopus, "flail"));
    }

    [Fact]
    public void RockFliesHitsAndReturnsToItsPool()
    {
        Rig r = Build("Slap");
        RockProjectile[] rocks = new RockProjectile[3];
        Vector3 v = new Vector3(0f, 20f, 30f);
        for (int i = 0; i < 3; i++)
        {
            rocks[i] = r.Octopus.GetRock().GetComponent<RockProjectile>();
            rocks[i].transform.position = P;
            // Each rock leaves P at 20 up and 30 forward.
            rocks[i].Throw(v);
        }
        EngineLoop.Run(1f, 0.02f);

        // After 1 s the rock matches P + v + g/2, the flight under gravity for t = 1.
        Near(P + v + Physics.gravity * 0.5f, rocks[0].transform.position, 0.15f);
        Collider boat = r.Boat.GetComponent<Collider>();
        // A collision with the boat is sent by hand; the boat's entity is left at 70 health and
        // the rock goes back under the rock parent.
        rocks[0].SendMessage("OnCollisionEnter", new Collision(boat, new[] { new ContactPoint(P, Vector3.up, null) }, Vector3.zero));
        Assert.Equal(70f, (float)r.Boat.GetComponent<Entity>().Get("health"));
        Assert.Equal(r.Octopus.Get("rockParent"), rocks[0].transform.parent);
        rocks[1].TakeDamage(new DamageData(DamageType.Harpoon, 10f, Vector3.zero, P, null, null));
        Assert.True(rocks[1].gameObject.activeSelf);
        // A harpoon hit leaves the rock active; an explosive hit removes it.
        rocks[1].TakeDamage(new DamageData(DamageType.Explosive, 10f, Vector3.zero, P, null, null));
        Assert.False(rocks[1].gameObject.activeSelf);
        // An untouched rock deactivates itself at about 19 s.
        Assert.Equal(19f, Until(() => !rocks[2].gameObject.activeSelf, 25f, 0.1f), 0);
        // Each time a thrown rock comes down to the water it splashes where it is.
        RockProjectile again = r.Octopus.GetRock().GetComponent<RockProjectile>();
        Transform splash = ((ParticleSystem)again.Get("splashParticles")).transform;
        again.Throw(Vector3.forward);
        // The rock is moved above, onto, above and onto the ocean surface at two points, so it
        // comes down to the water twice.
        foreach (Vector3 at in new[] { P + Vector3.up * 10f, P, P + new Vector3(50f, 10f, 0f), P + Vector3.right * 50f })
        {
            again.transform.position = at + Vector3.up * Ocean.Instance.GetHeightAtPos(at, 3);
            EngineLoop.Step();
        }
        Near(again.transform.position, splash.position);
    }

    [Fact]
    public void IntroRaisesTheArenaAndDeathInTheTransitionStopsTheFight()
    {
        Rig r = Build("Slap");
        Transform arena = (Transform)r.Octopus.Get("arena");
        Transform[] islands = (Transform[])r.Octopus.Get("introIslands");
        // The arena starts 40 units down and has risen half way after 2 s.
        Assert.Equal(-40f, arena.localPosition.y);
        Hit(r, 1f);
        Until(() => false, 2f);
        Assert.Equal(-20f, arena.localPosition.y, 0);
        Assert.All(islands, i => Assert.InRange(i.localPosition.y, -75f, 0f));
        Hit(r, 60f);
        EngineLoop.Step();
        // The 50-damage hit, 111 in total against 100 maximum health, kills the monster during the
        // final-stage transition.
        Hit(r, 50f);
        Material m = (Material)r.Octopus.Get("eruptionMaterial");
        Transform e = (Transform)r.Octopus.Get("eruptionTransform");

        Until(() => false, 1.1f);
        Assert.Equal(Vector3.up * 50f, e.localPosition);
        Assert.All(r.Tentacles, t => Assert.False(t.RootBone.GetComponent<Collider>().enabled));
        Assert.Equal(new[] { false, false, false }, Busy(r));
        // The eruption object is destroyed 5.9 s later, the material has faded out, and no state
        // is left current.
        Assert.Equal(5.9f, Until(() => e == null), 0);
        Assert.Equal(0f, m.color.a);
        Assert.Null(r.Octopus.Get("currentState"));
        // A beat after death starts no attack.
        ((CurrentSong)r.Octopus.Get("currentSong")).Beat(1);
        Until(() => false, 0.1f);
        Assert.Null(r.Octopus.Get("currentState"));
        Assert.Equal(0f, arena.localPosition.y);
        // Intro islands are destroyed objects, which compare equal to null in Unity.
        Assert.All(islands, i => Assert.True(i == null));
    }
}
