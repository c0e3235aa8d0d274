/*
 * Tests drive the main menu with simulated clicks on world buttons and timed Run steps. They read
 * the result from the yaw of the "Console Pivot", the active scene, the camera, and the quality
 * and resolution settings. The asserted yaws are 0° for the menu, 90° after GoToSettings and 180°
 * after GoToRedButton.
 */
using UnityEngine;
using Xunit;

public class MenuTests : EngineTest
{
    static float PivotYaw => GameObject.Find("Console Pivot").transform.eulerAngles.y;

    [Fact]
    public void M1_MainMenuNavigates()
    {
        LoadMenu();
        Run(0.3f);
        Click(WorldButton.ButtonType.GoToSettings);
        Run(1.5f);
        // A click 0.3 s after load must leave the pivot at 0°. The same click after 2 more seconds
        // turns it.
        Assert.Equal(0f, PivotYaw, 1);

        Run(2f);
        Click(WorldButton.ButtonType.GoToSettings);
        Run(1.5f);
        Assert.Equal(90f, PivotYaw, 1);

        Click(WorldButton.ButtonType.BackToMenu);
        Run(1.5f);
        Assert.Equal(0f, PivotYaw, 1);

        Click(WorldButton.ButtonType.ExitGame);
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void M2_StartSequenceLoadsTheGame()
    {
        LoadMenu();
        Run(3f);
        Click(WorldButton.ButtonType.GoToRedButton);
        Run(1.5f);
        Assert.Equal(180f, PivotYaw, 1);

        Transform cam = Camera.main.transform;
        Click(WorldButton.ButtonType.ACTIVATE);
        Run(2.4f);
        Assert.Equal("MainMenu", ActiveScene);
        Assert.Equal(5f, GameObject.Find("Trapdoor").transform.position.x, 2);
        Assert.True(cam.position.y < -30f);
        Assert.True(cam.forward.y < -0.99f); // faces down into the drop

        // The load waits for the 3.5 s wind clip: 1.9 s after the 1.6 s fall.
        Run(2f);
        Assert.Equal("TheGame", ActiveScene);
    }

    [Fact]
    public void M5_FirstLaunchMaximisesOnce()
    {
        string data = Application.persistentDataPath;
        LoadMenu();
        Assert.Equal(QualitySettings.names.Length - 1, QualitySettings.GetQualityLevel());
        Assert.Equal(Screen.resolutions[Screen.resolutions.Length - 1].width, Screen.width);
        Assert.Equal(1, PlayerPrefs.GetInt("FirstLaunchDone"));

        // A second launch from the same data folder keeps the player's choice.
        Engine.Reset(data);
        // Quality is forced to 0 before the second load. FirstLaunchDone is already 1, so the menu
        // must leave the quality at 0.
        QualitySettings.SetQualityLevel(0);
        LoadMenu();
        Assert.Equal(0, QualitySettings.GetQualityLevel());
    }
}
