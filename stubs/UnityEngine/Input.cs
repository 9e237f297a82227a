// Stand-in for UnityEngine.Input: a device with nothing pressed until a driver (the start console, a test) feeds it
// through the Set* members; a press or release counts as "down"/"up" in the next frame, as input is read at a
// frame's start.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly Dictionary<KeyCode, bool> held = new Dictionary<KeyCode, bool>();
        private static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<KeyCode, int> upFrame = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly Dictionary<string, KeyCode> buttons = new Dictionary<string, KeyCode>();
        private static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool touchSupported { get; set; }
        public static string compositionString { get; set; } = "";
        public static string inputString { get; set; } = "";
        public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }
        public static int touchCount { get { return touchList.Length; } }
        public static Touch GetTouch(int index) { return touchList[index]; }

        public static void SetKey(KeyCode key, bool down)
        {
            bool was = GetKey(key);
            held[key] = down;
            if (down && !was) downFrame[key] = Time.frameCount + 1;
            if (!down && was) upFrame[key] = Time.frameCount + 1;
        }
        public static void SetButton(string buttonName, KeyCode key) { buttons[buttonName] = key; }
        public static void SetTouches(params Touch[] list) { touchList = list ?? new Touch[0]; }

        public static bool GetKey(KeyCode key) { return held.TryGetValue(key, out bool v) && v; }
        public static bool GetKeyDown(KeyCode key) { return downFrame.TryGetValue(key, out int f) && f == Time.frameCount; }
        public static bool GetKeyUp(KeyCode key) { return upFrame.TryGetValue(key, out int f) && f == Time.frameCount; }
        /// <summary>
        /// Names are parsed as KeyCode enum names in any case, and an unknown name gives false.
        /// Unity uses names like "left shift" and throws ArgumentException for an unknown one.
        /// </summary>
        public static bool GetKey(string name) { return System.Enum.TryParse(name, true, out KeyCode k) && GetKey(k); }
        public static bool GetKeyDown(string name) { return System.Enum.TryParse(name, true, out KeyCode k) && GetKeyDown(k); }
        public static bool GetKeyUp(string name) { return System.Enum.TryParse(name, true, out KeyCode k) && GetKeyUp(k); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static bool GetButtonDown(string buttonName) { return buttons.TryGetValue(buttonName, out KeyCode k) && GetKeyDown(k); }
        /// <summary>
        /// An unset axis gives 0 here, just as an unmapped button gives false in GetButtonDown.
        /// Unity throws ArgumentException for either when it is not in the input settings.
        /// </summary>
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
        public static void ResetInputAxes() { axes.Clear(); held.Clear(); downFrame.Clear(); upFrame.Clear(); }
    }
}
