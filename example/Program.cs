using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does Unity's part for the game's scripts. Registers and builds the two scenes, loads
/// the menu, steps frames and feeds a few inputs, printing what the scripts log.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Engine.Reset();
        Engine.AddScene("MainMenu", MenuScene.Build);
        Engine.AddScene("TheGame", GameScene.Build);
        Engine.LoadScene("MainMenu");
        Say("menu loaded; the intro light ramps up");
        Engine.Run(3f);

        Click(WorldButton.ButtonType.GoToRedButton);
        Engine.Run(1.5f);
        Say("console turned to the red-button panel: " + GameObject.Find("Console Pivot").transform.eulerAngles);

        Click(WorldButton.ButtonType.ACTIVATE);
        Engine.RunUntil(() => SceneManager.GetActiveScene().name == "TheGame", 10f);
        Say("active scene: " + SceneManager.GetActiveScene().name);

        GameScene.Play();
        Say("done");
    }

    public static void Say(string line) => Console.WriteLine("[host] " + line);

    static void Click(WorldButton.ButtonType type)
    {
        Engine.SetMousePosition(MenuScene.ScreenPointOf(type));
        Engine.Click(0);
        Say("click on " + type);
        Engine.Step(Engine.FrameStep);
    }
}
