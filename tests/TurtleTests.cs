/*
 * Exercises the sea turtle boss fight on a scene built by hand in code. Build wires a boat, three
 * bridges, the turtle with its animation and controller, two cannons and two shell prefabs under
 * an inactive root, and Fill supplies every serialized reference still left null. Only then is the
 * root activated and stepped once, so the components wake with their references already set. Each
 * test drives game time through EngineLoop, Wait and Step, deals damage with Hit or fakes contacts
 * with Collide, and then checks positions, health and which parts are active. ShowCredits.credits
 * and the manager singletons are global, so Build resets the credits flag first.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

public class TurtleTests : GameTest
{
    /// <summary>
    /// Holds every part a test reaches after Build. Fill hands each FloatSO field the one
    /// PlayerHealth, each CurrentSong field the one Song and each OneShotData field the one Sound,
    /// so setting PlayerHealth.Value or beating Song reaches every component that holds them.
    /// </summary>
    private sealed class Rig
    {
        public SeaMonster Monster;
        public TurtleController Turtle;
        public TurtleAnimation Anim;
        public TurtleCannon Static, Moveable;
        public TurtleBridge[] Bridges;
        public Entity Boat;
        public FloatSO PlayerHealth = ScriptableObject.CreateInstance<FloatSO>();
        public CurrentSong Song = ScriptableObject.CreateInstance<CurrentSong>();
        /// <summary>
        /// A one-second mono clip: 44100 samples at 44100 Hz.
        /// </summary>
        public OneShotData Sound = ScriptableObject.CreateInstance<OneShotData>().Set("clips", new[] { AudioClip.Create("s", 44100, 1, 44100, false) });
        public Transform Follow, Env, Bone, Shell;
        public Transform[] Sets;
        public Collider WeakSpot, Body, Mouth;
        public GameObject Lights, LargeShell, RayShell;
        public Behaviour Spinner;
    }

    /// <summary>
    /// SetParent with worldPositionStays false makes the position relative to the parent. With a
    /// null parent the part becomes a scene root.
    /// </summary>
    private static Transform Child(Transform parent, Vector3 position = default)
    {
        Transform t = new GameObject("part").transform;
        t.SetParent(parent, false);
        t.localPosition = position;
        return t;
    }

    /// <summary>
    /// Each component gets its own new child object, so colliders added this way can be told apart
    /// by their transforms.
    /// </summary>
    private static T Add<T>(Transform parent) where T : Component => Child(parent).gameObject.AddComponent<T>();

    /// <summary>
    /// Created inactive, so the template's own components do not wake.
    /// </summary>
    private static GameObject Prefab()
    {
        GameObject go = new GameObject("prefab");
        go.SetActive(false);
        return go;
    }

    // Gives each empty serialized sound, asset, material, bone, effect, collider and settings object one (new
    // parts under at), as the scene does.
    private static T Fill<T>(T target, Transform at, Rig r)
    {
        // Walks from the runtime type up to object, and DeclaredOnly reads each class's private
        // fields once, so inherited serialized fields are filled too.
        for (Type t = target.GetType(); t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                Type k = f.FieldType;
                object v = null;
                // Only [SerializeField] fields still null are filled, so values already given with
                // Set are kept.
                if (f.GetCustomAttribute<SerializeField>() == null || f.GetValue(target) != null)
                    continue;
                if (k == typeof(OneShotData) || k == typeof(CurrentSong) || k == typeof(FloatSO))
                    v = k == typeof(FloatSO) ? r.PlayerHealth : k == typeof(CurrentSong) ? r.Song : r.Sound;
                else if (k == typeof(FocussedMonster))
                    v = ScriptableObject.CreateInstance<FocussedMonster>();
                else if (k == typeof(Material) || k == typeof(Material[]))
                    v = k.IsArray ? new[] { new Material((Shader)null) } : new Material((Shader)null);
                else if (k == typeof(Transform[]))
                    v = new Transform[0];
                else if (k == typeof(Transform))
                    v = Child(at);
                else if (typeof(Component).IsAssignableFrom(k))
                {
                    GameObject go = Child(at).gameObject;
                    // A ParticleGroup field gets a ParticleSystem added beside it, before the
                    // group itself.
                    if (k == typeof(ParticleGroup))
                        go.AddComponent<ParticleSystem>();
                    // Collider is abstract, so a BoxCollider stands for it.
                    v = go.AddComponent(k == typeof(Collider) ? typeof(BoxCollider) : k);
                }
                else if (k.IsNested && k.IsClass)
                    v = Fill(Activator.CreateInstance(k, true), at, r);
                f.SetValue(target, v);
            }
        }
        return target;
    }

    /// <summary>
    /// Each cannon has its own BoxCollider, so Hit can aim at it. The static cannon keeps two
    /// projectile starts and the moveable one a single start, which is why a burst of 8 yields 16
    /// large shells but only 8 ray shells.
    /// </summary>
    private static T Cannon<T>(Transform machine, GameObject shot, Rig r) where T : TurtleCannon
    {
        T c = Add<T>(machine);
        c.gameObject.AddComponent<BoxCollider>();
        Transform[] starts = { Child(c.transform), Child(c.transform) };
        if (c is TurtleMoveableCannon)
        {
            // Turns about the world's up and rests aiming along the turtle's forward.
            c.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            // One start point, so each of its shots is a single ray shell.
            starts = new[] { starts[0] };
            c.Set("rotateSpeed", 120f);
        }
        // A 0.1 s reload lets a whole burst fit into the beats of a short Wait.
        return Fill(c.Set("barrels", new[] { Child(c.transform) }).Set("projectileStart", starts).Set("projectile", shot)
            .Set("directionSpread", 0f).Set("spread", 10f).Set("reloadTime", 0.1f), c.transform, r);
    }

    /// <summary>
    /// The cells object holds two debris colliders with CollisionDamage and starts inactive. The
    /// tests expect it to appear only when an explosive breaks the bridge and to go again after
    /// disableDelay, which is 1 s here.
    /// </summary>
    private static TurtleBridge Bridge(Transform set, float z, Rig r)
    {
        TurtleBridge b = Add<TurtleBridge>(set);
        b.transform.localPosition = new Vector3(0f, 0f, z);
        b.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
        Transform cells = Child(b.transform);
        cells.gameObject.SetActive(false);
        Add<BoxCollider>(cells).gameObject.AddComponent<CollisionDamage>();
        Add<BoxCollider>(cells).gameObject.AddComponent<CollisionDamage>();
        return Fill(b.Set("cellParent", cells.gameObject).Set("disableOnDestroy", Child(b.transform).gameObject).Set("disableDelay", 1f), b.transform, r);
    }

    // The boat at (0, 0, -100), the turtle at the origin (its Start takes it 200 down) facing bridges at z 300
    // and -300, another set at z 3000. Debris is a weak type; chases last 4 s, reloads 0.1 s, shells 3 s and
    // debris 1 s.
    private static Rig Build()
    {
        // Credits are a static flag that a turtle death sets, so each test starts with it cleared.
        ShowCredits.credits = false;
        Rig r = new Rig();
        Transform root = new GameObject("scene").transform;
        // Inactive while wiring, so no component wakes before its references exist.
        root.gameObject.SetActive(false);
        foreach (Type m in new[] { typeof(CameraShake), typeof(DynamicColourGrading), typeof(EnvironmentManager), typeof(Ocean), typeof(TimeManager), typeof(MusicManager) })
            Fill(Child(root).gameObject.AddComponent(m), root, r);
        Add<AudioPool>(root).Set("oneShotPrefab", Prefab().AddComponent<OneShotAudio>());
        Fill(Add<WeatherManager>(root).Set("lightning", Prefab().AddComponent<LightningSpawner>()), root, r);
        r.Boat = Add<Entity>(root);
        // No gravity, so the boat stays where the tests put it.
        r.Boat.gameObject.AddComponent<Rigidbody>().useGravity = false;
        r.Boat.gameObject.AddComponent<BoxCollider>();
        r.Boat.transform.position = new Vector3(0f, 0f, -100f);
        r.Env = Child(root);
        r.Follow = Child(root);
        r.Sets = new[] { Child(root), Child(root, new Vector3(0f, 0f, 3000f)) };
        // Two bridges on the first set and one at the origin of the far set, which is the set the
        // tests expect to come back behind the boat.
        r.Bridges = new[] { Bridge(r.Sets[0], 300f, r), Bridge(r.Sets[0], -300f, r), Bridge(r.Sets[1], 0f, r) };

        Transform turtle = Child(root);
        turtle.gameObject.AddComponent<Rigidbody>();
        r.Monster = turtle.gameObject.AddComponent<SeaMonster>();
        r.Anim = turtle.gameObject.AddComponent<TurtleAnimation>();
        r.Turtle = turtle.gameObject.AddComponent<TurtleController>();
        GameObject blood = Prefab(), leak = Prefab();
        blood.AddComponent<PooledParticleSystem>();
        leak.AddComponent<ParticleSystem>();
        Fill(r.Monster.Set("maxHealth", 100f).Set("bloodParticlePrefab", blood).Set("leakyBlood", leak).Set("weakDamageTypes", DamageType.Debris)
            .Set("dissolveGroups", Array.CreateInstance(typeof(SeaMonster).GetNestedType("DissolveGroup", BindingFlags.NonPublic), 0)), turtle, r);
        // Separate colliders let a hit land as a crit on WeakSpot or as plain damage on Body.
        // Shell is the bone whose collider the final stage turns off.
        r.WeakSpot = Add<BoxCollider>(turtle);
        r.WeakSpot.gameObject.AddComponent<WeakSpotCollider>();
        r.Body = Add<BoxCollider>(turtle);
        r.Shell = Add<BoxCollider>(turtle).transform;
        // The root bone sits ahead of the body's origin, as a model's does.
        r.Bone = Child(turtle, Vector3.forward);
        // One fin with one bone swinging 30, whose rotation the swim test reads.
        object fin = Activator.CreateInstance(typeof(TurtleAnimation).GetNestedType("Fin", BindingFlags.NonPublic), true)
            .Set("bones", new[] { Child(r.Bone) }).Set("amplitudes", new[] { 30f });
        Array fins = Array.CreateInstance(fin.GetType(), 1);
        fins.SetValue(fin, 0);
        // Both jaw curves rise over 0.25 s. The bite test expects the jaw to be open after 0.25 s
        // and shut again 0.3 s later.
        Fill(r.Anim.Set("follow", r.Follow).Set("rootBone", r.Bone).Set("fins", fins)
            .Set("openCurve", AnimationCurve.Linear(0f, 0f, 0.25f, 1f)).Set("closeCurve", AnimationCurve.Linear(0f, 0f, 0.25f, 1f)), turtle, r);

        Transform machine = Child(turtle);
        r.LargeShell = Prefab();
        r.LargeShell.AddComponent<Rigidbody>();
        // With a 3 s killTime, an unhit shell is still active at 2.9 s and gone by 3.1 s.
        Fill(r.LargeShell.AddComponent<LargeProjectile>().Set("killTime", 3f), r.LargeShell.transform, r);
        r.RayShell = Prefab();
        // With at null, any parts Fill makes for the ray shell become scene roots instead of
        // children of the prefab.
        Fill(r.RayShell.AddComponent<RaycastProjectile>().Set("killTime", 3f), null, r);
        r.Static = Cannon<StaticCannon>(machine, r.LargeShell, r);
        r.Moveable = Cannon<TurtleMoveableCannon>(machine, r.RayShell, r);
        // The lights start off; the tests expect them on after the second crit and off again once
        // both cannons are destroyed.
        r.Lights = Child(machine).gameObject;
        r.Lights.SetActive(false);
        Add<TurtleEnableGO>(machine).Set("go", r.Lights);
        r.Spinner = Add<ParticleGroup>(machine);
        r.Spinner.enabled = false;
        Add<TurtleEnableMB>(machine).Set("mb", r.Spinner);
        Fill(Add<TurtleEnableParticles>(machine), machine, r);
        Fill(r.Turtle.Set("follow", r.Follow).Set("shellBone", r.Shell).Set("environmentParent", r.Env).Set("machineParent", machine)
            .Set("cannons", new[] { r.Static, r.Moveable }).Set("emission", Color.red).Set("bridgeParent", r.Sets), turtle, r);
        // A chase gives up after 4 s, which the chase tests wait out.
        r.Turtle.Get("chase").Set("maxTime", 4f);
        r.Mouth = (Collider)r.Turtle.Get("mouthCollider");
        // The mouth collider starts disabled; the tests expect it enabled only after both cannons
        // fall.
        r.Mouth.enabled = false;
        root.gameObject.SetActive(true);
        // One frame runs the components' start-up now that the scene is complete.
        EngineLoop.Step();
        // As MonsterFight starts the fight.
        r.Monster.Initialise(() => { });
        return r;
    }

    // A hit from the boat, on the turtle unless another target is given.
    private static void Hit(Rig r, DamageType type, float damage, Collider collider, IDamageable target = null) =>
        (target ?? r.Monster).TakeDamage(new DamageData(type, damage, Vector3.down, collider.transform.position, collider, r.Boat.transform));

    /// <summary>
    /// Sends OnCollisionEnter straight to the part, with one contact at the other collider's
    /// position, so no physics step is needed.
    /// </summary>
    private static void Collide(Component part, Collider other) =>
        part.SendMessage("OnCollisionEnter", new Collision(other, new[] { new ContactPoint(other.transform.position, Vector3.up, null) }, Vector3.zero));

    // Runs game time; with a song, a beat every frame.
    private static void Wait(float seconds, CurrentSong song = null)
    {
        // Runs whole frames until game time reaches the end, so it may overshoot slightly and
        // always runs at least one frame when seconds is above zero.
        float end = Time.time + seconds;
        while (Time.time < end)
        {
            // A beat on every frame gives the cannons as many beats as they can use.
            song?.Beat(0);
            EngineLoop.Step();
        }
    }

    /// <summary>
    /// Half a unit of slack; the failure message shows the actual position.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.5f, $"{actual}");

    /// <summary>
    /// Reads the boat's private health field, which the shell tests expect to drop from 100 by each
    /// shell's damage.
    /// </summary>
    private static float BoatHealth(Rig r) => (float)r.Boat.Get("health");

    /// <summary>
    /// Counts live shells of one kind parented under the environment parent.
    /// </summary>
    private static int Shots<T>(Rig r) => r.Env.GetComponentsInChildren<T>().Length;

    // As TurtleCannon fires a pooled shell.
    private static GameObject Shoot(GameObjectPool pool, Vector3 up, Vector3 aim, Rigidbody attacker)
    {
        // The test calls Fire directly on a pooled shell, without any cannon involved.
        GameObject go = pool.Pop();
        go.transform.up = up;
        go.GetComponent<IProjectile>().Fire(aim, attacker, 1f);
        return go;
    }

    [Fact]
    public void Turtle_swims_eased_flaps_faces_its_flight_and_bites()
    {
        Rig r = Build();
        Rigidbody rb = r.Anim.GetComponent<Rigidbody>();
        // Thrust 10 eased to 5 at 50 of slowDistance 100, one 0.02 s step in water drag 3: 5·0.02·0.94.
        r.Follow.position = r.Bone.position + Vector3.forward * 50f;
        EngineLoop.Step(0.02f);
        Assert.Equal(0.094f, rb.velocity.z, 4);
        // None toward a target behind.
        rb.velocity = Vector3.zero;
        r.Follow.position = r.Bone.position - Vector3.forward * 50f;
        EngineLoop.Step(0.02f);
        Assert.Equal(0f, rb.velocity.z, 4);
        // Past flapDistanceThreshold the fins flap.
        r.Follow.position = r.Bone.position + Vector3.forward * 200f;
        Wait(1f);
        // The fin's bone must have turned away from rest.
        Assert.True(Mathf.Abs(r.Bone.GetChild(0).localRotation.x) > 0.01f);
        // In the air: air drag, nose up along its flight.
        r.Anim.transform.SetPositionAndRotation(new Vector3(0f, 30f, 0f), Quaternion.identity);
        rb.velocity = new Vector3(0f, 10f, 10f);
        Wait(0.3f);
        // In the air the drag is zero rather than the 3 used in water.
        Assert.Equal(0f, rb.drag);
        Assert.True(r.Anim.transform.forward.y > 0.1f);

        Transform jaw = (Transform)r.Anim.Get("topJaw");
        r.Anim.Bite();
        Wait(0.25f);
        Assert.InRange(jaw.localEulerAngles.x, 20f, 30f);
        Wait(0.3f);
        Assert.Equal(0f, jaw.localEulerAngles.x, 1);
        Assert.True(((ParticleSystem)r.Anim.Get("biteParticles")).isPlaying);
        Assert.NotNull(r.Anim.GetComponentInChildren<OneShotAudio>());
        // The bite also plays particles and a sound and shakes the camera.
        Assert.True((float)CameraShake.Instance.Get("shakeAmount") > 0f);
    }

    [Fact]
    public void Turtle_circles_chases_after_a_crit_and_retreats_from_a_hurt_player()
    {
        Rig r = Build();
        r.Monster.StartIntroduction();
        // A heal changes nothing. 300 from the bridge ahead (300² of 500² is 0.36) it aims (0.5 - 0.36)·800
        // = 112 past it, at depth -40.
        r.PlayerHealth.Value = 10f;
        EngineLoop.Step();
        Near(new Vector3(0f, -40f, 412f), r.Follow.position);
        Transform t = r.Turtle.transform;
        // With the turtle near z 70, the next target is the bridge behind it at z -300.
        t.position = r.Follow.position = new Vector3(0f, -40f, 70f);
        EngineLoop.Step();
        Near(r.Bridges[1].transform.position, r.Follow.position);

        // A crit from the boat starts a chase: the turtle aims 10 past the boat at height 15 and
        // bites.
        Hit(r, DamageType.Harpoon, 1f, r.WeakSpot);
        EngineLoop.Step();
        Vector3 boat = r.Boat.transform.position;
        Vector3 through = boat + (boat - t.position).normalized * 10f;
        Near(new Vector3(through.x, 15f, through.z), r.Follow.position);
        Assert.True(r.Anim.Biting);

        // Once the player's health is zero, it turns away to 300 beyond itself from the boat.
        // After the 4 s chase and the retreat it goes back to circling at depth -40.
        r.PlayerHealth.Value = 0f;
        EngineLoop.Step();
        Near(t.position + (t.position - boat).normalized * 300f, r.Follow.position);
        Wait(8.1f);
        Assert.Equal(-40f, r.Follow.position.y);
    }

    [Fact]
    public void Second_crit_starts_the_final_stage_and_two_cannon_kills_make_it_leap()
    {
        Rig r = Build();
        r.Monster.StartIntroduction();
        // The first crit alone does not start the final stage.
        Hit(r, DamageType.Harpoon, 1f, r.WeakSpot);
        Assert.False(r.Lights.activeSelf);
        Hit(r, DamageType.Harpoon, 1f, r.WeakSpot);
        Assert.True(r.Lights.activeSelf && r.Spinner.enabled);
        Assert.True(((ParticleSystem)r.Turtle.GetComponentInChildren<TurtleEnableParticles>().Get("ps")).isPlaying);
        // The final stage hides the shell collider, keeps the static cannon off for now and raises
        // the bridges' cells.
        Assert.False(r.Shell.GetComponent<Collider>().enabled || r.Static.Enabled);
        Assert.True(((GameObject)r.Bridges[0].Get("cellParent")).activeSelf);
        // Only harpoons can hurt it in this stage, and Debris is no longer a weak type.
        Assert.Equal(DamageType.Harpoon, r.Monster.damageTypes | r.Monster.weakDamageTypes);
        // 80 - 55 leaves 0.25, below the 0.3 at which the final form leaps rather than chases.
        Hit(r, DamageType.Harpoon, 55f, r.Body);
        // After 5 s the shell has sunk to 0.15 and both cannons are on.
        Wait(5.1f);
        Assert.Equal(0.15f, r.Shell.localScale.y, 3);
        Assert.True(r.Static.Enabled && r.Moveable.Enabled);
        // A second hit on a dead cannon does not count.
        Collider cannon = r.Static.GetComponent<Collider>();
        Hit(r, DamageType.Explosive, 0f, cannon);
        Hit(r, DamageType.Explosive, 0f, cannon);
        Assert.False(r.Mouth.enabled);
        Hit(r, DamageType.Explosive, 0f, r.Moveable.GetComponent<Collider>());
        Assert.True(r.Mouth.enabled);
        Assert.False(r.Lights.activeSelf || r.Moveable.Enabled);

        // The run-up: 800 from the boat on the turtle's side, at -200; then the leap from under the boat.
        EngineLoop.Step();
        Transform t = r.Turtle.transform;
        Vector3 boat = r.Boat.transform.position;
        Vector3 away = t.position - boat;
        Near(boat + new Vector3(away.x, 0f, away.z) * (800f / away.magnitude) + Vector3.down * 200f, r.Follow.position);
        // Under the boat, the leap runs at five times speed and aims 200 above the boat.
        t.position = boat + Vector3.down * 20f;
        Wait(0.05f);
        Assert.Equal(5f, r.Anim.SpeedMultiplier);
        Near(new Vector3(boat.x, 200f, boat.z), r.Follow.position);
        // Above the boat, it aims back down onto it.
        t.position = boat + Vector3.up * 30f;
        Wait(0.05f);
        Near(boat, r.Follow.position);
        // Back under, normal speed returns and the chase resumes at height 15.
        t.position = boat + Vector3.down * 20f;
        Wait(0.05f);
        Assert.Equal(1f, r.Anim.SpeedMultiplier);
        Assert.Equal(15f, r.Follow.position.y);
        // After maxTime the chase ends in the final idle, a circle of 100 about the bridges at -40.
        Wait(4.1f);
        Assert.Equal(-40f, r.Follow.position.y);
        Assert.Equal(100f, new Vector3(r.Follow.position.x, 0f, r.Follow.position.z).magnitude, 2);

        // The killing hit rolls the credits.
        Hit(r, DamageType.Harpoon, 100f, r.Body);
        Assert.True(ShowCredits.credits);
    }

    [Fact]
    public void Death_with_no_state_left_still_rolls_the_credits()
    {
        Rig r = Build();
        r.Monster.StartIntroduction();
        // Switching the controller off and on again leaves it with no active state.
        r.Turtle.enabled = false;
        r.Turtle.enabled = true;
        Hit(r, DamageType.Harpoon, 100f, r.Body);
        Assert.True(ShowCredits.credits);
    }

    [Fact]
    public void Cannons_fire_bursts_on_the_beat_at_a_boat_within_reach()
    {
        Rig r = Build();
        // With the animation off and the turtle kinematic, it stays where its Start left it, 200
        // down, so the boat is placed at y -200.
        r.Anim.enabled = false;
        r.Anim.GetComponent<Rigidbody>().isKinematic = true;
        // Half health; the boat becomes the attacker.
        Hit(r, DamageType.Harpoon, 50f, r.Body);
        // Enabling starts the 5 s delay, which the next Wait outlasts.
        r.Static.Enabled = r.Moveable.Enabled = true;
        Wait(5.1f);
        // 90° aside: past the static cannon's 60° and the moveable's yaw limit, which it turns to.
        r.Boat.transform.position = new Vector3(100f, -200f, 0f);
        Wait(1f, r.Song);
        Assert.Equal(0, Shots<LargeProjectile>(r) + Shots<RaycastProjectile>(r));
        // The moveable cannon turns as far as its yaw stop at 60°.
        Assert.Equal(60f, ((Transform)r.Moveable.Get("yaw")).localEulerAngles.z, 1);
        // Ahead: a shell per start point a beat; 5 to 10 shots by health is 7.5 at half, so 8.
        r.Boat.transform.position = new Vector3(0f, -200f, 100f);
        // 1.6 s of beats is enough for a full burst of 8 from each cannon.
        Wait(1.6f, r.Song);
        Assert.Equal(16, Shots<LargeProjectile>(r));
        Assert.Equal(8, Shots<RaycastProjectile>(r));
        // Switched off again within its 5 s delay, a cannon stays off.
        r.Static.Enabled = true;
        r.Static.Enabled = false;
        Wait(5.1f);
        Assert.False(r.Static.Enabled);
    }

    [Fact]
    public void Large_shell_flies_ballistically_hits_for_30_and_is_shot_down()
    {
        Rig r = Build();
        // The test treats shell as the only pooled object: each later Shoot returns it again, so
        // shell shows the state of every later shot.
        GameObjectPool pool = new GameObjectPool(r.LargeShell, r.Env, 1, 1);
        Rigidbody boat = r.Boat.GetComponent<Rigidbody>();
        Vector3 up = new Vector3(1f, 1f, 0f);
        // 45° to a mark 100 away: sqrt(100·9.81); too far (443) or out of reach (NaN): 400.
        GameObject shell = Shoot(pool, up, new Vector3(100f, 0f, 0f), boat);
        // sqrt(100 · 9.81) = 31.32.
        Assert.Equal(31.32f, shell.GetComponent<Rigidbody>().velocity.magnitude, 2);
        Assert.Equal(400f, Shoot(pool, up, new Vector3(20000f, 0f, 0f), boat).GetComponent<Rigidbody>().velocity.magnitude, 2);
        Assert.Equal(400f, Shoot(pool, up, new Vector3(10f, 100f, 0f), boat).GetComponent<Rigidbody>().velocity.magnitude, 2);
        // A direct hit costs the boat 30 of 100 and puts the shell away.
        Collide(shell.transform, r.Boat.GetComponent<Collider>());
        Assert.Equal(70f, BoatHealth(r));
        Assert.False(shell.activeSelf);

        // An explosive hit on a flying shell shoots it down.
        Hit(r, DamageType.Explosive, 10f, r.Body, Shoot(pool, up, Vector3.zero, boat).GetComponent<LargeProjectile>());
        Assert.False(shell.activeSelf);
        Shoot(pool, up, Vector3.zero, boat);
        Wait(2.9f);
        Assert.True(shell.activeSelf);
        Wait(0.2f);
        Assert.False(shell.activeSelf);
    }

    [Fact]
    public void Raycast_shell_flies_60_a_second_along_its_up_and_hits_for_15()
    {
        Rig r = Build();
        // The ray shell travels 60 a second along its up, which here is +x.
        GameObjectPool pool = new GameObjectPool(r.RayShell, r.Env, 1, 1);
        r.Boat.transform.position = new Vector3(20f, 0f, 0f);
        GameObject shot = Shoot(pool, Vector3.right, Vector3.zero, null);
        // All layers, so the ray can meet the boat.
        shot.GetComponent<RaycastProjectile>().Set("hitMask", (LayerMask)~0);
        EngineLoop.Run(0.2f, 0.02f);
        // 0.2 s at 60 a second is 12.
        Assert.Equal(12f, shot.transform.position.x, 3);
        EngineLoop.Run(0.2f, 0.02f);
        // It reaches the boat at x 20 during the next 0.2 s and costs it 15.
        Assert.Equal(85f, BoatHealth(r));
        Assert.False(shot.activeSelf);
        // One that meets nothing is gone after killTime.
        Shoot(pool, -Vector3.right, Vector3.zero, null);
        Wait(2.9f);
        Assert.True(shot.activeSelf);
        Wait(0.2f);
        Assert.False(shot.activeSelf);
    }

    [Fact]
    public void Bridge_falls_to_an_explosive_its_debris_hits_once_and_the_other_set_respawns()
    {
        Rig r = Build();
        Collider boat = r.Boat.GetComponent<Collider>();
        for (int i = 0; i < 2; i++)
        {
            TurtleBridge b = r.Bridges[i];
            Collider weak = (Collider)b.Get("weakPoint");
            GameObject cells = (GameObject)b.Get("cellParent");
            // A harpoon on the weak point leaves the bridge standing.
            Hit(r, DamageType.Harpoon, 10f, weak, b);
            Assert.False(cells.activeSelf);
            // An explosive drops the bridge: its cells appear and its weak point is turned off.
            Hit(r, DamageType.Explosive, 10f, weak, b);
            Assert.True(cells.activeSelf && !weak.enabled);
            // The first bridge's debris lands on the boat, the second's on the turtle: a Debris crit that
            // starts the fight with the boat as the attacker.
            CollisionDamage[] pieces = cells.GetComponentsInChildren<CollisionDamage>();
            Collide(pieces[0], i == 0 ? boat : r.Body);
            Collide(pieces[1], boat);
        }
        Assert.Equal(75f, BoatHealth(r));
        Assert.Equal(r.Boat.transform, r.Monster.Attacking);
        // After disableDelay the fallen cells are hidden again.
        Wait(1.1f);
        Assert.False(((GameObject)r.Bridges[1].Get("cellParent")).activeSelf);
        // Both down: the other set comes back 1500 behind the boat.
        Near(new Vector3(0f, 0f, -1600f), r.Sets[1].position);
        // The returned set's bridge is whole again, with its weak point turned back on.
        Assert.True(((Collider)r.Bridges[2].Get("weakPoint")).enabled);
    }
}
