using CMF;
using UnityEngine;
using Xunit;

public class PlayerTests : EngineTest
{
    // The game scene's floor and player, and what else the test adds to the scene.
    static GameObject Game(System.Action<GameObject> more = null)
    {
        GameObject player = null;
        Scene(() =>
        {
            Floor();
            player = GameScene.Player(Vector3.zero);
            more?.Invoke(player);
        });
        return player;
    }

    // The game's start, run until the wake-up has handed control back.
    static GameObject AwakePlayer(System.Action<GameObject> more = null)
    {
        GameObject player = Game(more);
        Assert.True(GameScene.WakeUp(player));
        return player;
    }

    static void Mouse(float x, float y, int frames = 1)
    {
        for (int i = 0; i < frames; i++)
        {
            Engine.SetAxis("Mouse X", x);
            Engine.SetAxis("Mouse Y", y);
            Frame();
        }
    }

    static void Hold(KeyCode key, float seconds)
    {
        Engine.KeyDown(key);
        Run(seconds);
        Engine.KeyUp(key);
    }

    [Fact]
    public void P1_KeysWalkAlongTheViewJumpLeavesTheGroundMouseTurns()
    {
        Transform cameraPosition = null, orientation = null, lookCamera = null;
        GameObject player = AwakePlayer(body =>
        {
            // MoveCamera and PlayerLook: a camera holder that follows a point on the player and a
            // camera that the mouse turns, with a level orientation.
            cameraPosition = new GameObject("CameraPos").transform;
            cameraPosition.SetParent(body.transform, false);
            cameraPosition.localPosition = new Vector3(0f, 1.6f, 0f);
            orientation = new GameObject("Orientation").transform;
            orientation.SetParent(body.transform, false);
            var holder = new GameObject("CameraHolder").AddComponent<MoveCamera>();
            Engine.Set(holder, "cameraPosition", cameraPosition);
            lookCamera = new GameObject("PlayerCam").transform;
            lookCamera.SetParent(holder.transform, false);
            var look = lookCamera.gameObject.AddComponent<PlayerLook>();
            Engine.Set(look, "sensX", 100f);
            Engine.Set(look, "sensY", 100f);
            Engine.Set(look, "cam", lookCamera);
            Engine.Set(look, "orientation", orientation);
        });
        Transform view = Camera.main.transform;

        // 36 units of mouse turn the CMF view 90° right (and PlayerLook's camera 36°).
        Mouse(36f, 10f);
        Assert.Equal(90f, view.eulerAngles.y, 1);
        Assert.Equal(-25f, Mathf.DeltaAngle(0f, view.eulerAngles.x), 1);
        Assert.Equal(36f, lookCamera.eulerAngles.y, 1);
        Assert.Equal(-10f, Mathf.DeltaAngle(0f, lookCamera.eulerAngles.x), 1);
        Assert.Equal(36f, orientation.eulerAngles.y, 1);
        Assert.Equal(0f, Mathf.DeltaAngle(0f, orientation.eulerAngles.x), 1);

        Hold(KeyCode.W, 0.5f);
        Run(0.1f);
        Vector3 p = player.transform.position;
        Assert.InRange(p.x, 3f, 4f);
        Assert.Equal(0f, p.z, 2);
        Assert.Equal(0f, p.y, 2);
        Assert.Equal(cameraPosition.position, lookCamera.position);

        Engine.Tap(KeyCode.Space);
        Run(0.3f);
        Assert.True(player.transform.position.y > 1f);
        Run(1f);
        Assert.Equal(0f, player.transform.position.y, 2);
        Assert.Empty(Engine.Errors);
    }

    // The game scene's player before a ledge 3.2 high, out of the jump's reach.
    static GameObject BeforeLedge() => AwakePlayer(_ => GameScene.Solid("Ledge", new Vector3(0f, 1.6f, 2.2f), new Vector3(4f, 3.2f, 3f)));

    // Jumps, then walks at the ledge while airborne.
    static void JumpAtLedge()
    {
        Engine.Tap(KeyCode.Space);
        Frame();
        Hold(KeyCode.W, 0.3f);
    }

    [Fact]
    public void P2_AirborneAtALedgeThePlayerClimbsOnTop()
    {
        GameObject player = BeforeLedge();
        JumpAtLedge();
        Run(1f);
        Assert.Equal(3.2f, player.transform.position.y, 2);
        Assert.InRange(player.transform.position.z, 0.7f, 3.7f);
        Assert.True(player.GetComponent<AdvancedWalkerController>().IsGrounded());
    }

    // The hang drops at once while LeftShift is held, and the player falls back to the floor.
    [Fact]
    public void LedgeGrab_ShiftHeldDropsTheHang()
    {
        GameObject player = BeforeLedge();
        Engine.KeyDown(KeyCode.LeftShift);
        JumpAtLedge();
        Run(1f);
        Assert.Equal(0f, player.transform.position.y, 2);
    }

    [Fact]
    public void P3_ClawsBobAndSwayHudRisesWhenLookingDownAndHidesInCinematics()
    {
        GameObject player = Game();
        Transform hud = player.GetComponentInChildren<HUDCONTROLLER>().transform;
        Transform claws = player.GetComponentInChildren<ClawBobbing>().transform;
        Camera cam = Camera.main;
        Vector3 rest = claws.localPosition;

        // The wake-up puts the HUD in cinematic mode: held below the view.
        Run(3f);
        Assert.True(cam.WorldToViewportPoint(hud.position).y < 0f);
        Assert.True(GameScene.WakeUp(player));

        Engine.KeyDown(KeyCode.W);
        float minX = rest.x, maxX = rest.x, minY = rest.y, maxY = rest.y;
        for (int i = 0; i < 60; i++)
        {
            Frame();
            Vector3 p = claws.localPosition;
            minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
            minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
        }
        Engine.KeyUp(KeyCode.W);
        Assert.True(maxX - minX > 0.01f && maxY - minY > 0.01f);
        Run(1f);
        Assert.True((claws.localPosition - rest).magnitude < 1e-3f);

        // Turning right and up: the claws lag left and down.
        Mouse(3f, 3f, 20);
        Assert.True(claws.localPosition.x < rest.x - 0.04f && claws.localPosition.y < rest.y - 0.04f);

        float idleY = hud.position.y - cam.transform.position.y;
        Mouse(0f, -48f);
        Run(0.5f);
        Assert.True(hud.position.y - cam.transform.position.y > idleY + 0.1f);
        Vector3 view = cam.WorldToViewportPoint(hud.position);
        Assert.InRange(view.x, 0.3f, 0.7f);
        Assert.InRange(view.y, 0.3f, 0.7f);
        Assert.Empty(Engine.Errors);
    }
}
