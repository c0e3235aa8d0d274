// Stand-in for UnityEngine's Application, Debug, Cursor, Screen and QualitySettings: plain values the host starts with.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath { get; private set; }
        public static bool isPlaying => !Engine.EditMode;
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Engine.QuitRequested = true;
        }

        internal static void Reset(string dataPath)
        {
            persistentDataPath = dataPath;
            targetFrameRate = -1;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public enum FullScreenMode { FullScreenWindow, Windowed }

    public struct Resolution
    {
        public int width;
        public int height;
        public override string ToString() => width + " x " + height;
    }

    public static class Screen
    {
        static readonly Resolution[] defaults = { new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 }, new Resolution { width = 2560, height = 1440 } };

        public static Resolution[] resolutions => (Resolution[])defaults.Clone();
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static FullScreenMode fullScreenMode { get; set; }

        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w;
            height = h;
            fullScreenMode = mode;
        }

        internal static void Reset() => SetResolution(1280, 720, FullScreenMode.FullScreenWindow);
    }

    public static class QualitySettings
    {
        static int level;
        // Each level keeps its own vSyncCount: setting it changes the current level's, and
        // SetQualityLevel brings in the new level's.
        static readonly int[] vSyncCounts = new int[6];
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int vSyncCount { get => vSyncCounts[level]; set => vSyncCounts[level] = value; }
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);

        internal static void Reset()
        {
            level = 1;
            Array.Fill(vSyncCounts, 1);
        }
    }
}
