/*
 * Tests build small scenes by hand and drive them with simulated keys, mouse and time. The scenes
 * are a pause panel with a covered exit, a pit that leaves the level, and worlds of levers,
 * collectibles, checkpoint rooms and mechanisms that F6 saves to quicksave.json and F9 loads. Each
 * builder is registered with Engine.AddScene and runs when LoadScene loads that name. PauseScene
 * stores its camera in a static field that the click and drag helpers read, so they work only
 * after it has run.
 */
using CMF;
using UnityEngine;
using Xunit;

public class SaveTests : EngineTest
{
    // ---- P12: the pause panel on a small player (camera controls, HUD, wake-up) ----

    static Camera camera;

    /// <summary>
    /// Wires every reference by hand, sharing one CMF CameraController and CameraMouseInput between
    /// the HUD and the pause controller.
    /// </summary>
    static void PauseScene()
    {
        var player = new GameObject("Player") { tag = "Player" };
        var controls = new GameObject("CameraControls").transform;
        controls.SetParent(player.transform, false);
        controls.localPosition = new Vector3(0f, 1.6f, 0f);
        var look = controls.gameObject.AddComponent<CameraController>();
        var input = controls.gameObject.AddComponent<CameraMouseInput>();
        // Overwritten on each PauseScene run, and every screen point the tests use is projected
        // through it.
        camera = controls.gameObject.AddComponent<Camera>();
        var hud = new GameObject("HUD").AddComponent<HUDCONTROLLER>();
        hud.cameraController = look;
        var cinema = player.AddComponent<WakeUpCinema>();
        cinema.hudController = hud;
        cinema.topLid = new GameObject("TopLid").AddComponent<RectTransform>();
        cinema.bottomLid = new GameObject("BottomLid").AddComponent<RectTransform>();

        // The panel slides up in front of the chest, where the camera looks at 45 degrees down.
        new GameObject("SaveManager").AddComponent<SaveManager>();
        var pivot = new GameObject("Pause Panel").transform;
        pivot.SetParent(player.transform, false);
        var pause = pivot.gameObject.AddComponent<PauseMenuController>();
        pause.pausePanelPivot = pivot;
        pause.playerCamera = camera;
        pause.hudController = hud;
        pause.cmfCameraController = look;
        pause.cmfCameraInput = input;
        pause.wakeUpScript = cinema;
        // The panel rests at y -1 when hidden, rises to 0.6, then settles at 0.4. The tests assert
        // 0.4 while paused and -1 after Continue.
        pause.hiddenLocalPos = new Vector3(0f, -1f, 1.2f);
        pause.extendedLocalPos = new Vector3(0f, 0.6f, 1.2f);
        pause.finalLocalPos = new Vector3(0f, 0.4f, 1.2f);
        // Buttons sit 0.3 apart while their colliders from Button are 0.2 wide, so a click at one
        // centre hits only that button. The exit sits alone at y -0.3.
        Button(pivot, WorldButton.ButtonType.Continue, new Vector3(-0.3f, 0.3f, 0f));
        Button(pivot, WorldButton.ButtonType.LoadCheckpoint, new Vector3(0f, 0.3f, 0f));
        Button(pivot, WorldButton.ButtonType.ReturnToMainMenu, new Vector3(0.3f, 0.3f, 0f));
        var exit = Button(pivot, WorldButton.ButtonType.ExitGame, new Vector3(0.3f, -0.3f, 0f));

        // The cover hangs from its hinge in front of the exit button.
        var hinge = new GameObject("Cover").transform;
        hinge.SetParent(pivot, false);
        // The hinge at y -0.15 plus the lid's -0.15 puts the lid's centre at (0.3, -0.3, -0.06).
        // That is on the exit's centre but 0.06 nearer the camera, and the lid's 0.3 square covers
        // the exit's 0.2 one.
        hinge.localPosition = new Vector3(0.3f, -0.15f, -0.06f);
        var lid = new GameObject("Lid").AddComponent<BoxCollider>();
        lid.transform.SetParent(hinge, false);
        lid.transform.localPosition = new Vector3(0f, -0.15f, 0f);
        lid.size = new Vector3(0.3f, 0.3f, 0.02f);
        var cover = hinge.gameObject.AddComponent<DraggableCover>();
        cover.playerCamera = camera;
        // The same exit collider goes to the cover and the pause controller, and the tests read
        // its enabled flag after the drag.
        cover.realExitCollider = exit.GetComponent<Collider>();
        pause.draggableCoverScript = cover;
        pause.realExitCollider = cover.realExitCollider;
    }

    static WorldButton Button(Transform pivot, WorldButton.ButtonType type, Vector3 localPos)
    {
        // Named after the enum value, so ClickOn("ExitGame") finds the button by that name.
        var go = new GameObject(type.ToString());
        go.transform.SetParent(pivot, false);
        go.transform.localPosition = localPos;
        go.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.05f);
        var button = go.AddComponent<WorldButton>();
        button.type = type;
        return button;
    }

    /// <summary>
    /// GameObject.Find returns null for an unknown name, which makes this throw on .transform.
    /// </summary>
    static Vector3 ScreenPoint(string name) => camera.WorldToScreenPoint(GameObject.Find(name).transform.position);

    static void ClickOn(string name)
    {
        Engine.SetMousePosition(ScreenPoint(name));
        Engine.Click(0);
        Frame();
    }

    static void Escape()
    {
        Engine.Tap(KeyCode.Escape);
        Frame();
    }

    /// <summary>
    /// Presses on the lid, moves the mouse 150 pixels up the screen in the next frame, releases,
    /// and gives the cover 0.5 s to settle.
    /// </summary>
    static void DragCoverOpen()
    {
        Engine.SetMousePosition(ScreenPoint("Lid"));
        Engine.MouseDown(0);
        Frame();
        Engine.SetMousePosition(ScreenPoint("Lid") + new Vector3(0f, 150f, 0f));
        Frame();
        Engine.MouseUp(0);
        Run(0.5f);
    }

    [Fact]
    public void P12_PauseMenuPausesAndLeaves()
    {
        bool menuLoaded = false;
        Engine.AddScene("TheGame", PauseScene);
        Engine.AddScene("MainMenu", () => menuLoaded = true);
        Engine.LoadScene("TheGame");
        // Escape 1 s after load is ignored while the wake-up runs, as the next test shows, so this
        // waits 10.5 s first.
        Run(10.5f);
        Escape();
        Run(0.6f);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(0.1f, AudioListener.volume, 3);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Equal(0.4f, GameObject.Find("Pause Panel").transform.localPosition.y, 3);

        // The exit sits behind the cover: a click there does nothing until the cover is dragged up.
        ClickOn("ExitGame");
        Assert.False(Engine.QuitRequested);
        DragCoverOpen();
        Assert.True(GameObject.Find("ExitGame").GetComponent<Collider>().enabled);

        // Continue: time runs again and the cover closes.
        ClickOn("Continue");
        Run(0.6f);
        Assert.Equal(1f, Time.timeScale);
        // Continue returns the cover to its closed rotation and slides the panel back to its
        // hidden y of -1.
        Assert.Equal(Quaternion.identity, GameObject.Find("Cover").transform.localRotation);
        Assert.Equal(-1f, GameObject.Find("Pause Panel").transform.localPosition.y, 3);

        // Paused again, the menu button plays the death cinematic and loads the menu.
        Escape();
        Run(0.6f);
        ClickOn("ReturnToMainMenu");
        Run(1f);
        // Set only by the MainMenu builder, so it turns true once that scene has loaded.
        Assert.True(menuLoaded);
    }

    [Fact]
    public void P12_PauseWaitsForWakeUpLoadNeedsASaveExitQuits()
    {
        Engine.AddScene("TheGame", PauseScene);
        Engine.LoadScene("TheGame");
        Run(1f);
        Escape();
        Run(0.6f);
        // Escape 1 s after load leaves time running during the wake-up; 9 s later the same key
        // pauses.
        Assert.Equal(1f, Time.timeScale);

        Run(9f);
        Escape();
        Run(0.6f);
        Assert.Equal(0f, Time.timeScale);
        // With no save the load button keeps the game paused.
        ClickOn("LoadCheckpoint");
        Run(1f);
        Assert.Equal(0f, Time.timeScale);
        // Behind the open cover, the exit quits after the death cinematic.
        DragCoverOpen();
        ClickOn("ExitGame");
        Run(1f);
        Assert.True(Engine.QuitRequested);
    }

    // ---- P13 ----

    [Fact]
    public void P13_LevelExitLoadsTheMenu()
    {
        Engine.AddScene("MainMenu", () => { });
        Engine.AddScene("TheGame", () =>
        {
            // The pit trigger spans y -4.5 to -3.5. The player starts at the origin with a default
            // capsule whose bottom is at y -1, so it must fall 2.5 before reaching the trigger.
            Trigger("Pit", new Vector3(0f, -4f, 0f), new Vector3(10f, 1f, 10f)).gameObject.AddComponent<LevelExitManager>();
            var player = new GameObject("Player") { tag = "Player" };
            player.AddComponent<Rigidbody>();
            player.AddComponent<CapsuleCollider>();
        });
        Engine.LoadScene("TheGame");
        Run(0.3f);
        // At Unity's default gravity the fall after 0.3 s is about 0.44 m, short of the pit. By
        // 1.3 s it is well past 2.5 m.
        Assert.Equal("TheGame", ActiveScene);
        Run(1f);
        Assert.Equal("MainMenu", ActiveScene);

        Engine.LoadScene("TheGame");
        Escape();
        // Escape in the level reaches the menu within the single frame Escape runs, with no timed
        // Run.
        Assert.Equal("MainMenu", ActiveScene);
    }

    // ---- P11: the game scene with a lever the player works with F and two collectibles behind ----

    static void SaveScene()
    {
        // The two items sit at x 1.5 and -1.5, height 1, on either side of the origin.
        GameScene.Build();
        LeverPanel();
        Item(1, new Vector3(1.5f, 1f, 0f));
        Item(2, new Vector3(-1.5f, 1f, 0f));
    }

    /// <summary>A lever on a wide wall panel in front of the player, worked with F.</summary>
    static Lever LeverPanel()
    {
        // The 6-wide panel spans x -3 to 3 at z 1.5, so it stays in front of the player after
        // walking sideways to either item.
        var panel = GameScene.Solid("Lever Panel", new Vector3(0f, 1.6f, 1.5f), new Vector3(6f, 1f, 0.1f));
        var lever = new GameObject("Lever").AddComponent<Lever>();
        lever.transform.SetParent(panel.transform, false);
        lever.handle = lever.transform;
        // The panel carries the InteractableObject whose listener calls Toggle, and the lever's
        // own transform serves as its handle.
        panel.gameObject.AddComponent<InteractableObject>().onInteract.AddListener(lever.Toggle);
        return lever;
    }

    static void Item(int id, Vector3 position)
    {
        // The id is also the index SlotLit uses into the HUD's collectibleButtons.
        Trigger("Item " + id, position, new Vector3(0.4f, 0.4f, 0.4f)).gameObject.AddComponent<CollectibleItem>().collectibleID = id;
    }

    static void WalkUntilGone(KeyCode key, string name)
    {
        Engine.KeyDown(key);
        // Holds the key until the named item is gone, passing 3 s as RunUntil's limit, then lets
        // 0.3 s pass after release.
        Engine.RunUntil(() => GameObject.Find(name) == null, 3f);
        Engine.KeyUp(key);
        Run(0.3f);
    }

    static bool SlotLit(int id)
    {
        var hud = Object.FindObjectOfType<HUDVisuals>();
        // Uses exact Color equality, so a slot counts as lit only when its emission matches
        // collectedColor.
        return hud.collectibleButtons[id].material.GetColor("_EmissionColor") == hud.collectedColor;
    }

    [Fact]
    public void P11_SaveAndLoadRestoreTheWorld()
    {
        Engine.AddScene("TheGame", SaveScene);
        Engine.LoadScene("TheGame");
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        Assert.True(GameScene.WakeUp(player));
        // F turns the lever on and D walks right into Item 1 before the F6 quicksave.
        Tap(KeyCode.F);
        WalkUntilGone(KeyCode.D, "Item 1");
        Tap(KeyCode.F6);
        Vector3 saved = player.transform.position;
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "quicksave.json")));

        // The world changes: the lever goes off, the player walks on and takes the second item.
        Tap(KeyCode.F);
        Assert.False(Object.FindObjectOfType<Lever>().isOn);
        WalkUntilGone(KeyCode.A, "Item 2");

        Tap(KeyCode.F9);
        Run(0.2f);
        // Looked up again, since the load destroys the old player object.
        player = GameObject.FindGameObjectWithTag("Player");
        Assert.True(Vector3.Distance(saved, player.transform.position) < 0.05f);
        Assert.True(Object.FindObjectOfType<Lever>().isOn);
        // Item 1 was taken before the save and Item 2 after, so only Item 2 returns and only slot
        // 1 stays lit.
        Assert.Null(GameObject.Find("Item 1"));
        Assert.NotNull(GameObject.Find("Item 2"));
        Assert.True(SlotLit(1));
        Assert.False(SlotLit(2));
    }

    static RoomController Room(Vector3 position)
    {
        var room = new GameObject("Checkpoint Room").AddComponent<RoomController>();
        room.transform.position = position;
        room.spawnPoint = room.transform;
        room.objectsToReset = new System.Collections.Generic.List<ResettableObject>();
        return room;
    }

    [Fact]
    public void P11_CheckpointLoadsTheNearestRoomOfItsNameAndRecordsItsObjects()
    {
        Engine.AddScene("TheGame", () =>
        {
            GameScene.Build();
            // Two rooms share the name "Checkpoint Room": a far one at z 20, and a near one at z 2
            // that the machine is wired to.
            Room(new Vector3(0f, 0f, 20f));
            var room = Room(new Vector3(0f, 0f, 2f));
            var crate = new GameObject("Crate").AddComponent<ResettableObject>();
            crate.transform.position = new Vector3(3f, 0.5f, 3f);
            room.objectsToReset.Add(crate);
            var machine = new GameObject("Machine").AddComponent<BoxCollider>();
            machine.transform.position = new Vector3(0f, 1.6f, 1.5f);
            // The machine stands where the lever panel stands in SaveScene, and working it calls
            // room.Interact.
            machine.gameObject.AddComponent<InteractableObject>().onInteract.AddListener(room.Interact);
        });
        Engine.LoadScene("TheGame");
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        Assert.True(GameScene.WakeUp(player));

        // Without a save file F9 leaves the scene as it is.
        Tap(KeyCode.F9);
        Assert.True(player != null);

        // Working the machine makes it the checkpoint and saves; the load picks that room, not the
        // farther one of the same name.
        Tap(KeyCode.F);
        Tap(KeyCode.F9);
        Run(0.2f);
        Assert.True(player == null);
        Assert.Equal(2f, Object.FindObjectOfType<PlayerDeathHandler>().currentRoom.transform.position.z);

        // A death after the load puts the room's objects back where they were on load.
        Tap(KeyCode.R);
        Run(2f);
        Assert.Equal(new Vector3(3f, 0.5f, 3f), GameObject.Find("Crate").transform.position);
    }

    // The lever starts a gate, a lift, the god door, the bridge's fall and the steam on the ice.
    static void MechanismScene()
    {
        // SaveManager is given the god door, its bridge field and the first ice chunk. A single
        // lever activation starts all five mechanisms.
        Floor();
        var save = new GameObject("SaveManager").AddComponent<SaveManager>();
        GameScene.Player(Vector3.zero);
        var lever = LeverPanel();

        var gate = new GameObject("Gate").AddComponent<MechanicalGate>();
        gate.leftDoor = GameScene.Child(gate.transform, "Left", Vector3.zero);
        gate.rightDoor = GameScene.Child(gate.transform, "Right", Vector3.zero);
        lever.onActivated.AddListener(gate.OpenGate);

        var lift = new GameObject("Lift").AddComponent<IndustrialElevator>();
        lift.transform.position = new Vector3(-10f, 0f, 10f);
        // The cab moves between A at the lift's origin and B 5 above it, so after the load its y
        // must be 5.
        lift.mover = GameScene.Child(lift.transform, "Cab", Vector3.zero);
        lift.pointA = GameScene.Child(lift.transform, "A", Vector3.zero);
        lift.pointB = GameScene.Child(lift.transform, "B", new Vector3(0f, 5f, 0f));
        lever.onActivated.AddListener(lift.GoUp);

        save.godDoor = new GameObject("God Door").AddComponent<ShutterDoor>();
        save.godDoor.blades = new[] { GameScene.Child(save.godDoor.transform, "Blade", Vector3.zero) };
        save.godDoor.claws = new ClawController[0];
        lever.onActivated.AddListener(save.godDoor.TryOpen);

        var bridge = new GameObject("Bridge").AddComponent<PhysicsSnapBridge>();
        bridge.gameObject.AddComponent<Rigidbody>();
        bridge.transform.position = new Vector3(0f, 5f, 20f);
        Engine.Set(save, "bridge", bridge);
        lever.onActivated.AddListener(bridge.StartFalling);

        var ice = new GameObject("Ice").AddComponent<BoxCollider>();
        ice.transform.position = new Vector3(8f, 1f, 0f);
        save.iceChunks[0] = ice.gameObject.AddComponent<IceTarget>();
        var steam = new GameObject("Steam").AddComponent<SteamStream>();
        steam.transform.position = ice.transform.position;
        // A trigger reports contacts only when one side has a Rigidbody, and kinematic keeps the
        // steam in place.
        steam.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        steam.damageZone = steam.gameObject.AddComponent<BoxCollider>();
        steam.damageZone.isTrigger = true;
        // At 20 per second over the 3 s run, the test expects the ice's health to end between 1
        // and 99.
        steam.damagePerSecond = 20f;
        lever.onActivated.AddListener(() => steam.SetSteamActive(true));

        new GameObject("Left Pickup", typeof(MagnetStaticPickup)).transform.position = new Vector3(20f, 0f, -20f);
        new GameObject("Right Pickup", typeof(MagnetStaticPickup)).transform.position = new Vector3(-20f, 0f, -20f);
        GameObject.Find("Right Pickup").GetComponent<MagnetStaticPickup>().IsLeftMagnet = false;
    }

    [Fact]
    public void P11_LoadRestoresMagnetsAndMechanisms()
    {
        Engine.AddScene("TheGame", MechanismScene);
        Engine.LoadScene("TheGame");
        Assert.True(GameScene.WakeUp(GameObject.FindGameObjectWithTag("Player")));
        // F1 and F2 come before the save. After the load, both magnets are held and charged and no
        // static pickup is left.
        Tap(KeyCode.F1);
        Tap(KeyCode.F2);
        Tap(KeyCode.F);
        Run(3f);
        Tap(KeyCode.F6);
        float iceHealth = Object.FindObjectOfType<IceTarget>().CurrentHealth;
        Assert.InRange(iceHealth, 1f, 99f);

        Tap(KeyCode.F9);
        Run(0.1f);
        var magnets = Object.FindObjectOfType<PlayerMagnetController>();
        Assert.True(magnets.HasLeft && magnets.HasRight && magnets.LeftMagnet.isCharged && magnets.RightMagnet.isCharged);
        Assert.Empty(Object.FindObjectsOfType<MagnetStaticPickup>());
        Assert.True(Object.FindObjectOfType<MechanicalGate>().isOpen);
        Assert.Equal(5f, GameObject.Find("Cab").transform.position.y, 3);
        Assert.True(Object.FindObjectOfType<ShutterDoor>().IsOpen);
        // The bridge, built at y 5, must sit at 0 after the load.
        Assert.Equal(0f, GameObject.Find("Bridge").transform.position.y, 3);
        // Saved in the frame's Update before the ice melted one more tick.
        Assert.InRange(Object.FindObjectOfType<IceTarget>().CurrentHealth, iceHealth, iceHealth + 0.5f);
    }
}
