/*
 * Integration tests that drive the player's two magnets through a scripted engine. Each test hands
 * Begin a lambda that places tagged boxes, bodies and triggers, then keeps the returned
 * controller. It then feeds clicks, key taps and mouse axes, steps time with Run, Frame or
 * Engine.RunUntil, and asserts on transforms, rigidbodies and component flags. Click(0) works the
 * left magnet and Click(1) the right, as the parent and IsAttached checks show. Passing charge:
 * false starts with uncharged magnets, and give: false starts with none in hand.
 */
using UnityEngine;
using Xunit;

public class MagnetTests : EngineTest
{
    static GameObject Box(string name, string tag, Vector3 position, Vector3 size)
    {
        // The tag set here is what separates metal targets ("Metal") from the concrete and
        // untagged ones across the tests.
        GameObject go = GameScene.Solid(name, position, size).gameObject;
        go.tag = tag;
        return go;
    }

    // A loose metal body.
    static Rigidbody Body(string name, Vector3 position, Vector3 size, float mass)
    {
        // Tagged Metal like the walls, so a magnet stuck nearby can pull it, and the mass sets how
        // heavy the pulled load is.
        var rb = Box(name, "Metal", position, size).AddComponent<Rigidbody>();
        rb.mass = mass;
        return rb;
    }

    // Trigger volumes go on this layer, so aim and flight pass through them.
    const int IgnoreRaycast = 2;

    [Fact]
    public void G1_ThrowSticksToTheWallAndRecallReturnsToTheHand()
    {
        // The wall's centre is at z 10 and it is 1 m deep, so its near face is 9.5 m ahead of the
        // player.
        var pmc = Begin(() => Box("Wall", "Metal", new Vector3(0f, 1.6f, 10f), new Vector3(20f, 10f, 1f)));
        Magnet left = pmc.LeftMagnet;
        Assert.True(left.gameObject.activeSelf && pmc.RightMagnet.gameObject.activeSelf);
        Assert.True(left.isCharged && pmc.RightMagnet.isCharged);
        Assert.Equal(pmc.LeftHand, left.transform.parent);
        // Unity's Vector3 == compares within a small tolerance, so these checks mean the claw is
        // at its closed pose, not bit-for-bit equal to it.
        Vector3 closed = new Vector3(0f, 0.02f, 0.05f);
        Assert.True(closed == pmc.leftClaw.topPincer.localPosition);

        // The magnet is still in the hand 0.1 s after the click, leaves within the next 0.2 s, and
        // the open pincer shows the claw has moved.
        Click(0);
        Run(0.1f);
        Assert.Equal(pmc.LeftHand, left.transform.parent);
        Assert.True(Engine.RunUntil(() => left.transform.parent == null, 0.2f));
        Assert.InRange(left.transform.position.z, 0.4f, 9.4f);
        Assert.NotEqual(closed, pmc.leftClaw.topPincer.localPosition);

        // It sticks at z 9.4, 0.1 short of the wall face, turns kinematic, and holds that spot
        // over another 0.5 s.
        Assert.True(Engine.RunUntil(() => left.IsAttached, 2f));
        Assert.Equal(9.4f, left.transform.position.z, 3);
        Assert.True(left.RigidBody.isKinematic);
        Run(0.5f);
        Assert.Equal(9.4f, left.transform.position.z, 3);

        // A second click recalls the stuck magnet. After 0.1 s it is off the wall but not home,
        // then it reparents at local zero with neither IsBusy nor IsActive set, and the claw
        // closes again.
        Click(0);
        Run(0.1f);
        Assert.Null(left.transform.parent);
        Assert.InRange(left.transform.position.z, 0.6f, 9.3f);
        Assert.True(Engine.RunUntil(() => left.transform.parent == pmc.LeftHand, 0.3f));
        Assert.Equal(Vector3.zero, left.transform.localPosition);
        Assert.False(left.IsBusy || left.IsActive);
        Run(0.3f);
        Assert.True(closed == pmc.leftClaw.topPincer.localPosition);

        // The right hand throws and sticks on its own, with the left back in hand.
        Click(1);
        Assert.True(Engine.RunUntil(() => pmc.RightMagnet.IsAttached, 2f));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void G2_StuckMagnetPullsMetalAndPolesPullThenPush()
    {
        Rigidbody scrap = null, crate = null;
        var pmc = Begin(() =>
        {
            // The post's near face is at z 7.5. The scrap, 4 m to the side at z 7.4, lies within
            // reach of a magnet stuck there.
            Box("Post", "Metal", new Vector3(0f, 1.6f, 8f), new Vector3(4f, 4f, 1f));
            scrap = Body("Scrap", new Vector3(4f, 0.5f, 7.4f), Vector3.one, 1000f);
            crate = Body("Crate", new Vector3(0f, 1f, -6f), new Vector3(4f, 2f, 1f), 100f);
        });
        Magnet left = pmc.LeftMagnet, right = pmc.RightMagnet;
        // E switches the right magnet's pole, and its material colour follows: red for South here,
        // blue after the second tap further down.
        Tap(KeyCode.E);
        Assert.Equal(Magnet.Pole.South, right.MagneticPole);
        Assert.Equal(Color.red, right.GetComponent<Renderer>().material.color);

        // The left magnet sticks as North. Within 0.3 s the 1000 kg scrap has moved from x 4
        // toward the post, and after 0.5 s more the radius effect plays at groundAlpha.
        Click(0);
        Assert.True(Engine.RunUntil(() => left.IsAttached, 2f));
        Assert.Equal(Magnet.Pole.North, left.MagneticPole);
        Run(0.3f);
        Assert.InRange(scrap.position.x, 0.5f, 3.8f);
        Run(0.5f);
        Assert.True(left.radiusVFX.isPlaying);
        Assert.Equal(left.groundAlpha, left.radiusVFX.GetFloat(left.alphaProperty));

        // Turn around to the crate, 13 m behind the post: out of the post magnet's reach for metal.
        Engine.SetAxis("Mouse X", 72f);
        Run(0.3f);
        // The right magnet, thrown at the crate, holds it. South against the post's North draws
        // the crate forward (+z), toward the post.
        Click(1);
        Assert.True(Engine.RunUntil(() => right.IsMetalAttached(crate), 2f));
        Run(0.3f);
        Assert.True(crate.linearVelocity.z > 1f);

        // Flipping the right pole reverses the force, so the crate now moves back (-z), away from
        // the post.
        Tap(KeyCode.E);
        Assert.Equal(Color.blue, right.GetComponent<Renderer>().material.color);
        Run(0.5f);
        Assert.True(crate.linearVelocity.z < -1f);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void G4_MagnetReachingTheSlotSnapsInAndStops()
    {
        MagnetSlot slot = null;
        var pmc = Begin(() =>
        {
            Box("Socket Plate", "Concrete", new Vector3(0f, 1.6f, 6f), new Vector3(4f, 4f, 0.5f));
            // The slot trigger spans z 4.9 to 5.7, just in front of the plate's face at 5.75.
            slot = Trigger("Slot", new Vector3(0f, 1.6f, 5.3f), new Vector3(4f, 4f, 0.8f), IgnoreRaycast).gameObject.AddComponent<MagnetSlot>();
            slot.snapPoint = new GameObject("Snap Point").transform;
            slot.snapPoint.SetParent(slot.transform, false);
            // The snap point faces back toward the player, so the rotation check below shows the
            // magnet takes the snap point's rotation.
            slot.snapPoint.localRotation = Quaternion.Euler(0f, 180f, 0f);
        }, charge: false);
        Magnet left = pmc.LeftMagnet;

        // Once filled, the slot keeps this magnet kinematic and still, and 0.3 s later it still
        // sits exactly on the snap point's pose.
        Click(0);
        Assert.True(Engine.RunUntil(() => slot.IsFilled, 2f));
        Assert.Equal(left, slot.InsertedMagnet);
        Assert.True(left.RigidBody.isKinematic);
        Assert.Equal(Vector3.zero, left.RigidBody.linearVelocity);
        Run(0.3f);
        Assert.Equal(slot.snapPoint.position, left.transform.position);
        Assert.Equal(slot.snapPoint.rotation, left.transform.rotation);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void G5_ObjectsShowWhileAMagnetIsInside()
    {
        GameObject shown = null, hidden = null;
        var pmc = Begin(() =>
        {
            Box("Wall", "Metal", new Vector3(0f, 1.6f, 6f), new Vector3(4f, 4f, 0.5f));
            // The switch trigger sits in front of the metal wall, so a magnet stuck to the wall
            // stays inside it.
            var toggle = Trigger("Switch", new Vector3(0f, 1.6f, 5.3f), new Vector3(4f, 4f, 0.8f), IgnoreRaycast).gameObject.AddComponent<MagnetTriggerObjectToggle>();
            shown = new GameObject("Lamp On");
            hidden = new GameObject("Lamp Off");
            Engine.Set(toggle, "objectToShow", shown);
            Engine.Set(toggle, "objectToHide", hidden);
        });
        // New GameObjects are active, so the shown lamp being off here is the toggle's start-up
        // state.
        Assert.False(shown.activeSelf);
        Assert.True(hidden.activeSelf);

        Click(0);
        Assert.True(Engine.RunUntil(() => shown.activeSelf, 2f));
        Assert.False(hidden.activeSelf);
        Run(0.5f);
        Assert.True(shown.activeSelf);

        // Recalling the magnet out of the trigger restores both lamps.
        Click(0);
        Run(0.5f);
        Assert.False(shown.activeSelf);
        Assert.True(hidden.activeSelf);
    }

    [Fact]
    public void G6_MagnetLiftsTheDoorAndReleasedItSlams()
    {
        Rigidbody door = null;
        AudioSource doorAudio = null;
        var pmc = Begin(() =>
        {
            // The lintel's underside is at y 1.25 and the door's top at 1.05.
            Box("Lintel", "Metal", new Vector3(0f, 3.1f, 6f), new Vector3(4f, 3.7f, 1f));
            door = Body("Door", new Vector3(0f, 0.55f, 6f), new Vector3(2f, 1f, 0.2f), 500f);
            var magneticDoor = door.gameObject.AddComponent<MagneticDoor>();
            magneticDoor.maxYOffset = 0.15f;
            magneticDoor.doorAudio = doorAudio = door.gameObject.AddComponent<AudioSource>();
            magneticDoor.slamSound = new AudioClip("slam", 1f);
        });

        // Stuck to the lintel, the magnet lifts the door from 0.55 to about 0.55 + maxYOffset 0.15
        // = 0.70, with no slam while held.
        Click(0);
        Assert.True(Engine.RunUntil(() => pmc.LeftMagnet.IsAttached, 2f));
        Run(0.5f);
        Assert.InRange(door.position.y, 0.69f, 0.75f);
        Assert.Equal(0, doorAudio.oneShots);

        // Once the magnet is recalled, the door drops back to 0.55 within 0.6 s, plays the slam
        // clip and stays at z 6.
        Click(0);
        Run(0.6f);
        Assert.Equal(0.55f, door.position.y, 2);
        Assert.Equal("slam", doorAudio.lastOneShot.name);
        Assert.Equal(6f, door.position.z, 3);
    }

    [Fact]
    public void G7_NoPushByMagnetFreezesWhileAMagnetTouches()
    {
        Rigidbody crate = null;
        var pmc = Begin(() =>
        {
            // Untagged, so the magnet does not stick to it, and NoPushByMagnet alone decides how
            // the hit affects it.
            crate = Box("Crate", "Untagged", new Vector3(0f, 1.5f, 5f), new Vector3(2f, 3f, 1f)).AddComponent<Rigidbody>();
            crate.gameObject.AddComponent<NoPushByMagnet>();
        }, charge: false);

        // The magnet hits the crate and bounces off it.
        Click(0);
        // The crate goes kinematic on contact while the magnet is still active. It turns dynamic
        // again within a second, still exactly at its start.
        Assert.True(Engine.RunUntil(() => crate.isKinematic, 2f));
        Assert.True(pmc.LeftMagnet.IsActive);
        Assert.True(Engine.RunUntil(() => !crate.isKinematic, 1f));
        Assert.Equal(new Vector3(0f, 1.5f, 5f), crate.position);
    }

    [Fact]
    public void G7_NoPushByPlayerFreezesWhileThePlayerTouches()
    {
        Rigidbody crate = null;
        Begin(() =>
        {
            crate = Box("Crate", "Untagged", new Vector3(0f, 0.5f, 3f), Vector3.one).AddComponent<Rigidbody>();
            crate.gameObject.AddComponent<NoPushByPlayer>();
        }, charge: false, give: false);

        // Walking into the crate freezes it, and backing away with S releases it, still at z 3.
        Engine.KeyDown(KeyCode.W);
        Assert.True(Engine.RunUntil(() => crate.isKinematic, 1f));
        Engine.KeyUp(KeyCode.W);
        Engine.KeyDown(KeyCode.S);
        Assert.True(Engine.RunUntil(() => !crate.isKinematic, 1f));
        Engine.KeyUp(KeyCode.S);
        Assert.Equal(3f, crate.position.z, 3);
    }

    [Fact]
    public void G3_TakingTheMagnetFliesItToTheHandAndUnlocksTheClaw()
    {
        GameObject pickup = null;
        var pmc = Begin(() =>
        {
            pickup = new GameObject("Left Magnet Pickup");
            pickup.transform.position = new Vector3(0f, 1f, 4f);
            pickup.AddComponent<MagnetStaticPickup>();
        }, charge: false, give: false);
        var look = pmc.GetComponentInChildren<CMF.CameraMouseInput>();
        Assert.False(pmc.HasLeft);

        // Walking toward the pickup takes mouse look away, as the disabled CameraMouseInput shows.
        // The distance `far` is taken after W is released, and 1.7 s later the pickup is under
        // half of it from the hand.
        Engine.KeyDown(KeyCode.W);
        Assert.True(Engine.RunUntil(() => !look.enabled, 1f));
        Engine.KeyUp(KeyCode.W);
        float far = Vector3.Distance(pickup.transform.position, pmc.LeftHand.position);
        Run(1.7f);
        Assert.True(Vector3.Distance(pickup.transform.position, pmc.LeftHand.position) < far * 0.5f);
        // Unity's == reports a destroyed object as null, so this waits for the pickup to go. Then
        // the left magnet is in hand, the right is still missing, look is back and the inspect
        // animation is on.
        Assert.True(Engine.RunUntil(() => pickup == null, 0.5f));
        Assert.True(pmc.HasLeft && !pmc.HasRight && look.enabled);
        Assert.True(pmc.LeftMagnet.gameObject.activeSelf);
        Assert.True(pmc.leftArmAnimator.GetBool("DoInspect"));

        // The inspect lock: no throw until catch and inspect (2.5 s) are over.
        Click(0);
        Run(0.3f);
        Assert.Equal(pmc.LeftHand, pmc.LeftMagnet.transform.parent);
        // 0.3 s + 2.3 s = 2.6 s after the first click, past the 2.5 s lock, so the inspect flags
        // have cleared and the next click throws.
        Run(2.3f);
        Assert.False(pmc.leftArmAnimator.GetBool("DoInspect") || pmc.isInspectingLeft);
        Click(0);
        Assert.True(Engine.RunUntil(() => pmc.LeftMagnet.transform.parent == null, 0.3f));
    }

    [Fact]
    public void P14_LaserAndReticleFollowTheAimAndF10HidesThem()
    {
        InteractableObject lever = null;
        var pmc = Begin(() =>
        {
            // The wall's near face is at z 9.5, and the half-metre lever's near face is at 9.0.
            Box("Wall", "Concrete", new Vector3(0f, 1.6f, 10f), new Vector3(40f, 10f, 1f));
            lever = Box("Lever", "Untagged", new Vector3(0f, 1.6f, 9.25f), new Vector3(0.5f, 0.5f, 0.5f)).AddComponent<InteractableObject>();
        });
        ShoulderLaserPro laser = pmc.shoulderLaser;
        Transform reticle = laser.crosshairSprite;
        // The reticle stops at 8.98, just short of the lever's face. The lever becomes the target
        // and the reticle takes interactColor.
        Run(0.5f);
        Assert.Equal(8.98f, reticle.position.z, 2);
        Assert.Equal(lever, laser.CurrentTargetInteractable);
        Assert.Equal(laser.interactColor.g, laser.crosshairRenderer.color.g, 1);
        // The source beam starts at the shoulder mount and the target beam ends at the reticle.
        Assert.Equal(laser.shoulderMount.position, laser.sourceLaser.GetPosition(0));
        Assert.Equal(reticle.position, laser.targetLaser.GetPosition(1));

        // 45 degrees to the right: the aim meets the wall at x = 9.5.
        Engine.SetAxis("Mouse X", 18f);
        Run(0.5f);
        // On the bare wall the reticle lands at 9.48, 0.02 off its face, and no interactable is
        // targeted.
        Assert.Equal(9.5f, reticle.position.x, 1);
        Assert.Equal(9.48f, reticle.position.z, 1);
        Assert.Null(laser.CurrentTargetInteractable);
        Assert.Equal(reticle.position, laser.targetLaser.GetPosition(1));
        Assert.True(laser.sourceLaser.enabled && laser.targetLaser.enabled);

        // One F10 tap turns both beams off, and a second turns them back on within a single frame.
        Tap(KeyCode.F10);
        Run(1f);
        Assert.False(laser.sourceLaser.enabled || laser.targetLaser.enabled);
        Tap(KeyCode.F10);
        Frame();
        Assert.True(laser.sourceLaser.enabled && laser.targetLaser.enabled);
    }

    [Fact]
    public void Rules_ABusyMagnetIsNotThrownAgainAndAnUnchargedOneDoesNotStick()
    {
        Rigidbody scrap = null;
        var pmc = Begin(() =>
        {
            Box("Wall", "Metal", new Vector3(0f, 1.6f, 10f), new Vector3(20f, 10f, 1f));
            // The scrap sits 4 m to the side of the throw, near the wall, where a stuck charged
            // magnet would reach it.
            scrap = Body("Scrap", new Vector3(4f, 0.5f, 8f), Vector3.one, 1000f);
        }, charge: false);
        Magnet left = pmc.LeftMagnet;

        // Uncharged: it bounces off the metal, and pulls nothing.
        Click(0);
        // Instead of sticking, the magnet moves back toward the player (z velocity below -1). The
        // scrap stays at x 4 and no radius effect plays.
        Assert.True(Engine.RunUntil(() => left.IsActive, 2f));
        Assert.False(left.IsAttached);
        Assert.False(left.RigidBody.isKinematic);
        Assert.True(left.RigidBody.linearVelocity.z < -1f);
        Run(0.5f);
        Assert.Equal(4f, scrap.position.x, 3);
        Assert.False(left.radiusVFX.isPlaying);

        Click(0);
        // The recall brings it home within a second.
        Assert.True(Engine.RunUntil(() => left.transform.parent == pmc.LeftHand, 1f));

        // A second click while the throw is under way is no second throw: kept for 0.2 s, it recalls the magnet once out.
        Click(0);
        Run(0.05f);
        Click(0);
        Assert.True(Engine.RunUntil(() => left.transform.parent == null, 0.2f));
        // One throw and one recall: once home it stays in hand through the following 0.5 s.
        Assert.True(Engine.RunUntil(() => left.transform.parent == pmc.LeftHand, 0.5f));
        Run(0.5f);
        Assert.Equal(pmc.LeftHand, left.transform.parent);
    }

    [Fact]
    public void Rules_AFilledSlotIgnoresAnotherMagnetAndARecallEmptiesIt()
    {
        MagnetSlot slot = null;
        var pmc = Begin(() =>
        {
            Box("Socket Plate", "Concrete", new Vector3(0f, 1.6f, 6f), new Vector3(4f, 4f, 0.5f));
            slot = Trigger("Slot", new Vector3(0f, 1.6f, 5.3f), new Vector3(4f, 4f, 0.8f), IgnoreRaycast).gameObject.AddComponent<MagnetSlot>();
            // The slot itself serves as the snap point here.
            slot.snapPoint = slot.transform;
        }, charge: false);

        Click(0);
        Assert.True(Engine.RunUntil(() => slot.IsFilled, 2f));
        // The right magnet reaches the filled slot but stays loose: the slot keeps the left one,
        // and the right one is not made kinematic.
        Click(1);
        Assert.True(Engine.RunUntil(() => pmc.RightMagnet.IsActive, 2f));
        Run(0.3f);
        Assert.Equal(pmc.LeftMagnet, slot.InsertedMagnet);
        Assert.False(pmc.RightMagnet.RigidBody.isKinematic);

        // Recalling the left magnet empties the slot within one frame.
        Click(0);
        Frame();
        Assert.False(slot.IsFilled);
    }
}
