/*
 * Integration tests for the level mechanisms the magnets work: levers, screw lifts, elevators, the
 * gong and bucket, gates and doors, ice and steam, valves, bridges, the circuit charger and save
 * loading. Static helpers build everything from bare GameObjects, and the Build methods wire whole
 * setups and hand back the parts in small holder classes. Tests that need the player pass their
 * builder to Begin and aim with ThrowAt or Click, while the rest build with Scene and only step
 * time. Assertions read positions, angles, flags and string logs filled by listeners the builders
 * attach.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class MechanismTests : EngineTest
{
    // ---- scene helpers ----

    static GameObject Make(string name, Vector3 position, Transform parent = null)
    {
        var go = new GameObject(name);
        // The parent is set before the position, so the given position stays in world space even
        // under a parent.
        go.transform.SetParent(parent);
        go.transform.position = position;
        return go;
    }

    static T Make<T>(string name, Vector3 position, Transform parent = null) where T : Component
        => Make(name, position, parent).AddComponent<T>();

    static BoxCollider Box(Component c, float size = 1f, bool trigger = true)
    {
        // Reuses a BoxCollider the object already has, so a second call resizes it rather than
        // adding another. Size is the edge of a cube.
        BoxCollider box = c.GetComponent<BoxCollider>();
        if (box == null) box = c.gameObject.AddComponent<BoxCollider>();
        box.size = Vector3.one * size;
        box.isTrigger = trigger;
        return box;
    }

    // Eye height, 3 m ahead of the player: where the targets stand.
    static Vector3 Ahead(float x = 0f, float y = 1.6f) => new Vector3(x, y, 3f);

    static Lever MakeLever(Vector3 position, List<string> log = null)
    {
        // The handle starts at the lever's own spot as its child. When a log is given, onActivated
        // appends "on" and onDeactivated appends "off".
        Lever lever = Make<Lever>("Lever", position);
        Box(lever);
        lever.handle = Make("Handle", position, lever.transform).transform;
        if (log != null)
        {
            lever.onActivated.AddListener(() => log.Add("on"));
            lever.onDeactivated.AddListener(() => log.Add("off"));
        }
        return lever;
    }

    /// <summary>
    /// Unity reports localEulerAngles.x in 0 to 360, and DeltaAngle maps it to -180 to 180. For
    /// example, 315 becomes -45, so the on and off poses read -45 and 45.
    /// </summary>
    static float Pitch(Transform t) => Mathf.DeltaAngle(0f, t.localEulerAngles.x);

    // ---- K1 levers ----

    [Fact]
    public void K1_MagnetHitTogglesLever()
    {
        var log = new List<string>();
        Lever lever = null;
        Begin(() => lever = MakeLever(Ahead(), log));
        // The log already holds "off" after start-up: the lever fires its off event once before
        // any hit.
        Assert.Equal(new[] { "off" }, log);

        // A hit turns it on with the handle at -45. The second throw, by the other magnet, turns
        // it back off at +45.
        ThrowAt(lever.transform.position);
        Run(0.7f);
        Assert.True(lever.isOn);
        Assert.Equal(new[] { "off", "on" }, log);
        Assert.Equal(-45f, Pitch(lever.handle), 1);

        ThrowAt(lever.transform.position, 1);
        Run(0.7f);
        Assert.False(lever.isOn);
        Assert.Equal(new[] { "off", "on", "off" }, log);
        Assert.Equal(45f, Pitch(lever.handle), 1);

        // A quiet set (as a lift's move gives it) during a reject's jolt (as a lift's call gives it) ends the jolt.
        lever.ForceReject();
        Run(0.1f);
        lever.SetStateQuietly(false);
        Run(0.4f);
        // 0.4 s after the quiet set the handle rests at the off pitch, not partway through the
        // jolt.
        Assert.Equal(45f, Pitch(lever.handle), 1);
    }

    // A lever mesh whose trigger zone steps the platform by direction.
    static LeverTriggerZone MakeZone(ScrewPlatform platform, Vector3 position, int direction)
    {
        // The zone is a child of the receiver and starts at the same spot. Direction +1 steps the
        // platform up and -1 down, as the K2 tests use them.
        LeverHitReceiver receiver = Make<LeverHitReceiver>("Lever Mesh", position);
        receiver.platform = platform;
        LeverTriggerZone zone = Make<LeverTriggerZone>("Zone", position, receiver.transform);
        zone.mainReceiver = receiver;
        zone.direction = direction;
        return zone;
    }

    [Fact]
    public void K1_TriggerZoneStepsScrewPlatform()
    {
        ScrewPlatform platform = null;
        LeverTriggerZone zone = null;
        Begin(() =>
        {
            platform = Make<ScrewPlatform>("Screw Platform", new Vector3(5f, 0f, 0f));
            zone = MakeZone(platform, Ahead(), 1);
        });
        ThrowAt(zone.transform.position);
        Run(2.1f);
        // One step up: targetStep becomes 1 and the platform rises 3 m within 2.1 s.
        Assert.Equal(1, platform.targetStep);
        Assert.Equal(3f, platform.transform.position.y, 1);
        // The turn (capped by the same maxSpeed, in degrees per second) lags the rise.
        Assert.InRange(platform.transform.eulerAngles.y, 45f, 180f);
    }

    /// <summary>
    /// Holds the parts BuildCircuit wires. The log collects the lever's "on" and "off" and the
    /// charger's "charged".
    /// </summary>
    class Circuit
    {
        public Lever lever;
        public MagnetSlot slot1, slot2;
        public CircuitCharger charger;
        public Magnet magnet1, magnet2;
        public Transform panel;
        public List<string> log = new List<string>();
    }

    // A lever (behind CircuitLeverCondition when conditional, which a low panel's use also asks) whose
    // onActivated sends the charger's pulse; the slots on either side.
    static Circuit BuildCircuit(bool conditional)
    {
        var c = new Circuit();
        PlayerMagnetController pmc = Begin(() =>
        {
            // The lever hangs 1 m above the slots, which sit at x -1.5 and +1.5 at eye height.
            c.lever = MakeLever(Ahead(0f, 2.6f), c.log);
            c.slot1 = MakeSlot(Ahead(-1.5f));
            c.slot2 = MakeSlot(Ahead(1.5f));
            if (conditional)
            {
                var condition = c.lever.gameObject.AddComponent<CircuitLeverCondition>();
                condition.myLever = c.lever;
                condition.slot1 = c.slot1;
                condition.slot2 = c.slot2;
                // A magnet hit on the lever goes to onMagnetHitOverride, here TryActivate. The low
                // panel 1.5 m ahead calls the same method when used.
                c.lever.overrideMagnetHit = true;
                c.lever.onMagnetHitOverride.AddListener(condition.TryActivate);
                c.panel = GameScene.Solid("Lever Panel", new Vector3(0f, 0.5f, 1.5f), new Vector3(1f, 1f, 0.1f)).transform;
                c.panel.gameObject.AddComponent<InteractableObject>().onInteract.AddListener(condition.TryActivate);
            }
            c.charger = Make<CircuitCharger>("Charger", new Vector3(0f, 5f, 0f));
            CircuitCharger ch = c.charger;
            ch.slot1 = c.slot1;
            ch.slot2 = c.slot2;
            ch.mainBallVisual = Make("Main Ball", Vector3.zero).transform;
            ch.leftBallVisual = Make("Left Ball", Vector3.zero).transform;
            ch.rightBallVisual = Make("Right Ball", Vector3.zero).transform;
            // The pulse route runs along y 5 at z 5: start at x 0, gaps from 1 to 1.5 and 2.5 to
            // 3, a split at x 4, then one point up and one down for the two branches.
            Transform Point(float x, float y) => Make("Point", new Vector3(x, y, 5f)).transform;
            ch.startPoint = Point(0f, 5f);
            ch.gap1Start = Point(1f, 5f);
            ch.gap1End = Point(1.5f, 5f);
            ch.gap2Start = Point(2.5f, 5f);
            ch.gap2End = Point(3f, 5f);
            ch.splitPoint = Point(4f, 5f);
            ch.leftBranchPath = new[] { Point(4f, 6f) };
            ch.rightBranchPath = new[] { Point(4f, 4f) };
            ch.fizzleVFX = Make<ParticleSystem>("Fizzle", Vector3.zero);
            ch.onChargeComplete.AddListener(() => c.log.Add("charged"));
            // The pulse starts from the lever's on event, so it goes out only when the lever
            // actually turns on.
            c.lever.onActivated.AddListener(ch.SendElectricalPulse);
        }, charge: false);
        c.magnet1 = pmc.LeftMagnet;
        c.magnet2 = pmc.RightMagnet;
        return c;
    }

    static MagnetSlot MakeSlot(Vector3 position)
    {
        MagnetSlot slot = Make<MagnetSlot>("Magnet Slot", position);
        Box(slot);
        slot.snapPoint = Make("Snap Point", position + Vector3.up * 0.2f, slot.transform).transform;
        return slot;
    }

    [Fact]
    public void K1_CircuitLeverNeedsBothSlotsFilled()
    {
        Circuit c = BuildCircuit(true);
        // The left magnet fills slot1 before the lever is tried.
        ThrowAt(c.slot1.transform.position);
        Run(0.8f);
        Assert.True(c.slot1.IsFilled);

        // One slot empty: the lever jolts toward on and falls back off, firing nothing.
        ThrowAt(c.lever.transform.position, 1);
        Assert.True(Engine.RunUntil(() => Pitch(c.lever.handle) < 30f, 1f));
        Run(0.5f);
        Assert.False(c.lever.isOn);
        // The lever is back at the off pitch 45 with only the start-up "off" logged, so no pulse
        // was sent.
        Assert.Equal(45f, Pitch(c.lever.handle), 1);
        Assert.Equal(new[] { "off" }, c.log);

        // With both magnets slotted, a click on the panel in reach works the lever.
        ThrowAt(c.slot2.transform.position, 1);
        Run(0.8f);
        ThrowAt(c.panel.position);
        Run(0.5f);
        Assert.True(c.lever.isOn);
        Assert.Equal(new[] { "off", "on" }, c.log);
    }

    // ---- K2 lifts ----

    [Fact]
    public void K2_ScrewPlatformStepsToTopAndReleases()
    {
        var log = new List<string>();
        ScrewPlatform platform = null;
        LeverTriggerZone up = null, down = null;
        Begin(() =>
        {
            platform = Make<ScrewPlatform>("Screw Platform", new Vector3(5f, 0f, 0f));
            platform.maxStep = 2;
            // These are delegates assigned directly, not events. "bottom" is logged once at
            // start-up, as the expected log shows.
            platform.OnReachedTop = () => log.Add("top");
            platform.OnReachedBottom = () => log.Add("bottom");
            up = MakeZone(platform, Ahead(-1f), 1);
            down = MakeZone(platform, Ahead(1f), -1);
        });
        // Two up hits, one from each magnet, take it to maxStep 2 at 2 × 3 m = 6 m, logging "top".
        ThrowAt(up.transform.position);
        ThrowAt(up.transform.position, 1);
        Run(3f);
        Assert.Equal(6f, platform.transform.position.y, 1);
        Assert.Equal(new[] { "bottom", "top" }, log);

        // One down hit brings it back to step 1 at 3 m.
        ThrowAt(down.transform.position);
        Run(4.1f);
        Assert.Equal(1, platform.targetStep);
        Assert.Equal(3f, platform.transform.position.y, 1);

        // Left idle on a middle step past autoReleaseDelay (5 s), it sinks back to the bottom.
        Run(1.5f);
        Assert.Equal(0, platform.targetStep);
        // It then sinks to 0 and logs "bottom" a second time.
        Assert.True(Engine.RunUntil(() => log.Count == 3, 15f));
        Assert.Equal(0f, platform.transform.position.y, 1);
    }

    [Fact]
    public void ScrewPlatformHoldsItsTopStep()
    {
        ScrewPlatform platform = null;
        LeverTriggerZone up = null;
        Begin(() =>
        {
            platform = Make<ScrewPlatform>("Screw Platform", new Vector3(5f, 0f, 0f));
            platform.maxStep = 1;
            up = MakeZone(platform, Ahead(), 1);
        });
        // The second up hit finds it already at maxStep 1. After 7 s, past the 5 s
        // autoReleaseDelay, it still holds step 1 at 3 m, so auto-release leaves the top step
        // alone.
        ThrowAt(up.transform.position);
        ThrowAt(up.transform.position, 1);
        Run(7f);
        Assert.Equal(1, platform.targetStep);
        Assert.Equal(3f, platform.transform.position.y, 2);
    }

    [Fact]
    public void K2_ScrewElevatorSpinsUpToItsLimit()
    {
        ScrewElevator elevator = null;
        Lever lever = null;
        Begin(() =>
        {
            elevator = Make<ScrewElevator>("Screw Elevator", new Vector3(5f, 0f, 0f));
            elevator.maxLiftHeight = 2f;
            lever = MakeLever(Ahead());
            lever.overrideMagnetHit = true;
            // The lever's magnet hit calls HitLever(1f). After 0.6 s the elevator is partway up
            // and has turned.
            lever.onMagnetHitOverride.AddListener(() => elevator.HitLever(1f));
        });
        ThrowAt(lever.transform.position);
        Run(0.6f);
        Assert.InRange(elevator.transform.position.y, 0.5f, 1.9f);
        Assert.NotEqual(0f, elevator.transform.eulerAngles.y);
        // One hit alone would lift about 2.25 m: the limit stops it at 2.
        Run(3f);
        Assert.Equal(2f, elevator.transform.position.y, 3);
    }

    [Fact]
    public void K2_IndustrialElevatorAnswersItsLevers()
    {
        var inside = new List<string>();
        IndustrialElevator lift = null;
        Lever insideLever = null, callUp = null;
        Transform gear = null;
        Begin(() =>
        {
            lift = Make<IndustrialElevator>("Elevator", Vector3.zero);
            lift.mover = Make("Cabin", new Vector3(0f, 0f, 5f)).transform;
            // Point A is the cabin's start and point B is 6 m straight above it.
            lift.pointA = Make("Point A", new Vector3(0f, 0f, 5f)).transform;
            lift.pointB = Make("Point B", new Vector3(0f, 6f, 5f)).transform;
            gear = Make("Gear", Vector3.zero).transform;
            lift.gears = new[] { gear };
            // A ratio of 15 turns the gear 15 degrees per metre: the 6 m climb gives the 90
            // degrees checked below.
            lift.gearRatio = 15f;
            lift.motorSource = lift.gameObject.AddComponent<AudioSource>();
            lift.fxSource = lift.gameObject.AddComponent<AudioSource>();
            lift.gearSources = new[] { gear.gameObject.AddComponent<AudioSource>() };
            lift.moveSound = new AudioClip("Motor", 2f);
            lift.gearSound = new AudioClip("Gears", 2f);
            insideLever = MakeLever(new Vector3(0f, 1f, 5f), inside);
            insideLever.transform.SetParent(lift.mover);
            insideLever.onActivated.AddListener(lift.GoUp);
            insideLever.onDeactivated.AddListener(lift.GoDown);
            lift.insideLever = insideLever;
            callUp = MakeLever(Ahead(-1.5f));
            callUp.overrideMagnetHit = true;
            // The call lever's hit goes to CallElevatorUp with the lever itself passed in.
            callUp.onMagnetHitOverride.AddListener(() => lift.CallElevatorUp(callUp));
        });
        // The cabin climbs the full 6 m within 3.6 s.
        ThrowAt(callUp.transform.position);
        Run(3.6f);
        Assert.Equal(6f, lift.mover.position.y, 2);
        Assert.Equal(90f, gear.localEulerAngles.z, 1);
        // The lift sets the inside lever without its events.
        Assert.True(insideLever.isOn);
        Assert.Equal(new[] { "off" }, inside);

        // A call to where the lift already is jolts the calling lever back.
        ThrowAt(callUp.transform.position, 1);
        Run(0.5f);
        Assert.True(callUp.isOn);
        Assert.Equal(6f, lift.mover.position.y, 2);

        // The inside lever, left on by the lift, turns off when hit. Its onDeactivated calls
        // GoDown, so the cabin returns to 0 and the log gains its second "off".
        ThrowAt(insideLever.transform.position);
        Run(3.6f);
        Assert.Equal(0f, lift.mover.position.y, 2);
        Assert.Equal(new[] { "off", "off" }, inside);

        // Sent up and at once back down (as its lever's events would), the lift stays and falls silent.
        lift.GoUp();
        Frame();
        lift.GoDown();
        Run(1f);
        Assert.False(lift.motorSource.isPlaying || lift.gearSources[0].isPlaying);
        // A loaded save places it mid-move: its gears fall silent too.
        lift.GoUp();
        Run(1f);
        Assert.True(lift.gearSources[0].isPlaying);
        lift.ForceState(true);
        // ForceState(true) stops the gear and motor sounds at once, with no frame in between.
        Assert.False(lift.motorSource.isPlaying || lift.gearSources[0].isPlaying);
    }

    // The gong, wide enough for a second magnet thrown beside the first, and its bucket.
    static (MovingBucket, HighStrikerGong) BuildHighStriker()
    {
        MovingBucket bucket = null;
        HighStrikerGong gong = null;
        Begin(() =>
        {
            // The gong trigger is a 2 m cube 3 m ahead at eye height, and the lever pivot is its
            // child.
            gong = Make<HighStrikerGong>("Gong", Ahead());
            Box(gong, 2f);
            gong.leverPivot = Make("Gong Lever", Ahead(), gong.transform).transform;
            bucket = Make<MovingBucket>("Bucket", new Vector3(5f, 0f, 0f));
            Transform Point(float y) => Make("Point", new Vector3(5f, y, 0f)).transform;
            // The bucket moves along x 5: start at 0, level 1 at 3 m, level 2 at 6 m, with stops
            // at 4 and then 2 on the way down.
            bucket.startPoint = Point(0f);
            bucket.level1Point = Point(3f);
            bucket.level2Point = Point(6f);
            bucket.dropPoints = new[] { Point(4f), Point(2f) };
            bucket.gong = gong;
            gong.targetBucket = bucket;
        });
        return (bucket, gong);
    }

    [Fact]
    public void K2_GongComboSendsBucketToTheTop()
    {
        var (bucket, gong) = BuildHighStriker();
        // The left magnet hits the gong, and as soon as the bucket leaves Idle the right one
        // follows. The pair sends it to level 2 at 6 m, and it is already Returning after 1.5 s.
        ThrowAt(gong.transform.position);
        Assert.True(Engine.RunUntil(() => bucket.currentState != MovingBucket.BucketState.Idle, 1f));
        Click(1);
        Run(1.5f);
        Assert.Equal(6f, bucket.transform.position.y, 1);
        Assert.Equal(MovingBucket.BucketState.Returning, bucket.currentState);

        // Shake 1.5 s, two stops below the peak (0.5 s + 1.5 s each), then 0.5 s home.
        Run(6.2f);
        // 1.5 + 2 × (0.5 + 1.5) + 0.5 = 6.0 s, inside the 6.2 s run.
        Assert.Equal(MovingBucket.BucketState.Idle, bucket.currentState);
        Assert.Equal(0f, bucket.transform.position.y, 2);
    }

    [Fact]
    public void GongSingleHitClimbsOneLevelAndBusyBucketIgnoresHits()
    {
        var (bucket, gong) = BuildHighStriker();
        ThrowAt(gong.transform.position);
        Run(1.6f);
        // One magnet alone reaches level 1 at 3 m within 1.6 s.
        Assert.Equal(3f, bucket.transform.position.y, 1);

        // Past the combo window a second magnet no longer counts while the bucket is away.
        Click(1);
        Run(0.6f);
        Assert.Equal(MovingBucket.BucketState.Returning, bucket.currentState);
    }

    // ---- K3 gates and doors ----

    [Fact]
    public void K3_LeverOpensAndClosesMechanicalGate()
    {
        MechanicalGate gate = null;
        Lever lever = null;
        Begin(() =>
        {
            gate = Make<MechanicalGate>("Gate", new Vector3(0f, 0f, 10f));
            // The leaves start 1 m either side of the gate's centre.
            gate.leftDoor = Make("Left Leaf", new Vector3(-1f, 0f, 10f), gate.transform).transform;
            gate.rightDoor = Make("Right Leaf", new Vector3(1f, 0f, 10f), gate.transform).transform;
            gate.shakeAudio = gate.gameObject.AddComponent<AudioSource>();
            gate.shakeAudio.clip = new AudioClip("shake", 1f);
            gate.shakeAudio.loop = true;
            gate.slamSound = new AudioClip("slam", 0.5f);
            lever = MakeLever(Ahead());
            lever.onActivated.AddListener(gate.OpenGate);
            lever.onDeactivated.AddListener(gate.CloseGate);
        });
        // Opening moves the left leaf from -1 to 0.5 and the right from 1 to -0.5. They are
        // partway after 1.1 s and done by 3.1 s.
        ThrowAt(lever.transform.position);
        Run(1.1f);
        Assert.True(gate.isOpen);
        Assert.InRange(gate.leftDoor.localPosition.x, -0.99f, 0.49f);
        Run(2f);
        Assert.Equal(0.5f, gate.leftDoor.localPosition.x, 3);
        Assert.Equal(-0.5f, gate.rightDoor.localPosition.x, 3);

        // Closing returns both leaves to ±1 within 3.1 s.
        ThrowAt(lever.transform.position, 1);
        Run(3.1f);
        Assert.False(gate.isOpen);
        Assert.Equal(-1f, gate.leftDoor.localPosition.x, 3);
        Assert.Equal(1f, gate.rightDoor.localPosition.x, 3);
        // The slam ends the shake loop.
        Assert.Same(gate.slamSound, gate.shakeAudio.lastOneShot);
        Assert.False(gate.shakeAudio.isPlaying);
    }

    [Fact]
    public void K3_LeverRaisesPortcullisAndTurnsItsGears()
    {
        Portcullis portcullis = null;
        Transform gear = null;
        Lever lever = null;
        Begin(() =>
        {
            portcullis = Make<Portcullis>("Portcullis", new Vector3(0f, 0f, 10f));
            gear = Make("Gear", new Vector3(2f, 0f, 10f)).transform;
            Engine.Set(portcullis, "gears", new[] { gear });
            lever = MakeLever(Ahead());
            lever.onActivated.AddListener(portcullis.OpenGate);
            lever.onDeactivated.AddListener(portcullis.CloseGate);
        });
        // The lever's start event closed the closed gate during the wake-up: its gears turned back once.
        Quaternion rest = gear.localRotation;
        ThrowAt(lever.transform.position);
        // With the lever on, the portcullis rises 4 m in 1.6 s and the gear turns 180 degrees from
        // rest.
        Run(1.6f);
        Assert.Equal(4f, portcullis.transform.position.y, 3);
        Assert.Equal(180f, Quaternion.Angle(rest, gear.localRotation), 1);

        ThrowAt(lever.transform.position, 1);
        Run(1.6f);
        Assert.Equal(0f, portcullis.transform.position.y, 3);
    }

    /// <summary>
    /// Holds the parts BuildShutter wires. The log gathers "jam", "melted" and "extended".
    /// </summary>
    class Shutter
    {
        public ShutterDoor door;
        public ClawController[] claws;
        public SegmentedBridge bridge;
        public Lever lever;
        public List<string> log = new List<string>();
    }

    // A shutter door with two claws, iced as asked, steam on the first steamed ices, a lever and a bridge.
    // Built after Begin, so the ice starts melting once the player is up.
    static Shutter BuildShutter(int iced, int steamed)
    {
        var sh = new Shutter();
        Scene(() =>
        {
            sh.door = Make<ShutterDoor>("Shutter Door", new Vector3(0f, 0f, 20f));
            sh.door.blades = new[] { Make("Blade", new Vector3(0f, 1f, 20f), sh.door.transform).transform };
            sh.door.onJam.AddListener(() => sh.log.Add("jam"));
            sh.claws = new ClawController[2];
            for (int i = 0; i < 2; i++)
            {
                // The claws stand at x -2 and 2 as children of the door. Those with index below
                // iced get 30-health ice a metre above them, and those below steamed also get
                // steam on that ice.
                sh.claws[i] = Make<ClawController>("Claw", new Vector3(i * 4f - 2f, 0f, 20f), sh.door.transform);
                if (i >= iced) continue;
                IceTarget ice = MakeIce(sh.claws[i].transform.position + Vector3.up, 30f, sh.log);
                sh.claws[i].iceOnClaw = ice;
                if (i < steamed) MakeSteam(ice.transform.position);
            }
            sh.door.claws = sh.claws;
            sh.bridge = Make<SegmentedBridge>("Bridge", new Vector3(0f, 0f, 21f));
            // Both segments start at local z 0 inside the bridge.
            sh.bridge.segments = new[] { Make("Segment", new Vector3(0f, 0f, 21f), sh.bridge.transform).transform, Make("Segment", new Vector3(0f, 0f, 21f), sh.bridge.transform).transform };
            sh.bridge.onBridgeFullyExtended.AddListener(() => sh.log.Add("extended"));
            sh.door.attachedBridge = sh.bridge;
            sh.lever = MakeLever(Ahead());
            sh.lever.overrideMagnetHit = true;
            // A magnet hit on the lever calls the door's TryOpen.
            sh.lever.onMagnetHitOverride.AddListener(sh.door.TryOpen);
        });
        Frame();
        return sh;
    }

    /// <summary>
    /// Rotation away from identity in degrees, whatever the axis: 0 when shut and 60 when fully
    /// open in the tests below.
    /// </summary>
    static float BladeAngle(Shutter sh) => Quaternion.Angle(Quaternion.identity, sh.door.blades[0].localRotation);

    [Fact]
    public void K3_ShutterDoorOpensOnceItsClawsThaw()
    {
        Begin(() => { });
        Shutter sh = BuildShutter(2, 2);
        // Tried while both claws are iced, the door only jams.
        ThrowAt(sh.lever.transform.position);
        Assert.True(Engine.RunUntil(() => sh.log.Count > 0, 1f));
        Assert.Equal(new[] { "jam" }, sh.log);

        // Under steam both 30-health ices melt within the next second. The second lever hit then
        // opens the claws, with the blades still at 0 after 0.6 s and at 60 degrees once IsOpen.
        Run(1f);
        Assert.Equal(new[] { "jam", "melted", "melted" }, sh.log);
        ThrowAt(sh.lever.transform.position, 1);
        Run(0.6f);
        Assert.True(sh.claws[0].GetComponent<Animator>().GetBool("IsOpen"));
        Assert.Equal(0f, BladeAngle(sh), 1);
        Run(3.5f);
        Assert.True(sh.door.IsOpen);
        Assert.Equal(60f, BladeAngle(sh), 1);
    }

    [Fact]
    public void ShutterDoorStaysShutWhileOneClawIsFrozen()
    {
        Begin(() => { });
        Shutter sh = BuildShutter(2, 1);
        // Claw 0 thaws during the first second. Claw 1 has no steam, so the hit after that jams
        // and nothing opens.
        Run(1f);
        ThrowAt(sh.lever.transform.position);
        Run(4f);
        Assert.Equal(new[] { "melted", "jam" }, sh.log);
        Assert.False(sh.door.IsOpen);
        Assert.Equal(0f, BladeAngle(sh), 1);
        Assert.False(sh.claws[0].GetComponent<Animator>().GetBool("IsOpen"));
    }

    [Fact]
    public void ShutterDoorSnappedOpenMidSwingFallsSilent()
    {
        Begin(() => { });
        Shutter sh = BuildShutter(0, 0);
        AudioSource motor = sh.door.doorMotorSource = sh.door.gameObject.AddComponent<AudioSource>();
        AudioSource shake = sh.door.shakeSource = sh.door.gameObject.AddComponent<AudioSource>();
        sh.door.doorMoveLoop = new AudioClip("motor", 1f);
        sh.door.shakeLoop = new AudioClip("shake", 1f);
        // With no ice the hit opens the door, and 2.5 s in the blades are mid-swing with both
        // loops playing.
        ThrowAt(sh.lever.transform.position);
        Run(2.5f);
        Assert.InRange(BladeAngle(sh), 5f, 55f);
        Assert.True(motor.isPlaying && shake.isPlaying);

        // The load's snap cuts the swing short: its loops stop with it.
        sh.door.ForceOpen();
        Run(1f);
        Assert.Equal(60f, BladeAngle(sh), 1);
        Assert.False(motor.isPlaying || shake.isPlaying);
    }

    // ---- K4 ice, steam and valve ----

    static IceTarget MakeIce(Vector3 position, float health, List<string> log)
    {
        IceTarget ice = Make<IceTarget>("Ice", position);
        ice.iceHealth = health;
        // A solid collider with a kinematic Rigidbody. Unity sends trigger messages only when one
        // side has a Rigidbody, and the steam objects built here carry none.
        Box(ice, 1f, false);
        ice.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        ice.OnMelted.AddListener(() => log.Add("melted"));
        return ice;
    }

    // A steam stream blowing 50 heat a second through its trigger.
    static SteamStream MakeSteam(Vector3 position)
    {
        SteamStream steam = Make<SteamStream>("Steam", position);
        steam.isEmitting = true;
        steam.damagePerSecond = 50f;
        steam.damageZone = Box(steam, 2f);
        return steam;
    }

    [Fact]
    public void K4_SteamStreamMeltsIceAtACappedRate()
    {
        var log = new List<string>();
        IceTarget ice = null;
        Scene(() =>
        {
            ice = MakeIce(Vector3.zero, 20f, log);
            MakeSteam(Vector3.zero);
        });
        // 50 heat a second melts at most maxDamagePerSecond (20) a second; the scale trails the health.
        Run(0.5f);
        // 20 a second for 0.5 s takes 20 down to 10. The range leaves room above that exact value.
        Assert.InRange(ice.CurrentHealth, 10f, 12.5f);
        Assert.InRange(ice.transform.localScale.x, 0.6f, 0.9f);

        // Below 15 % it melts on its own, fires OnMelted and goes.
        Assert.True(Engine.RunUntil(() => log.Count == 1, 1f));
        Run(0.2f);
        // Unity's == treats the destroyed ice as null.
        Assert.True(ice == null);
    }

    [Fact]
    public void K4_SteamParticlesQueueHeatOnIce()
    {
        var log = new List<string>();
        IceTarget ice = null;
        ParticleSystem jet = null;
        Scene(() =>
        {
            ice = MakeIce(Vector3.zero, 20f, log);
            ice.meltAudioSource = ice.gameObject.AddComponent<AudioSource>();
            jet = Make<SteamParticleDamager>("Steam Jet", new Vector3(0f, 0f, -3f)).GetComponent<ParticleSystem>();
            // A pause panel pivoting on itself, for the Escape taps below.
            var pause = Make<PauseMenuController>("Pause Panel", Vector3.zero);
            pause.pausePanelPivot = pause.transform;
        });
        Frame();
        var hit = new ParticleCollisionEvent(Vector3.zero, Vector3.back, Vector3.forward, ice.GetComponent<Collider>());
        jet.AddCollisionEvent(ice.gameObject, hit, hit, hit);
        Frame();
        // 30 heat queued; a frame takes at most 20/60 of it, and the queue cools at 50 a second.
        Assert.Equal(20f - 20f / 60f, ice.CurrentHealth, 2);
        // Paused (Escape) with heat queued, the ice waits; unpaused, its melt sound comes back.
        Tap(KeyCode.Escape);
        Run(0.6f);
        Tap(KeyCode.Escape);
        Run(0.3f);
        Assert.InRange(ice.meltAudioSource.volume, 0.01f, 1f);
        Run(0.7f);
        // Once running again, the queued heat keeps melting and leaves 10.5 to 12.5 health, with
        // no melt event yet.
        Assert.InRange(ice.CurrentHealth, 10.5f, 12.5f);
        Assert.Empty(log);
    }

    [Fact]
    public void K4_ValveSpinDrivesSteamPipe()
    {
        SpinValve valve = null;
        SteamPipe pipe = null;
        Begin(() =>
        {
            valve = Make<SpinValve>("Valve", Ahead());
            Box(valve);
            valve.handle = Make("Wheel", Ahead(), valve.transform).transform;
            pipe = Make<SteamPipe>("Pipe", new Vector3(0f, 3f, 5f));
            pipe.steamEffect = Make<ParticleSystem>("Steam", new Vector3(0f, 3f, 5f), pipe.transform);
            pipe.audioSource = pipe.gameObject.AddComponent<AudioSource>();
            pipe.steamLoop = new AudioClip("Hiss", 2f);
            valve.OnSpinStart.AddListener(pipe.OpenValve);
            valve.OnValveUpdate.AddListener(pipe.SetIntensity);
            valve.OnSpinStop.AddListener(pipe.CloseValve);
        });
        // Emission is off until the valve spins.
        Assert.False(pipe.steamEffect.emission.enabled);
        ThrowAt(valve.transform.position);
        // About 1 s after the hit the spin is down from 360 to 260 of 1000.
        Assert.True(Engine.RunUntil(() => pipe.steamEffect.isEmitting, 1f));
        Run(1f);
        Assert.True(pipe.steamEffect.isEmitting);
        Assert.InRange(pipe.steamEffect.emission.rateOverTime.constant, 2f, 3.2f);
        // The volume range 0.2 to 0.32 brackets 0.26, the spin of 260 out of 1000.
        Assert.InRange(pipe.audioSource.volume, 0.2f, 0.32f);
        Assert.NotEqual(0f, valve.handle.localEulerAngles.z);

        // The spin fell 100 in that second. At that rate the remaining 260 runs out about 2.6 s
        // later, inside the 3.5 s wait, and then the steam and the hiss have stopped.
        Run(3.5f);
        Assert.False(pipe.steamEffect.isPlaying || pipe.steamEffect.emission.enabled);
        Assert.False(pipe.audioSource.isPlaying);
    }

    static PlayerVitals MakePlayer(Vector3 position)
    {
        PlayerVitals player = Make<PlayerVitals>("Player", position);
        // Tagged Player with a CharacterController, as a stand-alone body without the rig that
        // Begin builds.
        player.tag = "Player";
        player.gameObject.AddComponent<CharacterController>();
        return player;
    }

    [Fact]
    public void K4_SteamVentsHurtThePlayer()
    {
        PlayerVitals runner = null, bystander = null;
        Scene(() =>
        {
            SteamAnomaly pattern = Make<SteamAnomaly>("Pattern Vent", Vector3.zero);
            pattern.currentMode = SteamAnomaly.SteamMode.Pattern;
            pattern.patternActiveDuration = 1f;
            pattern.patternInactiveDuration = 1f;
            runner = MakePlayer(new Vector3(0f, 0f, 2f));
            // 20 m off, far enough that the pattern vent leaves the bystander alone, as its 75
            // below shows.
            SteamAnomaly random = Make<SteamAnomaly>("Random Vent", new Vector3(20f, 0f, 0f));
            random.timeBetweenEruptions = new Vector2(1f, 2f);
            random.randomEruptionDuration = 1f;
            bystander = MakePlayer(new Vector3(20f, 0f, 2f));
        });
        // The pattern vent blows 1 s (25 damage a second), rests 1 s, blows again.
        Run(1.05f);
        // One second at 25 a second takes 25, leaving 75.
        Assert.Equal(75f, runner.currentHealth, 0);
        Run(1f);
        Assert.Equal(75f, runner.currentHealth, 0);
        Run(1.1f);
        // The second burst starts at 2 s and has run its full second by 3.15 s, taking health to
        // 50.
        Assert.Equal(50f, runner.currentHealth, 0);
        // The random vent has blown once for 1 s after a pause of 1 to 2 s.
        Assert.Equal(75f, bystander.currentHealth, 0);
    }

    // ---- K5 bridges ----

    [Fact]
    public void K5_MagnetOnWeakPointDropsBridge()
    {
        PhysicsSnapBridge bridge = null;
        BridgeHitZone weakPoint = null;
        Begin(() =>
        {
            bridge = Make<PhysicsSnapBridge>("Snap Bridge", new Vector3(0f, 1.6f, 5f));
            bridge.gameObject.AddComponent<Rigidbody>();
            bridge.stopYLevel = 0.5f;
            weakPoint = Make<BridgeHitZone>("Weak Point", new Vector3(0f, 1.6f, 5f), bridge.transform);
            // A solid 0.5 m box straight ahead at eye height, so a plain Click(0) hits it.
            Box(weakPoint, 0.5f, false);
            weakPoint.bridgeMainScript = bridge;
        });
        Assert.False(bridge.isFallen);
        Click(0);
        // The hit drops the bridge and disables the weak point. The bridge lands exactly at
        // stopYLevel 0.5 and turns kinematic.
        Assert.True(Engine.RunUntil(() => bridge.isFallen, 1f));
        Assert.False(weakPoint.enabled);

        Run(1.5f);
        Assert.Equal(0.5f, bridge.transform.position.y);
        Assert.True(bridge.GetComponent<Rigidbody>().isKinematic);
    }

    [Fact]
    public void K5_LeverUnfoldsCascadeBridge()
    {
        CascadeBridge cascade = null;
        Lever lever = null;
        Begin(() =>
        {
            cascade = Make<CascadeBridge>("Cascade Bridge", new Vector3(0f, 0f, 10f));
            cascade.segments = new Transform[3];
            // The segments sit at z 10, 12 and 14. They start raised at pitch 90 and lie flat at 0
            // when open.
            for (int i = 0; i < 3; i++) cascade.segments[i] = Make("Segment", new Vector3(0f, 0f, 10f + 2f * i), cascade.transform).transform;
            lever = MakeLever(Ahead());
            lever.onActivated.AddListener(cascade.OpenBridge);
            lever.onDeactivated.AddListener(cascade.CloseBridge);
        });
        Assert.Equal(90f, Pitch(cascade.segments[2]), 1);
        ThrowAt(lever.transform.position);
        // Each segment starts 0.1 s after the one before it.
        Assert.True(Engine.RunUntil(() => lever.isOn, 1f));
        Run(0.25f);
        Assert.True(Pitch(cascade.segments[0]) < Pitch(cascade.segments[2]) - 10f);
        Run(1f);
        foreach (Transform segment in cascade.segments) Assert.Equal(0f, Pitch(segment), 1);

        ThrowAt(lever.transform.position, 1);
        Run(1.6f);
        foreach (Transform segment in cascade.segments) Assert.Equal(90f, Pitch(segment), 1);
    }

    [Fact]
    public void K5_OpenedDoorExtendsSegmentedBridge()
    {
        Begin(() => { });
        Shutter sh = BuildShutter(0, 0);
        ThrowAt(sh.lever.transform.position);
        // Claws 1.1 s, a 0.4 s pause, blades 2 s; then the segments go 0.5 s apart for 1.5 s each.
        Run(4.5f);
        Assert.True(sh.bridge.IsExtended);
        Transform[] segments = sh.bridge.segments;
        Assert.InRange(segments[0].localPosition.z, 0.1f, 2.9f);
        Assert.True(segments[1].localPosition.z < segments[0].localPosition.z);
        Assert.Empty(sh.log);

        Run(1.5f);
        // Each segment extends 3 m beyond the one before: 3 and 6. "extended" is logged only once
        // both are out.
        Assert.Equal(3f, segments[0].localPosition.z, 3);
        Assert.Equal(6f, segments[1].localPosition.z, 3);
        Assert.Equal(new[] { "extended" }, sh.log);
    }

    // ---- loading a save (SaveManager's calls) ----

    [Fact]
    public void LoadedStatesSnapInPlace()
    {
        // Built with Scene alone, with no player in the scene.
        Shutter sh = BuildShutter(2, 0);
        var log = new List<string>();
        IceTarget gone = null, sliver = null;
        IndustrialElevator lift = null;
        Lever insideLever = null;
        Scene(() =>
        {
            gone = MakeIce(new Vector3(10f, 0f, 0f), 20f, log);
            sliver = MakeIce(new Vector3(12f, 0f, 0f), 20f, log);
            lift = Make<IndustrialElevator>("Elevator", Vector3.zero);
            lift.mover = Make("Cabin", new Vector3(0f, 0f, 30f)).transform;
            lift.pointA = Make("Point A", new Vector3(0f, 0f, 30f)).transform;
            lift.pointB = Make("Point B", new Vector3(0f, 6f, 30f)).transform;
            insideLever = lift.insideLever = MakeLever(new Vector3(0f, 1f, 30f), log);
        });
        Frame();
        sh.door.ForceOpen();
        gone.ForceLoadState(0f);
        // 2 of 20 is 10 %, below the 15 % at which ice melts on its own.
        sliver.ForceLoadState(2f);
        lift.ForceState(true);

        Assert.True(sh.door.IsOpen);
        // ForceOpen also thaws both iced claws and plays their Open state.
        Assert.False(sh.claws[0].IsFrozen || sh.claws[1].IsFrozen);
        Assert.Equal("Open", sh.claws[1].GetComponent<Animator>().lastPlayed);
        Assert.False(gone.gameObject.activeSelf);
        Assert.True(insideLever.isOn);

        // Ice loaded below 15 % melts away on its own; the lever moved without its events.
        Run(0.3f);
        Assert.True(sliver == null);
        // The "off" is the inside lever's start-up event. The two "melted" entries come from gone
        // and sliver, the only ices on this log.
        Assert.Equal(new[] { "off", "melted", "melted" }, log);
    }

    // ---- K6 circuit charger ----

    [Fact]
    public void K6_PulseChargesBothSlottedMagnets()
    {
        Circuit c = BuildCircuit(true);
        ThrowAt(c.slot1.transform.position);
        ThrowAt(c.slot2.transform.position, 1);
        Run(0.8f);
        ThrowAt(c.panel.position);
        Run(0.5f);
        // While the pulse runs, both slotted magnets are locked and not yet charged.
        Assert.True(c.magnet1.IsLocked && c.magnet2.IsLocked);
        Assert.False(c.magnet1.isCharged);

        Assert.True(Engine.RunUntil(() => c.log.Contains("charged"), 6f));
        Run(0.3f);
        foreach (Magnet m in new[] { c.magnet1, c.magnet2 })
        {
            // Charged, unlocked and dynamic, each magnet is sent upward out of its slot, leaving
            // both slots empty.
            Assert.True(m.isCharged);
            Assert.False(m.IsLocked || m.RigidBody.isKinematic);
            Assert.True(m.RigidBody.linearVelocity.y > 0f);
        }
        Assert.False(c.slot1.IsFilled || c.slot2.IsFilled);
        Assert.Equal(new[] { "off", "on", "charged" }, c.log);
    }

    [Fact]
    public void K6_PulseFizzlesAtAnEmptySlot()
    {
        Circuit c = BuildCircuit(false);
        ThrowAt(c.slot1.transform.position);
        Run(0.8f);
        // The lever here has no condition: the hit turns it on with only slot1 filled and sends
        // the pulse anyway.
        ThrowAt(c.lever.transform.position, 1);
        Run(6f);
        // The pulse fizzles: the effect plays, the main ball is hidden and no "charged" is logged.
        // The slotted magnet stays in its slot, unlocked and uncharged.
        Assert.True(c.charger.fizzleVFX.isPlaying);
        Assert.False(c.charger.mainBallVisual.gameObject.activeSelf);
        Assert.False(c.magnet1.isCharged || c.magnet1.IsLocked);
        Assert.True(c.slot1.IsFilled);
        Assert.Equal(new[] { "off", "on" }, c.log);
    }
}
