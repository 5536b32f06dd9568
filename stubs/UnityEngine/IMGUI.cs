// Stand-in for Unity's immediate-mode GUI (UnityEngine.IMGUIModule): GUI, GUIStyle, GUIContent, GUISkin, Event.
// Nothing is drawn: labels and buttons keep their texts for the host's screen (EngineLoop.DrawGUI calls OnGUI for
// it), and buttons are never pressed.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

    public class Event
    {
        static readonly Event repaint = new Event { type = EventType.Repaint };
        public EventType type { get; set; }
        /// <summary>
        /// Unity gives the event being processed, and null outside OnGUI; this stub always gives
        /// the same Repaint event.
        /// </summary>
        public static Event current => repaint;
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            fontSize = other.fontSize; fontStyle = other.fontStyle; richText = other.richText; wordWrap = other.wordWrap;
            normal.textColor = other.normal.textColor; normal.background = other.normal.background;
        }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public float lineHeight => fontSize > 0 ? fontSize * 1.15f : 13f;

        /// <summary>The height of the text at that width: each of its lines, wrapped when wordWrap is set, at an average
        /// glyph half a line wide (no font is here); rich-text tags take no room.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            int rows = 0;
            foreach (string line in (content?.text ?? "").Split('\n'))
            {
                string shown = richText ? Regex.Replace(line, "<[^>]*>", "") : line;
                rows += wordWrap && width > 0 ? Math.Max(1, (int)Math.Ceiling(shown.Length * lineHeight / 2 / width)) : 1;
            }
            return rows * lineHeight;
        }
    }

    public class GUIContent
    {
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle { richText = true };
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle box { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        static readonly GUISkin defaultSkin = new GUISkin();
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Unlike Unity, setting skin is ignored here and the default skin stays.
        /// </summary>
        public static GUISkin skin { get => defaultSkin; set { } }
        public static void DrawTexture(Rect position, Texture image) { }
        /// <summary>The texts the labels and buttons drew in the current repaint.</summary>
        internal static readonly List<string> drawn = new List<string>();
        public static void Label(Rect position, string text) => drawn.Add(text);
        public static void Label(Rect position, string text, GUIStyle style) => drawn.Add(text);
        public static bool Button(Rect position, string text) { drawn.Add(text); return false; }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static void EndScrollView() { }
    }
}
