// Stand-in for the Unity engine (UnityEngine): the frame's input edges and OnGUI passes, and the list of controls drawn (the screen).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A control drawn in the last Repaint pass; rect in GUI screen coordinates (y down).</summary>
    public class DrawnControl
    {
        public Rect rect;
        public string kind;      // Button, Label, Box, TextField, PasswordField, Slider, Toolbar, SelectionGrid, Toggle, Texture
        public string style;
        public string text;
        public string tooltip;
        public string image;     // name of the content's texture, if any
        public bool on;          // selected toolbar/grid cell, text field with keyboard focus
    }

    public static class GUIFrame
    {
        internal static List<DrawnControl> building = new List<DrawnControl>();
        private static List<DrawnControl> shown = new List<DrawnControl>();
        private static readonly List<Event> events = new List<Event>();

        /// <summary>The screen: the controls of the last Repaint pass, in drawing order.</summary>
        public static IReadOnlyList<DrawnControl> Controls { get { return shown; } }

        /// <summary>Takes the device state: touch phases, mouse and key edges, typed text, and this frame's GUI events.</summary>
        public static void BeginFrame()
        {
            lock (Device.gate)
            {
                List<Touch> now = new List<Touch>();
                foreach (Touch f in Device.fingers)
                {
                    Touch t = f;
                    int i = Array.FindIndex(Input.touchList, p => p.fingerId == f.fingerId && p.phase != TouchPhase.Ended);
                    t.deltaPosition = i < 0 ? Vector2.zero : f.position - Input.touchList[i].position;
                    t.phase = i < 0 ? TouchPhase.Began : t.deltaPosition == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
                    now.Add(t);
                }
                foreach (Touch p in Input.touchList)
                {
                    if (p.phase != TouchPhase.Ended && !now.Any(t => t.fingerId == p.fingerId))
                    {
                        Touch t = p;
                        t.phase = TouchPhase.Ended;
                        t.deltaPosition = Vector2.zero;
                        now.Add(t);
                    }
                }
                Input.touchList = now.ToArray();
                bool touching = now.Count > 0 && now[0].phase != TouchPhase.Ended;
                if (touching)
                {
                    Device.mouse = now[0].position;
                }

                bool held = Device.mouseDown || touching;
                Vector2 delta = Device.mouse - Input.mouse;
                Input.mouseDown = held && !Input.mouseHeld;
                Input.mouseUp = !held && Input.mouseHeld;
                Input.mouseHeld = held;
                Input.mouse = Device.mouse;

                Input.down = new HashSet<KeyCode>(Device.keys.Where(k => !Input.held.Contains(k)));
                Input.held = new HashSet<KeyCode>(Device.keys);
                Input.axes = new Dictionary<string, float>(Device.axes);
                Input.typed = Device.typed.ToString();
                Device.typed.Clear();

                events.Clear();
                if (Input.mouseDown || Input.mouseUp || held && delta != Vector2.zero)
                {
                    AddEvent(Input.mouseDown ? EventType.MouseDown : Input.mouseUp ? EventType.MouseUp : EventType.MouseDrag, KeyCode.None, '\0')
                        .delta = new Vector2(delta.x, -delta.y);
                }
                foreach (KeyCode k in Input.down)
                {
                    AddEvent(EventType.KeyDown, k, k == KeyCode.Return || k == KeyCode.KeypadEnter ? '\n' : '\0');
                }
                foreach (char c in Input.typed)
                {
                    KeyCode k = c == '\n' ? KeyCode.Return : c == '\b' ? KeyCode.Backspace : c < 128 ? (KeyCode)char.ToLowerInvariant(c) : KeyCode.None;
                    AddEvent(EventType.KeyDown, k, c);
                    if (k != KeyCode.None && Input.down.Add(k))
                    {
                        Input.held.Add(k);
                    }
                }
            }
        }

        private static Event AddEvent(EventType type, KeyCode key, char character)
        {
            Event e = new Event { type = type, keyCode = key, character = character };
            events.Add(e);
            return e;
        }

        /// <summary>Runs the OnGUI passes: one per input event of the frame (or one Layout pass), then Repaint.</summary>
        public static void Run(Action callAllOnGUI)
        {
            if (events.Count == 0)
            {
                AddEvent(EventType.Layout, KeyCode.None, '\0');
            }
            foreach (Event e in events.ToArray())
            {
                Pass(e, callAllOnGUI);
            }
            events.Clear();
            building = new List<DrawnControl>();
            Pass(new Event { type = EventType.Repaint }, callAllOnGUI);
            shown = building;
            if (!Input.mouseHeld)
            {
                GUIUtility.hotControl = 0;
            }
        }

        private static void Pass(Event e, Action callAllOnGUI)
        {
            e.screenMouse = new Vector2(Input.mouse.x, Screen.height - Input.mouse.y);
            Event.current = e;
            GUI.Begin(true);
            GUILayout.Begin(true);
            callAllOnGUI();
        }

        /// <summary>
        /// Optional, for the frame loop: called before each behaviour's OnGUI, gives it Unity's fresh
        /// GUI state (default skin, GUI.enabled, no open area or group), whatever the one before left.
        /// </summary>
        internal static void BeginOnGUI()
        {
            GUI.Begin(false);
            GUILayout.Begin(false);
        }

        /// <summary>Forgets the input state, focus and screen (for tests).</summary>
        internal static void Reset()
        {
            Input.touchList = new Touch[0];
            Input.mouse = Vector2.zero;
            Input.mouseHeld = Input.mouseDown = Input.mouseUp = false;
            Input.held.Clear();
            Input.down.Clear();
            Input.axes.Clear();
            Input.typed = string.Empty;
            events.Clear();
            shown = new List<DrawnControl>();
            GUIUtility.hotControl = 0;
            GUIUtility.keyboardControl = 0;
            Screen.SetResolution(1024, 768, false);
        }
    }
}
