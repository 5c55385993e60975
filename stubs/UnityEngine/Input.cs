// Stand-in for Unity's UnityEngine.Input: keys and one touch that the host sets for the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode { Escape = 27, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_NextDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static Touch? s_NextTouch;
        static Touch? s_Touch;

        /// <summary>Host only: the key is down (pressed this frame) during the next frame.</summary>
        public static void SetKeyDown(KeyCode key) { s_NextDown.Add(key); }

        /// <summary>Host only: the one touch during the next frame.</summary>
        public static void SetTouch(TouchPhase phase, Vector2 position)
        {
            s_NextTouch = new Touch { phase = phase, position = position };
        }

        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Down.UnionWith(s_NextDown);
            s_NextDown.Clear();
            s_Touch = s_NextTouch;
            s_NextTouch = null;
        }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Touch = null;
        }

        internal static void Reset()
        {
            s_NextDown.Clear();
            s_Down.Clear();
            s_NextTouch = s_Touch = null;
        }

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        public static int touchCount => s_Touch.HasValue ? 1 : 0;
        public static Touch GetTouch(int index) => index == 0 && s_Touch.HasValue ? s_Touch.Value : throw new System.ArgumentException("Index out of bounds.");
    }
}
