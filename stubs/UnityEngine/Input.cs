// Stand-in for the Unity engine (UnityEngine): Input and Touch, read from the device state that the host feeds (Device).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// The state of this frame, taken from Device by GUIFrame.BeginFrame. Screen coordinates, y up.
    /// A finger down also holds mouse button 0 at its position (touch as mouse, as on a phone).
    /// </summary>
    public static class Input
    {
        internal static Vector2 mouse;
        internal static bool mouseHeld, mouseDown, mouseUp;
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get { return new Vector3(mouse.x, mouse.y, 0); } }
        public static int touchCount { get { return touchList.Length; } }
        internal static string typed = string.Empty;
        public static bool anyKey { get { return held.Count > 0 || mouseHeld || typed.Length > 0; } }

        public static Touch GetTouch(int index)
        {
            return touchList[index];
        }

        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }

        /// <summary>The non-zero value the host set with Device.SetAxis, else -1/0/1 from the held arrow keys.</summary>
        public static float GetAxis(string axisName)
        {
            float v;
            if (axes.TryGetValue(axisName, out v) && v != 0)
            {
                return v;
            }
            if (axisName == "Horizontal")
            {
                return (GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.LeftArrow) ? 1 : 0);
            }
            if (axisName == "Vertical")
            {
                return (GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.DownArrow) ? 1 : 0);
            }
            return 0;
        }
    }

    /// <summary>
    /// The device stand-in that the host feeds (thread-safe); the state holds until changed and is
    /// read at the start of each frame. A click is the mouse down for one frame, up the next.
    /// Fingers are given by fingerId and position only: the phases are computed (Began, then Moved
    /// or Stationary; a finger left out is Ended for one frame, then gone).
    /// </summary>
    public static class Device
    {
        internal static readonly object gate = new object();
        internal static Vector2 mouse;
        internal static bool mouseDown;
        internal static Touch[] fingers = new Touch[0];
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly StringBuilder typed = new StringBuilder();

        /// <summary>Screen coordinates as Unity's Input.mousePosition (origin bottom-left, y up).</summary>
        public static void SetMouse(Vector2 screenPos, bool leftDown)
        {
            lock (gate)
            {
                mouse = screenPos;
                mouseDown = leftDown;
            }
        }

        /// <summary>The fingers down, at these screen positions (y up); finger ids are the indexes.</summary>
        public static void SetTouches(params Vector2[] positions)
        {
            Touch[] touches = new Touch[positions.Length];
            for (int i = 0; i < touches.Length; i++)
            {
                touches[i] = new Touch { fingerId = i, position = positions[i] };
            }
            SetTouches(touches);
        }

        /// <summary>The fingers down, with their fingerId and position (the phase given is ignored).</summary>
        public static void SetTouches(Touch[] touches)
        {
            lock (gate)
            {
                fingers = (Touch[])(touches ?? new Touch[0]).Clone();
            }
        }

        public static void SetKey(KeyCode key, bool down)
        {
            lock (gate)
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
        }

        /// <summary>Sets an axis ("Horizontal", "Vertical"); 0 gives it back to the arrow keys.</summary>
        public static void SetAxis(string name, float value)
        {
            lock (gate)
            {
                axes[name] = value;
            }
        }

        /// <summary>Typed characters, delivered in the next frame ("\n" is Return, "\b" Backspace).</summary>
        public static void Type(string text)
        {
            lock (gate)
            {
                typed.Append(text);
            }
        }

        /// <summary>Releases everything (mouse, fingers, keys, axes, typed text) and the GUI state.</summary>
        public static void Reset()
        {
            lock (gate)
            {
                mouse = Vector2.zero;
                mouseDown = false;
                fingers = new Touch[0];
                keys.Clear();
                axes.Clear();
                typed.Clear();
            }
            GUIFrame.Reset();
        }
    }
}
