/*
 * Exercises the player's survival systems end to end on the test engine: temperature and
 * hypothermia zones acting on vitals and walking speed, the HUD and vignette that follow those
 * vitals, the wake-up cinematic, the use key, carrying, collectibles, checkpoints, kill zones and
 * crushing. Each test builds a scene through `Scene` (or `Begin`), so components wake after the
 * builder has wired their fields. It then drives input with held keys, taps, mouse axes and
 * clicks, and reads state after timed runs. The small builders share one layout: a floor with its
 * top at y = 0 and the walker starting at the origin facing +z.
 */
using System.IO;
using System.Linq;
using CMF;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

public class SurvivalTests : EngineTest
{
    /// <summary>The bare walker with its capsule's feet at the transform, vitals and the death handler.</summary>
    static PlayerVitals WalkerWithVitals(Vector3 position)
    {
        // The shared bare walker supplies the body, mover, keyboard input and walker controller;
        // this helper only reshapes the capsule and adds the survival parts.
        GameObject player = Walker(position);
        var capsule = player.GetComponent<CapsuleCollider>();
        // With the capsule's default height of 2, a centre 1 m up puts its bottom at the
        // transform, so positions read by the tests are the feet.
        capsule.center = new Vector3(0f, 1f, 0f);
        capsule.radius = 0.4f;
        var vitals = player.AddComponent<PlayerVitals>();
        // Vitals slow the player by changing this controller's movement speed, which the cold
        // tests read back.
        vitals.movementController = player.GetComponent<AdvancedWalkerController>();
        player.AddComponent<PlayerDeathHandler>();
        return vitals;
    }

    static TemperatureBoxZone TemperatureZone(Vector3 position, float center, float edge)
    {
        var zone = new GameObject("Temperature Zone").AddComponent<TemperatureBoxZone>();
        // A 4 m cube: centred 5 m ahead, it spans z from 3 to 7, so a walker past z = 5 stands at
        // its core.
        zone.GetComponent<BoxCollider>().size = new Vector3(4f, 4f, 4f);
        zone.transform.position = position;
        zone.centerTemperature = center;
        zone.edgeTemperature = edge;
        return zone;
    }

    /// <summary>Holds a key for frames until the condition holds, then lets go.</summary>
    static void Hold(KeyCode key, System.Func<bool> until)
    {
        // The key stays down across frames until the condition holds; the run fails the test if it
        // takes more than 5 s.
        Engine.KeyDown(key);
        Assert.True(Engine.RunUntil(until, 5f));
        Engine.KeyUp(key);
    }

    // The walker on the floor before a temperature zone 5 m ahead, and what else the test adds to the scene.
    static PlayerVitals BeforeTemperatureZone(float center, float edge, System.Action<PlayerVitals> more = null)
    {
        // `more` runs inside the builder, so anything it attaches to the vitals' object is wired
        // before that object wakes.
        PlayerVitals vitals = null;
        Scene(() =>
        {
            Floor();
            vitals = WalkerWithVitals(Vector3.zero);
            TemperatureZone(new Vector3(0f, 0f, 5f), center, edge);
            more?.Invoke(vitals);
        });
        return vitals;
    }

    [Fact]
    public void P6_HeatZoneBurnsThenHealthRegenerates()
    {
        // A hot zone, 200 at the core and 100 at the edge.
        PlayerVitals vitals = BeforeTemperatureZone(200f, 100f);
        Hold(KeyCode.W, () => vitals.transform.position.z > 5f);
        // Three seconds at the core push the temperature past 150 and burn the health into the 40
        // to 70 band.
        Run(3f);
        Assert.True(vitals.currentTemp > 150f);
        Assert.InRange(vitals.currentHealth, 40f, 70f);

        // Back out to the start, then wait until the temperature is safe again before timing the
        // recovery.
        Hold(KeyCode.S, () => vitals.transform.position.z < 1f);
        Assert.True(Engine.RunUntil(() => vitals.currentTemp <= vitals.maxSafeTemp, 2f));
        float burnt = vitals.currentHealth;
        // For 2.8 s after the temperature turns safe, health must not move: regeneration waits
        // first.
        Run(2.8f);
        Assert.Equal(burnt, vitals.currentHealth);
        // Four more seconds bring health fully back and the temperature down to the room's
        // default.
        Run(4f);
        Assert.Equal(vitals.maxHealth, vitals.currentHealth);
        Assert.Equal(vitals.defaultRoomTemp, vitals.currentTemp, 0);
    }

    [Fact]
    public void P6_ColdZoneSlowsTheWalkerAndKills()
    {
        // A cold zone, both its core and edge below the safe minimum.
        PlayerVitals vitals = BeforeTemperatureZone(-60f, -40f);
        var walker = vitals.GetComponent<AdvancedWalkerController>();
        Hold(KeyCode.W, () => vitals.transform.position.z > 5f);
        Run(2f);
        Assert.True(vitals.currentTemp < vitals.minSafeTemp);
        // Too cold, the walker's speed of 7 is cut to 40 per cent, 2.8.
        Assert.Equal(7f * 0.4f, walker.movementSpeed, 1);

        // At zero health the death handler (without a cinematic) puts the player back at the start, healed.
        Assert.True(Engine.RunUntil(() => vitals.transform.position.z < 1f, 10f));
        Assert.True(vitals.currentHealth > 95f);
        Run(3f);
        // After the respawn, outside the cold, the speed is back to 7.
        Assert.Equal(7f, walker.movementSpeed, 1);
    }

    [Fact]
    public void P6_HypothermiaZoneSlowsThenKillsInItsDeathBox()
    {
        PlayerVitals vitals = null;
        Volume cold = null;
        Scene(() =>
        {
            Floor();
            // Starts 3 m to the side of the zone's centre line, so the way in along z gives the
            // farthest axis until the walker is deep inside.
            vitals = WalkerWithVitals(new Vector3(3f, 0f, 0f));
            var zone = new GameObject("Hypothermia Zone").AddComponent<HypothermiaManualZone>();
            zone.GetComponent<BoxCollider>().size = new Vector3(10f, 4f, 10f);
            zone.transform.position = new Vector3(0f, 0f, 10f);
            zone.coldVolume = cold = new GameObject("Cold Volume").AddComponent<Volume>();
        });
        var walker = vitals.GetComponent<AdvancedWalkerController>();
        // The farthest axis counts: the way in from the face (5) toward the death box (1), not the 3 to the side.
        float Intensity() => Mathf.Pow(Mathf.InverseLerp(5f, 1f, 10f - vitals.transform.position.z), 0.7f);
        // Worked case: at z = 6 the distance in z is 4, InverseLerp(5, 1, 4) = 0.25 and 0.25^0.7 ≈
        // 0.379, so the volume weight is about 0.379 and the speed Lerp(7, 1.5, 0.379) ≈ 4.92.
        Hold(KeyCode.W, () => vitals.transform.position.z > 6f);
        float intensity = Intensity();
        Assert.Equal(intensity, cold.weight, 3);
        Assert.Equal(Mathf.Lerp(7f, 1.5f, intensity), walker.movementSpeed, 3);

        // Level with the centre, stepping sideways into the death box kills; the player is back at the start.
        Hold(KeyCode.W, () => vitals.transform.position.z > 9.5f);
        // At z = 9.5 the z distance is 0.5 but x is still 3, so the farthest axis is x; walking
        // left shrinks it into the death box, and the respawn ends the hold once z < 1.
        Hold(KeyCode.A, () => vitals.transform.position.z < 1f);
        Assert.Equal(0f, cold.weight);
        Assert.Equal(7f, walker.movementSpeed);

        // Entering through the middle of the face, the cold is still faint just past the edge.
        Hold(KeyCode.A, () => vitals.transform.position.x < 0.1f);
        // At z = 5.2 the z distance is 4.8, InverseLerp gives 0.05 and 0.05^0.7 ≈ 0.12, inside the
        // asserted 0.01 to 0.25.
        Hold(KeyCode.W, () => vitals.transform.position.z > 5.2f);
        Assert.InRange(Intensity(), 0.01f, 0.25f);
        Assert.Equal(Intensity(), cold.weight, 3);
    }

    [Fact]
    public void P6_NeedlesWarningAndVignettesFollowVitals()
    {
        DynamicVignette vignette = null;
        HUDVisuals hud = null;
        PlayerVitals vitals = BeforeTemperatureZone(200f, 100f, player =>
        {
            var camera = new GameObject("Camera");
            camera.transform.SetParent(player.transform, false);
            vignette = camera.AddComponent<DynamicVignette>();
            vignette.vitals = player;
            vignette.shakeTransform = camera.transform;
            vignette.globalLowPass = camera.AddComponent<AudioLowPassFilter>();
            vignette.globalVolume = camera.AddComponent<Volume>();
            vignette.globalVolume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
            vignette.globalVolume.profile.Add<LensDistortion>();
            vignette.damageImg = new GameObject("Damage").AddComponent<Image>();
            vignette.heatImg = new GameObject("Heat").AddComponent<Image>();
            vignette.coldImg = new GameObject("Cold").AddComponent<Image>();
            hud = new GameObject("HUD").AddComponent<HUDVisuals>();
            hud.playerVitals = player;
            hud.tempNeedle = new GameObject("Temp Needle").transform;
            hud.healthNeedle = new GameObject("Health Needle").transform;
            hud.warningLight = new GameObject("Warning").AddComponent<Light>();
        });
        // One second at the start, outside the zone, lets the needles and images settle at rest
        // values.
        Run(1f);
        // Full health at 25 degrees: the health needle at its top, the temperature needle a little left of 0.
        Assert.Equal(90f, hud.healthNeedle.localEulerAngles.z, 0);
        // The needle's z angle reads 0 to 360, so −10.6 degrees shows as 349.4.
        Assert.Equal(360f - 10.6f, hud.tempNeedle.localEulerAngles.z, 0);
        Assert.Equal(0f, hud.warningLight.intensity);
        Assert.Equal(0f, vignette.damageImg.color.a, 2);
        Assert.False(vignette.globalLowPass.enabled);

        // At the 200-degree core the temperature needle pins at 90 and health starts falling.
        Hold(KeyCode.W, () => vitals.transform.position.z > 5f);
        Run(2f);
        Assert.Equal(90f, hud.tempNeedle.localEulerAngles.z, 0);
        // The health needle eases after the falling health, a few degrees behind.
        Assert.InRange(hud.healthNeedle.localEulerAngles.z - (-90f + 180f * vitals.currentHealth / 100f), 0f, 8f);
        Assert.True(Engine.RunUntil(() => hud.warningLight.intensity > 1.9f, 2f));
        Assert.True(vignette.damageImg.color.a > 0.5f);
        Assert.True(vignette.heatImg.color.a > 0.8f);
        Assert.Equal(0f, vignette.coldImg.color.a, 2);
        vignette.globalVolume.profile.TryGet(out LensDistortion lens);
        Assert.True(lens.intensity.value < -0.2f);
        Assert.True(vignette.globalLowPass.enabled);
        Assert.NotEqual(Vector3.zero, vignette.shakeTransform.localPosition);
        // Burning hits every frame, yet the camera shakes about its rest point, no farther than the strongest shake.
        Run(2f);
        // 0.375 is the bound the test sets for the strongest shake's offset from the camera's rest
        // point.
        Assert.InRange(vignette.shakeTransform.localPosition.magnitude, 0f, 0.375f);
    }

    static float ZoneTemperatureAt(Vector3 position)
    {
        // Called several times in one test, so each sample resets the engine itself rather than
        // relying on the test constructor's single reset.
        Engine.Reset();
        PlayerVitals vitals = null;
        Scene(() =>
        {
            Floor();
            var zone = TemperatureZone(Vector3.zero, 120f, 20f);
            zone.GetComponent<BoxCollider>().size = new Vector3(10f, 10f, 10f);
            vitals = WalkerWithVitals(position);
        });
        // The player's temperature settles on the zone's.
        Run(4f);
        return vitals.currentTemp;
    }

    [Fact]
    public void TemperatureZoneFallsFromCoreToEdgeByTheFarthestAxis()
    {
        // A 10 m zone from 120 at the core to 20 at the edge. The four samples fit a linear fall
        // of 25 degrees per metre of the farthest axis between 1 m and 5 m: 0.9 lies in the core
        // (120), 3 gives 70, max(3, 4) = 4 gives 45, and 5.2 lies outside and reads the edge's 20.
        Assert.Equal(120f, ZoneTemperatureAt(new Vector3(0.5f, 0f, -0.9f)), 1);
        Assert.Equal(70f, ZoneTemperatureAt(new Vector3(3f, 0f, 0f)), 1);
        Assert.Equal(45f, ZoneTemperatureAt(new Vector3(3f, 0f, -4f)), 1);
        Assert.Equal(20f, ZoneTemperatureAt(new Vector3(0f, 0f, 5.2f)), 1);
    }

    [Fact]
    public void P10_WalkerCollectsAndLightsItsHudSlot()
    {
        CollectibleItem item = null;
        // `Begin` also builds the game player with its HUD, gives and charges both magnets, and
        // lets the wake-up finish.
        Begin(() =>
        {
            item = new GameObject("Collectible").AddComponent<CollectibleItem>();
            item.transform.position = new Vector3(0f, 1f, 4f);
            item.gameObject.AddComponent<SphereCollider>().isTrigger = true;
            item.gameObject.AddComponent<MeshRenderer>();
            item.collectibleID = 3;
            item.loopSound = new AudioClip("hum", 2f);
        });
        var hud = Object.FindObjectOfType<HUDVisuals>();
        // A magnet thrown through it does not collect it.
        ThrowAt(item.transform.position);
        // The magnet flies through the item's trigger sphere at head height without collecting it,
        // so the item still exists and its slot stays dark.
        Run(0.5f);
        Assert.True(item != null);
        Assert.Equal(hud.uncollectedColor, hud.collectibleButtons[3].material.GetColor("_EmissionColor"));

        // Walking into the item collects it: the collider is disabled first, which ends the hold.
        Hold(KeyCode.W, () => !item.GetComponent<Collider>().enabled);
        Assert.Equal(hud.collectedColor, hud.collectibleButtons[3].material.GetColor("_EmissionColor"));
        // Only the slot matching `collectibleID` 3 lights; slot 2 is a neighbour that must stay
        // dark.
        Assert.Equal(hud.uncollectedColor, hud.collectibleButtons[2].material.GetColor("_EmissionColor"));
        Assert.False(item.GetComponent<Renderer>().enabled);
        Run(0.3f);
        // The object is destroyed a little later; Unity's overloaded comparison makes a destroyed
        // object equal null.
        Assert.True(item == null);
    }

    static GameObject Rig(Vector3 position)
    {
        Floor();
        return GameScene.Player(position);
    }

    [Fact]
    public void P8_WakeUpLocksThenHandsBackControlAndClaws()
    {
        GameObject player = null;
        // The game player without `Begin`, so the tests see the wake-up cinematic from its start.
        Scene(() => player = Rig(Vector3.zero));
        var cinema = player.GetComponent<WakeUpCinema>();
        var magnets = player.GetComponent<PlayerMagnetController>();
        cinema.globalVolume.profile.TryGet(out ColorAdjustments color);
        Frame();
        Assert.False(cinema.walker.enabled);
        Assert.False(cinema.cameraControl.enabled);
        Assert.True(cinema.uiContainer.activeSelf);
        // On the first frame the lids are shut, exposure is dark, the camera lies low, and walking
        // and looking are disabled.
        Assert.Equal(1f, cinema.topLid.localScale.y);
        Assert.Equal(cinema.darkExposure, color.postExposure.value);
        Assert.Equal(cinema.lyingHeight, cinema.cameraControl.transform.localPosition.y);

        // The eyes open from 2.6 s (1 s wait, blink 1.6 s), while the camera rises.
        Run(3.5f);
        Assert.InRange(cinema.bottomLid.localScale.y, 0.05f, 0.95f);
        Assert.InRange(color.postExposure.value, cinema.darkExposure + 0.05f, -0.05f);
        Assert.True(magnets.isInputLocked);
        Assert.False(cinema.walker.enabled);

        Assert.True(GameScene.WakeUp(player));
        // The full wake-up hands back control roughly ten seconds after the scene starts.
        Assert.InRange(Time.time, 10f, 10.3f);
        Assert.True(cinema.cameraControl.enabled);
        Assert.False(cinema.uiContainer.activeSelf);
        Assert.Equal(0f, color.postExposure.value);
        Assert.Equal(1.6f, cinema.cameraControl.transform.localPosition.y, 3);
        Assert.False(magnets.isInputLocked);
        Assert.Contains("Equip", magnets.leftArmAnimator.triggers);
    }

    [Fact]
    public void P5_UseKeyOnTheLookedAtObjectAnimatesAndFires()
    {
        GameObject player = null;
        int fired = 0;
        Scene(() =>
        {
            player = Rig(Vector3.zero);
            var valve = GameScene.Solid("Valve", new Vector3(0f, 1.6f, 1.5f), new Vector3(0.5f, 0.5f, 0.5f));
            valve.gameObject.AddComponent<InteractableObject>().onInteract.AddListener(() => fired++);
        });
        var magnets = player.GetComponent<PlayerMagnetController>();
        Assert.True(GameScene.WakeUp(player));
        // The valve sits 1.5 m ahead at eye height (1.6 m), so the use key reaches it without
        // turning the view.
        Engine.Tap(KeyCode.F);
        Frame();
        Assert.Equal(1, fired);
        Assert.True(magnets.leftArmAnimator.lastPlayed == "Interact" || magnets.rightArmAnimator.lastPlayed == "Interact");

        // A left click on it knocks with the left claw; out of reach the use key does nothing.
        Engine.Click(0);
        Frame();
        Assert.Equal(2, fired);
        Assert.Equal("Interact", magnets.leftArmAnimator.lastPlayed);
        // Backing to z < −1.5 puts the valve over 3 m away, past the use key's reach.
        Hold(KeyCode.S, () => player.transform.position.z < -1.5f);
        Engine.Tap(KeyCode.F);
        Frame();
        Assert.Equal(2, fired);
    }

    static Rigidbody PickableCrate(Vector3 position)
    {
        // A 0.8 m crate that can be carried and put back by a room reset.
        Rigidbody crate = Crate("Crate", position, 0.8f);
        crate.gameObject.AddComponent<PickableItem>();
        crate.gameObject.AddComponent<ResettableObject>();
        return crate;
    }

    [Fact]
    public void P4_CarryDropAndThrow()
    {
        GameObject player = null;
        Rigidbody crate = null;
        Scene(() =>
        {
            player = Rig(Vector3.zero);
            GameScene.Solid("Pedestal", new Vector3(0f, 0.5f, 3f), Vector3.one);
            crate = PickableCrate(new Vector3(0f, 1.4f, 3f));
        });
        var pickup = player.GetComponentInChildren<PickupController2>();
        Transform hold = GameObject.Find("HoldArea").transform;
        Assert.True(GameScene.WakeUp(player));
        // The crate rests on the 1 m pedestal straight ahead; F picks it up, and gravity turns off
        // while it is held.
        Engine.Tap(KeyCode.F);
        Run(1f);
        Assert.True(pickup.IsHoldingItem);
        Assert.False(crate.useGravity);
        Assert.True(Vector3.Distance(crate.position, hold.position) < 0.1f);

        // A half turn in one frame: the crate swings round to the hold point, its speed held near the cap.
        Engine.SetAxis("Mouse X", 144f);
        float fastest = 0f;
        for (int i = 0; i < 60; i++)
        {
            Frame();
            fastest = Mathf.Max(fastest, crate.linearVelocity.magnitude);
        }
        // The crate is driven toward the hold point rather than placed; its fastest speed through
        // the half turn must stay in this band.
        Assert.InRange(fastest, 25f, 42f);
        Assert.True(Vector3.Distance(crate.position, hold.position) < 0.1f);
        // The hold point started in front (+z); after the half turn it lies behind the player.
        Assert.True(hold.position.z < -1.9f);

        // A tap drops it to the floor.
        Engine.Tap(KeyCode.F);
        Run(1.5f);
        Assert.False(pickup.IsHoldingItem);
        // Half the 0.8 m cube above the floor top at y = 0.
        Assert.Equal(0.4f, crate.position.y, 2);

        // Looking down at it, pick it up again, look up and throw with a long press.
        Engine.SetAxis("Mouse Y", -14f);
        Frame();
        Engine.Tap(KeyCode.F);
        Run(0.5f);
        Assert.True(pickup.IsHoldingItem);
        Engine.SetAxis("Mouse Y", 14f);
        // A long press (0.5 s) throws instead of dropping; the player faces −z after the earlier
        // turn, so the throw goes toward −z.
        Engine.KeyDown(KeyCode.F);
        Run(0.5f);
        Engine.KeyUp(KeyCode.F);
        Run(0.05f);
        Assert.False(pickup.IsHoldingItem);
        Assert.True(crate.useGravity);
        Assert.InRange(crate.linearVelocity.z, -15f, -13.5f);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void P9_ThrownMagnetActivatesTheCheckpointAndASecondMachineTakesOver()
    {
        GameObject player = null;
        RoomController first = null, second = null;
        Scene(() =>
        {
            player = Rig(Vector3.zero);
            new GameObject("SaveManager").AddComponent<SaveManager>();
            first = GameScene.Machine("Machine A", new Vector3(0f, 1.6f, 6f), new Vector3(0f, 0f, 4f));
            second = GameScene.Machine("Machine B", new Vector3(3.5f, 1.6f, 2f), new Vector3(3.5f, 0f, 0f));
        });
        var magnets = player.GetComponent<PlayerMagnetController>();
        var death = player.GetComponent<PlayerDeathHandler>();
        Assert.True(GameScene.WakeUp(player));
        // The debug key gives the magnets; machine A is straight ahead at eye height, so an
        // unaimed left click throws at it.
        Engine.Tap(magnets.debugGiveMagnetsKey);
        Frame();
        Engine.Click(0);
        Run(2.5f);
        Assert.Same(first, RoomController.GlobalActiveCheckpoint);
        Assert.Same(first, death.currentRoom);
        // The checkpoint is written to the quicksave file in the persistent data folder, which
        // holds the machine's name.
        Assert.Contains("Machine A", File.ReadAllText(Path.Combine(Application.persistentDataPath, "quicksave.json")));
        GameObject ticket = GameObject.Find("Ticket(Clone)");
        Assert.True(ticket != null && ticket.transform.position.z < 5f);
        // The machine sent the magnet back to the hand.
        Assert.Same(magnets.LeftHand, magnets.LeftMagnet.transform.parent);

        // The use key on the second machine moves the checkpoint there; the first takes its tickets back.
        Hold(KeyCode.D, () => player.transform.position.x > 3.5f);
        // Standing beside machine B, the use key moves the checkpoint and the ticket from A is
        // removed.
        Engine.Tap(KeyCode.F);
        Run(0.1f);
        Assert.Same(second, RoomController.GlobalActiveCheckpoint);
        Assert.Same(second, death.currentRoom);
        Assert.True(ticket == null);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void P7_KillZoneRespawnsAtTheRoomWithItsObjectsBack()
    {
        GameObject player = null;
        RoomController room = null;
        Rigidbody crate = null;
        Scene(() =>
        {
            player = Rig(Vector3.zero);
            room = GameScene.Machine("Machine", new Vector3(0f, 1.6f, 2f), new Vector3(-4f, 0f, -1f));
            GameScene.Solid("Pedestal", new Vector3(3.5f, 0.5f, 3f), Vector3.one);
            crate = PickableCrate(new Vector3(3.5f, 1.4f, 3f));
            // Only objects listed on the room are put back when the player respawns there.
            room.objectsToReset.Add(crate.GetComponent<ResettableObject>());
            GameScene.Solid("Wall", new Vector3(0f, 2f, 12f), new Vector3(30f, 4f, 1f));
            // A 300-degree zone at the kill zone's spot, so the walk back burns health before
            // death; `lowest` records that burn.
            TemperatureZone(new Vector3(3.5f, 0f, -5f), 300f, 300f);
            Trigger("Kill Zone", new Vector3(3.5f, 1f, -5f), new Vector3(4f, 2f, 1f)).gameObject.AddComponent<KillZone>();
        });
        var magnets = player.GetComponent<PlayerMagnetController>();
        var vitals = player.GetComponent<PlayerVitals>();
        Assert.True(GameScene.WakeUp(player));
        Engine.Tap(magnets.debugGiveMagnetsKey);
        Frame();
        // The use key on the machine right ahead sets the room as the death handler's current
        // room.
        Engine.Tap(KeyCode.F);
        Frame();
        Assert.Same(room, player.GetComponent<PlayerDeathHandler>().currentRoom);

        // Carry the crate off its pedestal, drop it, and throw the left magnet at the far wall.
        Hold(KeyCode.D, () => player.transform.position.x > 3.5f);
        Engine.Tap(KeyCode.F);
        Run(0.5f);
        Hold(KeyCode.S, () => player.transform.position.z < -2f);
        Engine.Tap(KeyCode.F);
        Frame();
        Engine.Click(0);
        Run(0.5f);
        Assert.True(crate.position.z < 1f);
        Assert.Null(magnets.LeftMagnet.transform.parent);

        // Backing through the heat into the kill zone: the death cinematic, then the room's spawn point.
        Hold(KeyCode.S, () => !vitals.movementController.enabled);
        // The disabled controller marks the death cinematic's start; the run then waits for the
        // move to the room's spawn point while tracking the lowest health.
        float lowest = 100f;
        Assert.True(Engine.RunUntil(() =>
        {
            lowest = Mathf.Min(lowest, vitals.currentHealth);
            return Vector3.Distance(player.transform.position, room.spawnPoint.position) < 0.01f;
        }, 2f));
        Assert.True(lowest < 95f);
        Assert.True(vitals.currentHealth > 99f);
        Assert.Equal(90f, player.transform.eulerAngles.y, 1);
        // The crate is exactly back on its pedestal, and the thrown magnet back in the left hand.
        Assert.Equal(new Vector3(3.5f, 1.4f, 3f), crate.position);
        Assert.Same(magnets.LeftHand, magnets.LeftMagnet.transform.parent);
        Assert.True(player.GetComponent<WakeUpCinema>().uiContainer.activeSelf);
        Assert.True(magnets.isInputLocked);

        Assert.True(GameScene.WakeUp(player));
        Assert.False(magnets.isInputLocked);
        // A respawn replays the wake-up, so the left arm gets a second Equip trigger.
        Assert.Equal(2, magnets.leftArmAnimator.triggers.Count(t => t == "Equip"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void P7_CrushDetectorKillsWhereTheGapIsTooLow()
    {
        PlayerVitals vitals = null;
        Scene(() =>
        {
            Floor();
            vitals = WalkerWithVitals(Vector3.zero);
            vitals.gameObject.AddComponent<PlayerCrushDetector>();
            vitals.GetComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
            // Free height through the capsule centre (1 m up): 1.7 m under the first slab, 1.5 m under the second.
            GameScene.Solid("High Slab", new Vector3(0f, 2.7f, -4f), new Vector3(4f, 2f, 2f));
            GameScene.Solid("Low Slab", new Vector3(0f, 2.5f, 4f), new Vector3(4f, 2f, 2f));
        });
        // From the start the walker passes under the high slab (z from −5 to −3) and must survive
        // there.
        Hold(KeyCode.S, () => vitals.transform.position.z < -4f);
        Run(0.2f);
        Assert.True(vitals.transform.position.z < -4f);

        // Walking forward toward the low slab (z from 3 to 5); the hold ends when the walker is
        // back near the start after a death, and only after it got past z = 2.
        float farthest = 0f;
        Hold(KeyCode.W, () =>
        {
            farthest = Mathf.Max(farthest, vitals.transform.position.z);
            return vitals.transform.position.z < 0.01f && farthest > 2f;
        });
        // Killed on the step that took it under the low slab (from 3 m), back at the start.
        Assert.InRange(farthest, 2.8f, 3f);
    }
}
