/*
 * Drives audio, post-processing, camera and prop components through short simulated runs and
 * checks the numbers they leave in mixers, materials, transforms and lights. Each test builds its
 * objects under an inactive root, wires private fields with chained Set calls, activates the root
 * and then advances EngineLoop by whole steps or by set durations. Assertions read the results
 * back from mixer parameters, material properties and the per-frame Graphics.frameBlits record.
 * Nested types that are not public, such as the velocity audio sources and ocean waves, are built
 * by reflection so that the arrays match the declared field types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

public class EffectsTests : GameTest
{
    [Fact]
    public void SfxVolumeFollowsTheSettingAndChargingRampsItFiveDecibelsUp()
    {
        GameObject root = Root();
        AudioMixer mixer = new AudioMixer();
        FloatSO volume = ScriptableObject.CreateInstance<FloatSO>().Set("value", 0.5f);
        MusicManager music = Child(root).AddComponent<MusicManager>();
        AudioManager audio = Child(root).AddComponent<AudioManager>().Set("sfxMixer", mixer).Set("volume", volume);
        root.SetActive(true);
        // A linear volume of 0.5 is 20 * log10(0.5), about -6.02 dB, so the setting is expected to
        // reach the mixer as decibels.
        Assert.Equal(-6.02f, Db(mixer), 0.01f);
        volume.Value = 1f;
        audio.SetCharged(false);
        EngineLoop.Run(0.2f);
        Assert.Equal(0f, Db(mixer), 1e-4f);
        // Charging is expected to climb to +5 dB over about 0.8 s, passing 1.625 dB at 0.2 s, and
        // the music component's dipLerp should reach 1 by then.
        audio.SetCharged(true);
        EngineLoop.Run(0.2f);
        Assert.Equal(1.625f, Db(mixer), 0.01f);
        EngineLoop.Run(0.6f);
        Assert.Equal(5f, Db(mixer), 1e-4f);
        Assert.True((float)music.Get("dipLerp") >= 1f);
        // Releasing is expected to drop faster than the rise: 5 to 3.125 dB in 0.1 s, and back to
        // 0 within a further 0.2 s.
        audio.SetCharged(false);
        EngineLoop.Run(0.1f);
        Assert.Equal(3.125f, Db(mixer), 0.01f);
        EngineLoop.Run(0.2f);
        Assert.Equal(0f, Db(mixer), 1e-4f);
    }

    [Fact]
    public void WindAndVelocityAudioFollowTheMotion()
    {
        GameObject boat = Child(Root());
        BuoyancyVolume engine = boat.AddComponent<BuoyancyVolumeApproximation>();
        Rigidbody rb = boat.GetComponent<Rigidbody>();
        rb.useGravity = false;
        AudioSource wind = boat.AddComponent<AudioSource>(), air = boat.AddComponent<AudioSource>(), water = boat.AddComponent<AudioSource>();
        boat.AddComponent<WindAudio>().Set("windSource", wind);
        // Source is a nested type that is not public, so it is looked up and created by
        // reflection, and the array is made of that exact type so it can be assigned to the
        // sources field.
        Type type = typeof(VelocityAudio).GetNestedType("Source", BindingFlags.NonPublic);
        Array sources = Array.CreateInstance(type, 2);
        sources.SetValue(Activator.CreateInstance(type, air, 1e-5f, 0.1f, 1f, 1e-5f, 0.5f, 2f, 0.1f, false), 0);
        sources.SetValue(Activator.CreateInstance(type, water, 1e-5f, 0.1f, 1f, 1e-5f, 0.5f, 2f, 0.1f, true), 1);
        boat.AddComponent<VelocityAudio>().Set("rb", rb).Set("sources", sources).Set("engine", engine);
        boat.transform.parent.gameObject.SetActive(true);
        // The speed is 250, so at a 0.02 s step the boat moves 5 units each physics step.
        rb.velocity = new Vector3(150f, 0f, 200f);
        EngineLoop.Run(3f, 0.02f);
        // 5 units a physics step: 25 * 0.01 - 0.1; speed squared 62500 adds 0.625.
        Assert.Equal(0.15f, wind.volume, 1e-4f);
        Assert.Equal(0.725f, air.volume, 0.01f);
        Assert.Equal(0.1f, water.volume, 0.01f);
        Assert.Equal(1.125f, water.pitch, 1e-4f);
        rb.velocity = new Vector3(300f, 0f, 400f);
        EngineLoop.Run(0.1f, 0.02f);
        // By the formula above, 10 units a step would give 0.9, so the exact 0.6 expects a ceiling
        // on the wind volume.
        Assert.Equal(0.6f, wind.volume);
        Assert.Equal(2f, air.pitch);
        // Once stopped, the wind source is expected to be disabled rather than just silent.
        rb.velocity = Vector3.zero;
        EngineLoop.Run(0.1f, 0.02f);
        Assert.False(wind.enabled);
    }

    [Fact]
    public void InsideZoneAndAudioNoiseShapeTheAmbience()
    {
        GameObject root = Root();
        AudioMixer mixer = new AudioMixer();
        // The camera starts 5 units above the zone's centre, inside it.
        Transform cam = Child(root, 5f).transform;
        InsideZone zone = Child(root).AddComponent<InsideZone>().Set("cam", cam).Set("outsideAudio", mixer);
        int fired = 0;
        zone.OnTriggerAction = () => fired++;
        AudioSource source = cam.gameObject.AddComponent<AudioSource>();
        source.volume = 0.5f;
        cam.gameObject.AddComponent<AudioNoise>().Set("volumeVariance", 0.002f).Set("pitchVariance", 0.002f).Set("addPitch", true).Set("varianceFrequency", 20f);
        root.SetActive(true);
        EngineLoop.Run(0.1f);
        mixer.GetFloat("OutsideVolume", out float volume);
        mixer.GetFloat("OutsideCutoff", out float cutoff);
        // Half the radius at power 2 gives 0.9375.
        Assert.Equal(-0.9375f * 5f, volume, 1e-4f);
        Assert.Equal(22000f - 9375f, cutoff, 0.01f);
        // At height 12 the camera has left the zone, so the cutoff returns to the full 22000 and
        // Inside turns false.
        cam.position = new Vector3(0f, 12f, 0f);
        EngineLoop.Run(10f);
        mixer.GetFloat("OutsideCutoff", out cutoff);
        Assert.Equal(22000f, cutoff);
        Assert.False(zone.Inside);
        // The trigger action is expected to have fired six times across the whole run.
        Assert.Equal(6, fired);
        // A drift of half the variance a frame would add 0.6 over these frames.
        Assert.InRange(source.volume, 0.45f, 0.55f);
        Assert.InRange(source.pitch, 0.95f, 1.05f);
    }

    [Fact]
    public void SplashesSoundOnEnteringWaterAndEffectsOnLeavingToo()
    {
        GameObject root = FlatSea();
        GameObject prefab = new GameObject("one shot");
        // The prefab is kept inactive so the template never plays itself; only the pool's copies
        // run.
        prefab.SetActive(false);
        AudioPool pool = Child(root).AddComponent<AudioPool>().Set("oneShotPrefab", prefab.AddComponent<OneShotAudio>());
        CameraShake shake = Child(root).AddComponent<CameraShake>().Set("offset", new Vector3(0f, -5f, 0f));
        GameObject thing = Child(root, 5f);
        thing.AddComponent<ParticleSystem>();
        thing.AddComponent<ParticleGroup>();
        thing.AddComponent<SplashEffects>().Set("splashSound", Sound()).Set("shakeAmount", 0.5f);
        thing.AddComponent<SplashAudio>().Set("splashClips", Sound());
        // Both floaters start 0.3 above the surface, one falling at 20 and one at 2, so only speed
        // decides whether a splash sounds.
        GameObject fast = Floater(root, -20f), slow = Floater(root, -2f);
        root.SetActive(true);
        EngineLoop.Step();
        // Moving from 5 above to 5 below the surface counts as entering the water within one step.
        thing.transform.position = new Vector3(0f, -5f, 0f);
        EngineLoop.Step();
        Assert.Single(thing.GetComponentsInChildren<OneShotAudio>());
        Assert.Single(pool.GetComponentsInChildren<OneShotAudio>());
        Assert.Equal(0.5f, (float)shake.Get("shakeAmount"));
        Assert.True(thing.GetComponent<ParticleSystem>().isPlaying);
        // Leaving the water is expected to add one more pooled one-shot but none under the object
        // itself.
        thing.transform.position = new Vector3(0f, 5f, 0f);
        EngineLoop.Run(0.3f);
        Assert.Single(thing.GetComponentsInChildren<OneShotAudio>());
        Assert.Equal(2, pool.GetComponentsInChildren<OneShotAudio>().Length);
        // Only the fast floater should splash; the slow one at 2 units per second should stay
        // silent.
        Assert.Single(fast.GetComponentsInChildren<OneShotAudio>());
        Assert.Empty(slow.GetComponentsInChildren<OneShotAudio>());
    }

    [Fact]
    public void FadeInAudioFadesOverItsTimesAndPausesAtZero()
    {
        GameObject go = Child(Root());
        AudioSource source = go.AddComponent<AudioSource>();
        // A 441000-sample clip at 44100 Hz lasts 10 s, long enough that it cannot end during the
        // fades.
        source.clip = AudioClip.Create("music", 441000, 1, 44100, false);
        source.volume = 0f;
        source.enabled = false;
        FadeInAudio fade = go.AddComponent<FadeInAudio>().Set("fadeOutTime", 0.5f);
        go.transform.parent.gameObject.SetActive(true);
        // The first step lets the component start before FadeIn is called.
        EngineLoop.Step();
        fade.FadeIn();
        // Half a second of fade-in giving about 0.5 volume means the fade-in is expected to take
        // about a second.
        EngineLoop.Run(0.5f);
        Assert.True(source.isPlaying);
        Assert.Equal(0.5f, source.volume, 0.02f);
        EngineLoop.Run(0.6f);
        Assert.Equal(1f, source.volume);
        // With fadeOutTime 0.5, a quarter second should halve the volume, and at zero the source
        // is expected to stop and be disabled.
        fade.FadeOut();
        EngineLoop.Run(0.25f);
        Assert.Equal(0.5f, source.volume, 0.04f);
        EngineLoop.Run(0.3f);
        Assert.Equal(0f, source.volume);
        Assert.False(source.enabled || source.isPlaying);
    }

    [Fact]
    public void CameraEffectsAndWaveSpritesSetTheirMaterialsEachFrame()
    {
        GameObject root = FlatSea();
        Transform follow = Child(root).transform;
        Light sun = Child(root).AddComponent<Light>();
        // Yawed 180 degrees, the light shines along -z, so the sun lies along +z, straight ahead
        // of a camera at the origin looking down +z.
        sun.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        GameObject c = Child(root);
        Camera cam = c.AddComponent<Camera>();
        cam.targetTexture = new RenderTexture(1920, 1080, 24);
        Material fog = Mat(), clouds = Mat(), blur = Mat(), rays = Mat(), effect = Mat(), waves = Mat(), ocean = Mat(), loop = Mat(), water = Mat();
        RenderTexture output = new RenderTexture(256, 256, 0);
        c.AddComponent<FogPostProcessing>().Set("fog", fog);
        c.AddComponent<CloudsPostProcess>().Set("clouds", clouds).Set("blur", blur);
        c.AddComponent<GodRays>().Set("sun", sun).Set("rayMaterial", rays).Set("blur", blur).Set("downsampling", 2);
        c.AddComponent<PostProcessingEffect>().Set("material", effect);
        c.AddComponent<WaveRendering>().Set("waveProcess", waves).Set("testMaterial", Mat()).Set("ocean", ocean)
            .Set("bufferTexture", new RenderTexture(256, 256, 0)).Set("outputTexture", output);
        c.AddComponent<RenderLoop>().Set("buffer", new RenderTexture(512, 512, 0)).Set("loop", loop).Set("follow", follow);
        FogProbe probe = c.AddComponent<FogProbe>();
        c.AddComponent<DisableFog>();
        c.AddComponent<SetFogColours>().Set("materials", new[] { water }).Set("extinction", Color.red).Set("inscattering", Color.blue);
        GameObject near = Child(root, 5f), far = Child(root, 20f);
        foreach (GameObject go in new[] { near, far })
        {
            go.AddComponent<SpriteRenderer>().sharedMaterial = Mat();
            go.AddComponent<WaveObject>();
        }
        // Fog off and a hidden, locked cursor are set beforehand so the later assertions show
        // which components changed them.
        RenderSettings.fog = Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        Camera mirror = Child(root).AddComponent<Camera>();
        mirror.gameObject.AddComponent<ReplacementShader>().Set("replacement", Shader.Find("Reflect")).Set("setMaterial", water);
        root.SetActive(true);
        EngineLoop.Step();
        // 0.4 units is under one texel of a 512 wide buffer (about 0.49), so the loop holds it back.
        follow.position = new Vector3(0.4f, 0f, 0f);
        EngineLoop.Step();
        Assert.Equal(Vector4.zero, loop.GetVector("_DeltaPos"));
        follow.position = new Vector3(0.8f, 0f, 0f);
        near.transform.position += new Vector3(0.3f, 0f, 0.4f);
        far.transform.position += new Vector3(0.3f, 0f, 0.4f);
        EngineLoop.Step();
        // Both _DeltaPos vectors are scaled by 250 before comparing: the loop is expected to
        // report the full 0.8 it has moved, while the wave pass reports 0.4.
        Near(new Vector3(0.8f, 0f, 0f), (Vector3)loop.GetVector("_DeltaPos") * 250f);
        Near(new Vector3(0.4f, 0f, 0f), (Vector3)waves.GetVector("_DeltaPos") * 250f);
        Assert.Same(output, ocean.GetTexture("_DynamicWaves"));
        Assert.Equal(cam.projectionMatrix.inverse, fog.GetMatrix("_CameraInverseProjection"));
        Assert.Equal(DepthTextureMode.Depth, cam.depthTextureMode);
        // 960 is half of 1920, one halving of the camera's target width.
        Assert.Equal(960, Blit(clouds, 0).destination.width);
        // 1920x1080 at 2 steps gives 480x270.
        Assert.Equal((480, 270), (Blit(rays, 0).destination.width, Blit(rays, 0).destination.height));
        Assert.NotSame(Blit(rays, 0).source, Blit(rays, 0).destination);
        // A sun straight ahead projects to the centre of the viewport, (0.5, 0.5), in front of the
        // camera.
        Near(new Vector3(0.5f, 0.5f, 1f), rays.GetVector("_SunPosition"));
        Assert.NotNull(Blit(effect, -1).destination);
        // The probe saw fog off after rendering, while RenderSettings.fog is on afterwards, so fog
        // is expected to be off only around this camera's render.
        Assert.False(probe.fog);
        Assert.True(RenderSettings.fog);
        Assert.Equal(Color.red, water.GetColor("_Extinction"));
        Assert.Equal(Color.blue, water.GetColor("_Inscattering"));
        Assert.NotNull(mirror.targetTexture);
        // The mirror camera gets a render target that is also set as the water material's _Reflect
        // texture.
        Assert.Same(mirror.targetTexture, water.GetTexture("_Reflect"));
        Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None);
        // 5 units from the surface with height 10 halves the movement 0.3 + 0.4.
        Assert.Equal(0.35f, near.GetComponent<SpriteRenderer>().material.GetColor("_Color").r, 1e-4f);
        // Far at 20 units, the sprite is expected to have no colour from movement.
        Assert.Equal(0f, far.GetComponent<SpriteRenderer>().material.GetColor("_Color").r);
        PostProcessRenderContext context = new PostProcessRenderContext { source = output, destination = cam.targetTexture };
        new OneBitRenderer().Render(context);
        // The last blit of the frame is the one OneBitRenderer.Render just issued.
        Graphics.BlitRecord blit = Graphics.frameBlits[Graphics.frameBlits.Count - 1];
        Assert.Equal("PostProcessing/OneBit", blit.material.shader.name);
        Assert.Same(context.destination, blit.destination);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheCloudDownsamplesSettingSizesTheBufferAndItsUpsampling(bool settingsFirst)
    {
        GraphicsSO graphics = ScriptableObject.CreateInstance<GraphicsSO>().Set("cloudDownsamples", 2);
        GameObject c = Child(Root());
        c.AddComponent<Camera>().targetTexture = new RenderTexture(1920, 1080, 24);
        Material clouds = Mat(), blur = Mat();
        for (int i = 0; i < 2; i++)
        {
            // The Theory runs both orders of adding GraphicsSettings and CloudsPostProcess, so
            // buffer sizing must not depend on which component wakes first.
            if (settingsFirst == (i == 0))
                c.AddComponent<GraphicsSettings>().Set("graphics", graphics);
            else
                c.AddComponent<CloudsPostProcess>().Set("clouds", clouds).Set("blur", blur);
        }
        c.transform.parent.gameObject.SetActive(true);
        foreach ((int steps, int width) in new[] { (2, 480), (1, 960) })
        {
            graphics.CloudDownsamples = steps;
            EngineLoop.Step();
            RenderTexture buffer = Blit(clouds, 0).destination, result = (RenderTexture)clouds.GetTexture("_Clouds");
            // With steps 2 the buffer is 1920 / 4 = 480 by 480 * 9 / 16 = 270; the count of blur
            // pass-0 blits is expected to equal the number of steps.
            Assert.Equal((width, width * 9 / 16, steps), (buffer.width, buffer.height, Graphics.frameBlits.Count(b => b.material == blur && b.pass == 0)));
            // However small the buffer, the _Clouds result is expected back at the full 1920x1080.
            Assert.Equal((1920, 1080), (result.width, result.height));
        }
    }

    [Fact]
    public void CameraShakeClampsFallsOffWithDistanceSquaredAndDamps()
    {
        CameraShake shake = Child(Root()).AddComponent<CameraShake>();
        shake.transform.parent.gameObject.SetActive(true);
        // The shake sits at the origin, so a point 2 away gives 1 / 2² = 0.25.
        shake.AddShake(1f, new Vector3(0f, 0f, 2f));
        Assert.Equal(0.25f, (float)shake.Get("shakeAmount"));
        // The expected total 0.75 adds the full 0.5, not 0.5 / 0.25 = 2, so a point closer than
        // one unit is expected not to amplify.
        shake.AddShake(0.5f, new Vector3(0f, 0f, 0.5f));
        Assert.Equal(0.75f, (float)shake.Get("shakeAmount"));
        // Without a position the full 0.8 is added, and 1.55 is expected to be capped at 1.
        shake.AddShake(0.8f);
        Assert.Equal(1f, (float)shake.Get("shakeAmount"));
        // The amount is expected to fall by 0.5 over half a second.
        EngineLoop.Run(0.5f);
        Assert.Equal(0.5f, (float)shake.Get("shakeAmount"), 1e-4f);
        // Strength 0.5 squared, times translational 0.2.
        Vector3 offset = shake.transform.localPosition - Vector3.up;
        Assert.Equal((Mathf.PerlinNoise(0f, Time.time * 500f) - 0.5f) * 0.25f * 0.2f, offset.x, 1e-5f);
        // After another 0.6 s the shake has died out and the transform is back at rest.
        EngineLoop.Run(0.6f);
        Near(Vector3.up, shake.transform.localPosition);
    }

    [Fact]
    public void FollowersTrackTheirTargetsAndTheWaves()
    {
        GameObject root = Root();
        Ocean sea = Child(root).AddComponent<Ocean>();
        Transform leader = Child(root, 3f).transform;
        Transform follower = Child(root).AddComponent<FollowPosition>().Set("parent", leader).Set("offset", Vector3.up).transform;
        Rigidbody rb = Child(root).AddComponent<Rigidbody>();
        rb.useGravity = false;
        Transform lead = Child(root).AddComponent<FollowVelocity>().Set("rb", rb).Set("offset", Vector3.up).transform;
        Transform look = Child(root).AddComponent<LookAtTransform>().Set("t", leader).transform;
        Transform idle = Child(root).AddComponent<LookAtTransform>().transform;
        PointBuoyancy buoy = Child(root).AddComponent<PointBuoyancy>().Set("offset", new Vector3(1f, 0.5f, 0f));
        buoy.transform.position = new Vector3(2f, 7f, 3f);
        PointBuoyancy held = Child(root, 7f).AddComponent<PointBuoyancy>();
        GameObject swimmer = Child(root, 3f), foam = Child(swimmer, 3f);
        foam.SetActive(false);
        swimmer.AddComponent<SimpleFoam>().Set("foam", foam);
        root.SetActive(true);
        // Disable is called after activation so the held point's own start-up does not undo it.
        held.Disable();
        rb.velocity = new Vector3(100f, 5f, -2f);
        EngineLoop.Step();
        leader.position = new Vector3(-3f, 0f, 4f);
        EngineLoop.Run(0.1f);
        Near(new Vector3(-3f, 1f, 4f), follower.position);
        Near(rb.position + new Vector3(50f, 1f, -2f), lead.position);
        // The unit direction from the origin to the leader at (-3, 0, 4) is (-0.6, 0, 0.8); the
        // expected forward is its negation, so the component should face away from its target.
        Near(new Vector3(0.6f, 0f, -0.8f), look.forward);
        // With no target set, the look component is expected to leave its rotation alone.
        Near(Vector3.forward, idle.forward);
        Vector3 p = buoy.transform.position;
        // Afloat at 1 aside of where it was put, which it keeps.
        Assert.Equal(2f, p.x, 4);
        Assert.Equal(sea.GetHeightAtPos(p - Vector3.right, 3) + 0.5f, p.y, 1e-3f);
        Near(sea.GetNormalAtPos(p, 3), buoy.transform.up);
        // The disabled buoyancy point keeps its height of 7 instead of floating to the surface.
        Assert.Equal(7f, held.transform.position.y);
        Assert.True(foam.activeSelf);
        // Lifted to 10, the swimmer is expected to turn its foam back off.
        swimmer.transform.position = new Vector3(0f, 10f, 0f);
        EngineLoop.Step();
        Assert.False(foam.activeSelf);
    }

    [Fact]
    public void AReplayedFlashFadesFromFullForAWholeSecond()
    {
        Light flash = Child(Root()).AddComponent<Light>();
        flash.intensity = 1.2f;
        LightParticleGroup group = flash.gameObject.AddComponent<LightParticleGroup>().Set("onLight", flash);
        flash.transform.parent.gameObject.SetActive(true);
        EngineLoop.Step();
        group.Play();
        EngineLoop.Run(0.5f);
        // Replaying at 0.5 s should restart the fade from full intensity instead of continuing.
        group.Play();
        EngineLoop.Run(0.6f);
        Assert.True(flash.enabled);
        // 0.6 s into a one-second fade from 1.2 leaves 40 percent, 1.2 * 0.4 = 0.48.
        Assert.Equal(0.48f, flash.intensity, 0.03f);
        EngineLoop.Run(0.45f);
        // 1.05 s after the replay the fade is over and the light is expected to be disabled.
        Assert.False(flash.enabled);
    }

    [Fact]
    public void PropsSpinSwayTrailFlickerAndFlash()
    {
        GameObject root = Root();
        Transform spin = Child(root).AddComponent<ConstantRotate>().transform;
        Transform move = Child(root).AddComponent<ConstantLocalMove>().Set("speed", 0.5f)
            .Set("curve", AnimationCurve.Linear(0f, 0f, 1f, 1f)).Set("movePos", new Vector3(0f, 0f, 10f)).transform;
        GameObject body = Child(root);
        Transform fin = Child(body).AddComponent<FinAnimation>().transform;
        Light flame = Child(root).AddComponent<Light>(), flash = Child(root).AddComponent<Light>();
        flame.intensity = 2f;
        flash.intensity = 3f;
        flame.gameObject.AddComponent<FlameFlicker>();
        flash.gameObject.AddComponent<ParticleSystem>();
        LightParticleGroup group = flash.gameObject.AddComponent<LightParticleGroup>().Set("onLight", flash);
        root.SetActive(true);
        EngineLoop.Step();
        float angle = spin.localEulerAngles.z;
        // Yawing the body 90 degrees turns its forward to +x; right after, the fin is expected to
        // still face +z and catch up only over time.
        body.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        group.Play();
        EngineLoop.Step();
        Assert.InRange(Vector3.Angle(fin.forward, Vector3.forward), 0f, 3f);
        float lit = flame.intensity;
        EngineLoop.Run(29f / 60f);
        Assert.InRange(flame.intensity, 1.5f, 2f);
        Assert.NotEqual(lit, flame.intensity);
        // The flash is expected to be about half of its starting 3.
        Assert.Equal(1.5f, flash.intensity, 0.06f);
        Assert.True(flash.GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(40f, Mathf.DeltaAngle(angle, spin.localEulerAngles.z), 0.01f);
        float z = move.localPosition.z;
        Assert.Equal(10f * 0.5f * Time.time, z, 0.01f);
        EngineLoop.Run(2f);
        Assert.False(flash.enabled);
        // Two more seconds are expected to bring the mover back to the same z.
        Assert.Equal(z, move.localPosition.z, 0.01f);
        EngineLoop.Run(5f);
        // Only the horizontal part of the fin's forward is compared, so pitch or roll from its
        // animation does not count.
        Assert.InRange(Vector3.Angle(new Vector3(fin.forward.x, 0f, fin.forward.z), Vector3.right), 0f, 2f);
    }

    [Fact]
    public void TurtleSwitchesAndStateExitActOnTheirTargets()
    {
        GameObject root = Root(), part = Child(root), turtle = Child(root);
        ConstantRotate mb = Child(root).AddComponent<ConstantRotate>();
        ParticleSystem smoke = Child(root).AddComponent<ParticleSystem>();
        turtle.AddComponent<TurtleEnableGO>().Set("go", part);
        turtle.AddComponent<TurtleEnableMB>().Set("mb", mb);
        turtle.AddComponent<TurtleEnableParticles>().Set("ps", smoke);
        Animator animator = Child(root).AddComponent<Animator>();
        GameObject first = Child(animator.gameObject), second = Child(animator.gameObject);
        root.SetActive(true);
        foreach (bool on in new[] { false, true })
        {
            foreach (ITurtleEnable enable in turtle.GetComponentsInChildren<ITurtleEnable>())
            {
                enable.Enabled = on;
            }
            Assert.Equal(new[] { on, on, on }, new[] { part.activeSelf, mb.enabled, smoke.isPlaying });
        }
        // Object destruction in Unity is deferred until the end of the frame, so a step is needed
        // before the destroyed child compares equal to null.
        ScriptableObject.CreateInstance<DestroyChildOnExit>().OnStateExit(animator, default, 0);
        EngineLoop.Step();
        Assert.True(first == null);
        // With the first child gone, the second becomes child 0.
        Assert.Same(second.transform, animator.transform.GetChild(0));
    }

    /// <summary>
    /// Captures RenderSettings.fog at the moment the camera finishes rendering, so the test can
    /// compare it with the value seen after the frame.
    /// </summary>
    private class FogProbe : MonoBehaviour
    {
        public bool fog = true;

        private void OnPostRender() => fog = RenderSettings.fog;
    }

    /// <summary>
    /// Inactive roots let a test add and wire every component before any of them wakes up; Unity
    /// defers Awake and OnEnable until the root is activated.
    /// </summary>
    private static GameObject Root()
    {
        GameObject root = new GameObject("root");
        root.SetActive(false);
        return root;
    }

    /// <summary>
    /// The position is set before parenting and so is in world space; the optional y places the
    /// object at that height.
    /// </summary>
    private static GameObject Child(GameObject parent, float y = 0f)
    {
        GameObject go = new GameObject("child");
        go.transform.position = new Vector3(0f, y, 0f);
        go.transform.parent = parent.transform;
        return go;
    }

    /// <summary>
    /// An Ocean with an empty array of its nested Wave type; the element type is fetched by
    /// reflection because it is not public.
    /// </summary>
    private static GameObject FlatSea()
    {
        GameObject root = Root();
        Child(root).AddComponent<Ocean>().Set("waves", Array.CreateInstance(typeof(Ocean).GetNestedType("Wave", BindingFlags.NonPublic), 0));
        return root;
    }

    /// <summary>
    /// Builds a buoyant object 0.3 above the surface with an empty slice and a slice holding one
    /// point, falling or rising at vy.
    /// </summary>
    private static GameObject Floater(GameObject root, float vy)
    {
        GameObject go = Child(root, 0.3f);
        BuoyancyVolumeApproximation.Slice deck = new BuoyancyVolumeApproximation.Slice();
        deck.Points.Add(Vector2.zero);
        go.AddComponent<BuoyancyVolumeApproximation>().Set("volumeSlices", new List<BuoyancyVolumeApproximation.Slice> { new BuoyancyVolumeApproximation.Slice(), deck })
            .Set("splashAudio", Sound());
        go.GetComponent<Rigidbody>().velocity = new Vector3(0f, vy, 0f);
        return go;
    }

    /// <summary>
    /// One mono clip of 44100 samples at 44100 Hz, one second long.
    /// </summary>
    private static OneShotData Sound() => ScriptableObject.CreateInstance<OneShotData>().Set("clips", new[] { AudioClip.Create("splash", 44100, 1, 44100, false) });

    private static Material Mat() => new Material(Shader.Find("Test"));

    /// <summary>
    /// Single throws unless exactly one blit this frame used that material and pass, so a repeated
    /// or missing blit fails the test.
    /// </summary>
    private static Graphics.BlitRecord Blit(Material material, int pass) => Graphics.frameBlits.Single(b => b.material == material && b.pass == pass);

    /// <summary>
    /// Reads the mixer's exposed Volume parameter, in decibels.
    /// </summary>
    private static float Db(AudioMixer mixer)
    {
        mixer.GetFloat("Volume", out float db);
        return db;
    }

    /// <summary>
    /// Compares by distance with a 1e-3 tolerance and prints both vectors when it fails.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"{expected} != {actual}");
}
