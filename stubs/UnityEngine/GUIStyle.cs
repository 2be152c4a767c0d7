// Stand-in for the Unity engine (UnityEngine): GUIStyle, GUIStyleState, GUISkin and GUIContent, with plain text metrics.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    /// <summary>
    /// Text metrics are plain: 8 px per character and 16 px per line at the default size (scaled by
    /// fontSize / 14), plus the padding.
    /// </summary>
    public class GUIStyle
    {
        public string name = string.Empty;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), focused = new GUIStyleState();
        /// <summary>
        /// No text metric here uses the font; Unity measures text with the style's font and its
        /// glyphs, not a fixed width per character.
        /// </summary>
        public Font font;
        public int fontSize;
        public bool wordWrap;
        public float fixedWidth, fixedHeight;
        public bool stretchWidth;
        public RectOffset padding = new RectOffset();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            foreach (FieldInfo f in typeof(GUIStyle).GetFields())
            {
                object v = f.GetValue(other);
                if (v is GUIStyleState s)
                {
                    v = new GUIStyleState { textColor = s.textColor, background = s.background };
                }
                else if (v is RectOffset r)
                {
                    v = new RectOffset(r.left, r.right, r.top, r.bottom);
                }
                f.SetValue(this, v);
            }
        }

        public static implicit operator GUIStyle(string styleName)
        {
            return GUI.skin.GetStyle(styleName);
        }

        private float CharWidth { get { return fontSize > 0 ? fontSize * 8f / 14f : 8f; } }
        private float LineHeight { get { return fontSize > 0 ? fontSize * 16f / 14f : 16f; } }

        public Vector2 CalcSize(GUIContent content)
        {
            int longest = 0, lines = 0;
            foreach (string line in (content.text ?? string.Empty).Split('\n'))
            {
                longest = Math.Max(longest, line.Length);
                lines++;
            }
            float w = longest * CharWidth, h = lines * LineHeight;
            if (content.image != null)
            {
                w += content.image.width;
                h = Math.Max(content.text == string.Empty ? 0 : h, content.image.height);
            }
            return new Vector2(w + padding.horizontal, h + padding.vertical);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            return WrapLines(content.text ?? string.Empty, width).Count * LineHeight + padding.vertical;
        }

        /// <summary>Index of the character under cursorPosition, the text laid out in position.</summary>
        public int GetCursorStringIndex(Rect position, GUIContent content, Vector2 cursorPosition)
        {
            List<int> starts = WrapLines(content.text ?? string.Empty, position.width);
            int line = Math.Clamp((int)((cursorPosition.y - position.y - padding.top) / LineHeight), 0, starts.Count - 1);
            int column = Math.Max(0, (int)((cursorPosition.x - position.x - padding.left) / CharWidth));
            int end = line + 1 < starts.Count ? starts[line + 1] : content.text.Length;
            return Math.Min(starts[line] + column, end);
        }

        /// <summary>Start index of each displayed line (wrapped at the width when wordWrap is set).</summary>
        private List<int> WrapLines(string text, float width)
        {
            int perLine = wordWrap ? Math.Max(1, (int)((width - padding.horizontal) / CharWidth)) : int.MaxValue;
            List<int> starts = new List<int>();
            int start = 0;
            foreach (string line in text.Split('\n'))
            {
                for (int i = 0; i == 0 || i < line.Length; i += perLine)
                {
                    starts.Add(start + i);
                }
                start += line.Length + 1;
            }
            return starts;
        }
    }

    /// <summary>A set of styles; GetStyle of any name returns the style of that name, created on demand.</summary>
    public class GUISkin : Object
    {
        private readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

        public Font font;

        public GUISkin()
        {
            // Only these five styles get padding and stretchWidth; toggle, window and other names
            // become plain styles through GetStyle, while Unity's skin defines each of them.
            foreach (string n in new[] { "box", "button", "label", "textField", "horizontalSlider" })
            {
                styles[n] = new GUIStyle { name = n, padding = new RectOffset(4, 4, 3, 3), stretchWidth = true, wordWrap = n == "label" };
            }
        }

        public GUIStyle box { get { return GetStyle("box"); } }
        public GUIStyle button { get { return GetStyle("button"); } }
        public GUIStyle label { get { return GetStyle("label"); } }
        public GUIStyle textField { get { return GetStyle("textField"); } }
        public GUIStyle horizontalSlider { get { return GetStyle("horizontalSlider"); } }

        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle s;
            if (!styles.TryGetValue(styleName ?? string.Empty, out s))
            {
                // An unknown name creates and keeps a plain style here; Unity's GetStyle adds none
                // and logs that the style was not found.
                s = new GUIStyle { name = styleName ?? string.Empty };
                styles[s.name] = s;
            }
            return s;
        }
    }

    public class GUIContent
    {
        public string text = string.Empty;
        public Texture image;
        public string tooltip = string.Empty;

        public GUIContent(string text) : this(text, null, string.Empty)
        {
        }

        public GUIContent(Texture image) : this(string.Empty, image, string.Empty)
        {
        }

        public GUIContent(string text, string tooltip) : this(text, null, tooltip)
        {
        }

        private GUIContent(string text, Texture image, string tooltip)
        {
            this.text = text ?? string.Empty;
            this.image = image;
            this.tooltip = tooltip ?? string.Empty;
        }
    }
}
