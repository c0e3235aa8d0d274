// Stand-in for UnityEngine.Input: reads what the host (Engine) set for this frame; Down/Up hold for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Escape = 27, Space = 32,
        A = 97, D = 100, E, F, Q = 113, R, S, T, W = 119, X,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F6 = 287, F9 = 290, F10,
        CapsLock = 301, LeftShift = 304, RightControl, LeftControl, RightAlt, LeftAlt,
        // Mouse0 + n is mouse button n.
        Mouse0 = 323, Mouse1
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> taps = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static HashSet<KeyCode> current = new HashSet<KeyCode>();
        static HashSet<KeyCode> previous = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }

        internal static void BeginFrame()
        {
            current = new HashSet<KeyCode>(held);
            current.UnionWith(taps);
            taps.Clear();
        }

        internal static void EndFrame()
        {
            previous = current;
            axes.Remove("Mouse X");
            axes.Remove("Mouse Y");
            axes.Remove("Mouse ScrollWheel");
        }

        internal static void Reset()
        {
            held.Clear();
            taps.Clear();
            axes.Clear();
            current.Clear();
            previous.Clear();
            mousePosition = Vector3.zero;
        }

        public static bool GetKey(KeyCode key) => current.Contains(key);
        public static bool GetKeyDown(KeyCode key) => current.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !current.Contains(key) && previous.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>
        /// An axis name the host never set gives 0 here, unlike Unity, which throws an
        /// ArgumentException for an axis not set up in its input settings.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            axes.TryGetValue(axisName, out float v);
            if (axisName == "Horizontal") v += Key(KeyCode.D, KeyCode.RightArrow) - Key(KeyCode.A, KeyCode.LeftArrow);
            else if (axisName == "Vertical") v += Key(KeyCode.W, KeyCode.UpArrow) - Key(KeyCode.S, KeyCode.DownArrow);
            else return v;
            return Mathf.Clamp(v, -1f, 1f);
        }

        /// <summary>
        /// Returns the raw value, unlike Unity, whose GetAxis smooths keyboard input toward the raw
        /// value over several frames.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        static float Key(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;
    }
}
