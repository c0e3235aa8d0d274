using CMF;
using UnityEngine;
using Xunit;

public class SaveTests : EngineTest
{
    // ---- P12: the pause panel on a small player (camera controls, HUD, wake-up) ----

    static Camera camera;

    static void PauseScene()
    {
        var player = new GameObject("Player") { tag = "Player" };
        var controls = new GameObject("CameraControls").transform;
        controls.SetParent(player.transform, false);
        controls.localPosition = new Vector3(0f, 1.6f, 0f);
        var look = controls.gameObject.AddComponent<CameraController>();
        var input = controls.gameObject.AddComponent<CameraMouseInput>();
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
        pause.hiddenLocalPos = new Vector3(0f, -1f, 1.2f);
        pause.extendedLocalPos = new Vector3(0f, 0.6f, 1.2f);
        pause.finalLocalPos = new Vector3(0f, 0.4f, 1.2f);
        Button(pivot, WorldButton.ButtonType.Continue, new Vector3(-0.3f, 0.3f, 0f));
        Button(pivot, WorldButton.ButtonType.LoadCheckpoint, new Vector3(0f, 0.3f, 0f));
        Button(pivot, WorldButton.ButtonType.ReturnToMainMenu, new Vector3(0.3f, 0.3f, 0f));
        var exit = Button(pivot, WorldButton.ButtonType.ExitGame, new Vector3(0.3f, -0.3f, 0f));

        // The cover hangs from its hinge in front of the exit button.
        var hinge = new GameObject("Cover").transform;
        hinge.SetParent(pivot, false);
        hinge.localPosition = new Vector3(0.3f, -0.15f, -0.06f);
        var lid = new GameObject("Lid").AddComponent<BoxCollider>();
        lid.transform.SetParent(hinge, false);
        lid.transform.localPosition = new Vector3(0f, -0.15f, 0f);
        lid.size = new Vector3(0.3f, 0.3f, 0.02f);
        var cover = hinge.gameObject.AddComponent<DraggableCover>();
        cover.playerCamera = camera;
        cover.realExitCollider = exit.GetComponent<Collider>();
        pause.draggableCoverScript = cover;
        pause.realExitCollider = cover.realExitCollider;
    }

    static WorldButton Button(Transform pivot, WorldButton.ButtonType type, Vector3 localPos)
    {
        var go = new GameObject(type.ToString());
        go.transform.SetParent(pivot, false);
        go.transform.localPosition = localPos;
        go.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.05f);
        var button = go.AddComponent<WorldButton>();
        button.type = type;
        return button;
    }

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
        Assert.Equal(Quaternion.identity, GameObject.Find("Cover").transform.localRotation);
        Assert.Equal(-1f, GameObject.Find("Pause Panel").transform.localPosition.y, 3);

        // Paused again, the menu button plays the death cinematic and loads the menu.
        Escape();
        Run(0.6f);
        ClickOn("ReturnToMainMenu");
        Run(1f);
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
            var pit = new GameObject("Pit").AddComponent<BoxCollider>();
            pit.isTrigger = true;
            pit.size = new Vector3(10f, 1f, 10f);
            pit.transform.position = new Vector3(0f, -4f, 0f);
            pit.gameObject.AddComponent<LevelExitManager>();
            var player = new GameObject("Player") { tag = "Player" };
            player.AddComponent<Rigidbody>();
            player.AddComponent<CapsuleCollider>();
        });
        Engine.LoadScene("TheGame");
        Run(0.3f);
        Assert.Equal("TheGame", ActiveScene);
        Run(1f);
        Assert.Equal("MainMenu", ActiveScene);

        Engine.LoadScene("TheGame");
        Escape();
        Assert.Equal("MainMenu", ActiveScene);
    }
}
