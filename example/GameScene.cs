using CMF;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// The scene "TheGame" as its scene file would hold it, built from the project's own components.
/// </summary>
public static class GameScene
{
    public static void Build()
    {
        Solid("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(50f, 1f, 50f));
        new GameObject("SaveManager").AddComponent<SaveManager>();
        new GameObject("MagnetWorld").AddComponent<MagnetWorld>();
        Solid("Metal Wall", new Vector3(14f, 2f, 6f), new Vector3(1f, 4f, 20f)).tag = "Metal";
        Player(new Vector3(0f, 0f, 0f));

        // A checkpoint machine ahead (its spawn point just before it) and a kill zone behind.
        Machine("Checkpoint Machine", new Vector3(0f, 1.6f, 9f), new Vector3(0f, 0f, 6f));
        BoxCollider kill = Solid("Kill Zone", new Vector3(0f, 1f, -3f), new Vector3(4f, 2f, 1f));
        kill.isTrigger = true;
        kill.gameObject.AddComponent<KillZone>();
    }

    /// <summary>
    /// A checkpoint machine: its trigger (for a magnet) around a solid model, the use key wired to
    /// Interact, a spawn point facing +x and a ticket prefab ejected toward -z.
    /// </summary>
    public static RoomController Machine(string name, Vector3 position, Vector3 spawn)
    {
        var room = new GameObject(name).AddComponent<RoomController>();
        room.transform.position = position;
        var trigger = room.gameObject.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(4f, 3f, 2f);
        Solid(name + " Model", position, new Vector3(3f, 2f, 1f)).transform.SetParent(room.transform, true);
        room.gameObject.AddComponent<InteractableObject>().onInteract.AddListener(room.Interact);
        room.spawnPoint = new GameObject(name + " Spawn").transform;
        room.spawnPoint.SetPositionAndRotation(spawn, Quaternion.Euler(0f, 90f, 0f));
        var ticket = Solid("Ticket", Vector3.zero, new Vector3(0.1f, 0.01f, 0.2f)).gameObject;
        ticket.transform.SetParent(Assets, false);
        ticket.AddComponent<Rigidbody>();
        room.ticketPrefab = ticket;
        room.ticketSpawnPoint = new GameObject(name + " Slot").transform;
        room.ticketSpawnPoint.SetPositionAndRotation(position + new Vector3(0f, -0.5f, -0.6f), Quaternion.Euler(0f, 180f, 0f));
        room.objectsToReset = new System.Collections.Generic.List<ResettableObject>();
        return room;
    }

    /// <summary>A static box collider, as level geometry.</summary>
    public static BoxCollider Solid(string name, Vector3 center, Vector3 size)
    {
        var box = new GameObject(name).AddComponent<BoxCollider>();
        box.size = size;
        box.transform.position = center;
        return box;
    }

    /// <summary>
    /// Assets outside the scene: an inactive holder keeps its templates (active themselves) from
    /// running, and Instantiate of a template gives a live copy, as of a prefab asset.
    /// </summary>
    public static Transform Assets
    {
        get
        {
            if (assets == null)
            {
                assets = new GameObject("Assets");
                assets.SetActive(false);
            }
            return assets.transform;
        }
    }

    static GameObject assets;

    /// <summary>The magnet prefab: Rigidbody, SphereCollider and Magnet with its sounds and radius effect, tag "Magnet".</summary>
    public static GameObject MagnetPrefab(string name)
    {
        var go = new GameObject(name) { tag = "Magnet" };
        go.transform.SetParent(Assets, false);
        go.AddComponent<Rigidbody>();
        go.AddComponent<SphereCollider>().radius = 0.25f;
        go.AddComponent<MeshRenderer>();
        var magnet = go.AddComponent<Magnet>();
        magnet.flightAudioSource = go.AddComponent<AudioSource>();
        magnet.impactAudioSource = go.AddComponent<AudioSource>();
        magnet.flightLoopSound = new AudioClip("magnet flight loop", 1f);
        magnet.impactMetalSounds = new[] { new AudioClip("magnet metal impact", 0.3f) };
        magnet.impactWallSounds = new[] { new AudioClip("magnet wall impact", 0.3f) };
        magnet.radiusVFX = Child(go.transform, "Radius VFX", Vector3.zero).gameObject.AddComponent<UnityEngine.VFX.VisualEffect>();
        return go;
    }

    /// <summary>
    /// The player rig as the scene holds it: the CMF walker on a capsule (feet at the transform),
    /// the camera controls with the camera and the claws, the HUD, the wake-up eyelids and the
    /// global volume. Returns the object tagged "Player".
    /// </summary>
    public static GameObject Player(Vector3 position)
    {
        var player = new GameObject("Player") { tag = "Player" };
        player.transform.position = position;
        player.AddComponent<Rigidbody>();
        var capsule = player.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0f, 1f, 0f);
        capsule.height = 2f;
        capsule.radius = 0.4f;
        player.AddComponent<Mover>();
        var walker = player.AddComponent<AdvancedWalkerController>();
        player.AddComponent<CharacterKeyboardInput>();
        player.AddComponent<LedgeGrabSystem>();
        var audio = player.AddComponent<AudioSource>();

        // Camera controls (turned by CMF) > shake wrapper > camera.
        var controls = Child(player.transform, "CameraControls", new Vector3(0f, 1.6f, 0f));
        var cameraController = controls.gameObject.AddComponent<CameraController>();
        controls.gameObject.AddComponent<CameraMouseInput>();
        var shake = Child(controls, "CameraShake", Vector3.zero);
        var camTransform = Child(shake, "Main Camera", Vector3.zero);
        camTransform.gameObject.tag = "MainCamera";
        var camera = camTransform.gameObject.AddComponent<Camera>();
        walker.cameraTransform = controls;

        // Pickup from the camera's view, holding in front of it.
        var holdArea = Child(camTransform, "HoldArea", new Vector3(0f, 0f, 2f));
        var pickup = camTransform.gameObject.AddComponent<PickupController2>();
        Engine.Set(pickup, "holdArea", holdArea);
        Engine.Set(pickup, "pickUpLayerMask", (LayerMask)Physics.DefaultRaycastLayers);
        Engine.Set(pickup, "playerRoot", player.transform);
        Engine.Set(pickup, "cameraController", cameraController);

        // The claws: bobbing view model with an arm pivot, animator, claw and hand on each side.
        var claws = Child(camTransform, "Claws", new Vector3(0f, -0.35f, 0.5f));
        claws.gameObject.AddComponent<ClawBobbing>().walker = walker;
        var magnets = player.AddComponent<PlayerMagnetController>();
        magnets.PlayerCamera = camera;
        magnets.pickupController = pickup;
        magnets.playerAudioSource = audio;
        magnets.LeftMagnetPrefab = MagnetPrefab("Left Magnet");
        magnets.RightMagnetPrefab = MagnetPrefab("Right Magnet");
        magnets.leftArmPivot = Arm(claws, "Left", -1f, out magnets.leftArmAnimator, out magnets.leftClaw, out magnets.LeftHand);
        magnets.rightArmPivot = Arm(claws, "Right", 1f, out magnets.rightArmAnimator, out magnets.rightClaw, out magnets.RightHand);

        // The shoulder laser: two beams from the shoulder to the reticle at the aim point.
        var laser = controls.gameObject.AddComponent<ShoulderLaserPro>();
        laser.mainCamera = camera;
        laser.hitLayers = Physics.DefaultRaycastLayers;
        laser.shoulderMount = Child(controls, "ShoulderMount", new Vector3(0.3f, -0.2f, 0f));
        laser.crosshairSprite = new GameObject("Reticle").transform;
        laser.crosshairRenderer = laser.crosshairSprite.gameObject.AddComponent<SpriteRenderer>();
        laser.sourceLaser = Child(controls, "SourceLaser", Vector3.zero).gameObject.AddComponent<LineRenderer>();
        laser.targetLaser = Child(controls, "TargetLaser", Vector3.zero).gameObject.AddComponent<LineRenderer>();
        magnets.shoulderLaser = laser;

        var vitals = player.AddComponent<PlayerVitals>();
        vitals.movementController = walker;
        var death = player.AddComponent<PlayerDeathHandler>();
        death.walker = walker;

        // The wrist HUD (detaches itself in Start) with its gauges and lights.
        var hud = Child(player.transform, "HUD", new Vector3(0f, 1f, 0.3f));
        var hudController = hud.gameObject.AddComponent<HUDCONTROLLER>();
        hudController.cameraController = cameraController;
        hudController.actualCamera = camTransform;
        var visuals = hud.gameObject.AddComponent<HUDVisuals>();
        visuals.playerVitals = vitals;
        visuals.magnetController = magnets;
        visuals.tempNeedle = Child(hud, "TempNeedle", new Vector3(-0.05f, 0f, 0f));
        visuals.healthNeedle = Child(hud, "HealthNeedle", new Vector3(0.05f, 0f, 0f));
        visuals.leftMagnetIcon = Child(hud, "LeftMagnetIcon", Vector3.zero).gameObject.AddComponent<MeshRenderer>();
        visuals.rightMagnetIcon = Child(hud, "RightMagnetIcon", Vector3.zero).gameObject.AddComponent<MeshRenderer>();
        visuals.leftMagnetLight = visuals.leftMagnetIcon.gameObject.AddComponent<Light>();
        visuals.rightMagnetLight = visuals.rightMagnetIcon.gameObject.AddComponent<Light>();
        visuals.warningIcon = Child(hud, "WarningIcon", Vector3.zero).gameObject.AddComponent<MeshRenderer>();
        visuals.warningLight = visuals.warningIcon.gameObject.AddComponent<Light>();
        for (int i = 0; i < visuals.collectibleButtons.Length; i++)
        {
            visuals.collectibleButtons[i] = Child(hud, "Collectible " + i, Vector3.zero).gameObject.AddComponent<MeshRenderer>();
        }

        // The wake-up: eyelids on a screen canvas and the global volume's exposure.
        var cinema = player.AddComponent<WakeUpCinema>();
        var ui = new GameObject("WakeUp UI");
        ui.AddComponent<RectTransform>();
        ui.SetActive(false);
        cinema.uiContainer = ui;
        cinema.topLid = Lid(ui.transform, "TopLid");
        cinema.bottomLid = Lid(ui.transform, "BottomLid");
        var volume = new GameObject("Global Volume").AddComponent<Volume>();
        volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
        volume.profile.Add<ColorAdjustments>();
        cinema.globalVolume = volume;
        cinema.walker = walker;
        cinema.cameraControl = cameraController;
        cinema.hudController = hudController;
        cinema.playerAudioSource = audio;
        death.cinemaScript = cinema;
        return player;
    }

    /// <summary>An empty child at a local position.</summary>
    public static Transform Child(Transform parent, string name, Vector3 localPosition)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = localPosition;
        return t;
    }

    static RectTransform Lid(Transform canvas, string name)
    {
        var lid = new GameObject(name).AddComponent<RectTransform>();
        lid.SetParent(canvas, false);
        return lid;
    }

    // One arm: pivot > arm (Animator) > claw (MagnetClawAnim with pincers and gears) > hand.
    static Transform Arm(Transform claws, string side, float x, out Animator animator, out MagnetClawAnim claw, out Transform hand)
    {
        var pivot = Child(claws, side + "ArmPivot", new Vector3(0.25f * x, 0f, 0f));
        var arm = Child(pivot, side + "Arm", Vector3.zero);
        animator = arm.gameObject.AddComponent<Animator>();
        var clawTransform = Child(arm, side + "Claw", new Vector3(0f, 0f, 0.2f));
        claw = clawTransform.gameObject.AddComponent<MagnetClawAnim>();
        claw.topPincer = Child(clawTransform, "TopPincer", new Vector3(0f, 0.05f, 0.05f));
        claw.bottomPincer = Child(clawTransform, "BottomPincer", new Vector3(0f, -0.05f, 0.05f));
        claw.topGear = Child(clawTransform, "TopGear", new Vector3(0f, 0.05f, 0f));
        claw.bottomGear = Child(clawTransform, "BottomGear", new Vector3(0f, -0.05f, 0f));
        claw.topCloseOffset = new Vector3(0f, -0.03f, 0f);
        claw.bottomCloseOffset = new Vector3(0f, 0.03f, 0f);
        claw.clawAudio = clawTransform.gameObject.AddComponent<AudioSource>();
        hand = Child(clawTransform, side + "Hand", new Vector3(0f, 0f, 0.08f));
        return pivot;
    }

    /// <summary>Runs frames until the wake-up has handed control back (the walker is on again).</summary>
    public static bool WakeUp(GameObject player)
    {
        var walker = player.GetComponent<AdvancedWalkerController>();
        return Engine.RunUntil(() => walker.enabled && walker.IsGrounded(), 15f);
    }

    /// <summary>What the start does in the game scene.</summary>
    public static void Play()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        bool awake = WakeUp(player);
        Program.Say("wake-up " + (awake ? "over" : "still running") + " at t = " + Time.time.ToString("0.0") + " s; player at " + player.transform.position);
        Engine.KeyDown(KeyCode.W);
        Engine.Run(1f);
        Engine.KeyUp(KeyCode.W);
        Engine.Run(0.2f);
        Program.Say("after holding W for 1 s the player is at " + player.transform.position);

        // The use key on the checkpoint machine, then backing into the kill zone: death and respawn.
        Engine.Tap(KeyCode.F);
        Engine.Run(0.1f);
        var death = player.GetComponent<PlayerDeathHandler>();
        Program.Say("checkpoint: " + (RoomController.GlobalActiveCheckpoint != null ? RoomController.GlobalActiveCheckpoint.name : "none"));
        var walker = player.GetComponent<AdvancedWalkerController>();
        Engine.KeyDown(KeyCode.S);
        Engine.RunUntil(() => !walker.enabled, 5f);
        Engine.KeyUp(KeyCode.S);
        Program.Say("died at " + player.transform.position);
        WakeUp(player);
        Program.Say("respawned at " + player.transform.position + " (spawn point of " + death.currentRoom.name + " at " + death.currentRoom.spawnPoint.position + "), t = " + Time.time.ToString("0.0") + " s");

        // F1 and F2 (debug) give and charge both magnets; the left button throws the left one at the wall ahead.
        var magnets = player.GetComponent<PlayerMagnetController>();
        Engine.Tap(KeyCode.F1);
        Engine.Step(Engine.FrameStep);
        Engine.Tap(KeyCode.F2);
        Engine.Step(Engine.FrameStep);
        Engine.Click(0);
        bool stuck = Engine.RunUntil(() => magnets.LeftMagnet.IsAttached, 2f);
        Program.Say("left magnet " + (stuck ? "stuck at " : "not stuck, at ") + magnets.LeftMagnet.transform.position);

        // Quicksave here, walk away, quickload: the reloaded scene puts the player back.
        Engine.Tap(KeyCode.F6);
        Engine.Step(Engine.FrameStep);
        Engine.KeyDown(KeyCode.S);
        Engine.Run(0.5f);
        Engine.KeyUp(KeyCode.S);
        Program.Say("saved with F6, then walked back to " + player.transform.position);
        Engine.Tap(KeyCode.F9);
        Engine.Run(0.2f);
        player = GameObject.FindGameObjectWithTag("Player");
        Program.Say("loaded with F9: the player is restored at " + player.transform.position);
        Program.Say("script errors: " + Engine.Errors.Count);
    }
}
