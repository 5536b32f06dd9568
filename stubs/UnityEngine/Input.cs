// Stand-in for the legacy UnityEngine.Input (InputLegacyModule) and KeyCode: keys, mouse buttons, the mouse
// position, its per-frame delta and the scroll wheel, fed by the host and tests through the Simulate* methods.
// What they queue takes effect at the start of the next frame (EngineLoop.OnBeginFrame) and the per-frame state
// (GetKeyDown/GetKeyUp, deltas) clears at its end (OnEndFrame), so a press is "down" for exactly one frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool press)> queue = new List<(KeyCode, bool)>();
        static Vector2 pendingMove, pendingScroll;
        static Vector3 position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        static Vector3 delta;
        static Vector2 scroll;

        static Input()
        {
            EngineLoop.OnBeginFrame += BeginFrame;
            EngineLoop.OnEndFrame += EndFrame;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => position;
        public static Vector3 mousePositionDelta => delta;
        public static Vector2 mouseScrollDelta => scroll;

        // ----- host-facing: what a user does, taking effect at the next frame -----
        /// <summary>Presses a key: down at the next frame, up at the frame after.</summary>
        public static void SimulateKeyPress(KeyCode key) { lock (queue) { queue.Add((key, true)); queue.Add((key, false)); } }
        /// <summary>Moves the mouse by a delta in pixels: mousePositionDelta holds it for the next frame.</summary>
        public static void SimulateMouseMove(Vector2 by) { lock (queue) pendingMove += by; }

        static void BeginFrame()
        {
            lock (queue)
            {
                var touched = new HashSet<KeyCode>();
                for (int i = 0; i < queue.Count;)
                {
                    var (key, press) = queue[i];
                    if (!touched.Add(key)) { i++; continue; }   // one change per key a frame: the rest waits
                    queue.RemoveAt(i);
                    if (press && held.Add(key)) down.Add(key);
                    else if (!press && held.Remove(key)) up.Add(key);
                }
                delta = pendingMove;
                position += (Vector3)pendingMove;
                scroll = pendingScroll;
                pendingMove = pendingScroll = Vector2.zero;
            }
        }

        static void EndFrame()
        {
            down.Clear();
            up.Clear();
            delta = Vector3.zero;
            scroll = Vector2.zero;
        }
    }
}
