// Stand-in for Unity's UnityEngine.Input: keys and one touch (also seen as the mouse) that the host sets for the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int fingerId { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Menu = 319, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_NextDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_LastDown = new HashSet<KeyCode>();
        static Touch? s_NextTouch;
        static Touch? s_Touch;
        static Vector2 s_LastTouchPosition;

        /// <summary>Host only: the key is down (pressed this frame) during the next frame.</summary>
        public static void SetKeyDown(KeyCode key) { s_NextDown.Add(key); }

        /// <summary>Host only: the one touch during the next frame (deltaPosition from the previous touch).</summary>
        public static void SetTouch(TouchPhase phase, Vector2 position)
        {
            Vector2 delta = phase == TouchPhase.Began ? Vector2.zero : position - s_LastTouchPosition;
            s_NextTouch = new Touch { phase = phase, position = position, deltaPosition = delta, tapCount = 1 };
            s_LastTouchPosition = position;
        }

        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Down.UnionWith(s_NextDown);
            s_NextDown.Clear();
            s_Touch = s_NextTouch;
            s_NextTouch = null;
            if (s_Touch.HasValue)
            {
                Touch t = s_Touch.Value;
                t.deltaTime = Time.deltaTime;
                s_Touch = t;
            }
        }

        // A key pressed in one frame is released in the next one.
        internal static void EndFrame()
        {
            s_Up.Clear();
            s_Up.UnionWith(s_LastDown);
            s_LastDown.Clear();
            s_LastDown.UnionWith(s_Down);
            s_Down.Clear();
            s_Touch = null;
        }

        internal static void Reset()
        {
            s_NextDown.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_LastDown.Clear();
            s_NextTouch = s_Touch = null;
            s_LastTouchPosition = Vector2.zero;
        }

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKey(KeyCode key) => s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);

        public static int touchCount => s_Touch.HasValue ? 1 : 0;
        public static Touch[] touches => s_Touch.HasValue ? new[] { s_Touch.Value } : new Touch[0];
        public static Touch GetTouch(int index) => index == 0 && s_Touch.HasValue ? s_Touch.Value : throw new System.ArgumentException("Index out of bounds.");

        public static Vector3 mousePosition => s_LastTouchPosition;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_Touch.HasValue && s_Touch.Value.phase == TouchPhase.Began;
        public static bool GetMouseButtonUp(int button) => button == 0 && s_Touch.HasValue && (s_Touch.Value.phase == TouchPhase.Ended || s_Touch.Value.phase == TouchPhase.Canceled);
        public static bool GetMouseButton(int button)
            => button == 0 && s_Touch.HasValue && s_Touch.Value.phase != TouchPhase.Ended && s_Touch.Value.phase != TouchPhase.Canceled;
    }
}
