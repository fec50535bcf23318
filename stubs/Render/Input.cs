// Stand-in for the engine's Input: the host sets the pointer, buttons, keys, scroll and touches
// each frame; Down and Up are edges against the state at the end of the previous frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly bool[] mouseButtons = new bool[3];
        private static readonly bool[] previousMouseButtons = new bool[3];
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> previousKeys = new HashSet<KeyCode>();
        private static Touch[] s_Touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }

        /// <summary>
        /// This frame's scroll; back to zero at the end of the frame.
        /// </summary>
        public static Vector2 mouseScrollDelta { get; set; }

        public static bool simulateMouseWithTouches { get; set; } = true;

        public static Touch[] touches
        {
            get { return (Touch[])s_Touches.Clone(); }
            set { s_Touches = value == null ? new Touch[0] : (Touch[])value.Clone(); }
        }

        public static int touchCount
        {
            get { return s_Touches.Length; }
        }

        public static void SetMouseButton(int button, bool down)
        {
            mouseButtons[button] = down;
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                keys.Add(key);
            }
            else
            {
                keys.Remove(key);
            }
        }

        public static bool GetMouseButton(int button)
        {
            return mouseButtons[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return mouseButtons[button] && !previousMouseButtons[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return !mouseButtons[button] && previousMouseButtons[button];
        }

        public static bool GetKey(KeyCode key)
        {
            return keys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keys.Contains(key) && !previousKeys.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !keys.Contains(key) && previousKeys.Contains(key);
        }

        /// <summary>
        /// Called by the frame loop at the end of each frame.
        /// </summary>
        internal static void EndFrame()
        {
            for (int i = 0; i < mouseButtons.Length; i++)
            {
                previousMouseButtons[i] = mouseButtons[i];
            }
            previousKeys.Clear();
            previousKeys.UnionWith(keys);
            mouseScrollDelta = Vector2.zero;
        }
    }
}
