using UnityEngine;

/// <summary>
/// The scene "TheGame" as its scene file would hold it, built from the project's own components.
/// </summary>
public static class GameScene
{
    public static void Build()
    {
        var floor = new GameObject("Floor").AddComponent<BoxCollider>();
        floor.size = new Vector3(50f, 1f, 50f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
    }

    /// <summary>What the start does in the game scene.</summary>
    public static void Play()
    {
        Engine.Run(1f);
    }
}
