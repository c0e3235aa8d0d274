using System.Linq;
using CMF;
using UnityEngine;
using Xunit;

public class MechanismTwoTests : EngineTest
{
    static BoxCollider Solid(string name, Vector3 position, Vector3 size)
    {
        var box = new GameObject(name).AddComponent<BoxCollider>();
        box.transform.position = position;
        box.size = size;
        return box;
    }

    static BoxCollider Trigger(string name, Vector3 position, Vector3 size)
    {
        BoxCollider box = Solid(name, position, size);
        box.isTrigger = true;
        return box;
    }

    static Rigidbody Crate(string name, Vector3 position, float size = 0.5f, float mass = 1f)
    {
        Rigidbody body = Solid(name, position, Vector3.one * size).gameObject.AddComponent<Rigidbody>();
        body.mass = mass;
        return body;
    }

    /// <summary>A prefab asset: kept under an inactive holder, so only its copies live.</summary>
    static GameObject Prefab(Component part)
    {
        var assets = new GameObject("Assets");
        assets.SetActive(false);
        part.transform.SetParent(assets.transform, false);
        return part.gameObject;
    }

    static Rigidbody[] Copies(string name) => Object.FindObjectsOfType<Rigidbody>().Where(b => b.name == name + "(Clone)").ToArray();

    /// <summary>The player as the game has it, with its death handler; it walks with the Vertical axis.</summary>
    static GameObject Player(Vector3 position)
    {
        var player = new GameObject("Player") { tag = "Player" };
        player.transform.position = position;
        player.AddComponent<Rigidbody>();
        player.AddComponent<CapsuleCollider>();
        player.AddComponent<CharacterKeyboardInput>();
        player.AddComponent<AdvancedWalkerController>();
        player.AddComponent<PlayerDeathHandler>();
        return player;
    }

    static void Walk(float axis, float seconds)
    {
        Engine.SetAxis("Vertical", axis);
        Run(seconds);
        Engine.SetAxis("Vertical", 0f);
    }

    /// <summary>A magnet in the flight a throw gives it once out of the hand: active, at throw speed.</summary>
    static Magnet Throw(Vector3 from, Vector3 to, float speed = 12.5f)
    {
        var go = new GameObject("Magnet") { tag = "Magnet" };
        go.transform.position = from;
        go.AddComponent<Rigidbody>();
        go.AddComponent<SphereCollider>().radius = 0.2f;
        var magnet = go.AddComponent<Magnet>();
        magnet.Activate();
        magnet.RigidBody.linearVelocity = (to - from).normalized * speed;
        return magnet;
    }

    static ConveyorCombined Belt()
    {
        var belt = Solid("Belt", Vector3.zero, new Vector3(2f, 0.5f, 10f)).gameObject.AddComponent<ConveyorCombined>();
        belt.GetComponent<Rigidbody>().isKinematic = true;
        belt.direction = ConveyorCombined.RelativeDirection.Forward;
        belt.speed = 4f;
        return belt;
    }

    static CoalBucket Bucket(Vector3 position)
    {
        var bucket = Trigger("Bucket", position, new Vector3(2f, 2f, 2f)).gameObject.AddComponent<CoalBucket>();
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
            Solid("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(20f, 1f, 20f));
            GameObject coal = Prefab(Crate("Coal", Vector3.zero, 0.3f));
            coal.tag = "Coal";
            puzzle = new GameObject("Puzzle").AddComponent<PachinkoPuzzleManager>();
            puzzle.bridge = new GameObject("Bridge").transform;
            puzzle.blockingDoor = new GameObject("Door").transform;
            puzzle.blockingDoor.position = new Vector3(0f, 4f, 5f);
            puzzle.doorOpenedPoint = new GameObject("Door Opened").transform;
            puzzle.spawners = new HorizontalCoalSpawner[2];
            for (int i = 0; i < 2; i++)
            {
                buckets[i] = Bucket(new Vector3(i == 0 ? -3f : 3f, 1f, 0f));
                buckets[i].puzzleManager = puzzle;
                buckets[i].isLeftBucket = i == 0;
                var pipe = new GameObject("Pipe").AddComponent<HorizontalCoalSpawner>();
                pipe.transform.SetPositionAndRotation(buckets[i].transform.position + Vector3.up * 0.5f, Quaternion.Euler(90f, 0f, 0f));
                pipe.coalPrefab = coal;
                pipe.startActive = true;
                pipe.spawnInterval = 1f;
                pipe.minForce = pipe.maxForce = 1f;
                puzzle.spawners[i] = pipe;
            }
        });

        // A coal each second in each bucket; the third in each solves it.
        Run(1.5f);
        Assert.False(puzzle.IsSolved);
        Run(3.5f);
        Assert.True(puzzle.IsSolved);
        Assert.Equal(6, Copies("Coal").Length);
        Assert.Equal(90f, puzzle.bridge.localEulerAngles.y, 1);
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
            Solid("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(20f, 1f, 20f));
            var spawner = new GameObject("Spawner").AddComponent<ConveyorSpawner>();
            spawner.transform.position = new Vector3(0f, 2f, 0f);
            can = Prefab(Crate("Can", Vector3.zero));
            can.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            spawner.trashPrefabs = new[] { can };
            spawner.spawnInterval = 2f;
        });

        Run(0.9f);
        Assert.Empty(Copies("Can"));
        Run(0.2f);
        Rigidbody first = Assert.Single(Copies("Can"));
        Assert.InRange(first.position.x, -1f, 1f);
        // Flat: only spun about the prefab's own Z, so its forward stays the prefab's.
        Assert.True(Vector3.Angle(can.transform.forward, first.transform.forward) < 0.1f);
        Run(2f);
        Assert.Equal(2, Copies("Can").Length);
    }

    [Fact]
    public void K7_BeltCarriesBodiesRestingOnIt()
    {
        Rigidbody crate = null, player = null;
        Scene(() =>
        {
            Belt();
            crate = Crate("Crate", new Vector3(0f, 0.6f, -4f));
            player = Player(new Vector3(0.5f, 1.3f, -4f)).GetComponent<Rigidbody>();
        });

        Run(1f);
        Assert.InRange(crate.position.z, -0.6f, 0f);
        Assert.Equal(0.5f, crate.position.y, 2);
        // The player walks on the belt by himself.
        Assert.Equal(-4f, player.position.z, 2);
    }

    [Fact]
    public void K7_DespawnerRemovesWhatTheBeltBringsButNotIgnoredTags()
    {
        Rigidbody crate = null;
        Magnet magnet = null;
        Scene(() =>
        {
            Belt();
            Trigger("Sink", new Vector3(0f, -0.5f, 5.8f), new Vector3(2f, 3f, 1f)).gameObject.AddComponent<ConveyorDespawner>();
            crate = Crate("Crate", new Vector3(-0.5f, 0.6f, 3f));
        });
        magnet = Throw(new Vector3(0.5f, 0.6f, 3f), new Vector3(0.5f, 0f, 3f), 0.1f);

        Run(1.5f);
        Assert.True(crate == null);
        Assert.True(magnet != null);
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
            Solid("Bucket Floor", new Vector3(-0.5f, -0.5f, 0f), new Vector3(1f, 1f, 2f));
            Crate("Coal", new Vector3(0.5f, 3f, 0f), 0.3f).tag = "Coal";
            Rigidbody two = Crate("Coal", new Vector3(-0.5f, 7f, 0f), 0.3f);
            two.tag = "Coal";
            Solid("Second Collider", Vector3.zero, Vector3.one * 0.2f).transform.SetParent(two.transform, false);
            two.transform.GetChild(0).tag = "Coal";
            Crate("Coal", new Vector3(-0.5f, 12f, 0f), 0.3f).tag = "Coal";
        });

        // One coal in and out, one with two colliders in: below the count, the blocker stays.
        Run(1.2f);
        Assert.Equal(0f, bucket.frontBlocker.position.y, 3);
        Run(1.2f);
        Assert.Equal(1.5f, bucket.frontBlocker.position.y, 3);
    }

    [Fact]
    public void DespawnerSparesAChildOfThePlayerAndRemovesTheWholeBodyOfAChild()
    {
        Rigidbody player = null, crate = null;
        Scene(() =>
        {
            Trigger("Sink", Vector3.zero, Vector3.one * 4f).gameObject.AddComponent<ConveyorDespawner>();
            foreach (string tag in new[] { "Player", "Untagged" })
            {
                var body = new GameObject("Body") { tag = tag }.AddComponent<Rigidbody>();
                body.useGravity = false;
                Solid("Part", Vector3.zero, Vector3.one).transform.SetParent(body.transform, false);
                if (tag == "Player") player = body;
                else crate = body;
            }
        });

        Run(0.1f);
        Assert.True(player != null);
        Assert.True(crate == null);
    }
}
