// Stand-in for the Unity engine (UnityEngine): the immediate-mode GUI (GUI, GUIUtility, Event) over the frame's passes.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// The event of the current OnGUI pass. mousePosition is in GUI coordinates (y down) relative to
    /// the current area or scroll view, as Unity's.
    /// </summary>
    public class Event
    {
        public static Event current { get; set; } = new Event { type = EventType.Layout };

        public EventType type;
        public int button;
        public KeyCode keyCode;
        public char character;
        public Vector2 delta;
        internal Vector2 screenMouse;

        public Vector2 mousePosition
        {
            get { return screenMouse - GUI.origin; }
        }

        public bool isMouse
        {
            get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseDrag; }
        }

        public void Use()
        {
            if (type != EventType.Repaint && type != EventType.Layout)
            {
                type = EventType.Used;
            }
        }
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }
    }

    /// <summary>
    /// Controls react in the frame's input pass (a button fires on MouseUp inside its rect and uses
    /// the event) and are recorded in GUIFrame's list in the Repaint pass, with screen rects.
    /// </summary>
    public static class GUI
    {
        private static GUISkin skinValue;
        private static readonly GUISkin defaultSkin = new GUISkin();
        private static readonly Stack<(Vector2, Rect)> clips = new Stack<(Vector2, Rect)>();
        private static int lastId, lastFieldId;
        internal static Vector2 origin;
        internal static Rect clip;

        public static GUISkin skin
        {
            get { return skinValue != null ? skinValue : defaultSkin; }
            set { skinValue = value; }
        }

        /// <summary>Fresh state for an OnGUI call (skin, clip); a new pass also resets the ids.</summary>
        internal static void Begin(bool pass)
        {
            if (pass)
            {
                lastId = 0;
                lastFieldId = 0;
            }
            skinValue = null;
            clips.Clear();
            origin = Vector2.zero;
            clip = new Rect(0, 0, Screen.width, Screen.height);
        }

        /// <summary>Enters a group whose content starts at view (local rect) moved by -scroll, clipped to view.</summary>
        internal static void PushClip(Rect view, Vector2 scroll)
        {
            clips.Push((origin, clip));
            Rect a = ToScreen(view);
            origin = new Vector2(a.x, a.y) - scroll;
            float x = Math.Max(a.x, clip.x), y = Math.Max(a.y, clip.y);
            clip = new Rect(x, y, Math.Max(0, Math.Min(a.xMax, clip.xMax) - x), Math.Max(0, Math.Min(a.yMax, clip.yMax) - y));
        }

        internal static void PopClip()
        {
            if (clips.Count > 0)
            {
                (origin, clip) = clips.Pop();
            }
        }

        private static Rect ToScreen(Rect r)
        {
            return new Rect(r.x + origin.x, r.y + origin.y, r.width, r.height);
        }

        /// <summary>Whether the mouse is over the local rect and inside the visible clip.</summary>
        internal static bool Hit(Rect r)
        {
            Vector2 m = Event.current.screenMouse;
            return ToScreen(r).Contains(m) && clip.Contains(m);
        }

        /// <summary>In the Repaint pass, records the control.</summary>
        private static void Draw(string kind, Rect r, GUIContent content, GUIStyle style, bool on)
        {
            Rect a = ToScreen(r);
            if (Event.current.type == EventType.Repaint && a.Overlaps(clip))
            {
                GUIFrame.building.Add(new DrawnControl
                {
                    rect = a, kind = kind, style = style != null ? style.name : null, text = content.text,
                    tooltip = content.tooltip, image = content.image != null ? content.image.name : null, on = on,
                });
            }
        }

        /// <summary>Button behaviour: takes the mouse down inside, returns true on the mouse up inside.</summary>
        private static bool Click(int id, Rect r)
        {
            Event e = Event.current;
            if (!Hit(r))
            {
                return false;
            }
            if (e.type == EventType.MouseDown)
            {
                GUIUtility.hotControl = id;
                e.Use();
            }
            else if (e.type == EventType.MouseUp)
            {
                e.Use();
                return true;
            }
            return false;
        }

        private static GUIContent Text(string text)
        {
            return new GUIContent(text);
        }

        public static void Label(Rect position, string text) { Label(position, Text(text), skin.label); }
        public static void Label(Rect position, Texture image) { Label(position, new GUIContent(image), skin.label); }
        public static void Label(Rect position, GUIContent content) { Label(position, content, skin.label); }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            Draw("Label", position, content, style, false);
        }

        public static void Box(Rect position, string text) { Box(position, Text(text), skin.box); }
        public static void Box(Rect position, string text, GUIStyle style) { Box(position, Text(text), style); }

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            Draw("Box", position, content, style, false);
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            Draw("Texture", position, new GUIContent(image), null, false);
        }

        public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, Text(text), style); }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            int id = ++lastId;
            Draw("Button", position, content, style, false);
            return Click(id, position);
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            int id = ++lastId;
            Draw("Toggle", position, Text(text), skin.GetStyle("toggle"), value);
            return Click(id, position) ? !value : value;
        }

        public delegate void WindowFunction(int id);

        /// <summary>A window drawn in place (not on top, not draggable): its box and title, then func with GUI
        /// coordinates from the window's corner and the layout starting under the title.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Box(clientRect, Text(text), skin.GetStyle("window"));
            GUILayout.BeginArea(clientRect);
            GUILayout.Space(20);
            func(id);
            GUILayout.EndArea();
            return clientRect;
        }

        public static int Toolbar(Rect position, int selected, string[] texts, GUIStyle style)
        {
            return Grid("Toolbar", position, selected, texts, Math.Max(1, texts.Length), style);
        }

        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style)
        {
            return Grid("SelectionGrid", position, selected, texts, Math.Max(1, xCount), style);
        }

        /// <summary>Cells in rows of xCount sharing the rect; each cell is recorded, the selected one "on".</summary>
        private static int Grid(string kind, Rect r, int selected, string[] texts, int xCount, GUIStyle style)
        {
            int id = ++lastId, rows = Math.Max(1, (texts.Length + xCount - 1) / xCount);
            float w = r.width / xCount, h = r.height / rows;
            int result = selected;
            for (int i = 0; i < texts.Length; i++)
            {
                Rect cell = new Rect(r.x + i % xCount * w, r.y + i / xCount * h, w, h);
                Draw(kind, cell, Text(texts[i]), style, i == selected);
                if (Click(id, cell))
                {
                    result = i;
                }
            }
            return result;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            int id = ++lastId;
            Event e = Event.current;
            if (e.type == EventType.MouseDown && Hit(position) || e.type == EventType.MouseDrag && GUIUtility.hotControl == id)
            {
                GUIUtility.hotControl = id;
                float t = Math.Clamp((e.mousePosition.x - position.x) / Math.Max(1f, position.width), 0f, 1f);
                value = leftValue + t * (rightValue - leftValue);
                e.Use();
            }
            Draw("Slider", position, Text(value.ToString("0.##", CultureInfo.InvariantCulture)), skin.horizontalSlider, false);
            return value;
        }

        /// <summary>
        /// Text fields: a mouse down inside gives keyboard focus; KeyDown characters go to the focused
        /// field (Backspace erases); Return is left to the script.
        /// </summary>
        internal static string Edit(string kind, Rect r, string text, GUIStyle style, char mask)
        {
            int id = 1000000 + ++lastFieldId;
            Event e = Event.current;
            text = text ?? string.Empty;
            if (e.type == EventType.MouseDown && Hit(r))
            {
                GUIUtility.keyboardControl = id;
                e.Use();
            }
            else if (e.type == EventType.KeyDown && GUIUtility.keyboardControl == id)
            {
                char c = e.character;
                if (e.keyCode == KeyCode.Backspace || c == '\b')
                {
                    text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
                    e.Use();
                }
                else if (c >= ' ')
                {
                    text += c;
                    e.Use();
                }
            }
            Draw(kind, r, Text(mask == '\0' ? text : new string(mask, text.Length)), style, GUIUtility.keyboardControl == id);
            return text;
        }
    }
}
