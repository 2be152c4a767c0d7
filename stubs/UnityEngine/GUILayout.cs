// Stand-in for the Unity engine (UnityEngine): GUILayout as a simple one-pass flow layout, GUILayoutOption, GUILayoutUtility.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly float value;

        internal GUILayoutOption(string kind, float value)
        {
            this.kind = kind;
            this.value = value;
        }
    }

    public static class GUILayoutUtility
    {
        internal static Rect lastRect;

        public static Rect GetLastRect()
        {
            return lastRect;
        }
    }

    /// <summary>
    /// One pass, no measuring ahead: each group keeps a cursor (vertical groups top to bottom,
    /// horizontal ones left to right) and its extent; a control's size comes from its Width/Height
    /// options, else the style's fixed size, else its content (a word-wrapped text narrows to the
    /// room left; a stretchWidth style takes the room left in a vertical group: the default skin's
    /// styles do). FlexibleSpace adds nothing. A scroll view takes the room left in its group; its
    /// scroll is clamped to the content size of the previous pass and a mouse drag inside scrolls it.
    /// </summary>
    public static class GUILayout
    {
        private class Group
        {
            public bool horizontal, area, scroll;
            public int index;
            public float x, y, width, height, cursor, extent;

            public float RoomX { get { return Math.Max(0, horizontal ? width - cursor : width); } }
            public float RoomY { get { return Math.Max(0, horizontal ? height : height - cursor); } }

            public Rect Take(float w, float h)
            {
                Rect r = horizontal ? new Rect(x + cursor, y, w, h) : new Rect(x, y + cursor, w, h);
                cursor += horizontal ? w : h;
                extent = Math.Max(extent, horizontal ? h : w);
                return r;
            }
        }

        private static readonly List<Group> groups = new List<Group>();
        private static readonly Dictionary<int, Vector2> contentSizes = new Dictionary<int, Vector2>();
        private static int scrollViews;

        private static Group Top { get { return groups[groups.Count - 1]; } }

        internal static void Begin(bool pass)
        {
            groups.Clear();
            groups.Add(new Group { width = Screen.width, height = Screen.height });
            scrollViews = pass ? 0 : scrollViews;
            GUILayoutUtility.lastRect = new Rect();
        }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }

        private static float Option(GUILayoutOption[] options, string kind, float otherwise)
        {
            foreach (GUILayoutOption o in options ?? new GUILayoutOption[0])
            {
                if (o.kind == kind)
                {
                    otherwise = o.value;
                }
            }
            return otherwise;
        }

        /// <summary>The next rect in the current group for a control showing content in style.</summary>
        private static Rect Place(GUIContent content, GUIStyle style, GUILayoutOption[] options)
        {
            Group g = Top;
            Vector2 size = style.CalcSize(content);
            float w = Option(options, "Width", style.fixedWidth > 0 ? style.fixedWidth : -1);
            bool fit = w < 0 && (style.wordWrap && size.x > g.RoomX || style.stretchWidth && !g.horizontal);
            w = w >= 0 ? w : fit ? g.RoomX : size.x;
            float h = Option(options, "Height", style.fixedHeight > 0 ? style.fixedHeight : -1);
            h = h >= 0 ? h : style.wordWrap ? style.CalcHeight(content, w) : size.y;
            GUILayoutUtility.lastRect = g.Take(w, h);
            return GUILayoutUtility.lastRect;
        }

        public static void Space(float pixels)
        {
            Top.cursor += pixels;
        }

        /// <summary>
        /// This adds no space here, unlike Unity, where a flexible space takes the free room in its
        /// group and pushes later controls along.
        /// </summary>
        public static void FlexibleSpace()
        {
        }

        public static void BeginArea(Rect screenRect)
        {
            GUI.PushClip(screenRect, Vector2.zero);
            groups.Add(new Group { area = true, width = screenRect.width, height = screenRect.height });
        }

        public static void EndArea()
        {
            // This also closes any groups still open inside the area, whatever their kind; Unity
            // does not close them and reports the mismatched layout instead.
            while (groups.Count > 1)
            {
                Group g = Top;
                End();
                if (g.area)
                {
                    break;
                }
            }
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
            Begin(true, options);
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
            Begin(false, options);
        }

        public static void EndHorizontal()
        {
            End();
        }

        public static void EndVertical()
        {
            End();
        }

        private static void Begin(bool horizontal, GUILayoutOption[] options)
        {
            Group p = Top;
            // A new group's bounds for its children are all the room left in its parent, or its
            // Width/Height options, where Unity sizes a group from its measured contents.
            Rect r = p.horizontal ? new Rect(p.x + p.cursor, p.y, p.RoomX, p.RoomY) : new Rect(p.x, p.y + p.cursor, p.RoomX, p.RoomY);
            groups.Add(new Group
            {
                horizontal = horizontal, x = r.x, y = r.y,
                width = Option(options, "Width", r.width), height = Option(options, "Height", r.height),
            });
        }

        /// <summary>Closes the innermost group (whatever its kind) and gives its size to the parent.</summary>
        private static void End()
        {
            if (groups.Count < 2)
            {
                // An End with no open group is ignored here, while Unity reports that the layout
                // group was never begun.
                return;
            }
            Group g = Top;
            groups.RemoveAt(groups.Count - 1);
            if (g.area || g.scroll)
            {
                GUI.PopClip();
                if (g.scroll)
                {
                    contentSizes[g.index] = g.horizontal ? new Vector2(g.cursor, g.extent) : new Vector2(g.extent, g.cursor);
                }
                return;
            }
            GUILayoutUtility.lastRect = Top.Take(g.horizontal ? g.cursor : g.extent, g.horizontal ? g.extent : g.cursor);
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            Group p = Top;
            // The view takes the room left unless options size it, and no scrollbars are drawn or
            // reserved here, unlike Unity's scroll view when the content overflows.
            Rect view = p.Take(Option(options, "Width", p.RoomX), Option(options, "Height", p.RoomY));
            int index = scrollViews++;
            Event e = Event.current;
            if (e.type == EventType.MouseDrag && GUI.Hit(view))
            {
                scrollPosition -= e.delta;
                e.Use();
            }
            Vector2 content;
            if (contentSizes.TryGetValue(index, out content))
            {
                scrollPosition.x = Math.Min(scrollPosition.x, Math.Max(0, content.x - view.width));
                scrollPosition.y = Math.Min(scrollPosition.y, Math.Max(0, content.y - view.height));
            }
            scrollPosition.x = Math.Max(0, scrollPosition.x);
            scrollPosition.y = Math.Max(0, scrollPosition.y);
            GUI.PushClip(view, scrollPosition);
            groups.Add(new Group { scroll = true, index = index, width = view.width, height = view.height });
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            End();
        }

        public static void Label(string text, params GUILayoutOption[] options) { Label(new GUIContent(text), GUI.skin.label, options); }
        public static void Label(Texture image, params GUILayoutOption[] options) { Label(new GUIContent(image), GUI.skin.label, options); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Label(new GUIContent(text), style, options); }

        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Label(Place(content, style, options), content, style);
        }

        public static bool Button(string text, params GUILayoutOption[] options) { return Button(new GUIContent(text), GUI.skin.button, options); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return Button(new GUIContent(text), style, options); }

        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.Button(Place(content, style, options), content, style);
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return GUI.Toggle(Place(new GUIContent(text), GUI.skin.GetStyle("toggle"), options), value, text);
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            return GUI.Edit("TextField", Place(new GUIContent(text), GUI.skin.textField, options), text, GUI.skin.textField, '\0');
        }

        public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options)
        {
            return GUI.Edit("PasswordField", Place(new GUIContent(password), GUI.skin.textField, options), password, GUI.skin.textField, maskChar);
        }
    }
}
