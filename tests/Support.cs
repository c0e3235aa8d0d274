using System;
using CMF;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Every test starts from a fresh engine with its data folder in a temporary place.</summary>
public abstract class EngineTest : IDisposable
{
    protected EngineTest() => Engine.Reset();

    public void Dispose() => Engine.Reset();

    protected static void Run(float seconds) => Engine.Run(seconds);

    protected static void Frame() => Engine.Step(Engine.FrameStep);

    /// <summary>Builds objects as a scene file holds them: Awake after the builder.</summary>
    protected static void Scene(Action build) => Engine.Build(build);

    protected static string ActiveScene => SceneManager.GetActiveScene().name;

    /// <summary>A key tapped, and a frame.</summary>
    protected static void Tap(KeyCode key)
    {
        Engine.Tap(key);
        Frame();
    }

    /// <summary>The menu scene loaded, with an empty game scene to go to.</summary>
    protected static void LoadMenu()
    {
        Engine.AddScene("MainMenu", MenuScene.Build);
        Engine.AddScene("TheGame", () => { });
        Engine.LoadScene("MainMenu");
    }

    /// <summary>A click on the menu console's button of that type, and a frame.</summary>
    protected static void Click(WorldButton.ButtonType type)
    {
        Engine.SetMousePosition(MenuScene.ScreenPointOf(type));
        Engine.Click(0);
        Frame();
    }

    // Builds the scene with the game's player, waits for the wake-up, then F1 gives both magnets (F2 charges them too).
    protected static PlayerMagnetController Begin(Action build, bool charge = true, bool give = true)
    {
        GameObject player = null;
        Engine.Build(() =>
        {
            Floor(60f).tag = "Concrete";
            new GameObject("MagnetWorld").AddComponent<MagnetWorld>();
            player = GameScene.Player(Vector3.zero);
            build();
        });
        Assert.True(GameScene.WakeUp(player));
        if (give) Tap(KeyCode.F1);
        if (charge) Tap(KeyCode.F2);
        Run(0.3f);
        return player.GetComponent<PlayerMagnetController>();
    }

    /// <summary>A click of that mouse button, and a frame.</summary>
    protected static void Click(int button)
    {
        Engine.Click(button);
        Frame();
    }

    /// <summary>The mouse turns the view onto a point, then a click of that button throws its magnet there.</summary>
    protected static void ThrowAt(Vector3 point, int button = 0)
    {
        Transform view = Camera.main.transform;
        var controller = view.GetComponentInParent<CameraController>();
        float degreesPerUnit = controller.cameraSpeed * controller.GetComponent<CameraMouseInput>().mouseInputMultiplier;
        Vector3 to = point - view.position;
        float yaw = Mathf.DeltaAngle(view.eulerAngles.y, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
        float pitch = Mathf.DeltaAngle(view.eulerAngles.x, -Mathf.Atan2(to.y, Mathf.Sqrt(to.x * to.x + to.z * to.z)) * Mathf.Rad2Deg);
        Engine.SetAxis("Mouse X", yaw / degreesPerUnit);
        Engine.SetAxis("Mouse Y", -pitch / degreesPerUnit);
        // The reticle, the throw's aim point, follows the view smoothly: the player waits for it.
        Run(0.5f);
        Click(button);
    }

    /// <summary>A square floor of that width with its top at y = 0.</summary>
    protected static BoxCollider Floor(float width = 50f) => GameScene.Solid("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(width, 1f, width));

    /// <summary>A static trigger box (on the given layer).</summary>
    protected static BoxCollider Trigger(string name, Vector3 center, Vector3 size, int layer = 0)
    {
        BoxCollider box = GameScene.Solid(name, center, size);
        box.isTrigger = true;
        box.gameObject.layer = layer;
        return box;
    }

    /// <summary>A loose box, a cube of that size.</summary>
    protected static Rigidbody Crate(string name, Vector3 center, float size = 0.5f, float mass = 1f)
    {
        Rigidbody body = GameScene.Solid(name, center, Vector3.one * size).gameObject.AddComponent<Rigidbody>();
        body.mass = mass;
        return body;
    }

    /// <summary>A bare player tagged "Player": the CMF walker with keyboard input on a body and a capsule around the position.</summary>
    protected static GameObject Walker(Vector3 position)
    {
        var player = new GameObject("Player") { tag = "Player" };
        player.transform.position = position;
        player.AddComponent<Rigidbody>();
        player.AddComponent<CapsuleCollider>();
        player.AddComponent<Mover>();
        player.AddComponent<CharacterKeyboardInput>();
        player.AddComponent<AdvancedWalkerController>();
        return player;
    }
}
