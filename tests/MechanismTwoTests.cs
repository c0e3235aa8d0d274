/*
 * Runs the level's mechanism components through short simulated scenes: each test builds its
 * objects in a Scene or Begin callback, advances time with Run, Walk or Engine.RunUntil, and
 * asserts on positions, counts, scales and flags. The static helpers build shared fixtures, such
 * as a disabled prefab template, a kinematic belt, a bucket with empty pivot and blocker
 * transforms, a fan, pistons and a press, and they find spawned copies by their Unity clone name.
 * Tests that need the magnets and player controller use Begin, whose returned controller exposes
 * both magnets and its own transform. Input goes through Engine axes, Click, ThrowAt and Tap.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The class has no instance fields: each test keeps its handles in locals that its scene callback
/// captures and assigns.
/// </summary>
public class MechanismTwoTests : EngineTest
{
    /// <summary>A prefab asset: kept under an inactive holder, so only its copies live.</summary>
    static GameObject Prefab(Component part)
    {
        // The holder is disabled before the part is parented, so the template is never active in
        // the scene while still being a valid object to copy.
        var assets = new GameObject("Assets");
        assets.SetActive(false);
        // Passing false keeps the part's local pose, so the template sits at the holder's origin
        // and only its rotation and components matter to copies.
        part.transform.SetParent(assets.transform, false);
        return part.gameObject;
    }

    /// <summary>
    /// Instantiate names each copy after its source with "(Clone)" appended, and FindObjectsOfType
    /// skips inactive objects by default, so the disabled template itself is never counted and
    /// destroyed copies drop out.
    /// </summary>
    static Rigidbody[] Copies(string name) => Object.FindObjectsOfType<Rigidbody>().Where(b => b.name == name + "(Clone)").ToArray();

    /// <summary>The player as the game has it, with its death handler; it walks with the Vertical axis.</summary>
    static GameObject Player(Vector3 position) => Walker(position).AddComponent<PlayerDeathHandler>().gameObject;

    static void Walk(float axis, float seconds)
    {
        // Walk zeroes the axis when it ends, so any later Run leaves the walker standing still.
        Engine.SetAxis("Vertical", axis);
        Run(seconds);
        Engine.SetAxis("Vertical", 0f);
    }

    static ConveyorCombined Belt()
    {
        var belt = GameScene.Solid("Belt", Vector3.zero, new Vector3(2f, 0.5f, 10f)).gameObject.AddComponent<ConveyorCombined>();
        // Kinematic, so the belt neither falls nor is pushed by what rides on it; it spans z from
        // -5 to 5 at the origin.
        belt.GetComponent<Rigidbody>().isKinematic = true;
        belt.direction = ConveyorCombined.RelativeDirection.Forward;
        belt.speed = 4f;
        return belt;
    }

    static CoalBucket Bucket(Vector3 position)
    {
        var bucket = Trigger("Bucket", position, new Vector3(2f, 2f, 2f)).gameObject.AddComponent<CoalBucket>();
        // Both transforms are new objects at the world origin, so the blocker starts at y 0, and
        // tests read its rise against that.
        bucket.bucketPivot = new GameObject("Pivot").transform;
        bucket.frontBlocker = new GameObject("Blocker").transform;
        return bucket;
    }

    [Fact]
    public void K7_CoalFillsBothBucketsAndSolvesThePuzzle()
    {
        PachinkoPuzzleManager puzzle = null;
        var buckets = new CoalBucket[2];
        Scene(() =>
        {
            Floor(20f);
            GameObject coal = Prefab(Crate("Coal", Vector3.zero, 0.3f));
            // The tag is set on the template, so every copy carries "Coal".
            coal.tag = "Coal";
            puzzle = new GameObject("Puzzle").AddComponent<PachinkoPuzzleManager>();
            puzzle.bridge = new GameObject("Bridge").transform;
            puzzle.blockingDoor = new GameObject("Door").transform;
            puzzle.blockingDoor.position = new Vector3(0f, 4f, 5f);
            puzzle.doorOpenedPoint = new GameObject("Door Opened").transform;
            puzzle.spawners = new HorizontalCoalSpawner[2];
            for (int i = 0; i < 2; i++)
            {
                // Index 0 is the left bucket at x -3; index 1 sits at x 3.
                buckets[i] = Bucket(new Vector3(i == 0 ? -3f : 3f, 1f, 0f));
                buckets[i].puzzleManager = puzzle;
                buckets[i].isLeftBucket = i == 0;
                var pipe = new GameObject("Pipe").AddComponent<HorizontalCoalSpawner>();
                // Euler(90, 0, 0) turns the pipe's forward axis straight down, and it sits 0.5
                // above its bucket's centre, so coal drops into the bucket below it.
                pipe.transform.SetPositionAndRotation(buckets[i].transform.position + Vector3.up * 0.5f, Quaternion.Euler(90f, 0f, 0f));
                pipe.coalPrefab = coal;
                pipe.startActive = true;
                pipe.spawnInterval = 1f;
                // Equal minimum and maximum give every copy the same push, which keeps the drop
                // timing the same for both pipes.
                pipe.minForce = pipe.maxForce = 1f;
                puzzle.spawners[i] = pipe;
            }
        });

        // A coal each second in each bucket; the third in each solves it.
        Run(1.5f);
        // At 1.5 s each bucket has had at most two coals, one short of the three the test relies
        // on.
        Assert.False(puzzle.IsSolved);
        Run(3.5f);
        Assert.True(puzzle.IsSolved);
        // By 5 s in all each pipe has dropped three coals, so exactly six copies exist.
        Assert.Equal(6, Copies("Coal").Length);
        // The solved puzzle is expected to turn the bridge to a yaw of 90 degrees, checked to one
        // decimal place.
        Assert.Equal(90f, puzzle.bridge.localEulerAngles.y, 1);
        // The door starts at (0, 4, 5), so this passes only if the door was moved onto the opened
        // point.
        Assert.True(Vector3.Distance(puzzle.doorOpenedPoint.position, puzzle.blockingDoor.position) < 0.01f);
        // Each blocker rose by its offset once, when its bucket turned full.
        foreach (CoalBucket bucket in buckets) Assert.Equal(1.5f, bucket.frontBlocker.position.y, 3);
    }

    [Fact]
    public void K7_ConveyorSpawnerDropsItsPrefabsOnItsTimer()
    {
        GameObject can = null;
        Scene(() =>
        {
            Floor(20f);
            var spawner = new GameObject("Spawner").AddComponent<ConveyorSpawner>();
            spawner.transform.position = new Vector3(0f, 2f, 0f);
            // The template lies under the disabled holder at its origin; only its rotation is
            // tested against the copy.
            can = Prefab(Crate("Can", Vector3.zero));
            can.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            spawner.trashPrefabs = new[] { can };
            spawner.spawnInterval = 2f;
        });

        // With a 2 s interval the first copy is expected between 0.9 s and 1.1 s, not before.
        Run(0.9f);
        Assert.Empty(Copies("Can"));
        Run(0.2f);
        Rigidbody first = Assert.Single(Copies("Can"));
        // The copy is checked to land within 1 of the spawner's x of 0.
        Assert.InRange(first.position.x, -1f, 1f);
        // Flat: only spun about the prefab's own Z, so its forward stays the prefab's.
        Assert.True(Vector3.Angle(can.transform.forward, first.transform.forward) < 0.1f);
        Run(2f);
        // By 3.1 s a second copy has appeared, one interval after the first.
        Assert.Equal(2, Copies("Can").Length);
    }

    [Fact]
    public void K7_BeltCarriesBodiesToTheSinkThatKeepsIgnoredTags()
    {
        Rigidbody player = null;
        Scene(() =>
        {
            Belt();
            // The sink sits on the belt's far end, which runs to z 5, at the same depth as the
            // player's start.
            Trigger("Sink", new Vector3(0f, 1.3f, 4.5f), new Vector3(2f, 2f, 1f)).gameObject.AddComponent<ConveyorDespawner>();
            // The spawner drops a can rolled about its axis at a random angle.
            var spawner = new GameObject("Spawner").AddComponent<ConveyorSpawner>();
            // The spawner is 1 above the belt near its near end at z -4, so copies land on the
            // belt and ride toward the sink.
            spawner.transform.position = new Vector3(0f, 1f, -4f);
            GameObject can = Prefab(Crate("Can", Vector3.zero));
            can.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            spawner.trashPrefabs = new[] { can };
            spawner.spawnInterval = 10f;
            // The player stands in the sink.
            player = Player(new Vector3(0.5f, 1.3f, 4.5f)).GetComponent<Rigidbody>();
        });

        Run(2.5f);
        // At 2.5 s the single can has passed the belt's middle on its way to the sink.
        Assert.True(Assert.Single(Copies("Can")).position.z > 0f);
        Run(2f);
        Assert.Empty(Copies("Can"));
        // Unity's overloaded == reports a destroyed object as null, so this checks that the sink
        // left the player alive.
        Assert.True(player != null);
        // The belt does not carry the player.
        Assert.Equal(4.5f, player.position.z, 2);
    }

    [Fact]
    public void BucketCountsEachCoalOnceAndMovesItsBlockerOnlyWhenFullnessChanges()
    {
        CoalBucket bucket = null;
        Scene(() =>
        {
            bucket = Bucket(new Vector3(0f, 1f, 0f));
            bucket.requiredCoalAmount = 2;
            // A floor under the left half only: coal on the right falls through.
            GameScene.Solid("Bucket Floor", new Vector3(-0.5f, -0.5f, 0f), new Vector3(1f, 1f, 2f));
            Crate("Coal", new Vector3(0.5f, 3f, 0f), 0.3f).tag = "Coal";
            Rigidbody two = Crate("Coal", new Vector3(-0.5f, 7f, 0f), 0.3f);
            two.tag = "Coal";
            // The child collider is also tagged Coal, so this coal enters the trigger with two
            // colliders yet must count once.
            GameScene.Solid("Second Collider", Vector3.zero, Vector3.one * 0.2f).transform.SetParent(two.transform, false);
            two.transform.GetChild(0).tag = "Coal";
            // Drop heights set the order of arrival: the right coals from 20 and 45 pass through
            // first, and the left coal from 52 lands last.
            Crate("Coal", new Vector3(-0.5f, 52f, 0f), 0.3f).tag = "Coal";
            Crate("Coal", new Vector3(0.5f, 20f, 0f), 0.3f).tag = "Coal";
            Crate("Coal", new Vector3(0.5f, 45f, 0f), 0.3f).tag = "Coal";
        });

        // One coal in and out, one with two colliders in: below the count, the blocker stays.
        Run(1.2f);
        // Only one coal is resting inside after 1.2 s, below the count of 2, so the blocker must
        // still be at its start.
        Assert.Equal(0f, bucket.frontBlocker.position.y, 3);
        // A fast coal falling through fills it for a moment: the blocker starts up and comes back open.
        Run(1.5f);
        Assert.Equal(0f, bucket.frontBlocker.position.y, 3);
        // Another does the same, and the last coal lands while the blocker is coming down: it closes.
        Run(1.5f);
        // The blocker ends at 1.5, the same rise the puzzle test expects once a bucket is full.
        Assert.Equal(1.5f, bucket.frontBlocker.position.y, 3);
    }

    [Fact]
    public void DespawnerSparesAChildOfThePlayerAndRemovesTheWholeBodyOfAChild()
    {
        Rigidbody player = null, crate = null;
        Scene(() =>
        {
            // The 4-unit sink at the origin encloses both bodies, which have gravity off so they
            // stay inside.
            Trigger("Sink", Vector3.zero, Vector3.one * 4f).gameObject.AddComponent<ConveyorDespawner>();
            foreach (string tag in new[] { "Player", "Untagged" })
            {
                // The tag goes on the body; its collider is the child Part created below, which is
                // not given that tag here.
                var body = new GameObject("Body") { tag = tag }.AddComponent<Rigidbody>();
                body.useGravity = false;
                GameScene.Solid("Part", Vector3.zero, Vector3.one).transform.SetParent(body.transform, false);
                if (tag == "Player") player = body;
                else crate = body;
            }
        });

        Run(0.1f);
        Assert.True(player != null);
        // The crate body itself is gone, not just the child collider that entered the sink.
        Assert.True(crate == null);
    }

    static IndustrialFan Fan(Vector3 position)
    {
        var fan = new GameObject("Fan").AddComponent<IndustrialFan>();
        fan.transform.position = position;
        // Tests expect bodies held within 0.5 of this height.
        fan.zoneHeight = 5f;
        return fan;
    }

    [Fact]
    public void K8_RunningFanLiftsBodiesAndTheWalkerAlongItsAxis()
    {
        Rigidbody crate = null;
        GameObject player = null;
        Scene(() =>
        {
            Floor(20f);
            Fan(Vector3.zero);
            // The crate rests beside the fan's axis at x 0.5, where it is expected to be lifted
            // along with the walker.
            crate = Crate("Crate", new Vector3(0.5f, 0.25f, 0f));
            player = Player(new Vector3(0f, 1f, -3f));
        });

        // A short walk from z -3 carries the player over the fan at the origin; he then stands
        // there for 3 s.
        Walk(1f, 0.4f);
        Run(3f);
        // Held near the zone's height.
        Assert.InRange(crate.position.y, 4.5f, 5.5f);
        Assert.InRange(player.transform.position.y, 3f, 6.5f);
    }

    [Fact]
    public void K8_FanRotatorTurnsAtItsRpm()
    {
        FanRotator rotor = null;
        Scene(() => rotor = new GameObject("Rotor").AddComponent<FanRotator>());

        Run(0.25f);
        // A quarter turn in 0.25 s means the default rate expected is 360 degrees a second, one
        // turn a second.
        Assert.Equal(90f, rotor.transform.localEulerAngles.z, 0);
    }

    [Fact]
    public void K8_LethalFanBladesKillThePlayer()
    {
        GameObject player = null;
        Scene(() =>
        {
            Floor(20f);
            // One blade set is a trigger 2 ahead of the player along z; the other is a solid
            // collider 2 to his side along x.
            Trigger("Blades", new Vector3(0f, 1f, 2f), Vector3.one).gameObject.AddComponent<LethalFan>();
            GameScene.Solid("Solid Blades", new Vector3(2f, 1f, 0f), Vector3.one).gameObject.AddComponent<LethalFan>();
            player = Player(new Vector3(0f, 1f, 0f));
        });

        // Killed at the blades and put back at the start, from where he walks on a little.
        Walk(1f, 0.25f);
        Assert.InRange(player.transform.position.z, 0f, 1f);

        // Solid blades kill through the collision.
        Engine.SetAxis("Horizontal", 1f);
        Run(0.25f);
        // Being back near x 0 after 0.25 s shows he was killed and returned to his start.
        Assert.InRange(player.transform.position.x, 0f, 1f);
    }

    [Fact]
    public void K10_ImpactTargetFiresItsEventOnce()
    {
        Rigidbody crate = null;
        var pmc = Begin(() =>
        {
            // The fan at x -5 lies away from the target, so only its toggle links it to the hit.
            IndustrialFan fan = Fan(new Vector3(-5f, 0f, 0f));
            crate = Crate("Crate", new Vector3(-5f, 0.25f, 0f));
            var target = GameScene.Solid("Target", new Vector3(0f, 1.6f, 5f), Vector3.one).gameObject.AddComponent<ImpactTarget>();
            target.OnHit.AddListener(fan.Toggle);
        });
        // Before any throw, the running fan has already lifted the crate above 4.
        Assert.True(crate.position.y > 4f);

        // The left magnet's hit switches the fan off; the right one's fires nothing, so it stays off.
        Click(0);
        Run(5f);
        // A crate at 0.25 is resting on the floor, so the fan was switched off.
        Assert.Equal(0.25f, crate.position.y, 2);
        Click(1);
        Run(3f);
        // The target's front face is at z 4.5, so the right magnet is short of it.
        Assert.True(pmc.RightMagnet.transform.position.z < 4.5f);
        // Had the right magnet toggled the fan again, it would have been lifting the crate by now.
        Assert.Equal(0.25f, crate.position.y, 2);
    }

    static PistonController Piston(float x, float phase)
    {
        var piston = GameScene.Solid("Piston", Vector3.zero, Vector3.one).gameObject.AddComponent<PistonController>();
        piston.closedPoint = new GameObject("Closed").transform;
        // The closed point is at y 4 and the open point at y 2, so a piston reaches lower when
        // out.
        piston.closedPoint.position = new Vector3(x, 4f, 0f);
        piston.openPoint = new GameObject("Open").transform;
        piston.openPoint.position = new Vector3(x, 2f, 0f);
        piston.phaseOffset = phase;
        // Three half-second stages plus the 1 s reset, together with the 0.5 s stage left over,
        // make the 3 s cycle described below.
        piston.moveDuration = piston.openWait = piston.closedWait = 0.5f;
        piston.globalResetTime = 1f;
        return piston;
    }

    [Fact]
    public void K9_PistonsCycleOutOfPhaseAndCrushThePlayer()
    {
        PistonController a = null, b = null;
        GameObject player = null;
        Scene(() =>
        {
            Floor(20f);
            a = Piston(0f, 2f);
            b = Piston(3f, 0.5f);
            player = Player(new Vector3(0f, 1f, -3f));
            player.AddComponent<PlayerCrushDetector>();
        });

        // Cycles of 3 s: out 0.5 s, wait 0.5 s, in 0.5 s, wait 0.5 s, then the shared 1 s reset.
        Run(1.6f);
        // At 1.6 s piston a is out at y 2 while b is in at y 4.
        Assert.Equal(2f, a.transform.position.y, 2);
        Assert.Equal(4f, b.transform.position.y, 2);
        Run(1.6f);
        // 1.6 s later the two have swapped places.
        Assert.Equal(4f, a.transform.position.y, 2);
        Assert.Equal(2f, b.transform.position.y, 2);

        // The player waits under the retracted piston; it comes out on him.
        Walk(1f, 0.43f);
        Assert.InRange(player.transform.position.z, -0.5f, 0.5f);
        Run(1.2f);
        // Back at z -3 shows the piston crushed him and he was returned to his start.
        Assert.Equal(-3f, player.transform.position.z, 1);
    }

    [Fact]
    public void K9_ResetCoordinatorSoundsAtEachPistonOnTheSharedReset()
    {
        // The clip lasts 0.5 s, so a sound counts as playing only shortly after it starts.
        var clip = new AudioClip("reset", 0.5f);
        PistonResetCoordinator coordinator = null;
        Scene(() =>
        {
            coordinator = new GameObject("Pistons").AddComponent<PistonResetCoordinator>();
            coordinator.pistons = new[] { Piston(0f, 0f), Piston(3f, 0.8f) };
            coordinator.resetClip = clip;
        });
        // Counts every AudioSource in the scene playing this clip, whichever object holds it.
        int Sounds() => Object.FindObjectsOfType<AudioSource>().Count(s => s.clip == clip && s.isPlaying);

        // Cycles of 3 s ending in the 1 s reset: the second piston is in it from 1.2 s, the first
        // (still closing) only from 2 s.
        Run(1.4f);
        // At 1.4 s the second piston is already in its reset, yet nothing plays, so the sound is
        // expected only once both are in it, at 2 s.
        Assert.Equal(0, Sounds());
        Run(0.7f);
        // At 2.1 s both clips began 0.1 s ago and are still playing, one per piston.
        Assert.Equal(2, Sounds());
        Run(3f);
        // 3 s later both are at the same point of their next cycle, so two sounds play again.
        Assert.Equal(2, Sounds());

        // A new reset time set on the second piston, as a wired event would, reaches both.
        coordinator.pistons[1].SetResetTime(2f);
        // The assertion checks the first piston too, though only the second was called.
        Assert.All(coordinator.pistons, p => Assert.Equal(2f, p.globalResetTime));
    }

    [Fact]
    public void K9_WeightOnThePlatePressesThePiston()
    {
        PhysicalPiston piston = null;
        int lowered = 0;
        Scene(() =>
        {
            piston = GameScene.Solid("Plate", new Vector3(0f, 1f, 0f), new Vector3(2f, 0.2f, 2f)).gameObject.AddComponent<PhysicalPiston>();
            piston.onPistonLowered.AddListener(() => lowered++);
            // A 30 kg crate of size 1 drops onto the plate from 1 above it.
            Crate("Scrap", new Vector3(0f, 2f, 0f), 1f, 30f);
        });

        Run(2f);
        // No lowering is expected within the first 2 s, though the crate has landed by then.
        Assert.Equal(0, lowered);
        Run(3f);
        // The event fires once by 5 s and not again.
        Assert.Equal(1, lowered);
        Run(2f);
        // By 7 s the plate has sunk from y 1 to y -9.
        Assert.Equal(-9f, piston.transform.position.y, 2);
    }

    static HydraulicPress Press()
    {
        var press = GameScene.Solid("Press", new Vector3(0f, 4f, 0f), new Vector3(2f, 1f, 2f)).gameObject.AddComponent<HydraulicPress>();
        press.GetComponent<Rigidbody>().isKinematic = true;
        // From y 4 a drop of 3 brings the press's centre to y 1 and its bottom face to y 0.5.
        press.dropDistance = 3f;
        press.waitAtTop = 0.5f;
        press.riseDuration = 1f;
        return press;
    }

    [Fact]
    public void K9_LoopingPressSquashesWhatIsUnderIt()
    {
        HydraulicPress press = null;
        Rigidbody crate = null;
        Scene(() =>
        {
            Floor(20f);
            press = Press();
            // The crate is 1.6 tall, resting with its top at 1.6, above where the lowered press
            // reaches.
            crate = Crate("Crate", new Vector3(0f, 0.8f, 0f), 1.6f);
        });

        Run(0.4f);
        // At 0.4 s the press is still inside its 0.5 s wait at the top.
        Assert.Equal(4f, press.transform.position.y, 2);
        Run(0.4f);
        Assert.Equal(1f, press.transform.position.y, 2);
        // The squash is expected as scale: 0.15 in height and 1.5 in width, to three places.
        Assert.Equal(0.15f, crate.transform.localScale.y, 3);
        Assert.Equal(1.5f, crate.transform.localScale.x, 3);
        // Up again and round: the loop goes on.
        Run(1.4f);
        // With a 1 s rise the press is back at the top by 2.2 s in all.
        Assert.Equal(4f, press.transform.position.y, 2);
        Run(0.4f);
        Assert.Equal(1f, press.transform.position.y, 2);
    }

    [Fact]
    public void K9_MagnetInTheSlotJamsThePress()
    {
        HydraulicPress press = null;
        Begin(() =>
        {
            press = Press();
            // The press stands at x 4, away from the slot, so the magnet reaches the slot without
            // hitting it.
            press.transform.position = new Vector3(4f, 4f, 5f);
            press.canBeJammed = true;
            press.jamDuration = 1f;
            var slot = Trigger("Slot", new Vector3(0f, 1.6f, 5f), Vector3.one * 0.5f).gameObject.AddComponent<PistonJamSlot>();
            slot.attachedPress = press;
        });
        // Thrown as the press starts to rise: it stops for the jam's second, then goes on.
        Assert.True(Engine.RunUntil(() => press.transform.position.y < 1.01f, 2f));
        // The press rises for 0.3 s before the throw.
        Run(0.3f);
        Click(0);
        Run(0.5f);
        float y = press.transform.position.y;
        // Mid-way up: already off the bottom, yet not back at the top.
        Assert.InRange(y, 1.2f, 3.8f);
        Run(0.5f);
        // Unchanged a half-second later, because the jam holds the press.
        Assert.Equal(y, press.transform.position.y, 3);
        Run(0.6f);
        // Once the 1 s jam ends, the press climbs again.
        Assert.True(press.transform.position.y > y + 0.3f);
    }

    [Fact]
    public void K9_GiantCrusherKillsThePlayerAndCrushesLooseDebrisOnly()
    {
        Rigidbody scrap = null, concrete = null;
        var pmc = Begin(() =>
        {
            var crusher = GameScene.Solid("Crusher", new Vector3(0f, 1f, 3f), new Vector3(6f, 2f, 1f)).gameObject.AddComponent<GiantCrusher>();
            // Without gravity and with a mass of 1000, the crusher stays where it was placed
            // instead of falling or being knocked away.
            crusher.GetComponent<Rigidbody>().useGravity = false;
            crusher.GetComponent<Rigidbody>().mass = 1000f;
            crusher.rotatingCylinder = new GameObject("Cylinder").transform;
            scrap = Crate("Scrap", new Vector3(-2f, 3f, 3f));
            concrete = Crate("Block", new Vector3(2f, 3f, 3f));
            // The Concrete tag is what separates this block from the scrap in the assertions
            // below.
            concrete.tag = "Concrete";
        });
        // Kept so the assertion below can check the magnet survived hitting the crusher.
        Magnet magnet = pmc.LeftMagnet;
        // The magnet bounces off the crusher.
        Click(0);
        Run(0.5f);

        // Killed at the crusher, the player is back at the start after the death cinematic.
        Walk(1f, 0.4f);
        Run(0.6f);
        // The controller at z 0 is back at its start after being killed.
        Assert.Equal(0f, pmc.transform.position.z, 2);
        Assert.True(scrap == null);
        Assert.True(concrete != null && magnet != null);
    }

    [Fact]
    public void K10_FloorButtonPressedWhileACrateRidesOverIt()
    {
        FloorButton button = null;
        GameObject lamp = null;
        Scene(() =>
        {
            Belt();
            // At belt speed 4 the crate, starting at z -4, takes about a second to reach the
            // button at z 0.
            Crate("Crate", new Vector3(0f, 0.5f, -4f));
            // The button spans z -0.5 to 0.5 across the belt.
            button = Trigger("Button", new Vector3(0f, 0.75f, 0f), new Vector3(2f, 0.5f, 1f)).gameObject.AddComponent<FloorButton>();
            button.buttonPad = new GameObject("Pad").transform;
            lamp = new GameObject("Lamp");
            lamp.SetActive(false);
            button.onActivated.AddListener(() => lamp.SetActive(true));
            button.onDeactivated.AddListener(() => lamp.SetActive(false));
        });

        Run(0.6f);
        Assert.False(lamp.activeSelf);
        Run(0.4f);
        Assert.True(lamp.activeSelf);
        // The pressed pad is expected 0.1 below its start.
        Assert.Equal(-0.1f, button.buttonPad.localPosition.y, 2);
        Run(0.6f);
        // By 1.6 s the crate has ridden past the button, which is released.
        Assert.False(lamp.activeSelf);
    }

    [Fact]
    public void K10_PortalButtonUnderThePlayerSwitchesTheBelt()
    {
        Rigidbody crate = null;
        Scene(() =>
        {
            Floor(20f);
            ConveyorCombined belt = Belt();
            crate = Crate("Crate", new Vector3(0f, 0.5f, -4f));
            var button = Trigger("Portal Button", new Vector3(4f, 0.5f, 0f), new Vector3(1.5f, 1f, 1.5f)).gameObject.AddComponent<SimplePortalButton>();
            // The cap is assigned by field name through Engine.Set instead of a direct assignment.
            Engine.Set(button, "buttonCap", new GameObject("Cap").transform);
            button.onPressed.AddListener(belt.Deactivate);
            button.onReleased.AddListener(belt.Activate);
            // The player starts 4 to the side of the belt, 2.5 behind the button.
            Player(new Vector3(4f, 1f, -2.5f));
        });

        // The walk takes him onto the button, which stops the belt.
        Walk(1f, 0.35f);
        float z = crate.position.z;
        Run(0.5f);
        // With the belt stopped, the crate does not move at all in 0.5 s.
        Assert.Equal(z, crate.position.z, 3);
        Walk(-1f, 0.35f);
        Run(0.2f);
        // Stepping off releases the button, and the belt carries the crate forward again.
        Assert.True(crate.position.z > z + 0.5f);
    }

    [Fact]
    public void K10_MagnetKnocksTheVentGrateOff()
    {
        VentGrate grate = null;
        Begin(() =>
        {
            grate = GameScene.Solid("Grate", new Vector3(0f, 1.6f, 4f), new Vector3(1f, 1f, 0.1f)).gameObject.AddComponent<VentGrate>();
            grate.gameObject.AddComponent<Rigidbody>().isKinematic = true;
        });

        Click(0);
        // Waits up to 1 s after the throw for the hit to set isTriggered.
        Assert.True(Engine.RunUntil(() => grate.isTriggered, 1f));
        Run(0.5f);
        // It has dropped below y 1 and moved beyond its start at z 4, away from the thrower.
        Assert.True(grate.transform.position.y < 1f);
        Assert.True(grate.transform.position.z > 4.5f);
    }

    [Fact]
    public void K10_GrateFallsAfterThePlayerStepsOnIt()
    {
        Rigidbody grate = null;
        Scene(() =>
        {
            // The floor runs from z -4 to 0 with its top at y 0.
            GameScene.Solid("Floor", new Vector3(0f, -0.5f, -2f), new Vector3(4f, 1f, 4f));
            // The grate continues from z 0 to 2, its top flush with the floor.
            BoxCollider solid = GameScene.Solid("Grate", new Vector3(0f, -0.25f, 1f), new Vector3(2f, 0.5f, 2f));
            BoxCollider zone = solid.gameObject.AddComponent<BoxCollider>();
            zone.isTrigger = true;
            // The trigger zone fills the unit above the grate's top, where a standing player is.
            zone.center = new Vector3(0f, 0.75f, 0f);
            zone.size = new Vector3(2f, 1f, 2f);
            grate = solid.gameObject.AddComponent<FallingGrateFast>().GetComponent<Rigidbody>();
            Player(new Vector3(0f, 1f, -2f));
        });

        // It creaks for 0.6 s after he steps on, then drops ahead of him.
        Walk(1f, 0.3f);
        Run(0.4f);
        // 0.7 s after the walk began the grate has not moved.
        Assert.Equal(-0.25f, grate.position.y, 2);
        Run(0.5f);
        // Half a second later it has fallen more than 2.75.
        Assert.True(grate.position.y < -3f);
    }

    [Fact]
    public void K11_MagnetHitOnTheWallSpinsThePlatformUntilFrictionStopsIt()
    {
        RotatingPlatform platform = null;
        SmartWallTrigger wall = null;
        Begin(() =>
        {
            platform = new GameObject("Platform").AddComponent<RotatingPlatform>();
            platform.transform.position = new Vector3(0f, 0f, 5f);
            wall = new GameObject("Wall").AddComponent<SmartWallTrigger>();
            wall.transform.SetParent(platform.transform, false);
            // The wall sits 2 off the platform's centre, so a hit on it turns the platform about
            // its axis.
            wall.transform.localPosition = new Vector3(2f, 1f, 0f);
            wall.targetPlatform = platform;
        });

        // About 316 degrees a second at the hit, losing 4 % a step: some 158 degrees back in all, to a yaw of about 202.
        ThrowAt(wall.transform.position);
        Run(5f);
        float yaw = platform.transform.eulerAngles.y;
        // After 5 s the yaw should be near the 202 the estimate above gives.
        Assert.InRange(yaw, 195f, 210f);
        Run(1f);
        // A further second leaves the yaw unchanged, so the platform has stopped.
        Assert.Equal(yaw, platform.transform.eulerAngles.y, 3);
    }

    [Fact]
    public void FloorButtonIgnoresMagnetsAndBodiesUnderItsMass()
    {
        FloorButton button = null;
        Begin(() =>
        {
            // On the layer that aim and pickup pass through; the magnet (1 kg) has the mass to press it.
            button = Trigger("Button", new Vector3(0f, 0.5f, 2.5f), new Vector3(2f, 1f, 2f), 2).gameObject.AddComponent<FloorButton>();
            button.minMass = 1f;
            // At 0.9 kg this crate is under the 1 kg minimum; it falls onto the button and stays
            // on it.
            Crate("Light", new Vector3(0.6f, 2f, 3f), 0.5f, 0.9f);
            // The heavy crate stands just beyond the button at z 4 and can be picked up.
            Crate("Heavy", new Vector3(0f, 0.4f, 4f), 0.8f, 1f).gameObject.AddComponent<PickableItem>();
        });

        // The magnet bounces off the heavy crate back through the button, where the light one lies.
        ThrowAt(new Vector3(0f, 0.4f, 3.6f));
        // The magnet passes through and the light crate lies on it, yet the button must not press
        // within 1 s.
        Assert.False(Engine.RunUntil(() => button.isPressed, 1f));
        // The player carries the heavy crate onto it.
        Tap(KeyCode.F);
        // The first tap picks up the heavy crate; the second drops it onto the button.
        Run(1f);
        Tap(KeyCode.F);
        Run(1f);
        Assert.True(button.isPressed);
    }
}
