// Stand-in for Unity's legacy input (Input, KeyCode, Touch, TouchPhase): keys and touches are set by the host each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Unity's key codes (same names and numbers) for the keys the stand-ins know.</summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, LeftCommand = 310,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// Keyboard state as set by the host: a key is down on the first frame it is held. Keys stay held
    /// until the next SetKeys; touches last one frame.
    /// </summary>
    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> previous = new HashSet<KeyCode>();
        static Touch[] current = new Touch[0];

        /// <summary>Frames ended so far (counted by EndFrame); InControl uses it to skip the frame listening began.</summary>
        internal static long Frame { get; private set; }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && previous.Contains(key);
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown
        {
            get
            {
                foreach (var key in held) if (!previous.Contains(key)) return true;
                return false;
            }
        }
        public static Touch[] touches => (Touch[])current.Clone();
        public static int touchCount => current.Length;

        /// <summary>Host: the keys held from this frame on (None is ignored).</summary>
        public static void SetKeys(IEnumerable<KeyCode> keys)
        {
            held = new HashSet<KeyCode>(keys ?? Array.Empty<KeyCode>());
            held.Remove(KeyCode.None);
        }

        /// <summary>Host: the touches seen this frame; EndFrame clears them.</summary>
        public static void SetTouches(params Touch[] touches) => current = touches == null ? new Touch[0] : (Touch[])touches.Clone();

        /// <summary>Engine, at the end of each frame: this frame's held keys become the previous frame's.</summary>
        internal static void EndFrame()
        {
            previous = new HashSet<KeyCode>(held);
            current = new Touch[0];
            Frame++;
        }
    }
}
