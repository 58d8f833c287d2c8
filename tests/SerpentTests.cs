/*
 * Builds a fresh serpent scene for each test and wires it through private fields. Begin activates
 * the scene, runs one 0.02 s step, initialises the monster and by default starts its introduction.
 * Tests then advance time in 0.02 s steps and identify the current stage by comparing
 * SerpentFollow's currentStage by reference with its stage objects. Loaded fills unset arrays and
 * sound fields the way serialization would, and the stages and stage order use private nested
 * types built by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

/// <summary>
/// J49–J52 on a serpent rig: the managers its code calls (time dips off, 1 s music bars), a flat sea,
/// the serpent (a SeaMonster head of mass 100 over four bones 2 apart, its SerpentFollow target with
/// short stages) and a small boat 40 ahead (Entity, EMPParent and a BoatEngine) that attacks it.
/// </summary>
public class SerpentTests : GameTest
{
    /// <summary>
    /// Handles to the parts tests inspect or move, filled by Build.
    /// </summary>
    private sealed class Serpent
    {
        public GameObject root, electrocute, bones;
        public SeaMonster monster;
        public SerpentHead head;
        public SerpentFollow follow;
        public Rigidbody body, boat;
        public Collider hit, weak, hull;
        public Transform target, glow, emp, sun;
        public BoatEngine engine;
        public CurrentSong song;
        public Material eye;
    }

    /// <summary>
    /// The eye's middle colour; idle is blue and very angry is red.
    /// </summary>
    private static readonly Color angry = new Color(1f, 0.5f, 0f);

    [Fact]
    public void BodyStartsHiddenThenTrailsItsHeadAndSplashesAtTheSurface()
    {
        // Without the introduction, the body is expected to stay kinematic and rest at its height,
        // -2, although Build places it 100 higher.
        Serpent s = Begin(intro: false);
        SerpentNode[] nodes = s.head.GetComponentsInChildren<SerpentNode>();
        Assert.Equal(4, nodes.Length);
        Run(0.1f);
        Assert.True(s.body.isKinematic);
        Assert.Equal(new Vector3(0f, -2f, 0f), s.head.transform.position);
        Assert.Equal(new Vector3(0f, -2f, -4f), nodes[1].transform.position);

        // Starting the introduction is expected to free the body and, within one step, space the
        // nodes 2 apart with a splash of radius 2 at each. A further step is expected to scale
        // each foam to 4.
        s.monster.StartIntroduction();
        Assert.False(s.body.isKinematic);
        Run(0.02f);
        for (int i = 1; i < 4; i++)
        {
            Assert.Equal(2f, (nodes[i].transform.position - nodes[i - 1].transform.position).magnitude, 4);
            ParticleSystem splash = nodes[i].GetComponentInChildren<ParticleSystem>();
            Assert.True(splash.isPlaying);
            Assert.Equal(2f, splash.shape.radius, 2);
        }
        Run(0.02f);
        Assert.All(nodes.Skip(1), n => Assert.Equal(4f, ((GameObject)n.Get("foam")).transform.localScale.x, 2));
    }

    /// <summary>
    /// The expected x velocity after one step is pull × thrust × 0.02 / mass 100. At distance 5
    /// that gives 5×800×0.02/100 = 0.8. At distance 50 the pull caps at 20, giving 3.2. With the
    /// head at height 10 the thrust is 100, giving 0.4.
    /// </summary>
    [Theory]
    [InlineData(5f, -2f, 5f, 800f)]
    [InlineData(50f, -2f, 20f, 800f)]
    [InlineData(50f, 10f, 20f, 100f)]
    public void HeadPullsTowardItsTargetByDistanceUpToTwenty(float distance, float height, float pull, float thrust)
    {
        Serpent s = Build(height);
        // With SerpentFollow off, the target stays where the test puts it.
        s.follow.enabled = false;
        Begin(s);
        s.target.position = s.head.transform.position + Vector3.right * distance;
        Run(0.02f);
        Assert.Equal(pull * thrust * 0.02f / 100f, s.body.velocity.x, 4);
    }

    [Fact]
    public void StagesLeapSwingAndTailThePlayerInOrderOnTheirTimers()
    {
        Serpent s = Begin();
        // No stage runs before the battle starts.
        Run(0.5f);
        Assert.Null(s.follow.Get("currentStage"));
        // The boat moves at 10 along x; a charge target expected within 1 of x 10 shows the charge
        // leading the boat by its velocity.
        s.boat.velocity = new Vector3(10f, 0f, 0f);
        Hit(s, 10f);
        Assert.True(In(s, "follow"));
        Assert.Equal(angry, s.eye.GetColor("_Colour"));

        var seen = new List<string>();
        var targets = new Dictionary<string, List<Vector3>>();
        // Records the target's offset from the boat for each stage, but only on steps that were
        // not in a stage transition. The loop stops once four stage changes are seen, with a limit
        // of 1000 steps.
        for (int i = 0; i < 1000 && seen.Count < 4; i++)
        {
            string stage = new[] { "follow", "charge", "tail" }.First(n => In(s, n));
            bool ticks = !(bool)s.follow.Get("stageTransition");
            if (seen.LastOrDefault() != stage)
            {
                seen.Add(stage);
                targets.TryAdd(stage, new List<Vector3>());
            }
            Run(0.02f);
            if (ticks)
            {
                targets[stage].Add(s.follow.transform.position - s.boat.position);
            }
        }
        // Expected: follow peaks 60 above the boat, charge runs from 5 to 20 high, and tail holds
        // at (20, 10, 0).
        Assert.Equal(new[] { "follow", "charge", "tail", "follow" }, seen);
        Assert.Equal(60f, targets["follow"].Max(p => p.y), 1);
        Assert.Equal(5f, targets["charge"].Min(p => p.y), 1);
        Assert.Equal(20f, targets["charge"].Max(p => p.y), 1);
        Assert.True(targets["charge"].Min(p => new Vector3(p.x - 10f, 0f, p.z).magnitude) < 1f);
        Assert.All(targets["tail"], p => Near(new Vector3(20f, 10f, 0f), p));
    }

    [Fact]
    public void HitsRetreatOrRageForOneAndAHalfSecondsUntilHealthFallsTwoTenths()
    {
        Serpent s = Begin();
        Hit(s, 10f);
        // The hit starts the battle; waits for its transition to end before the next hit.
        Assert.True(RunUntil(() => !(bool)s.follow.Get("stageTransition"), 5f));

        // Health goes from 90 to 80, so the weak spot turns 1 into 10. The target is then expected
        // to sit to the side of the head, along the cross product of the head-to-boat direction
        // with up.
        Hit(s, 1f, s.weak);
        Assert.Equal(0.8f, s.monster.HealthFraction, 4);
        Run(0.02f);
        Vector3 head = s.head.transform.position;
        Near(Vector3.Cross(s.boat.position - head, Vector3.up) + head, s.follow.transform.position);
        Run(1.4f);
        // The eye is expected to stay the idle colour for the first 1.4 s and turn angry by 1.6 s,
        // the 1.5 s window.
        Assert.Equal(Color.blue, s.eye.GetColor("_Colour"));
        Run(0.2f);
        Assert.Equal(angry, s.eye.GetColor("_Colour"));

        // This hit is expected to make the serpent rage: the eye turns red and the target sits 15
        // past the boat on the side away from the head. The next hit is expected to start a
        // charge.
        Hit(s, 9f);
        Run(0.02f);
        Assert.True(In(s, "follow"));
        Assert.Equal(Color.red, s.eye.GetColor("_Colour"));
        Near(s.boat.position + (s.boat.position - s.head.transform.position).normalized * 15f, s.follow.transform.position);
        Hit(s, 2f);
        Assert.True(In(s, "charge"));
    }

    [Fact]
    public void BelowHalfHealthTheTransitionEmpsTheBoatOnABeatAndBringsTheFinalForm()
    {
        Serpent s = Begin();
        Hit(s, 10f);
        // 55 damage in total leaves 0.45. Falling below half is expected to start the transition
        // and apply the final colour profile, and a further hit keeps it there.
        Hit(s, 45f);
        Assert.True(In(s, "transition"));
        Assert.Equal(s.follow.Get("finalProfile"), DynamicColourGrading.Instance.Get("profile"));
        Hit(s, 5f);
        Assert.True(In(s, "transition"));
        Assert.Equal(angry, s.eye.GetColor("_Colour"));

        Assert.True(RunUntil(() => s.emp.gameObject.activeSelf, 1.1f));
        float last = 0f;
        // The EMP grows until the engine cuts out. The boat's distance is expected to lie between
        // the scale before and after that step, so the blast stops the engine as its edge passes.
        for (int i = 0; i < 150 && s.engine.enabled; i++)
        {
            last = s.emp.localScale.x;
            Run(0.02f);
        }
        Assert.False(s.engine.enabled);
        Assert.InRange((s.boat.position - s.head.transform.position).magnitude, last, s.emp.localScale.x);

        bool beat = false;
        s.song.OnBeat += _ => beat = true;
        // The song is 240 bpm, a beat each 0.25 s; the electrocution is expected to turn on during
        // a step that also raised a beat.
        for (int i = 0; i < 150 && !s.electrocute.activeSelf; i++)
        {
            beat = false;
            Run(0.02f);
        }
        Assert.True(s.electrocute.activeSelf && beat);
        Assert.True(s.head.GetComponent<Light>().enabled && s.head.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(angry * 1.5f, s.eye.GetColor("_Colour"));
        // With finalStageHour 22 and hourLerpTime 1, the sun is expected within 0.1° of this
        // rotation by now.
        Assert.True(Vector3.Angle(Quaternion.Euler(240f, 30f, 0f) * Vector3.forward, s.sun.forward) < 0.1f);

        // The blast is expected to end at scale 1000; the engine then stays off until just past a
        // further 8 s, and the lightning stage follows.
        Assert.True(RunUntil(() => !s.emp.gameObject.activeSelf, 3f));
        Assert.Equal(1000f, s.emp.localScale.x, 0);
        Run(7.9f);
        Assert.False(s.engine.enabled);
        Run(0.2f);
        Assert.True(s.engine.enabled);
        Assert.True(In(s, "lightning"));
    }

    [Fact]
    public void DeathFreesTheBoatAtOnceAndTheBodyRisesGlowingTowardItsKiller()
    {
        Serpent s = Begin();
        Hit(s, 10f);
        Hit(s, 45f);
        Assert.True(RunUntil(() => !s.engine.enabled, 2f));
        // The killing hit is expected to make the body kinematic at once, show the bones and clear
        // the stage. The engine and the EMP are expected to recover on the very next step.
        Hit(s, 50f);
        Assert.True(s.body.isKinematic);
        Assert.True(s.bones.activeSelf);
        Assert.Null(s.follow.Get("currentStage"));
        float y = s.head.transform.position.y;
        Run(0.02f);
        Assert.True(s.engine.enabled);
        Assert.False(s.emp.gameObject.activeSelf);

        Run(0.98f);
        // Over the first second the head is expected to rise 25 and the glow to reach scale 5,
        // facing along the horizontal direction from the boat to the glow.
        Assert.Equal(y + 25f, s.head.transform.position.y, 3);
        Assert.Equal(5f, s.glow.localScale.x, 0);
        Vector3 away = s.glow.position - s.boat.position;
        away.y = 0f;
        Assert.True(Vector3.Angle(s.glow.forward, away) < 1f);
    }

    [Fact]
    public void LightningStageStrikesSixBoltsThatRideTheSeaAndHurtTheBoat()
    {
        // With Follow then Lightning as the stage order, 35 damage is expected to reach the
        // lightning stage.
        Serpent s = Begin(Build(order: new[] { "Follow", "Lightning" }));
        Collider crate = Add<Rigidbody>("crate", s.root.transform).gameObject.AddComponent<BoxCollider>();
        LightningDamage[] strikes = s.follow.GetComponentsInChildren<LightningDamage>(true);
        Hit(s, 10f);
        Hit(s, 25f);
        Assert.True(In(s, "lightning"));
        Assert.True(RunUntil(() => strikes.Any(l => l.gameObject.activeSelf), 4f));
        Run(0.02f);
        LightningDamage strike = strikes.First(l => l.gameObject.activeSelf);
        Assert.Equal(0f, strike.transform.position.y);
        ParticleSystem sparks = ((ParticleGroup)strike.Get("particle")).GetComponent<ParticleSystem>();
        // A crate with a rigidbody and a plain rock are expected to raise no sparks. The hull is
        // expected to cost the boat 25 health and start sparks that have been unparented.
        strike.SendMessage("OnTriggerEnter", crate);
        strike.SendMessage("OnTriggerEnter", Add<BoxCollider>("rock", s.root.transform));
        Assert.False(sparks.isPlaying);
        strike.SendMessage("OnTriggerEnter", s.hull);
        Assert.Equal(75f, (float)s.boat.GetComponent<Entity>().Get("health"));
        Assert.True(sparks.isPlaying);
        Assert.Null(sparks.transform.parent);

        var times = new HashSet<float>();
        // Runs 10 s and collects each distinct _TimeWhenHit of the active strikes: six strikes,
        // first to last 8 s apart.
        for (int i = 0; i < 500; i++)
        {
            times.UnionWith(strikes.Where(l => l.gameObject.activeSelf).Select(l => l.GetComponent<MeshRenderer>().material.GetFloat("_TimeWhenHit")));
            Run(0.02f);
        }
        Assert.Equal(6, times.Count);
        Assert.Equal(8f, times.Max() - times.Min(), 1);
    }

    /// <summary>
    /// height sets the head's resting height; order replaces the default Follow, Charge, Tail stage
    /// order.
    /// </summary>
    private static Serpent Build(float height = -2f, string[] order = null)
    {
        // The scene root and the prefab holder start inactive, so nothing wakes until Begin; every
        // sound shares one 0.5 s clip.
        var s = new Serpent { root = Child("scene", null, false), song = ScriptableObject.CreateInstance<CurrentSong>() };
        Transform prefabs = Child("prefabs", null, false).transform;
        OneShotData sound = ScriptableObject.CreateInstance<OneShotData>().Set("clips", new[] { AudioClip.Create("sound", 22050, 1, 44100, false) });

        GameObject managers = Child("managers", s.root.transform);
        Add<CameraShake>("camera", s.root.transform);
        managers.AddComponent<AudioPool>().Set("oneShotPrefab", Add<OneShotAudio>("one shot", prefabs));
        managers.AddComponent<MusicManager>().Set("currentSong", s.song);
        Light sun = Add<Light>("sun", managers.transform);
        s.sun = sun.transform;
        // dipScale 1 keeps time from slowing; hourLerpTime 1 sets how fast the hour moves.
        managers.AddComponent<TimeManager>().Set("sun", sun).Set("dipScale", 1f).Set("hourLerpTime", 1f);
        managers.AddComponent<WeatherManager>().Set("clouds", Mat("Clouds")).Set("atmosphere", Mat("Sky"))
            .Set("lightning", prefabs.gameObject.AddComponent<LightningSpawner>());
        managers.AddComponent<EnvironmentManager>();
        managers.AddComponent<DynamicColourGrading>().Set("defaultProfile", ScriptableObject.CreateInstance<PostProcessProfile>())
            .Set("volume", managers.AddComponent<PostProcessVolume>()).Set("previousVolume", managers.AddComponent<PostProcessVolume>());
        // An ocean with no waves keeps the sea flat at y 0, which the strike and surface checks
        // rely on.
        Add<Ocean>("sea", s.root.transform).Set("waves", Array.CreateInstance(typeof(Ocean).GetNestedType("Wave", BindingFlags.NonPublic), 0));

        s.boat = Add<Rigidbody>("boat", s.root.transform);
        s.boat.position = new Vector3(0f, 0f, 40f);
        s.boat.useGravity = false;
        GameObject boat = s.boat.gameObject;
        boat.AddComponent<Entity>();
        boat.AddComponent<EMPParent>();
        s.hull = Add<BoxCollider>("hull", s.boat.transform);
        s.engine = Add<BoatEngine>("engine", s.boat.transform);
        s.engine.Set("rb", s.boat).Set("buoyancy", boat.AddComponent<BuoyancyVolumeApproximation>()).Set("com", s.engine.transform)
            .Set("engineSource", boat.AddComponent<AudioSource>()).Set("idleEngineSource", boat.AddComponent<AudioSource>());

        s.body = Add<Rigidbody>("serpent", s.root.transform);
        // Mass 100 is the divisor in the pull test.
        s.body.position = new Vector3(0f, height + 100f, 0f);
        s.body.mass = 100f;
        Transform serpent = s.body.transform;
        s.hit = serpent.gameObject.AddComponent<BoxCollider>();
        s.weak = Add<SphereCollider>("weak spot", serpent);
        s.weak.gameObject.AddComponent<WeakSpotCollider>();
        Transform env = Child("environment", serpent).transform;
        DynamicSong music = ScriptableObject.CreateInstance<DynamicSong>().Set("beatsPerMinute", 240f)
            .Set("segments", new[] { AudioClip.Create("song", 441000, 1, 44100, false) });
        s.monster = Loaded(serpent.gameObject.AddComponent<SeaMonster>().Set("maxHealth", 100f).Set("song", music).Set("storminess", 0f)
            .Set("environment", env).Set("focussed", ScriptableObject.CreateInstance<FocussedMonster>())
            .Set("bloodParticlePrefab", Add<PooledParticleSystem>("blood", prefabs).gameObject)
            .Set("leakyBlood", Add<ParticleSystem>("leak", prefabs).gameObject), sound);

        Transform bone = Child("skeleton", serpent).transform;
        Transform rootBone = null;
        // Four bones each nested in the previous one: the first at the skeleton's origin and each
        // later one 2 behind its parent. rootBone keeps the first, and bone ends as the tail.
        for (int i = 0; i < 4; i++)
        {
            bone = Child("bone", bone).transform;
            bone.localPosition = i == 0 ? Vector3.zero : Vector3.forward * -2f;
            rootBone = rootBone ?? bone;
        }
        Transform splash = Child("splash", Child("node", prefabs).transform).transform;
        GameObject foam = Child("foam", splash, false);
        // The node template holds a splash with one looping particle system and an inactive foam.
        Loaded(splash.parent.gameObject.AddComponent<SerpentNode>().Set("particleParent", splash).Set("foam", foam)
            .Set("loopParticles", new[] { Add<ParticleSystem>("loop", splash) }), sound);
        s.bones = Child("bones", serpent, false);
        s.glow = Child("glow", env, false).AddComponent<LookAtTransform>().transform;
        ParticleGroup death = Add<ParticleSystem>("death", env).gameObject.AddComponent<ParticleGroup>();
        Light light = serpent.gameObject.AddComponent<Light>();
        light.enabled = false;
        AudioSource hum = serpent.gameObject.AddComponent<AudioSource>();
        hum.clip = AudioClip.Create("hum", 441000, 1, 44100, false);
        GameObject follow = Child("follow", serpent);
        s.target = Child("offset", follow.transform).transform;
        s.head = Loaded(serpent.gameObject.AddComponent<SerpentHead>().Set("target", s.target).Set("nodePrefab", splash.parent.gameObject)
            .Set("rootBone", rootBone).Set("tail", bone).Set("bones", s.bones).Set("glow", s.glow).Set("deathParticles", death)
            .Set("finalStageLight", light).Set("finalStageAudio", hum), sound);

        GameObject strike = Child("strike", prefabs);
        strike.AddComponent<MeshRenderer>().sharedMaterial = Mat("Lightning");
        strike.AddComponent<LightningDamage>().Set("particle", Add<ParticleSystem>("sparks", strike.transform).gameObject.AddComponent<ParticleGroup>());
        s.electrocute = Child("electrocute", serpent, false);
        s.emp = Child("emp", serpent, false).transform;
        s.eye = Mat("Eye");
        AnimationCurve linear = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        // Short stage timers keep the stage-order test within its step limit; the transition lasts
        // 1 s, and only its stage raises the EMP.
        s.follow = follow.AddComponent<SerpentFollow>().Set("monster", s.monster).Set("head", s.head).Set("currentSong", s.song)
            .Set("follow", Stage("Follow", sound, "maxStageTime", 2f, "stageSpeed", 2f, "jumpCurve", linear, "landCurve", linear))
            .Set("charge", Stage("Charge", sound, "maxStageTime", 2.5f)).Set("tail", Stage("Tail", sound, "maxStageTime", 1f))
            .Set("lightning", Stage("Lightning", sound)).Set("transition", Stage("Transition", sound, "time", 1f, "jumpCurve", linear, "emp", true))
            .Set("stageOrder", Order(order ?? new[] { "Follow", "Charge", "Tail" })).Set("finalStageOrder", Order(new[] { "Lightning" }))
            .Set("eye", s.eye).Set("idleColour", Color.blue).Set("angryColour", angry).Set("veryAngryColour", Color.red)
            .Set("transitionTime", 0.5f).Set("finalStageHour", 22).Set("finalProfile", ScriptableObject.CreateInstance<PostProcessProfile>()).Set("electrocute", s.electrocute)
            .Set("lightningPrefab", strike).Set("glowPrefab", Add<LookAtTransform>("warning", prefabs).gameObject).Set("lightningParent", follow.transform)
            .Set("empBlast", s.emp).Set("empMaterial", Mat("EMP")).Set("empParticles", s.emp.gameObject.AddComponent<ParticleGroup>());
        Loaded(s.follow, sound);
        return s;
    }

    private static Serpent Begin(Serpent s = null, bool intro = true)
    {
        s = s ?? Build();
        s.root.SetActive(true);
        Run(0.02f);
        // As MonsterFight does: Initialise at its Start, the introduction once the boat is within range.
        s.monster.Initialise(() => { });
        if (intro)
        {
            s.monster.StartIntroduction();
        }
        return s;
    }

    /// <summary>
    /// Defaults to the body collider; the hit point is the collider's own position, and the boat is
    /// the source.
    /// </summary>
    private static void Hit(Serpent s, float damage, Collider c = null)
    {
        c = c ?? s.hit;
        s.monster.TakeDamage(new DamageData(DamageType.Harpoon, damage, Vector3.forward, c.transform.position, c, s.boat.transform));
    }

    private static void Near(Vector3 expected, Vector3 actual)
    {
        // Distance within 0.001, and the message shows both vectors on failure.
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
    }

    /// <summary>
    /// Compares by reference, since stages are objects held in separate private fields.
    /// </summary>
    private static bool In(Serpent s, string stage) => ReferenceEquals(s.follow.Get("currentStage"), s.follow.Get(stage));

    /// <summary>
    /// Always steps at 0.02 s, so Run(1.5f) is 75 steps.
    /// </summary>
    private static void Run(float seconds) => EngineLoop.Run(seconds, 0.02f);

    private static bool RunUntil(Func<bool> done, float seconds)
    {
        // Steps until done holds or the time runs out, then checks once more, so the result is
        // false only if the condition never came true in time.
        for (float t = 0f; t < seconds && !done(); t += 0.02f)
        {
            Run(0.02f);
        }
        return done();
    }

    private static object Stage(string type, OneShotData sound, params object[] fields)
    {
        // The stage types are non-public, so creation allows a non-public constructor; fields come
        // in name and value pairs.
        object stage = Activator.CreateInstance(typeof(SerpentFollow).GetNestedType(type + "Stage", BindingFlags.NonPublic), true);
        for (int i = 0; i < fields.Length; i += 2)
        {
            stage.Set((string)fields[i], fields[i + 1]);
        }
        return Loaded(stage, sound);
    }

    // As Unity loads serialized fields left unset, arrays come empty; every sound is the test's one.
    private static T Loaded<T>(T target, OneShotData sound)
    {
        // Walks each class level up to MonoBehaviour or object, since fields declared on a base
        // class are listed only at their own level. Public or SerializeField fields still null are
        // filled: arrays with an empty array, OneShotData with the shared sound.
        for (Type t = target.GetType(); t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && f.GetValue(target) == null && (f.FieldType.IsArray || f.FieldType == typeof(OneShotData)))
                {
                    f.SetValue(target, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : sound);
                }
            }
        }
        return target;
    }

    private static Array Order(string[] stages)
    {
        // Stage is a nested enum, so each name is parsed into its value.
        Type type = typeof(SerpentFollow).GetNestedType("Stage", BindingFlags.NonPublic);
        Array order = Array.CreateInstance(type, stages.Length);
        for (int i = 0; i < stages.Length; i++)
        {
            order.SetValue(Enum.Parse(type, stages[i]), i);
        }
        return order;
    }

    private static GameObject Child(string name, Transform parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        // The active flag is set after parenting, so an inactive child stays inactive wherever it
        // is placed.
        go.SetActive(active);
        return go;
    }

    private static T Add<T>(string name, Transform parent) where T : Component => Child(name, parent).AddComponent<T>();

    private static Material Mat(string shader) => new Material(Shader.Find(shader));
}
