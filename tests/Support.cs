using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Every test starts from a fresh engine with its data folder in a temporary place.</summary>
public abstract class EngineTest : IDisposable
{
    protected EngineTest() => Engine.Reset();

    public void Dispose() => Engine.Reset();

    protected static void Run(float seconds) => Engine.Run(seconds);

    protected static void Frame() => Engine.Step(Engine.FrameStep);

    /// <summary>Builds objects as a scene file holds them: Awake after the builder.</summary>
    protected static void Scene(Action build) => Engine.Build(build);

    protected static string ActiveScene => SceneManager.GetActiveScene().name;
}
