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

        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        cam.transform.position = new Vector3(0f, 0f, 0f);

        var light = new GameObject("Menu Light").AddComponent<Light>();
        light.intensity = 1.5f;

        var pivot = new GameObject("Console Pivot").transform;
        pivot.position = new Vector3(0f, 0f, 3f);

        var trapdoor = new GameObject("Trapdoor").transform;
        trapdoor.position = new Vector3(0f, -1f, 0f);

        var cap = new GameObject("Red Button Cap").transform;
        cap.SetParent(pivot, false);
        cap.localPosition = new Vector3(0f, -0.3f, 0.9f);

        var menu = pivot.gameObject.AddComponent<MenuController>();
        menu.consolePivot = pivot;
        menu.trapdoor = trapdoor;
        menu.playerCamera = cam.transform;
        menu.menuLight = light;
        menu.redButtonCap = cap;
        menu.trapdoorSound = new GameObject("Trapdoor Sound").AddComponent<AudioSource>();
        menu.windSound = new GameObject("Wind Sound").AddComponent<AudioSource>();
        menu.windSound.clip = new AudioClip("wind", 3.5f);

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
    }

    static WorldButton Button(Transform pivot, WorldButton.ButtonType type, Vector3 localPos)
    {
        var go = new GameObject(type.ToString());
        go.transform.SetParent(pivot, false);
        go.transform.localPosition = localPos;
        go.transform.localRotation = Quaternion.LookRotation(-localPos.normalized);
        var box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(0.3f, 0.3f, 0.1f);
        var button = go.AddComponent<WorldButton>();
        button.type = type;
        button.pushDirection = new Vector3(0f, 0f, 0.02f);
        return button;
    }

    /// <summary>The screen point of the first button of this type that faces the camera.</summary>
    public static Vector3 ScreenPointOf(WorldButton.ButtonType type)
    {
        Camera cam = Camera.main;
        foreach (WorldButton b in Object.FindObjectsOfType<WorldButton>())
        {
            if (b.type != type) continue;
            Vector3 toCam = cam.transform.position - b.transform.position;
            if (Vector3.Dot(b.transform.position - b.transform.parent.position, toCam) > 0f)
                return cam.WorldToScreenPoint(b.transform.position);
        }
        return new Vector3(-1f, -1f, 0f);
    }
}
