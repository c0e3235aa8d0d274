using CMF;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

public class SurvivalTests : EngineTest
{
    static void Floor()
    {
        var floor = new GameObject("Floor").AddComponent<BoxCollider>();
        floor.size = new Vector3(50f, 1f, 50f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
    }

    /// <summary>A bare player: the walker on a capsule (feet at the transform), vitals and the death handler.</summary>
    static PlayerVitals Walker(Vector3 position)
    {
        var player = new GameObject("Player") { tag = "Player" };
        player.transform.position = position;
        player.AddComponent<Rigidbody>();
        var capsule = player.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0f, 1f, 0f);
        capsule.height = 2f;
        capsule.radius = 0.4f;
        player.AddComponent<Mover>();
        player.AddComponent<CharacterKeyboardInput>();
        var vitals = player.AddComponent<PlayerVitals>();
        vitals.movementController = player.AddComponent<AdvancedWalkerController>();
        player.AddComponent<PlayerDeathHandler>();
        return vitals;
    }

    static TemperatureBoxZone TemperatureZone(Vector3 position, float center, float edge)
    {
        var zone = new GameObject("Temperature Zone").AddComponent<TemperatureBoxZone>();
        zone.GetComponent<BoxCollider>().size = new Vector3(4f, 4f, 4f);
        zone.transform.position = position;
        zone.centerTemperature = center;
        zone.edgeTemperature = edge;
        return zone;
    }

    /// <summary>Holds a key for frames until the condition holds, then lets go.</summary>
    static void Hold(KeyCode key, System.Func<bool> until)
    {
        Engine.KeyDown(key);
        Assert.True(Engine.RunUntil(until, 5f));
        Engine.KeyUp(key);
    }

    [Fact]
    public void P6_HeatZoneBurnsThenHealthRegenerates()
    {
        PlayerVitals vitals = null;
        Scene(() =>
        {
            Floor();
            vitals = Walker(Vector3.zero);
            TemperatureZone(new Vector3(0f, 0f, 5f), 200f, 100f);
        });
        Hold(KeyCode.W, () => vitals.transform.position.z > 5f);
        Run(3f);
        Assert.True(vitals.currentTemp > 150f);
        Assert.InRange(vitals.currentHealth, 40f, 70f);

        Hold(KeyCode.S, () => vitals.transform.position.z < 1f);
        Assert.True(Engine.RunUntil(() => vitals.currentTemp <= vitals.maxSafeTemp, 2f));
        float burnt = vitals.currentHealth;
        Run(2.8f);
        Assert.Equal(burnt, vitals.currentHealth);
        Run(4f);
        Assert.Equal(vitals.maxHealth, vitals.currentHealth);
        Assert.Equal(vitals.defaultRoomTemp, vitals.currentTemp, 0);
    }

    [Fact]
    public void P6_ColdZoneSlowsTheWalkerAndKills()
    {
        PlayerVitals vitals = null;
        Scene(() =>
        {
            Floor();
            vitals = Walker(Vector3.zero);
            TemperatureZone(new Vector3(0f, 0f, 5f), -60f, -40f);
        });
        var walker = vitals.GetComponent<AdvancedWalkerController>();
        Hold(KeyCode.W, () => vitals.transform.position.z > 5f);
        Run(2f);
        Assert.True(vitals.currentTemp < vitals.minSafeTemp);
        Assert.Equal(7f * 0.4f, walker.movementSpeed, 1);

        // At zero health the death handler (without a cinematic) puts the player back at the start, healed.
        Assert.True(Engine.RunUntil(() => vitals.transform.position.z < 1f, 10f));
        Assert.True(vitals.currentHealth > 95f);
        Run(3f);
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
            vitals = Walker(new Vector3(3f, 0f, 0f));
            var zone = new GameObject("Hypothermia Zone").AddComponent<HypothermiaManualZone>();
            zone.GetComponent<BoxCollider>().size = new Vector3(10f, 4f, 10f);
            zone.transform.position = new Vector3(0f, 0f, 10f);
            zone.coldVolume = cold = new GameObject("Cold Volume").AddComponent<Volume>();
        });
        var walker = vitals.GetComponent<AdvancedWalkerController>();
        Hold(KeyCode.W, () => vitals.transform.position.z > 6f);
        // The nearest axis counts: 3 to the side is half way from the edge (5) to the death box (1).
        float intensity = Mathf.Pow(0.5f, 0.7f);
        Assert.Equal(intensity, cold.weight, 3);
        Assert.Equal(Mathf.Lerp(7f, 1.5f, intensity), walker.movementSpeed, 3);

        // Level with the centre, stepping sideways into the death box kills; the player is back at the start.
        Hold(KeyCode.W, () => vitals.transform.position.z > 9.5f);
        Hold(KeyCode.A, () => vitals.transform.position.z < 1f);
        Assert.Equal(0f, cold.weight);
        Assert.Equal(7f, walker.movementSpeed);
    }

    [Fact]
    public void P6_NeedlesWarningAndVignettesFollowVitals()
    {
        PlayerVitals vitals = null;
        DynamicVignette vignette = null;
        HUDVisuals hud = null;
        Scene(() =>
        {
            Floor();
            vitals = Walker(Vector3.zero);
            TemperatureZone(new Vector3(0f, 0f, 5f), 200f, 100f);
            var camera = new GameObject("Camera");
            camera.transform.SetParent(vitals.transform, false);
            vignette = camera.AddComponent<DynamicVignette>();
            vignette.vitals = vitals;
            vignette.shakeTransform = camera.transform;
            vignette.globalLowPass = camera.AddComponent<AudioLowPassFilter>();
            vignette.globalVolume = camera.AddComponent<Volume>();
            vignette.globalVolume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
            vignette.globalVolume.profile.Add<LensDistortion>();
            vignette.damageImg = new GameObject("Damage").AddComponent<Image>();
            vignette.heatImg = new GameObject("Heat").AddComponent<Image>();
            vignette.coldImg = new GameObject("Cold").AddComponent<Image>();
            hud = new GameObject("HUD").AddComponent<HUDVisuals>();
            hud.playerVitals = vitals;
            hud.tempNeedle = new GameObject("Temp Needle").transform;
            hud.healthNeedle = new GameObject("Health Needle").transform;
            hud.warningLight = new GameObject("Warning").AddComponent<Light>();
        });
        Run(1f);
        // Full health at 25 degrees: the health needle at its top, the temperature needle a little left of 0.
        Assert.Equal(90f, hud.healthNeedle.localEulerAngles.z, 0);
        Assert.Equal(360f - 10.6f, hud.tempNeedle.localEulerAngles.z, 0);
        Assert.Equal(0f, hud.warningLight.intensity);
        Assert.Equal(0f, vignette.damageImg.color.a, 2);
        Assert.False(vignette.globalLowPass.enabled);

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
    }

    static float ZoneTemperatureAt(Vector3 position)
    {
        Engine.Reset();
        PlayerVitals vitals = null;
        Scene(() =>
        {
            var zone = TemperatureZone(Vector3.zero, 120f, 20f);
            zone.GetComponent<BoxCollider>().size = new Vector3(10f, 10f, 10f);
            vitals = Walker(position);
        });
        Run(0.1f);
        return Engine.Get<float>(vitals, "targetTemp");
    }

    [Fact]
    public void TemperatureZoneFallsFromCoreToEdgeByTheFarthestAxis()
    {
        Assert.Equal(120f, ZoneTemperatureAt(new Vector3(0.5f, 0f, -0.9f)), 3);
        Assert.Equal(70f, ZoneTemperatureAt(new Vector3(3f, 0f, 0f)), 3);
        Assert.Equal(45f, ZoneTemperatureAt(new Vector3(3f, 0f, -4f)), 3);
        Assert.Equal(20f, ZoneTemperatureAt(new Vector3(0f, 0f, 5.2f)), 3);
    }

    static GameObject MagnetBody(string name, Vector3 position)
    {
        var magnet = new GameObject(name) { tag = "Magnet" };
        magnet.transform.position = position;
        magnet.AddComponent<Rigidbody>();
        magnet.AddComponent<SphereCollider>().radius = 0.25f;
        magnet.AddComponent<Magnet>();
        return magnet;
    }

    [Fact]
    public void P10_WalkerCollectsAndLightsItsHudSlot()
    {
        PlayerVitals vitals = null;
        CollectibleItem item = null;
        HUDVisuals hud = null;
        Scene(() =>
        {
            Floor();
            vitals = Walker(Vector3.zero);
            hud = new GameObject("HUD").AddComponent<HUDVisuals>();
            for (int i = 0; i < hud.collectibleButtons.Length; i++)
                hud.collectibleButtons[i] = new GameObject("Slot " + i).AddComponent<MeshRenderer>();
            item = new GameObject("Collectible").AddComponent<CollectibleItem>();
            item.transform.position = new Vector3(0f, 1f, 4f);
            item.gameObject.AddComponent<SphereCollider>().isTrigger = true;
            item.gameObject.AddComponent<MeshRenderer>();
            item.collectibleID = 3;
            item.loopSound = new AudioClip("hum", 2f);
            // A magnet resting in it does not collect it.
            MagnetBody("Magnet", item.transform.position);
        });
        Run(0.5f);
        Assert.True(item != null);
        Assert.Equal(hud.uncollectedColor, hud.collectibleButtons[3].material.GetColor("_EmissionColor"));

        Hold(KeyCode.W, () => !item.GetComponent<Collider>().enabled);
        Assert.Equal(hud.collectedColor, hud.collectibleButtons[3].material.GetColor("_EmissionColor"));
        Assert.Equal(hud.uncollectedColor, hud.collectibleButtons[2].material.GetColor("_EmissionColor"));
        Assert.False(item.GetComponent<Renderer>().enabled);
        Run(0.3f);
        Assert.True(item == null);
    }
}
