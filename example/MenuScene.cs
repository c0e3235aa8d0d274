/*
 * Builds the main menu scene in code. A camera sits at the origin looking at a console pivot three
 * units ahead, and the MenuController on that pivot gets references to the camera, light,
 * trapdoor, button cap, sounds and icons. Each face of the console carries WorldButtons and
 * settings parts as children of the pivot, so they move with it whenever the pivot turns.
 * ScreenPointOf lets a caller find on screen a button whose face is currently toward the camera,
 * so a face only becomes clickable once the pivot has turned it to the camera.
 */
using UnityEngine;

/// <summary>
/// The scene "MainMenu" as its scene file would hold it: the console with a WorldButton on each
/// face, the trapdoor, the camera, the lights and sounds, and FirstLaunchSetup.
/// </summary>
public static class MenuScene
{
    public static void Build()
    {
        new GameObject("FirstLaunchSetup").AddComponent<FirstLaunchSetup>();

        // The MainCamera tag is what lets Camera.main in ScreenPointOf find this camera.
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0f, 0f, 0f);

        var light = new GameObject("Menu Light").AddComponent<Light>();
        light.intensity = 1.5f;

        var pivot = new GameObject("Console Pivot").transform;
        // Three units along +z from the camera, so the menu face at local z = -1 is about two
        // units from the lens.
        pivot.position = new Vector3(0f, 0f, 3f);

        var trapdoor = new GameObject("Trapdoor").transform;
        trapdoor.position = new Vector3(0f, -1f, 0f);

        // The cap rests at local 0 in its housing; MenuController presses it to buttonPressDepth.
        var housing = new GameObject("Red Button Housing").transform;
        // Passing false keeps the local values, so the housing's offset is measured from the
        // pivot.
        housing.SetParent(pivot, false);
        housing.localPosition = new Vector3(0f, -0.3f, 0.9f);
        var cap = new GameObject("Red Button Cap").transform;
        cap.SetParent(housing, false);

        var menu = pivot.gameObject.AddComponent<MenuController>();
        menu.consolePivot = pivot;
        menu.trapdoor = trapdoor;
        menu.playerCamera = cam.transform;
        menu.menuLight = light;
        menu.redButtonCap = cap;
        menu.trapdoorSound = new GameObject("Trapdoor Sound").AddComponent<AudioSource>();
        menu.windSound = new GameObject("Wind Sound").AddComponent<AudioSource>();
        menu.windSound.clip = new AudioClip("wind", 3.5f);

        // Both arrays hold three slots, and the loop fills every slot; each icon object carries
        // both its renderer and its light.
        menu.iconRenderers = new Renderer[3];
        menu.iconLights = new Light[3];
        for (int i = 0; i < 3; i++)
        {
            var icon = new GameObject("Icon " + i);
            icon.transform.SetParent(pivot, false);
            menu.iconRenderers[i] = icon.AddComponent<MeshRenderer>();
            menu.iconLights[i] = icon.AddComponent<Light>();
        }

        // Faces: the menu toward the camera, settings at +90, credits at -90, the red-button panel behind.
        Button(pivot, WorldButton.ButtonType.GoToSettings, new Vector3(-0.5f, 0.3f, -1f));
        Button(pivot, WorldButton.ButtonType.GoToCredits, new Vector3(0f, 0.3f, -1f));
        Button(pivot, WorldButton.ButtonType.GoToRedButton, new Vector3(0.5f, 0.3f, -1f));
        Button(pivot, WorldButton.ButtonType.ExitGame, new Vector3(0f, -0.3f, -1f));
        Button(pivot, WorldButton.ButtonType.BackToMenu, new Vector3(1f, -0.3f, 0f));
        Button(pivot, WorldButton.ButtonType.BackToMenu, new Vector3(-1f, -0.3f, 0f));
        Button(pivot, WorldButton.ButtonType.ACTIVATE, new Vector3(0f, 0.2f, 1f));
        Button(pivot, WorldButton.ButtonType.BackToMenu, new Vector3(0.5f, -0.3f, 1f));
        Controls(pivot, menu);
    }

    /// <summary>The settings controls on the settings face (+x), the start lever on the red-button
    /// panel, the global volume and the gears under the console.</summary>
    static void Controls(Transform pivot, MenuController menu)
    {
        // Only the brightness slider receives this volume; the volume and sensitivity sliders get
        // null.
        var profile = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
        profile.Add<UnityEngine.Rendering.Universal.ColorAdjustments>();
        var volume = new GameObject("Global Volume").AddComponent<UnityEngine.Rendering.Volume>();
        volume.profile = profile;

        Knob(pivot, "Quality Knob", PhysicalKnob.KnobType.GraphicsQuality, new Vector3(1f, 0.35f, -0.5f));
        Knob(pivot, "FPS Knob", PhysicalKnob.KnobType.MaxFPS, new Vector3(1f, 0.35f, -0.2f));
        Latch(pivot, "Fullscreen Latch", PhysicalLatchButton.SwitchType.Fullscreen, new Vector3(1f, 0.35f, 0.2f));
        Latch(pivot, "VSync Latch", PhysicalLatchButton.SwitchType.VSync, new Vector3(1f, 0.35f, 0.5f));

        var lever = Part(pivot, "Resolution Lever", new Vector3(1f, 0f, -0.5f), new Vector3(0.04f, 0.04f, 0.08f)).AddComponent<PhysicalLever>();
        lever.slideAxis = Vector3.up;

        Slider(pivot, "Volume Slider", PhysicalSlider.SettingType.MasterVolume, new Vector3(1f, 0.05f, 0.35f), null);
        Slider(pivot, "Sensitivity Slider", PhysicalSlider.SettingType.MouseSensitivity, new Vector3(1f, -0.1f, 0.35f), null);
        Slider(pivot, "Brightness Slider", PhysicalSlider.SettingType.Brightness, new Vector3(1f, -0.25f, 0.35f), volume);

        // Placed on the red-button panel (z = +1) next to the ACTIVATE button; its handle pivot is
        // an empty child at the lever's own origin.
        var start = Part(pivot, "Start Lever", new Vector3(-0.5f, 0f, 1f), new Vector3(0.15f, 0.3f, 0.15f)).AddComponent<GameStartLever>();
        start.menuController = menu;
        start.handlePivot = new GameObject("Lever Handle").transform;
        start.handlePivot.SetParent(start.transform, false);

        // The gears are not parented to the pivot, so they stay at their world position 1.2 units
        // below it and reach the console only through consolePivot.
        var gears = new GameObject("Console Gears").AddComponent<GearSystem>();
        gears.transform.position = new Vector3(0f, -1.2f, 3f);
        gears.consolePivot = pivot;
        gears.bigGear = new GameObject("Big Gear").transform;
        gears.bigGear.SetParent(gears.transform, false);
        gears.smallGear = new GameObject("Small Gear").transform;
        gears.smallGear.SetParent(gears.transform, false);
    }

    // A control on the console with its collider; its up axis points out of the settings face.
    static GameObject Part(Transform pivot, string name, Vector3 localPos, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.SetParent(pivot, false);
        go.transform.localPosition = localPos;
        // Every part gets this rotation, including the start lever on the +z panel, whose up axis
        // therefore also points along the pivot's +x.
        go.transform.localRotation = Quaternion.FromToRotation(Vector3.up, Vector3.right);
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    static void Knob(Transform pivot, string name, PhysicalKnob.KnobType type, Vector3 localPos)
    {
        Part(pivot, name, localPos, new Vector3(0.1f, 0.05f, 0.1f)).AddComponent<PhysicalKnob>().knobType = type;
    }

    static void Latch(Transform pivot, string name, PhysicalLatchButton.SwitchType type, Vector3 localPos)
    {
        var go = Part(pivot, name, localPos, new Vector3(0.08f, 0.04f, 0.08f));
        go.AddComponent<MeshRenderer>();
        var latch = go.AddComponent<PhysicalLatchButton>();
        latch.switchType = type;
        // Points opposite to the settings face's outward +x direction.
        latch.pushAxis = new Vector3(-1f, 0f, 0f);
    }

    static void Slider(Transform pivot, string name, PhysicalSlider.SettingType type, Vector3 localPos, UnityEngine.Rendering.Volume volume)
    {
        var slider = Part(pivot, name, localPos, new Vector3(0.04f, 0.04f, 0.04f)).AddComponent<PhysicalSlider>();
        slider.settingType = type;
        slider.moveAxis = PhysicalSlider.MovementAxis.Z;
        slider.globalVolume = volume;
    }

    static WorldButton Button(Transform pivot, WorldButton.ButtonType type, Vector3 localPos)
    {
        var go = new GameObject(type.ToString());
        go.transform.SetParent(pivot, false);
        go.transform.localPosition = localPos;
        // The forward axis points from the button back toward the pivot's centre, including its y
        // offset, so buttons above or below the centre line are tilted slightly.
        go.transform.localRotation = Quaternion.LookRotation(-localPos.normalized);
        var box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(0.3f, 0.3f, 0.1f);
        var button = go.AddComponent<WorldButton>();
        button.type = type;
        // Pushed 2 cm into its own face: the face is the side (x or z) the button sits on.
        Vector3 face = Mathf.Abs(localPos.x) > Mathf.Abs(localPos.z) ? new Vector3(localPos.x, 0f, 0f) : new Vector3(0f, 0f, localPos.z);
        // For (0.5, 0.3, -1), |0.5| < |-1| gives face (0, 0, -1) and a push of (0, 0, 0.02). For
        // (1, -0.3, 0) the push is (-0.02, 0, 0). When |x| equals |z| the z face wins, and y never
        // counts.
        button.pushDirection = -0.02f * face.normalized;
        return button;
    }

    /// <summary>The screen point of the first button of this type that faces the camera.</summary>
    public static Vector3 ScreenPointOf(WorldButton.ButtonType type)
    {
        Camera cam = Camera.main;
        // Several buttons share a type (three are BackToMenu), so the facing test picks the one on
        // the visible side. "First" follows the order in which FindObjectsOfType returns them.
        foreach (WorldButton b in Object.FindObjectsOfType<WorldButton>())
        {
            if (b.type != type) continue;
            Vector3 toCam = cam.transform.position - b.transform.position;
            // A positive dot means the button lies on the camera's side of the pivot. Unturned,
            // the menu face button at (0.5, 0.3, -1) has offset (0.5, 0.3, -1) and toCam (-0.5,
            // -0.3, -2), giving 1.66 > 0. The ACTIVATE button at (0, 0.2, 1) gives -4.04, so it is
            // found only after the pivot turns.
            if (Vector3.Dot(b.transform.position - b.transform.parent.position, toCam) > 0f)
                return cam.WorldToScreenPoint(b.transform.position);
        }
        // An off-screen point, returned when no button of this type faces the camera.
        return new Vector3(-1f, -1f, 0f);
    }
}
