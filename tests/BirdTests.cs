/*
 * Builds a small bird boss fight in code and checks the bird's landing, flight, attack choices,
 * fireballs, laser and the flame islands that burn it. Build wires a hidden scene root with the
 * managers, a boat, two islands and the bird, then switches the root on and runs half a second.
 * Fill and Make give every still-null serialized field a value by reflection: shared assets first,
 * otherwise new parts placed under a given transform. Tests then step frames through EngineLoop
 * and read or set private fields by their names through Get and Set. Until, Hit, Shoot and
 * FlyToPerch move a fight forward in the ways the tests need.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// J59–J62: the boat at (0, 0, -200); flame islands A (0, 0, 100) and B (300, 0, 100), each a perch with a spot
/// 20 up facing back and up. The rig's bird has landed on A and waits for its introduction.
/// </summary>
public class BirdTests : GameTest
{
    /// <summary>
    /// Sits on the boat and keeps every damage call, so tests can count laser and fireball hits and
    /// check their amounts.
    /// </summary>
    private sealed class Target : MonoBehaviour, IDamageable
    {
        public readonly List<DamageData> hits = new List<DamageData>();
        public void TakeDamage(DamageData data) => hits.Add(data);
    }

    /// <summary>
    /// Counts how often it is destroyed, so the laser test can check that it broke a prop in its
    /// path once.
    /// </summary>
    private sealed class Prop : MonoBehaviour, IDestructible
    {
        public int broken;
        public void Destroy(Vector3 point, Vector3 velocity) => broken++;
    }

    /// <summary>
    /// Song goes into Assets, so Make hands this same CurrentSong to every field that asks for one,
    /// and Song.Beat in a test reaches everything that listens to it.
    /// </summary>
    private sealed class Rig
    {
        public SeaMonster Monster;
        public BirdController Bird;
        public BirdAnimation Anim;
        public Transform Follow, Boat;
        public Target Hits;
        public FlameIsland[] Islands = new FlameIsland[2];
        public GameObject Laser;
        public CurrentSong Song = ScriptableObject.CreateInstance<CurrentSong>();
        /// <summary>
        /// Instances Make returns before creating anything; the first one that fits the field's
        /// type wins.
        /// </summary>
        public object[] Assets;
    }

    /// <summary>
    /// With worldPositionStays false the position is local to the parent; a null parent gives a
    /// root object at that world position.
    /// </summary>
    private static Transform Child(Transform parent, Vector3 position = default)
    {
        Transform t = new GameObject("part").transform;
        t.SetParent(parent, false);
        t.localPosition = position;
        return t;
    }

    /// <summary>
    /// An inactive object, for prefabs and effects that must stay off until the game spawns or
    /// enables them.
    /// </summary>
    private static GameObject Off(Transform parent)
    {
        GameObject go = Child(parent).gameObject;
        go.SetActive(false);
        return go;
    }

    // Gives each empty serialized field what the scene gives it (new parts under at); Unity makes the nested states.
    private static T Fill<T>(T target, Transform at, Rig r)
    {
        // DeclaredOnly returns only each type's own fields, so the loop climbs the base types to
        // reach private fields that base classes declare, stopping at object.
        for (Type t = target.GetType(); t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Only null fields are filled, so values Set before Fill are kept; value-type
                // fields never read as null and keep their defaults.
                if (f.GetCustomAttribute<SerializeField>() != null && f.GetValue(target) == null)
                    f.SetValue(target, Make(f.FieldType, at, r));
            }
        }
        return target;
    }

    /// <summary>
    /// The checks run in order: arrays, shared assets, new assets, scene objects, components,
    /// nested classes; anything else stays null.
    /// </summary>
    private static object Make(Type k, Transform at, Rig r)
    {
        if (k.IsArray)
        {
            Type e = k.GetElementType();
            // Transform and float arrays get 3 elements, GameObject arrays 2, Material arrays 1
            // and any other element type none.
            int n = e == typeof(Transform) || e == typeof(float) ? 3 : e == typeof(GameObject) ? 2 : e == typeof(Material) ? 1 : 0;
            Array a = Array.CreateInstance(e, n);
            for (int i = 0; i < n; i++)
                a.SetValue(e == typeof(float) ? 0f : Make(e, at, r), i);
            return a;
        }
        // IsInstanceOfType lets a field of a base type take a shared subclass instance; with no
        // match FirstOrDefault gives null and the pattern fails.
        if (r.Assets.FirstOrDefault(k.IsInstanceOfType) is object shared)
            return shared;
        if (typeof(ScriptableObject).IsAssignableFrom(k) || k == typeof(Material))
            return k == typeof(Material) ? new Material((Shader)null) : ScriptableObject.CreateInstance(k);
        if (k == typeof(Transform) || k == typeof(GameObject))
            return k == typeof(Transform) ? Child(at) : Off(at);
        if (typeof(Component).IsAssignableFrom(k))
        {
            GameObject go = Child(at).gameObject;
            // Each component gets its own child object; a ParticleGroup gets a ParticleSystem
            // added beside it first.
            if (k == typeof(ParticleGroup))
                go.AddComponent<ParticleSystem>();
            // A Collider field cannot take the abstract type, so it gets a BoxCollider.
            return go.AddComponent(k == typeof(Collider) ? typeof(BoxCollider) : k);
        }
        // Nested classes, such as state objects held in fields, are created even with a non-public
        // constructor and filled in turn.
        return k.IsNested && k.IsClass ? Fill(Activator.CreateInstance(k, true), at, r) : null;
    }

    // Take-off, land wait, prepare and laser sweep last 1 s, fireballs come every 0.2 s and dives fall at 100.
    private static Rig Build(float health = 100f)
    {
        Rig r = new Rig();
        // 441000 samples at 44100 per second is a 10 s mono clip; the one-shot data and the song's
        // two segments all use it.
        AudioClip clip = AudioClip.Create("clip", 441000, 1, 44100, false);
        r.Assets = new object[] { r.Song, ScriptableObject.CreateInstance<OneShotData>().Set("clips", new[] { clip }),
            ScriptableObject.CreateInstance<DynamicSong>().Set("segments", new[] { clip, clip }) };
        Transform root = new GameObject("scene").transform;
        // The root stays off while everything is wired and is switched on at the end, so
        // components on it run only once their fields are set.
        root.gameObject.SetActive(false);
        // Each manager gets its own child, and its empty fields get parts under the root.
        foreach (Type m in new[] { typeof(CameraShake), typeof(MusicManager), typeof(TimeManager), typeof(DynamicColourGrading), typeof(EnvironmentManager), typeof(Ocean) })
            Fill(Child(root).gameObject.AddComponent(m), root, r);
        Child(root).gameObject.AddComponent<AudioPool>().Set("oneShotPrefab", Off(null).AddComponent<OneShotAudio>());
        Fill(Child(root).gameObject.AddComponent<WeatherManager>().Set("lightning", Off(null).AddComponent<LightningSpawner>()), root, r);
        // The boat does not fall; its collider gives the laser and fireballs something to hit, and
        // Target records what they deal.
        r.Boat = Child(root, new Vector3(0f, 0f, -200f));
        r.Boat.gameObject.AddComponent<Rigidbody>().useGravity = false;
        r.Boat.gameObject.AddComponent<BoxCollider>();
        r.Hits = r.Boat.gameObject.AddComponent<Target>();
        for (int i = 0; i < 2; i++)
        {
            // Island i sits at x = 300 i, so A is at (0, 0, 100) and B at (300, 0, 100).
            Transform island = Child(root, new Vector3(300f * i, 0f, 100f));
            island.gameObject.AddComponent<Animator>();
            // The spot's normal (0, 0.6, -0.8) has length 1, so a 20-speed take-off along it is
            // (0, 12, -16).
            BirdPerch perch = island.gameObject.AddComponent<BirdPerch>().Set("perches", new[] { new BirdPerch.Perch(Vector3.up * 20f, new Vector3(0f, 0.6f, -0.8f), island) });
            r.Islands[i] = Fill(island.gameObject.AddComponent<FlameIsland>().Set("perch", perch), island, r);
        }

        GameObject bird = Child(root, new Vector3(0f, 60f, 92f)).gameObject;
        // Out of the laser's mask, as the bird's own body is.
        bird.layer = 8;
        bird.AddComponent<Rigidbody>().useGravity = false;
        bird.AddComponent<BoxCollider>();
        // maxHealth comes from the argument; the lethal-fire test builds with 20.
        r.Monster = Fill(bird.AddComponent<SeaMonster>().Set("maxHealth", health), bird.transform, r);
        r.Anim = bird.AddComponent<BirdAnimation>();
        r.Bird = bird.AddComponent<BirdController>();
        // Follow is the point the controller moves toward and the animation aims at, 10 ahead of
        // the bird; the head sits 5 ahead.
        r.Follow = Child(bird.transform, Vector3.forward * 10f);
        Transform head = Child(bird.transform, Vector3.forward * 5f);
        Fill(r.Anim.Set("target", r.Follow).Set("head", Fill(head.gameObject.AddComponent<BirdHead>(), head, r)), bird.transform, r);
        r.Anim.Get("takeOff").Set("time", 1f);
        r.Anim.Get("dive").Set("gravity", -100f);
        // The fireball prefab is an inactive root object, does not fall, and gets its parts before
        // the pool copies it.
        GameObject fireball = Off(null);
        fireball.AddComponent<Rigidbody>().useGravity = false;
        fireball.AddComponent<SphereCollider>();
        Fill(fireball.AddComponent<Projectile>(), fireball.transform, r);
        r.Laser = Off(bird.transform);
        r.Laser.transform.localScale = new Vector3(2f, 2f, 500f);
        // A mask of 1 selects layer 0 only, so the beam skips the bird on layer 8; it is 500 long
        // along z.
        r.Laser.AddComponent<Laser>().Set("hitMask", (LayerMask)1);
        // The explicit Sets come before Fill, so Fill leaves these fields alone and fills only the
        // rest.
        Fill(r.Bird.Set("followPosition", r.Follow).Set("center", Child(root)).Set("head", head).Set("fireballPrefab", fireball).Set("laserGO", r.Laser)
            .Set("islands", r.Islands).Set("perches", r.Islands.Select(i => i.GetComponent<BirdPerch>()).ToArray()), bird.transform, r);
        // Each string names a state field and a field on it; values starting with 'f' get 0.2, the
        // rest 1, e.g. "laser time" sets laser.time to 1.
        foreach (string s in new[] { "landWait wait", "prepare time", "laser time", "fireball attackDelay" })
            r.Bird.Get(s.Split(' ')[0]).Set(s.Split(' ')[1], s[0] == 'f' ? 0.2f : 1f);
        root.gameObject.SetActive(true);
        // Half a second lets the bird settle on perch A before Initialise.
        EngineLoop.Run(0.5f);
        // As MonsterFight starts the fight.
        r.Monster.Initialise(() => { });
        return r;
    }

    private static string State(Rig r) => r.Bird.Get("currentState").GetType().Name;

    private static string Anim(Rig r) => r.Anim.Get("currentState").GetType().Name;

    private static object Perched(Rig r, int island) => r.Islands[island].GetComponent<BirdPerch>().Get("monster");

    private static bool Demolished(Rig r, int island) => r.Islands[island].GetComponent<Animator>().GetBool("Demolish");

    // Runs frames until done, for at most the given real seconds (hits slow game time).
    private static bool Until(Func<bool> done, float seconds = 3f)
    {
        // Each step counts 1/60 s of loop time whatever the game's time scale, so 3 s allows at
        // most 180 steps; done is checked once more after the last step.
        for (float t = 0f; t < seconds && !done(); t += 1f / 60f)
            EngineLoop.Step();
        return done();
    }

    // A hit from the boat on the bird's body, as a harpoon (or a fire harpoon) deals it.
    private static void Hit(Rig r, DamageType type, float damage) =>
        r.Monster.TakeDamage(new DamageData(type, damage, Vector3.forward, r.Bird.transform.position, r.Bird.GetComponent<Collider>(), r.Boat));

    // A harpoon of the given type from the boat, on island A.
    private static void Shoot(Rig r, DamageType type, Collider at) =>
        r.Islands[0].TakeDamage(new DamageData(type, 30f, Vector3.zero, at.transform.position, at, r.Boat));

    // The landing state has set its point; the bird has flown to 1 short of it.
    private static void FlyToPerch(Rig r)
    {
        EngineLoop.Step();
        // Set after one step, so the landing state has already moved Follow to the perch point;
        // the bird is then put 1 back along z.
        r.Bird.transform.position = r.Follow.position - Vector3.forward;
    }

    /// <summary>
    /// The message shows the actual vector when the distance check fails.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual, float within = 0.5f) => Assert.True(Vector3.Distance(expected, actual) < within, $"{actual}");

    [Fact]
    public void Bird_lands_takes_off_along_the_perch_glides_flaps_for_high_targets_dives_and_swims()
    {
        Rig r = Build();
        Rigidbody rb = r.Bird.GetComponent<Rigidbody>();
        BirdHead head = (BirdHead)r.Anim.Get("head");
        Assert.Equal("LandedAnimation", Anim(r));
        Assert.Equal(r.Monster, Perched(r, 0));
        // Eased to look at the target ahead: the head's z along up, its y along the look.
        Near(Vector3.up, head.transform.forward, 0.01f);
        Near(Vector3.forward, head.transform.up, 0.01f);

        // Along the perch's normal, 20 at the end of the 1 s; a second call does not restart it.
        r.Anim.Takeoff();
        EngineLoop.Run(0.5f);
        r.Anim.Takeoff();
        // Halfway through the 1 s take-off the speed is 10 along (0, 0.6, -0.8), so (0, 6, -8);
        // the second Takeoff left it unchanged.
        Near(new Vector3(0f, 6f, -8f), rb.velocity);
        EngineLoop.Run(0.55f);
        Assert.Equal("GlideAnimation", Anim(r));
        Assert.Null(Perched(r, 0));

        // Flaps only for a target more than 200 above; the state's velocity overrides the body's.
        r.Follow.position = r.Bird.transform.position + new Vector3(0f, 250f, 100f);
        // A downward body velocity is set so the next step must replace it with the state's own.
        rb.velocity = Vector3.down * 100f;
        EngineLoop.Step(0.02f);
        Assert.True(r.Anim.Flapping);
        Assert.Equal((Vector3)r.Anim.Get("velocity"), rb.velocity);
        r.Follow.position = r.Bird.transform.position + new Vector3(0f, 150f, 100f);
        EngineLoop.Step(0.02f);
        Assert.False(r.Anim.Flapping);

        r.Anim.Dive();
        // The dive must end with the bird swimming at least 50 below the surface.
        Assert.True(Until(() => r.Bird.Get("currentMovement").ToString() == "Swimming" && r.Bird.transform.position.y <= -50f));

        Transform top = (Transform)head.Get("top");
        r.Anim.OpenBeakForSeconds(1.5f);
        // After 1.1 s the beak is open at 30 degrees; by 2.6 s, past the 1.5 s, it is shut again.
        EngineLoop.Run(1.1f);
        Assert.Equal(30f, top.localEulerAngles.x, 1);
        EngineLoop.Run(1.5f);
        Assert.Equal(0f, top.localEulerAngles.x, 1);
    }

    [Fact]
    public void Bird_waits_perched_for_its_introduction_circles_then_lands_waits_prepares_and_attacks()
    {
        Rig r = Build();
        // Two seconds in it still waits on the perch, as nothing has started the introduction.
        EngineLoop.Run(2f);
        Assert.Equal("LandIntro", State(r));

        r.Monster.StartIntroduction();
        Assert.True(Until(() => State(r) == "IdleCircle"));
        EngineLoop.Step();
        // Radius 400, height 100 about the centre, Time.time / 5 radians round.
        float a = Time.time / 5f;
        Near(new Vector3(Mathf.Cos(a) * 400f, 100f, Mathf.Sin(a) * 400f), r.Follow.position, 0.01f);

        // A hit breaks the circle: to the perch it did not use last, then a wait watching the boat.
        Hit(r, DamageType.Harpoon, 10f);
        Assert.Equal("LandState", State(r));
        FlyToPerch(r);
        // B is the perch not used last, as A held the bird at the start.
        Near(new Vector3(300f, 60f, 100f), r.Follow.position, 0.01f);
        Assert.True(Until(() => State(r) == "LandWait"));
        Assert.Equal(r.Monster, Perched(r, 1));
        EngineLoop.Step();
        Near(r.Boat.position, r.Follow.position, 0.01f);

        Assert.True(Until(() => State(r) == "PrepareAttack"));
        // The 1 s wind-up holds at 60 frames a second, though physics steps at 50.
        EngineLoop.Run(0.9f);
        Assert.Equal("PrepareAttack", State(r));
        // Either of the two close attacks may follow.
        Assert.True(Until(() => State(r) is "SkimWater" or "DiveState"));
    }

    [Fact]
    public void Final_stage_attacks_start_on_every_eighth_bar_a_laser_sweep_then_six_fireballs_at_the_boat()
    {
        Rig r = Build();
        // Two fire hits of no damage: the blown-island test shows the second fire starts the final
        // stage.
        Hit(r, DamageType.Fire, 0f);
        Hit(r, DamageType.Fire, 0f);
        Assert.True(Until(() => State(r) == "IdleCircle"));
        // At full health it always lands rather than prepares.
        Hit(r, DamageType.Harpoon, 0f);
        FlyToPerch(r);
        Assert.True(Until(() => State(r) == "LaserState"));

        // Beat 3 is not a multiple of 8, so the laser stays off; beat 8 starts it.
        r.Song.Beat(3);
        EngineLoop.Run(0.1f);
        Assert.False(r.Laser.activeSelf);
        r.Song.Beat(8);
        EngineLoop.Run(0.1f);
        Assert.True(r.Laser.activeSelf);
        // 35 a second of game time.
        Assert.Contains(r.Hits.hits, h => h.Damage == 35f * Time.deltaTime);

        // One sweep at full health, then off to the other perch, where the fireballs come.
        Assert.True(Until(() => State(r) == "LandState"));
        FlyToPerch(r);
        Assert.True(Until(() => State(r) == "FireballState"));
        // true includes inactive pooled balls; a fired ball leaves the bird's hierarchy, so a null
        // parent marks it as shot.
        Projectile[] pool = r.Bird.GetComponentsInChildren<Projectile>(true);
        r.Song.Beat(16);
        Assert.True(Until(() => pool.Any(p => p.transform.parent == null)));
        Projectile shot = pool.First(p => p.transform.parent == null);
        Vector3 v = shot.GetComponent<Rigidbody>().velocity;
        Assert.InRange(v.magnitude, 40f, 60f);
        Assert.True(Vector3.Angle(v, r.Boat.position - shot.transform.position) < 12f);
        Assert.True(Until(() => Anim(r) == "TakeOff"));
        // The volley is complete, six shots, before the take-off animation starts.
        Assert.Equal(6, pool.Count(p => p.transform.parent == null));
    }

    [Theory]
    [InlineData(0f, 6)]
    [InlineData(50f, 12)]
    [InlineData(87.5f, 48)]
    [InlineData(95f, 48)]
    public void Fireball_volleys_grow_as_health_falls(float damage, int shots)
    {
        Rig r = Build();
        // Damage of 0, 50, 87.5 and 95 from 100 health gives volleys of 6, 12, 48 and 48.
        Hit(r, DamageType.Harpoon, damage);
        r.Bird.ChangeState(BirdController.State.Fireball);
        Assert.Equal(shots, (int)r.Bird.Get("fireball").Get("amount"));
    }

    [Fact]
    public void Blown_flame_island_burns_the_perched_bird_and_a_second_fire_starts_the_final_stage()
    {
        Rig r = Build();
        List<DamageData> hits = new List<DamageData>();
        r.Monster.OnTakeDamage += (crit, data) => hits.Add(data);
        Collider weak = (Collider)r.Islands[0].Get("weakCollider");
        // A harpoon on the weak spot and an explosive on the bird's body leave the island
        // standing; only an explosive on the weak spot demolishes it.
        Shoot(r, DamageType.Harpoon, weak);
        Shoot(r, DamageType.Explosive, r.Bird.GetComponent<Collider>());
        Assert.False(Demolished(r, 0));
        Shoot(r, DamageType.Explosive, weak);
        Assert.True(Demolished(r, 0));
        EngineLoop.Run(0.9f);
        // The burn reaches the perched bird between 0.9 and 1.1 s after the blast.
        Assert.Empty(hits);
        EngineLoop.Run(0.2f);
        DamageData burn = Assert.Single(hits);
        Assert.Equal((DamageType.Fire, 20f), (burn.DamageType, burn.Damage));
        Assert.Equal(r.Bird.transform, burn.HitCollider.transform);
        Assert.False((bool)r.Bird.Get("inFinalStage"));

        // Time of the fire hit, checked below as the fourth part of the weak spot's vector.
        float at = Time.time;
        Hit(r, DamageType.Fire, 10f);
        GameObject[] fires = (GameObject[])r.Bird.Get("fireColliders");
        Assert.All(fires.Append((GameObject)r.Bird.Get("fireCover")).Append((GameObject)r.Bird.Get("finalStageLight")), f => Assert.True(f.activeSelf));
        Material skin = ((Material[])r.Bird.Get("fireMaterials"))[0];
        Assert.Equal(1f, skin.GetFloat("_FireAmount"));
        Assert.True(Demolished(r, 1));
        // Once the final stage starts, only harpoons can hurt the bird.
        Assert.Equal(DamageType.Harpoon, r.Monster.damageTypes);
        Assert.Equal(1, (int)MusicManager.Instance.Get("targetSegment"));
        Assert.Equal(0.2f, (float)WeatherManager.Instance.Get("targetStorminess"));
        EngineLoop.Step();
        Vector3 p = fires[1].transform.position;
        // Each weak spot is stored as its fire collider's position with the time it lit in w.
        Assert.Equal(new Vector4(p.x, p.y, p.z, at), skin.GetVectorArray("_WeakSpots")[1]);
        // B's perch has no bird on it, so its fire burns nothing.
        EngineLoop.Run(1.2f);
        Assert.Equal(2, hits.Count);
    }

    [Fact]
    public void A_lethal_perch_fire_kills_the_bird_it_hits()
    {
        // With 20 health and fire allowed, the burn's 20 damage takes the bird to 0.
        Rig r = Build(20f);
        r.Monster.damageTypes = DamageType.Fire;
        Shoot(r, DamageType.Explosive, (Collider)r.Islands[0].Get("weakCollider"));
        EngineLoop.Run(1.1f);
        Assert.Equal(0f, r.Monster.HealthFraction);
        Assert.Equal("LandDeath", State(r));
        Assert.All(r.Bird.GetComponentsInChildren<Collider>(), c => Assert.False(c.enabled));
        Assert.True(((BoolSO)r.Monster.Get("unlock")).Value);
    }

    [Fact]
    public void Fireballs_hit_with_twenty_times_their_speed_and_the_laser_stops_at_what_it_burns()
    {
        Rig r = Build();
        GameObjectPool pool = (GameObjectPool)r.Bird.Get("fireballPool");
        Projectile ball = pool.Pop().GetComponent<Projectile>();
        // Each time a ball comes down to the water it splashes where it is.
        Transform splash = ((ParticleSystem)ball.Get("splashParticles")).transform;
        // Down from 100 to 0 at x 0, then again at x 50, so the splash must sit at the second
        // landing point.
        foreach (Vector3 at in new[] { Vector3.up * 100f, Vector3.zero, new Vector3(50f, 100f, 0f), Vector3.right * 50f })
        {
            ball.transform.position = at;
            EngineLoop.Step();
        }
        Near(ball.transform.position, splash.position);
        // Collision damage from the laser leaves the ball flying; fire damage from the boat knocks
        // it out.
        ball.TakeDamage(new DamageData(DamageType.Collision, 35f, Vector3.zero, Vector3.zero, null, r.Laser.transform));
        Assert.True(ball.gameObject.activeSelf);
        ball.TakeDamage(new DamageData(DamageType.Fire, 1f, Vector3.zero, Vector3.zero, null, r.Boat));
        Assert.False(ball.gameObject.activeSelf);

        ball = pool.Pop().GetComponent<Projectile>();
        ball.transform.parent = null;
        ball.Fire(new Vector3(0f, 0f, 50f));
        Collider hull = r.Boat.GetComponent<Collider>();
        ball.SendMessage("OnCollisionEnter", new Collision(hull, new[] { new ContactPoint(r.Boat.position, Vector3.up, null) }, Vector3.zero));
        DamageData hit = Assert.Single(r.Hits.hits);
        // Launched at 50, the ball hits the hull for 20 with a force of 50 times 20, 1000 along z.
        Assert.Equal((DamageType.Collision, 20f, new Vector3(0f, 0f, 1000f)), (hit.DamageType, hit.Damage, hit.Force));
        Assert.False(ball.gameObject.activeSelf);
        Assert.Equal(0.25f, (float)MusicManager.Instance.Get("dip"));

        // The beam starts 50 in front of the boat and points at it.
        r.Laser.transform.SetPositionAndRotation(new Vector3(0f, 0f, -150f), Quaternion.LookRotation(-Vector3.forward));
        r.Laser.SetActive(true);
        float from = Time.time;
        EngineLoop.Step();
        EngineLoop.Step();
        // 35 a second of game time, whatever the frame rate.
        Assert.Equal(3, r.Hits.hits.Count);
        Assert.Equal(35f * (Time.time - from), r.Hits.hits[1].Damage + r.Hits.hits[2].Damage, 4);
        // Each length is 2.5 short of the distance to the centre of what the beam hits: 50 gives
        // 47.5 and the rock 20 out gives 17.5.
        Assert.Equal(47.5f, r.Laser.transform.localScale.z, 2);
        GameObject rock = new GameObject("rock");
        rock.transform.position = new Vector3(0f, 0f, -170f);
        rock.AddComponent<BoxCollider>();
        Prop prop = rock.AddComponent<Prop>();
        EngineLoop.Step();
        Assert.Equal(1, prop.broken);
        Assert.Equal(17.5f, r.Laser.transform.localScale.z, 2);
        rock.SetActive(false);
        r.Boat.position = Vector3.up * 1000f;
        EngineLoop.Step();
        // With the rock off and the boat far above the beam, nothing is hit and the beam is back
        // at its full 500.
        Assert.Equal(500f, r.Laser.transform.localScale.z);
    }

    [Theory]
    [InlineData(25f, false)]
    [InlineData(90f, true)]
    public void Flying_final_stage_attacks_come_below_three_quarters_health_alternating(float damage, bool ranged)
    {
        Rig r = Build();
        Hit(r, DamageType.Fire, 0f);
        Hit(r, DamageType.Fire, 0f);
        Assert.True(Until(() => State(r) == "IdleCircle"));
        Hit(r, DamageType.Harpoon, damage);
        // Facing its flight, as the game's 4 s take-off leaves it (gliding backwards goes to NaN).
        r.Bird.transform.forward = r.Bird.GetComponent<Rigidbody>().velocity;
        // A very short wind-up lets each round's pick show one step after entering Prepare.
        r.Bird.Get("prepare").Set("time", 0.01f);
        List<string> next = new List<string>();
        // Twelve rounds give the alternation check enough picks.
        for (int i = 0; i < 12; i++)
        {
            r.Bird.ChangeState(BirdController.State.Prepare);
            EngineLoop.Step();
            next.Add(State(r));
        }
        string[] flying = next.Where(s => s.StartsWith("Flying")).ToArray();
        // Every pick is a flying attack, a dive or a skim over the water.
        Assert.Empty(next.Except(flying).Except(new[] { "DiveState", "SkimWater" }));
        Assert.Equal(ranged, flying.Length > 0);
        // No flying attack comes twice in a row.
        Assert.DoesNotContain(flying.Zip(flying.Skip(1)), p => p.First == p.Second);
        if (!ranged)
            return;
        // The last pick is a volley: 12 shots at the boat.
        Projectile[] pool = r.Bird.GetComponentsInChildren<Projectile>(true);
        r.Song.Beat(16);
        // The volley needs more than the default 3 s of steps.
        Assert.True(Until(() => State(r) != "FlyingFireballState", 8f));
        Vector3 aim = r.Boat.position - r.Bird.transform.position;
        // All 12 shots of the volley leave within 15 degrees of the line to the boat.
        Assert.Equal(12, pool.Count(p => p.transform.parent == null && Vector3.Angle(p.GetComponent<Rigidbody>().velocity, aim) < 15f));
    }
}
