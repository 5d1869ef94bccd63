// Stand-in for Unity's immediate-mode GUI (Unity engine: GUI, GUILayout, GUILayoutUtility, GUIStyle, GUISkin, GUIContent,
// RectOffset, Event): nothing is drawn. Controls return their current values; layout stacks rects from the styles'
// computed sizes; a button (or toggle) returns true (flips) when it is drawn, enabled, on the frame after the host's
// GUI.PressButton(label) (a press no such button takes that frame is lost, as a click on nothing); a text field named by
// GUI.SetNextControlName returns the text the host gave with GUI.TypeText(name, text) and keeps the focus until a
// button or toggle is clicked.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }

    public class Font : Object
    {
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public string name = "";
        public int fontSize;
        public Font font;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public float fixedWidth, fixedHeight;
        public RectOffset padding = new RectOffset(), margin = new RectOffset();
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            name = other.name; fontSize = other.fontSize; font = other.font; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }
        public static GUIStyle none => new GUIStyle();
        /// <summary>Size of the content: half the font size (default 13) per character of its longest line, 1.2 × the
        /// font size per line, plus padding; a fixed width or height wins.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content?.text ?? "").Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            float size = fontSize > 0 ? fontSize : 13;
            return new Vector2(fixedWidth > 0 ? fixedWidth : longest * size * 0.5f + padding.horizontal,
                               fixedHeight > 0 ? fixedHeight : lines.Length * Mathf.Round(size * 1.2f) + padding.vertical);
        }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle box = Make("box", 6), label = Make("label", 3), textField = Make("textfield", 3), textArea = Make("textarea", 3),
            button = Make("button", 6), toggle = Make("toggle", 3);
        static GUIStyle Make(string name, int pad) => new GUIStyle { name = name, padding = new RectOffset(pad, pad, pad / 2, pad / 2), margin = new RectOffset(4, 4, 4, 4), normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f) } };
    }

    /// <summary>The event being handled by OnGUI: the stand-in's frame loop runs OnGUI once, as a Repaint.</summary>
    public class Event
    {
        static Event cur = new Event();
        static int frame = -1;
        /// <summary>Each frame's OnGUI sees a fresh Repaint event (mouse position kept; the host may set it).</summary>
        public static Event current
        {
            get { if (frame != Time.frameCount) { frame = Time.frameCount; cur.type = EventType.Repaint; } return cur; }
            set => cur = value;
        }
        public EventType type = EventType.Repaint;
        public Vector2 mousePosition;
    }

    public class GUILayoutOption
    {
        internal readonly string kind;
        internal readonly float value;
        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUI
    {
        static readonly List<(string label, int frame)> pressed = new List<(string, int)>();
        static readonly Dictionary<string, string> typed = new Dictionary<string, string>();
        static string nextControlName, focused = "";
        static GUISkin _skin;
        public static GUISkin skin { get => _skin ?? (_skin = ScriptableObject.CreateInstance<GUISkin>()); set => _skin = value; }
        public static Color color = Color.white;
        public static bool enabled = true, changed;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        /// <summary>Host: the button or toggle with this label is clicked on the next frame, if it is drawn and enabled then.</summary>
        public static void PressButton(string label) => pressed.Add((label, Time.frameCount + 1));
        /// <summary>Host: the text field named (SetNextControlName) controlName takes this text the next time it is drawn, and gets focus.</summary>
        public static void TypeText(string controlName, string text) { typed[controlName] = text; focused = controlName; }

        internal static bool TakePress(string label)
        {
            string name = TakeName();
            pressed.RemoveAll(p => p.frame < Time.frameCount);
            int i = pressed.FindIndex(p => p.label == label && p.frame == Time.frameCount);
            if (i < 0) return false;
            pressed.RemoveAt(i);
            if (!enabled) return false;
            changed = true;
            focused = name ?? "";
            return true;
        }
        internal static string TakeName() { var n = nextControlName; nextControlName = null; return n; }
        internal static string TakeText(string text, int maxLength)
        {
            string name = TakeName();
            if (enabled && name != null && typed.TryGetValue(name, out string t)) { typed.Remove(name); text = t; changed = true; }
            return maxLength > 0 && text != null && text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }

        /// <summary>A new session (Host.Reset): no press, text or focus is left from the last one.</summary>
        internal static void ResetState() { pressed.Clear(); typed.Clear(); nextControlName = null; focused = ""; }

        public static void SetNextControlName(string name) => nextControlName = name;
        public static string GetNameOfFocusedControl() => focused;
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        public static bool Button(Rect position, string text) => TakePress(text);
    }

    /// <summary>Stacks the rects of laid-out controls: areas set an origin, horizontal and vertical groups advance a
    /// cursor along their direction by each control's size (from its options or its style).</summary>
    public static class GUILayoutUtility
    {
        sealed class Group { public Rect rect; public bool horizontal; public float cursor, cross; }
        static readonly Stack<Group> groups = new Stack<Group>();
        static Rect last;
        static int frame = -1;
        // Layout starts afresh each frame, from the whole screen.
        static Group Top
        {
            get
            {
                if (frame != Time.frameCount) { frame = Time.frameCount; groups.Clear(); extra.Clear(); }
                if (groups.Count == 0) groups.Push(new Group { rect = new Rect(0, 0, Screen.width, Screen.height) });
                return groups.Peek();
            }
        }

        public static Rect GetLastRect() => last;
        internal static Rect Place(Vector2 size, GUILayoutOption[] options)
        {
            foreach (var o in options ?? new GUILayoutOption[0])
            {
                if (o.kind == "width") size.x = o.value;
                else if (o.kind == "height") size.y = o.value;
                else if (o.kind == "expandwidth" && o.value > 0) size.x = Mathf.Max(size.x, Top.rect.width);
            }
            var g = Top;
            Rect r = g.horizontal ? new Rect(g.rect.x + g.cursor, g.rect.y, size.x, size.y) : new Rect(g.rect.x, g.rect.y + g.cursor, size.x, size.y);
            g.cursor += g.horizontal ? size.x : size.y;
            g.cross = Mathf.Max(g.cross, g.horizontal ? size.y : size.x);
            return last = r;
        }
        internal static void Space(float pixels) { var g = Top; g.cursor += pixels; }
        /// <summary>
        /// Style margins are never added between controls here, unlike Unity's layout, which spaces
        /// neighbouring controls by their margins. The only distance between two controls is the
        /// size of the first, plus any Space.
        /// </summary>
        internal static Rect Place(GUIContent content, GUIStyle style, GUILayoutOption[] options) => Place((style ?? GUIStyle.none).CalcSize(content), options);
        internal static void BeginGroup(bool horizontal, GUILayoutOption[] options)
        {
            var top = Top;
            var start = new Vector2(top.rect.x + (top.horizontal ? top.cursor : 0), top.rect.y + (top.horizontal ? 0 : top.cursor));
            groups.Push(new Group { rect = new Rect(start.x, start.y, top.rect.width, top.rect.height), horizontal = horizontal });
            extra.Push(options);
        }
        static readonly Stack<GUILayoutOption[]> extra = new Stack<GUILayoutOption[]>();
        internal static void EndGroup()
        {
            // An End with no open group or area is silently ignored here. Unity instead reports an
            // error for an End call that no Begin matched.
            if (groups.Count < 2) return;
            var g = groups.Pop();
            var size = g.horizontal ? new Vector2(g.cursor, g.cross) : new Vector2(g.cross, g.cursor);
            Place(size, extra.Count > 0 ? extra.Pop() : null);
        }
        internal static void BeginArea(Rect r) { _ = Top; groups.Push(new Group { rect = r }); extra.Push(null); }
        internal static void EndArea() { if (groups.Count > 1) { last = groups.Pop().rect; extra.Pop(); } }
    }

    public static class GUILayout
    {
        static GUILayoutOption O(string kind, float v) => new GUILayoutOption(kind, v);
        public static GUILayoutOption Width(float w) => O("width", w);
        public static GUILayoutOption Height(float h) => O("height", h);
        public static GUILayoutOption ExpandWidth(bool expand) => O("expandwidth", expand ? 1 : 0);

        public static void Label(string text, params GUILayoutOption[] options) => Label(text, GUI.skin.label, options);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.Place(new GUIContent(text), style, options);
        public static void Box(string text, params GUILayoutOption[] options) => Box(text, GUI.skin.box, options);
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.Place(new GUIContent(text), style, options);
        public static bool Button(string text, params GUILayoutOption[] options) => Button(text, GUI.skin.button, options);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUILayoutUtility.Place(new GUIContent(text), style, options);
            return GUI.TakePress(text);
        }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => Toggle(value, text, GUI.skin.toggle, options);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUILayoutUtility.Place(new GUIContent("[x] " + text), style, options);
            return GUI.TakePress(text) ? !value : value;
        }
        public static string TextField(string text, params GUILayoutOption[] options) => TextField(text, 0, GUI.skin.textField, options);
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) => TextField(text, maxLength, GUI.skin.textField, options);
        public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options)
        {
            GUILayoutUtility.Place(new GUIContent(text), style, options);
            return GUI.TakeText(text, maxLength);
        }
        public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) => TextField(text, maxLength, GUI.skin.textArea, options);

        public static void Space(float pixels) => GUILayoutUtility.Space(pixels);
        /// <summary>
        /// The body is empty, so no space is taken. Unity's FlexibleSpace takes up the group's
        /// leftover room and pushes the following controls to the far end.
        /// </summary>
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(true, options);
        /// <summary>
        /// The style is ignored: its padding, margin and background do not change the group's rect.
        /// Unity lays out the group with the style's padding and draws its background.
        /// </summary>
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(true, options);
        public static void EndHorizontal() => GUILayoutUtility.EndGroup();
        public static void BeginVertical(params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(false, options);
        /// <summary>
        /// The style is ignored here as well, unlike Unity, which applies it to the vertical group.
        /// </summary>
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(false, options);
        public static void EndVertical() => GUILayoutUtility.EndGroup();
        public static void BeginArea(Rect screenRect) => GUILayoutUtility.BeginArea(screenRect);
        public static void EndArea() => GUILayoutUtility.EndArea();
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            // The scroll view here is a plain vertical group that grows to the full height of its
            // content. The content is neither offset by scrollPosition nor clipped, and the
            // position is returned unchanged. Unity instead clips the content to the view and
            // updates the position on scroll events.
            GUILayoutUtility.BeginGroup(false, options);
            return scrollPosition;
        }
        /// <summary>
        /// The two alwaysShow flags are dropped here. In Unity they force the scrollbars to show.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) => BeginScrollView(scrollPosition, options);
        public static void EndScrollView() => GUILayoutUtility.EndGroup();

        public class HorizontalScope : IDisposable
        {
            public HorizontalScope(params GUILayoutOption[] options) => BeginHorizontal(options);
            public void Dispose() => EndHorizontal();
        }
        public class VerticalScope : IDisposable
        {
            public VerticalScope(params GUILayoutOption[] options) => BeginVertical(options);
            public VerticalScope(GUIStyle style, params GUILayoutOption[] options) => BeginVertical(style, options);
            public void Dispose() => EndVertical();
        }
        public class AreaScope : IDisposable
        {
            public AreaScope(Rect screenRect) => BeginArea(screenRect);
            public void Dispose() => EndArea();
        }
    }
}
