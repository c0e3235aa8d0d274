/*
 * Drives the main menu scene through simulated mouse input and game time, then checks the
 * console's pose, the engine's settings, the saved preferences and the active scene. Each test
 * builds the menu with LoadMenu or its own scene builder, waits out the intro and turns the
 * console with TurnTo, then drags a control with Press, Move and Release, one frame per step. The
 * settings tests then call Relaunch, which resets the engine but keeps the data folder, to show
 * that the chosen value was stored and is applied again on start.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using static WorldButton.ButtonType;

public class MenuControlTests : EngineTest
{
    // A relaunch from the same data folder: a fresh engine and a fresh menu scene.
    static void Relaunch()
    {
        // Passing the current persistentDataPath keeps the saved PlayerPrefs, unlike the
        // constructor's Reset, which starts from a fresh folder.
        Engine.Reset(Application.persistentDataPath);
        LoadMenu();
        Frame();
    }

    // After the intro, a click on the face's button turns the console there.
    static void TurnTo(WorldButton.ButtonType type)
    {
        // The first 3 seconds cover the intro, so the click lands on a console that already
        // answers input; the 1.5 seconds after it let the turn finish.
        Run(3f);
        Click(type);
        Run(1.5f);
    }

    static Transform Find(string name) => GameObject.Find(name).transform;

    static Vector3 ScreenOf(Vector3 world) => Camera.main.WorldToScreenPoint(world);

    static void Press(Vector3 screen)
    {
        // The pointer is placed before the button goes down, so the press lands on that screen
        // point.
        Engine.SetMousePosition(screen);
        Engine.MouseDown(0);
        Frame();
    }

    static void Move(Vector3 screen)
    {
        // Each move takes its own frame, so the control follows the drag step by step.
        Engine.MoveMouse(screen);
        Frame();
    }

    static void Release()
    {
        Engine.MouseUp(0);
        Frame();
    }

    /// <summary>
    /// eulerAngles.y lies in 0 to 360, so the credits face reads 270 rather than -90.
    /// </summary>
    static float PivotYaw => Find("Console Pivot").eulerAngles.y;

    [Fact]
    public void M3_StartLeverStartsTheGame()
    {
        LoadMenu();
        TurnTo(GoToRedButton);
        Transform handle = Find("Lever Handle");
        Vector3 grip = ScreenOf(Find("Start Lever").position);

        // Each 2 px down pulls 10 degrees: 30 degrees is short of the 72 degree threshold.
        Press(grip);
        // Three steps of 2 px are 6 px in all, which is 30 degrees at 10 degrees per 2 px.
        for (int i = 1; i <= 3; i++) Move(grip + Vector3.down * 2f * i);
        Assert.Equal(30f, Quaternion.Angle(Quaternion.identity, handle.localRotation), 1);
        Release();
        Run(1f);
        // Once released short of the threshold, the handle springs back to rest and the trapdoor
        // has not moved.
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, handle.localRotation), 1);
        Assert.Equal(0f, Find("Trapdoor").position.x, 2);

        Press(grip);
        // Eight steps are 16 px, or 80 degrees, which is past the 72 degree threshold.
        for (int i = 1; i <= 8; i++) Move(grip + Vector3.down * 2f * i);
        Release();
        Run(5f);
        Assert.Equal("TheGame", ActiveScene);
    }

    [Fact]
    public void M4_IconLightConsoleTurnsAndDropsWithoutLoading()
    {
        // The older console: IconLight in MenuController's place, wired the same.
        Engine.AddScene("MainMenu", () =>
        {
            MenuScene.Build();
            var menu = UnityEngine.Object.FindObjectOfType<MenuController>();
            var icon = menu.gameObject.AddComponent<IconLight>();
            icon.consolePivot = menu.consolePivot;
            icon.trapdoor = menu.trapdoor;
            icon.playerCamera = menu.playerCamera;
            icon.menuLight = menu.menuLight;
            icon.redButtonCap = menu.redButtonCap;
            icon.iconRenderers = menu.iconRenderers;
            icon.iconLights = menu.iconLights;
            UnityEngine.Object.DestroyImmediate(menu);
        });
        Engine.LoadScene("MainMenu");
        // The icons glow after the light's 2.5 s and the 0.5 s glowDelay, for 1.5 s.
        Run(5f);
        Assert.Equal(1.5f, Find("Menu Light").GetComponent<Light>().intensity, 2);
        Assert.Equal(2f, Find("Icon 0").GetComponent<Light>().intensity, 2);

        // Each click turns the pivot to that face's absolute yaw, and each BackToMenu brings it
        // back to 0 before the next face.
        foreach (var (type, yaw) in new[] { (GoToSettings, 90f), (BackToMenu, 0f), (GoToCredits, 270f), (BackToMenu, 0f), (GoToRedButton, 180f) })
        {
            Click(type);
            Run(1.5f);
            Assert.Equal(yaw, PivotYaw, 1);
        }

        var log = new StringWriter();
        TextWriter console = Console.Out;
        // Console output is captured because IconLight only prints its load message. The finally
        // block restores the real writer even if the run throws.
        Console.SetOut(log);
        try
        {
            Click(ACTIVATE);
            Run(6f);
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Equal(5f, Find("Trapdoor").position.x, 2);
        Assert.True(Camera.main.transform.position.y < -30f);
        Assert.True(Camera.main.transform.forward.y < -0.99f); // faces down into the drop
        Assert.Contains(">>> LOAD SCENE NOW <<<", log.ToString());
        // The scene is still MainMenu, so the drop printed its message but loaded nothing.
        Assert.Equal("MainMenu", ActiveScene);
    }

    [Fact]
    public void M6_KnobPicksQualityAndKeepsIt()
    {
        LoadMenu();
        TurnTo(GoToSettings);
        Assert.Equal(5, QualitySettings.GetQualityLevel());

        // Grabbed at the top and turned 45 degrees clockwise: one step down, to index 1.
        Vector3 knob = ScreenOf(Find("Quality Knob").position);
        // The knob is grabbed 10 px above its centre. Moving to (10, 10) swings the grab point 45
        // degrees clockwise about the centre.
        Press(knob + new Vector3(0f, 10f, 0f));
        Move(knob + new Vector3(10f, 10f, 0f));
        Release();
        Assert.Equal(4, QualitySettings.GetQualityLevel());
        // The pref stores the knob's index (1), not the quality level it selects (4).
        Assert.Equal(1, PlayerPrefs.GetInt("GraphicsQuality"));
        // The new level keeps VSync as its latch shows it: off.
        Assert.Equal(0, QualitySettings.vSyncCount);

        // VSync latched on, then the FPS knob turned one step to 60: VSync stays on.
        Press(ScreenOf(Find("VSync Latch").position));
        Release();
        Vector3 fps = ScreenOf(Find("FPS Knob").position);
        Press(fps + new Vector3(0f, 10f, 0f));
        Move(fps + new Vector3(10f, 10f, 0f));
        Release();
        Assert.Equal(60, Application.targetFrameRate);
        // Changing the frame rate keeps the latched VSync at 1.
        Assert.Equal(1, QualitySettings.vSyncCount);

        Relaunch();
        Assert.Equal(4, QualitySettings.GetQualityLevel());
        Assert.Equal(1, QualitySettings.vSyncCount);
    }

    [Fact]
    public void M7_LatchTogglesFullscreenAndKeepsIt()
    {
        LoadMenu();
        TurnTo(GoToSettings);
        Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);

        Press(ScreenOf(Find("Fullscreen Latch").position));
        Release();
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        // The default of 1 in the read shows that a 0 was really written.
        Assert.Equal(0, PlayerPrefs.GetInt("Fullscreen", 1));

        Relaunch();
        Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
    }

    [Fact]
    public void M8_LeverStepsResolutionAndKeepsIt()
    {
        LoadMenu();
        TurnTo(GoToSettings);
        Assert.Equal(2560, Screen.width);

        // 10 px down moves the handle 1 cm; at 2 cm below the top it clicks into the middle step.
        Vector3 grip = ScreenOf(Find("Resolution Lever").position);
        Press(grip);
        // Three steps of 10 px move the handle 3 cm, past the 2 cm point where it clicks into the
        // middle step.
        for (int i = 1; i <= 3; i++) Move(grip + Vector3.down * 10f * i);
        Release();
        Assert.Equal(1920, Screen.width);
        Assert.Equal(1, PlayerPrefs.GetInt("ResolutionSlider"));

        Relaunch();
        Assert.Equal(1080, Screen.height);
    }

    [Fact]
    public void M9_SliderSetsMasterVolumeAndKeepsIt()
    {
        LoadMenu();
        TurnTo(GoToSettings);
        Transform slider = Find("Volume Slider");
        Assert.Equal(0.5f, AudioListener.volume, 2);

        // Dragged a quarter of its 20 cm travel to the right.
        Press(ScreenOf(slider.position));
        // A quarter of 20 cm is 0.05 along the pivot's forward. That takes the volume from 0.5 to
        // 0.5 + 0.25 = 0.75.
        Move(ScreenOf(slider.position + Find("Console Pivot").forward * 0.05f));
        Release();
        Assert.Equal(0.75f, AudioListener.volume, 2);
        Assert.Equal(0.75f, PlayerPrefs.GetFloat("MasterVolume"), 2);

        Relaunch();
        Assert.Equal(0.75f, AudioListener.volume, 2);

        // An FOV slider of 60 to 100 degrees, upright on the settings face, slides along the console's Y.
        Engine.AddScene("MainMenu", () =>
        {
            MenuScene.Build();
            var fov = new GameObject("FOV Slider");
            fov.transform.SetParent(Find("Console Pivot"), false);
            fov.transform.localPosition = new Vector3(1f, -0.2f, -0.25f);
            fov.AddComponent<BoxCollider>().size = Vector3.one * 0.04f;
            var control = fov.AddComponent<PhysicalSlider>();
            control.settingType = PhysicalSlider.SettingType.FOV;
            control.moveAxis = PhysicalSlider.MovementAxis.Y;
            control.outputRange = new Vector2(60f, 100f);
        });
        Engine.LoadScene("MainMenu");
        TurnTo(GoToSettings);
        // 80 is the middle of 60 to 100, the same half-way start the volume slider has.
        Assert.Equal(80f, Camera.main.fieldOfView, 1);

        // Dragged a quarter of its travel up.
        slider = Find("FOV Slider");
        Press(ScreenOf(slider.position));
        // A quarter of the travel is a quarter of the 40 degree range: 80 + 10 = 90.
        Move(ScreenOf(slider.position + Vector3.up * 0.05f));
        Release();
        Assert.Equal(90f, Camera.main.fieldOfView, 1);
    }

    [Fact]
    public void M10_GearsTurnWithTheConsoleAndSoundWithItsSpeed()
    {
        LoadMenu();
        Run(3f);
        AudioSource sound = Find("Console Gears").GetComponent<AudioSource>();
        // At rest after the intro, the gear sound is silent.
        Assert.Equal(0f, sound.volume, 2);

        Click(GoToSettings);
        Run(0.1f);
        float slow = sound.volume;
        Run(0.3f);
        // While the console speeds up, the volume rises by more than 0.2 within 0.3 seconds.
        Assert.True(sound.volume > slow + 0.2f);

        Run(3f);
        // Once the turn to settings has stopped, the volume falls back near zero and the gears
        // hold the angles reached with the 90 degree turn.
        Assert.True(sound.volume < 0.05f);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0f, -90f, 0f), Find("Big Gear").localRotation), 1);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(0f, 225f, 0f), Find("Small Gear").localRotation), 1);
    }
}
