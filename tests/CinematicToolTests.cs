/*
 * Drives the game's cinematic, audio and tool scripts through the stub engine and checks what they
 * do over time. Each test hands a setup callback to Scene, which fills locals captured by the
 * lambda, then advances time with Frame, Run or Engine.RunUntil and asserts on transforms,
 * component state and render settings. Player and Point build the shared pieces: a walker with a
 * camera child, and bare marker transforms used as targets. Engine.Set writes a named field on a
 * component, Engine.EditMode switches edit-mode behaviour on or off, and Engine.KeyDown, KeyUp and
 * Tap feed keyboard input.
 */
using System.Linq;
using CMF;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class CinematicToolTests : EngineTest
{
    /// <summary>The player as the game has it: the CMF walker and a camera child with the CMF camera.</summary>
    static GameObject Player(Vector3 at)
    {
        GameObject player = Walker(at);
        var cam = new GameObject("Main Camera");
        // The tag Unity's Camera.main looks for.
        cam.tag = "MainCamera";
        // worldPositionStays false keeps the local values as given, so after the next line the
        // camera sits 0.6 above the player's pivot.
        cam.transform.SetParent(player.transform, false);
        cam.transform.localPosition = new Vector3(0f, 0.6f, 0f);
        cam.AddComponent<Camera>();
        cam.AddComponent<CameraMouseInput>();
        cam.AddComponent<CameraController>();
        // Wires the walker's cameraTransform to this child, as the game's player has it.
        player.GetComponent<AdvancedWalkerController>().cameraTransform = cam.transform;
        return player;
    }

    /// <summary>
    /// A bare transform with no other components, placed in world space and used as a target or
    /// path end.
    /// </summary>
    static Transform Point(string name, Vector3 at)
    {
        var point = new GameObject(name).transform;
        point.position = at;
        return point;
    }

    [Fact]
    public void C1_HeartFallTurnsTheViewAndGivesItBack()
    {
        CameraMouseInput look = null;
        Transform heart = null;
        Scene(() =>
        {
            // Fog starts at 0.012; the fall brings it to 0.007 and the exit restores 0.012, as
            // asserted below.
            RenderSettings.fog = true;
            RenderSettings.fogDensity = 0.012f;
            // The player starts at y 30, above the first start volume at y 20, and falls into it.
            look = Player(new Vector3(0f, 30f, 0f)).GetComponentInChildren<CameraMouseInput>();
            heart = Point("Mechanical Heart", new Vector3(0f, 0f, 40f));
            var director = new GameObject("Heart Fall Director").AddComponent<HeartFallDirector>();
            director.mechanicalHeart = heart;
            director.fogTransitionDuration = 0.5f;
            // Far below, a second exit and straight back in.
            foreach ((bool start, float y) in new[] { (true, 20f), (false, -10f), (false, -300f), (true, -380f) })
            {
                // Start volumes at y 20 and -380, end volumes at -10 and -300, each 6 by 4 by 6 on
                // the fall line x = z = 0.
                var relay = Trigger(start ? "Fall Start" : "Fall End", new Vector3(0f, y, 0f), new Vector3(6f, 4f, 6f)).gameObject.AddComponent<FallTriggerRelay>();
                relay.isStartTrigger = start;
                relay.director = director;
            }
        });
        Transform cam = look.transform;
        // Entering the start volume turns mouse look off; RunUntil gives false if that does not
        // happen within 2 s.
        Assert.True(Engine.RunUntil(() => !look.enabled, 2f));
        Run(0.5f);
        // Half a second later, the fog transition duration, the camera faces the heart within 3
        // degrees and fog has reached 0.007 to four decimals.
        Assert.True(Vector3.Angle(cam.forward, heart.position - cam.position) < 3f);
        Assert.Equal(0.007f, RenderSettings.fogDensity, 4);

        // Past the end volume the view eases down; the mouse comes back only when that is done.
        Run(0.9f);
        Assert.False(look.enabled);
        // Mid-ease the pitch lies somewhere between 20 and 80 degrees, on its way to 85.
        Assert.InRange(cam.GetComponent<CameraController>().GetCurrentXAngle(), 20f, 80f);
        Run(1f);
        Assert.True(look.enabled);
        // One second on, look is back, the pitch has settled at 85 and fog is 0.012 again.
        Assert.Equal(85f, cam.GetComponent<CameraController>().GetCurrentXAngle(), 3);
        Assert.Equal(0.012f, RenderSettings.fogDensity, 4);

        // Back in before the second look-down ends: the old one leaves the mouse off.
        Transform player = look.transform.parent;
        // The player keeps falling past the second end volume at -300, then into the start volume
        // at -380.
        Assert.True(Engine.RunUntil(() => player.position.y < -300f, 5f));
        Assert.True(Engine.RunUntil(() => !look.enabled, 1f));
        // The first exit gave the mouse back within 1.9 s of the look-at settling, so 2 s is time
        // enough for the -300 exit's ease to finish; look must still be off because the player is
        // back in.
        Run(2f);
        Assert.False(look.enabled);
    }

    [Fact]
    public void C1_MechanicalHeartBeatsPumpsAndVents()
    {
        Transform chamber = null, vessel = null, piston = null;
        ParticleSystem vent = null;
        Scene(() =>
        {
            var heart = new GameObject("Mechanical Heart").AddComponent<MechanicalHeartAnimator>();
            chamber = Point("Chamber", Vector3.zero);
            vessel = Point("Vessel", Vector3.zero);
            piston = Point("Piston Head", Vector3.zero);
            vent = new GameObject("Vent").AddComponent<ParticleSystem>();
            // One chamber, one vessel and one chamber piston; the vessel piston list is left
            // empty.
            heart.chambers = new[] { chamber };
            heart.vessels = new[] { vessel };
            heart.chamberPistonHeads = new[] { piston };
            heart.vesselPistonHeads = new Transform[0];
            heart.steamVents = new[] { vent };
            heart.minSteamDelay = 0.5f;
            heart.maxSteamDelay = 1f;
            // steamChance 100 with delays of 0.5 to 1 s, so vents come often; the loop below
            // expects at least one.
            heart.steamChance = 100f;
        });

        // 60 BPM: the chamber contracts in 0.15 s while the vessel swells, and each beat repeats.
        Run(0.15f);
        // At 60 BPM one beat lasts 1 s: at 0.15 s the chamber's Y scale peaks at 1.05 and the
        // vessel's X scale has grown past 1.002.
        Assert.Equal(1.05f, chamber.localScale.y, 2);
        Assert.True(vessel.localScale.x > 1.002f);
        Run(0.85f);
        // At 1 s the chamber is back to 1, and 0.15 s into the next beat it peaks at 1.05 again.
        Assert.Equal(1f, chamber.localScale.y, 2);
        Run(0.15f);
        Assert.Equal(1.05f, chamber.localScale.y, 2);

        float stroke = 0f;
        bool punched = false;
        // Over 60 more frames, record the piston's furthest local Z and whether the vent's scale
        // ever left one.
        for (int i = 0; i < 60; i++)
        {
            Frame();
            stroke = Mathf.Max(stroke, piston.localPosition.z);
            punched |= vent.transform.localScale != Vector3.one;
        }
        // The stroke reaches 10 along local Z to one decimal, the vent is playing, and its scale
        // was punched at least once.
        Assert.Equal(10f, stroke, 1);
        Assert.True(vent.isPlaying);
        Assert.True(punched);
    }

    [Fact]
    public void C2_EndingLocksThePlayerAndFadesToBlack()
    {
        GameObject player = null, hud = null;
        CanvasGroup black = null;
        Transform foot = null, impact = null, walkTarget = null, walkTarget2 = null;
        Scene(() =>
        {
            var ground = new GameObject("Ground").AddComponent<BoxCollider>();
            // A 100 by 1 by 100 box centred at y -0.5, so its top is at y 0, under the player
            // starting at y 1.
            ground.size = new Vector3(100f, 1f, 100f);
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            player = Player(new Vector3(0f, 1f, 0f));
            hud = new GameObject("HUD");
            black = new GameObject("Black Screen").AddComponent<CanvasGroup>();
            black.alpha = 0f;
            foot = Point("Giant Foot", Vector3.zero);
            impact = Point("Foot Impact", new Vector3(0f, 0f, 20f));
            walkTarget = Point("Walk Target", new Vector3(0f, 1f, 9f));
            walkTarget2 = Point("Walk Target 2", new Vector3(3f, 1f, 9f));

            var ending = new GameObject("Ending").AddComponent<EndingCutsceneController>();
            ending.playerRoot = player.transform;
            ending.playerController = player.GetComponent<AdvancedWalkerController>();
            ending.cameraController = player.GetComponentInChildren<CameraController>();
            ending.mainCamera = player.GetComponentInChildren<Camera>();
            ending.hudRoot = hud;
            ending.walkTarget = walkTarget;
            ending.walkTarget2 = walkTarget2;
            ending.crushTargetLookTarget = impact;
            ending.blackScreen = black;
            ending.giantFoot = foot;
            ending.footStartPoint = Point("Foot Start", new Vector3(0f, 50f, 20f));
            ending.footImpactPoint = impact;
            // A 6 by 2 by 1 volume at z 3, straight ahead of the player's unrotated forward, so
            // holding W walks into it.
            Trigger("Ending Trigger", new Vector3(0f, 1f, 3f), new Vector3(6f, 2f, 1f)).gameObject.AddComponent<EndingCutsceneTrigger>().endingCutscene = ending;
        });

        Engine.KeyDown(KeyCode.W);
        // Hold W until the ending takes over, shown by the player's Rigidbody turning kinematic
        // within 2 s; walker, camera control and HUD are then all off.
        Assert.True(Engine.RunUntil(() => player.GetComponent<Rigidbody>().isKinematic, 2f));
        Engine.KeyUp(KeyCode.W);
        Assert.False(player.GetComponent<AdvancedWalkerController>().enabled);
        Assert.False(player.GetComponentInChildren<CameraController>().enabled);
        Assert.False(hud.activeSelf);

        // The timeline: walk, watch the colossus, walk on to the second point while glancing at
        // the car, the foot drops, shake, then black (8 s).
        Run(4.4f);
        // At 4.4 s the scripted walk has reached the first target, within 0.05.
        Assert.True(Vector3.Distance(player.transform.position, walkTarget.position) <= 0.05f);
        Run(3.2f);
        Assert.Equal(0f, black.alpha);
        Assert.True(Vector3.Distance(player.transform.position, walkTarget2.position) <= 0.05f);
        // At 7.6 s the screen is still clear, the player stands at the second target and the foot
        // has come down from y 50 onto the impact point.
        Assert.Equal(impact.position, foot.position);
        Run(0.6f);
        // By 8.2 s the fade is complete and the player is still locked.
        Assert.Equal(1f, black.alpha);
        Assert.True(player.GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void C3_TeaserCartRunsAlongTheSpline()
    {
        CinemachineSplineCart cart = null;
        Scene(() =>
        {
            cart = new GameObject("Ghost Cart").AddComponent<CinemachineSplineCart>();
            // Starts at 0.7 so the test can see the director reset it.
            cart.SplinePosition = 0.7f;
            var teaser = new GameObject("Teaser").AddComponent<TeaserDirector>();
            teaser.ghostCart = cart;
            teaser.duration = 2f;
        });

        Frame();
        // One frame in, the cart has been put back at the start of the spline.
        Assert.Equal(0f, cart.SplinePosition, 2);
        // InOutSine: a quarter of the way in time is 0.146 of the path, half is half.
        Run(0.5f);
        // InOutSine is (1 - cos(pi t)) / 2: t = 0.25 gives (1 - 0.707) / 2 = 0.146; checked to one
        // decimal since the first frame also adds time.
        Assert.Equal(0.146f, cart.SplinePosition, 1);
        Run(0.5f);
        Assert.Equal(0.5f, cart.SplinePosition, 1);
        Run(1.1f);
        // After 2.1 s, past the 2 s duration, the cart rests exactly at 1.
        Assert.Equal(1f, cart.SplinePosition);
    }

    [Fact]
    public void C4_AmbientSoundPlaysInItsShellFadesAndGoes()
    {
        AmbientSpawns ambient = null;
        Scene(() =>
        {
            ambient = new GameObject("Ambience").AddComponent<AmbientSpawns>();
            ambient.transform.position = new Vector3(0f, 5f, 0f);
            ambient.ambientClips = new[] { new AudioClip("Drip", 4f), new AudioClip("Creak", 4f) };
            // Delays of 20 to 30 s, yet the first sound is already playing after one frame, as
            // asserted below.
            ambient.minDelay = 20f;
            ambient.maxDelay = 30f;
            ambient.fadeDuration = 1f;
        });

        Frame();
        AudioSource source = ambient.GetComponentInChildren<AudioSource>();
        Assert.True(source.isPlaying);
        Assert.Contains(source.clip, ambient.ambientClips);
        // The temporary source is placed 5 to 25 units from the spawner and carries a reverb
        // filter.
        Assert.InRange(Vector3.Distance(source.transform.position, ambient.transform.position), 5f, 25f);
        Assert.NotNull(source.GetComponent<AudioReverbFilter>());

        Run(1.2f);
        // After 1.2 s the 1 s fade-in is done and the volume holds at 0.6.
        Assert.Equal(0.6f, source.volume, 3);
        // The fade out ends with the 4 s clip as its pitch plays it, and the temporary object goes with it.
        Run(4f / source.pitch - 1.7f);
        Assert.InRange(source.volume, 0.01f, 0.59f);
        Run(0.6f);
        // 0.6 s more passes the clip's end; source == null relies on a destroyed object comparing
        // equal to null, and no AudioSource child is left.
        Assert.True(source == null);
        Assert.Empty(ambient.GetComponentsInChildren<AudioSource>());
    }

    [Fact]
    public void C4_LightFlickersInBurstsAndComesBack()
    {
        Light light = null;
        Scene(() =>
        {
            var lamp = new GameObject("Lamp");
            light = lamp.AddComponent<Light>();
            var flicker = lamp.AddComponent<BurstDOTweenFlicker>();
            flicker.minWaitTime = 1f;
            flicker.maxWaitTime = 1.5f;
        });

        Frame();
        // No change for 0.9 s, shorter than minWaitTime 1 s; the intensity rests at 5.
        Assert.False(Engine.RunUntil(() => light.intensity != 5f, 0.9f));
        // A burst then drops it below 4 within 1.5 s, the maxWaitTime, and afterwards it returns
        // to exactly 5.
        Assert.True(Engine.RunUntil(() => light.intensity < 4f, 1.5f));
        Assert.True(Engine.RunUntil(() => light.intensity == 5f, 1.5f));
    }

    [Fact]
    public void C4_CameraShakeJittersAndSettles()
    {
        Transform cam = null;
        Scene(() =>
        {
            cam = new GameObject("Camera").transform;
            cam.localPosition = new Vector3(0f, 1.6f, 0f);
            cam.gameObject.AddComponent<CameraShaker>();
        });
        Frame();

        // As the press, the bridge or the charger call it.
        CameraShaker.Instance.Shake(0.5f, 0.2f);
        Frame();
        float first = Vector3.Distance(cam.localPosition, new Vector3(0f, 1.6f, 0f));
        // One frame after the call the camera is off its rest point, but by no more than 0.2.
        Assert.InRange(first, 1e-4f, 0.2f);
        Run(0.3f);
        // At about 0.3 s the offset is within 0.1, and after 0.6 s, past the 0.5 given first, the
        // camera is back exactly at rest.
        Assert.InRange(Vector3.Distance(cam.localPosition, new Vector3(0f, 1.6f, 0f)), 0f, 0.1f);
        Run(0.3f);
        Assert.Equal(new Vector3(0f, 1.6f, 0f), cam.localPosition);
    }

    static SoundLibrary.MaterialSounds Sounds(string material)
    {
        // Three 0.5 s clips per kind, named from material, kind and index; the landing clips fill
        // jumpClips.
        AudioClip[] Clips(string kind) => Enumerable.Range(0, 3).Select(i => new AudioClip(material + kind + i, 0.5f)).ToArray();
        return new SoundLibrary.MaterialSounds { materialName = material, walkClips = Clips("Walk"), runClips = Clips("Run"), jumpClips = Clips("Land") };
    }

    [Fact]
    public void C4_FootstepsByMaterialWithoutRepeatsFromOneManager()
    {
        var library = ScriptableObject.CreateInstance<SoundLibrary>();
        library.materialSounds = new[] { Sounds("Metal"), Sounds("Grass") };
        // Both scenes build the same level: a new AudioManager whose soundLibrary field is set to
        // the shared library.
        void Level() => Engine.Set(new GameObject("Audio Manager").AddComponent<AudioManager>(), "soundLibrary", library);
        Engine.AddScene("Level A", Level);
        Engine.AddScene("Level B", Level);
        Engine.LoadScene("Level A");
        AudioManager manager = AudioManager.Instance;
        AudioSource source = manager.GetComponent<AudioSource>();

        AudioClip last = null;
        // Twenty plays from the three Grass walk clips: each must come from that set and differ
        // from the one before.
        for (int i = 0; i < 20; i++)
        {
            manager.PlayWalk("Grass");
            Assert.NotSame(last, source.lastOneShot);
            Assert.Contains(source.lastOneShot, library.materialSounds[1].walkClips);
            last = source.lastOneShot;
        }
        manager.PlayRun("Metal");
        Assert.Contains(source.lastOneShot, library.materialSounds[0].runClips);
        manager.PlayLand("Grass");
        Assert.Contains(source.lastOneShot, library.materialSounds[1].jumpClips);

        // SceneManager.LoadScene only requests the load, which the stub carries out at the end of
        // a frame, so two frames pass before the check.
        SceneManager.LoadScene("Level B");
        Frame();
        Frame();
        // Level B's manager gives way: Instance is still the first one and only one AudioManager
        // remains.
        Assert.Same(manager, AudioManager.Instance);
        Assert.Single(Engine.Components<AudioManager>());
    }

    [Fact]
    public void T1_NumpadTeleportsAndStopsThePlayer()
    {
        GameObject player = null;
        Transform[] points = null;
        Scene(() =>
        {
            player = Player(new Vector3(0f, 1f, 0f));
            // Thirty points at x = 0, 3, ... 87, all at y 20 and z 5.
            points = Enumerable.Range(0, 30).Select(i => Point("Point " + i, new Vector3(i * 3f, 20f, 5f))).ToArray();
            new GameObject("Game Manager").AddComponent<DebugTeleporter>().teleportPoints = points;
        });
        Rigidbody body = player.GetComponent<Rigidbody>();
        Run(0.5f);
        // Half a second of falling gives a downward speed past 5, which each teleport must clear.
        Assert.True(body.linearVelocity.y < -5f);

        // Holds the modifier, taps the key, runs one frame and releases, then checks the player is
        // on the point with no velocity and no walker momentum.
        void Teleport(KeyCode modifier, KeyCode key, int index)
        {
            Engine.KeyDown(modifier);
            Engine.Tap(key);
            Frame();
            Engine.KeyUp(modifier);
            Assert.Equal(points[index].position, player.transform.position);
            Assert.Equal(Vector3.zero, body.linearVelocity);
            Assert.Equal(Vector3.zero, player.GetComponent<AdvancedWalkerController>().GetMomentum());
        }
        // The indices fit Keypad1 to Keypad9 then Keypad0 as slots 0 to 9, with Alt adding 10 and
        // Control adding 20: Alt+3 is 10 + 2 = 12, Control+0 is 20 + 9 = 29. KeyCode.None means no
        // modifier.
        Teleport(KeyCode.None, KeyCode.Keypad1, 0);
        Teleport(KeyCode.LeftAlt, KeyCode.Keypad3, 12);
        Teleport(KeyCode.RightControl, KeyCode.Keypad0, 29);
    }

    [Fact]
    public void T2_SpawnerDropsCubesThatVanish()
    {
        Scene(() =>
        {
            var spawner = new GameObject("Spawner").AddComponent<TestSpawner>();
            spawner.spawnPoint = Point("Spawn Point", new Vector3(2f, 3f, 0f));
        });
        Engine.Tap(KeyCode.T);
        // One frame after T, a single cube exists at the spawn point at half scale.
        Frame();
        Rigidbody first = Engine.Components<Rigidbody>().Single();
        Assert.Equal(new Vector3(2f, 3f, 0f), first.position);
        Assert.Equal(Vector3.one * 0.5f, first.transform.localScale);

        Run(2f);
        // About 2 s later a second cube has been added, still near y 3.
        Assert.Equal(2, Engine.Components<Rigidbody>().Count());
        Rigidbody second = Engine.Components<Rigidbody>().Last();
        Assert.True(second.position.y > 2.9f);
        Run(1f);
        // Nothing is underneath, so the first cube has kept falling, below y 0 three seconds in.
        Assert.True(first.position.y < 0f);

        Run(7.05f);
        // At about 10 s the first cube is gone while the second, about 8 s old, remains, so a
        // cube's lifetime lies between those two ages.
        Assert.True(first == null);
        Assert.True(second != null);
    }

    [Fact]
    public void T3_AutoBoxColliderFitsInEditModeOnly()
    {
        Engine.EditMode = true;
        BoxCollider box = null;
        Scene(() =>
        {
            var crate = new GameObject("Crate");
            // Mesh bounds centred at (0, 0.25, 0), 2 by 0.5 by 3.
            crate.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(new Vector3(0f, 0.25f, 0f), new Vector3(2f, 0.5f, 3f)) };
            box = crate.AddComponent<BoxCollider>();
            crate.AddComponent<AutoBoxCollider>();
        });
        Frame();
        // Height is raised to minYSize so that a magnet can grab it.
        Assert.Equal(new Vector3(2f, 1f, 3f), box.size);
        // X and Z come from the mesh, Y is raised from 0.5 to 1, and the center is the mesh's.
        Assert.Equal(new Vector3(0f, 0.25f, 0f), box.center);

        Engine.EditMode = false;
        box.size = Vector3.one;
        Frame();
        // Out of edit mode the hand-set size is left alone after a frame.
        Assert.Equal(Vector3.one, box.size);
    }

    [Fact]
    public void T3_MirrorTransformFollowsItsSource()
    {
        Engine.EditMode = true;
        Transform root = null, source = null, mirror = null, centred = null, body = null;
        Scene(() =>
        {
            root = Point("Mirror Root", new Vector3(10f, 0f, 0f));
            source = new GameObject("Source").transform;
            // Source and copies share the root at x 10, so mirroring happens across the root's
            // local X.
            source.SetParent(root, false);
            source.localPosition = new Vector3(2f, 1f, 0f);
            source.localRotation = Quaternion.Euler(0f, 30f, 0f);
            source.localScale = new Vector3(2f, 1f, 1f);
            mirror = new GameObject("Mirror").transform;
            mirror.SetParent(root, false);
            Engine.Set(mirror.gameObject.AddComponent<MirrorTransformSimple>(), "source", source);
            body = new GameObject("Body").transform;
            body.SetParent(source, false);
            body.localPosition = new Vector3(0.5f, 0f, 0f);
            body.gameObject.AddComponent<MeshRenderer>();
            centred = new GameObject("Mirror Around Center").transform;
            centred.SetParent(root, false);
            var around = centred.gameObject.AddComponent<MirrorTransformSimple>();
            Engine.Set(around, "source", source);
            Engine.Set(around, "useCenterOfMass", true);
        });
        // Right after setup, X position and X scale are negated in root space and the rotation
        // matches the source.
        Assert.Equal(new Vector3(-2f, 1f, 0f), mirror.localPosition);
        Assert.Equal(new Vector3(-2f, 1f, 1f), mirror.localScale);
        Assert.True(Quaternion.Angle(source.localRotation, mirror.localRotation) < 0.01f);
        // Around the center: the copy's point that matches the source's body lands on the body's mirror.
        Vector3 mirroredBody = Vector3.Scale(root.InverseTransformPoint(body.position), new Vector3(-1f, 1f, 1f));
        // Worked out: the body in root space is (2, 1, 0) + Euler(0, 30, 0) times (1, 0, 0) =
        // (2.866, 1, -0.5), mirrored to (-2.866, 1, -0.5); the copy's offset for the body, 0.5
        // along X, must land there.
        Assert.True(Vector3.Distance(mirroredBody, centred.localPosition + centred.localRotation * Vector3.Scale(centred.localScale, body.localPosition)) < 1e-4f);

        source.localPosition = new Vector3(3f, 1f, 0f);
        Frame();
        // Moving the source and running one edit-mode frame moves the plain mirror to (-3, 1, 0).
        Assert.True(Vector3.Distance(new Vector3(-3f, 1f, 0f), mirror.localPosition) < 1e-4f);
    }

    [Fact]
    public void T3_PerObjectTilingSetsBothShaderNames()
    {
        Engine.EditMode = true;
        MeshRenderer wall = null;
        Scene(() =>
        {
            wall = new GameObject("Wall").AddComponent<MeshRenderer>();
            var block = new MaterialPropertyBlock();
            // A value already in the block, which the script must keep.
            block.SetVector("_Detail_ST", Vector4.one);
            wall.SetPropertyBlock(block);
            var tiling = wall.gameObject.AddComponent<PerObjectTiling>();
            tiling.tiling = new Vector2(2f, 3f);
            tiling.offset = new Vector2(0.5f, 0f);
        });
        var result = new MaterialPropertyBlock();
        wall.GetPropertyBlock(result);
        // Tiling fills x and y and offset fills z and w, the usual _ST layout, written under both
        // names; _Detail_ST is untouched.
        Assert.Equal(new Vector4(2f, 3f, 0.5f, 0f), result.GetVector("_MainTex_ST"));
        Assert.Equal(new Vector4(2f, 3f, 0.5f, 0f), result.GetVector("_BaseMap_ST"));
        Assert.Equal(Vector4.one, result.GetVector("_Detail_ST"));
    }

    [Fact]
    public void T3_AlignRigidbodyTurnsItsUpAwayFromTheTarget()
    {
        Transform body = null;
        Scene(() =>
        {
            body = Point("Pod", new Vector3(5f, 0f, 0f));
            body.gameObject.AddComponent<Rigidbody>().useGravity = false;
            body.gameObject.AddComponent<AlignRigidbodyToTarget>().target = Point("Planet", Vector3.zero);
        });
        Run(0.1f);
        // Within 0.1 s the pod's up points along +X, from the target at the origin out to the pod
        // at x 5, while its forward stays on +Z.
        Assert.True(Vector3.Angle(body.up, Vector3.right) < 0.5f);
        Assert.True(Vector3.Angle(body.forward, Vector3.forward) < 0.5f);
    }

    [Fact]
    public void T3_VelocityWheelsRollWithTheCart()
    {
        Transform wheel = null;
        Scene(() =>
        {
            var cart = new GameObject("Cart").AddComponent<Rigidbody>();
            cart.useGravity = false;
            // Velocity set directly with no gravity, so the cart moves at a steady 2 along +Z.
            cart.linearVelocity = new Vector3(0f, 0f, 2f);
            wheel = new GameObject("Wheel").transform;
            wheel.SetParent(cart.transform, false);
            var wheels = cart.gameObject.AddComponent<VelocityWheels>();
            wheels.cartRigidbody = cart;
            wheels.wheels = new[] { wheel };
        });
        // 2 units/s on a 0.5 radius for 0.5 s: 2 rad about the local X axis.
        Run(0.5f);
        // 2 rad is about 114.6 degrees, checked to the nearest degree; the wheel's right staying
        // on +X shows the turn is about X.
        Assert.Equal(2f * Mathf.Rad2Deg, Quaternion.Angle(Quaternion.identity, wheel.localRotation), 0);
        Assert.True(Vector3.Angle(wheel.right, Vector3.right) < 0.01f);
    }
}
