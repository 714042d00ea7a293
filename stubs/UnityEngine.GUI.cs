/*
 * Stand-in for the Unity engine's immediate-mode GUI and assets (not the engine): GUI, styles,
 * events, rects, fonts, textures, PNG loading (size from the header only), sprites, canvas groups
 * and UI.Text. Nothing is rendered; what a Repaint pass draws is kept in Engine.drawn.
 */
using System;
using System.Linq;

namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public enum EventType { MouseDown, MouseUp, Repaint, Layout }

    public class Event
    {
        public static Event current;
        public EventType type;
        public Vector2 mousePosition;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft, MiddleCenter }

    public class GUIStyleState
    {
        public Color textColor = new Color(1f, 1f, 1f);
        public Texture2D background;
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle
    {
        public static readonly GUIStyle none = new GUIStyle();
        public Font font;
        public int fontSize;
        public bool wordWrap;
        public TextAnchor alignment;
        public RectOffset padding = new RectOffset(0, 0, 0, 0), border = new RectOffset(0, 0, 0, 0);
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(),
            focused = new GUIStyleState(), onNormal = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            font = other.font; fontSize = other.fontSize; wordWrap = other.wordWrap; alignment = other.alignment;
            padding = other.padding; border = other.border;
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active);
            focused = Copy(other.focused); onNormal = Copy(other.onNormal);
        }
        static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { textColor = s.textColor, background = s.background };

        // Wide (CJK) characters take the font size in width, others a little over half of it;
        // each line is 1.3 font sizes high.
        public Vector2 CalcSize(GUIContent content)
        {
            int size = fontSize > 0 ? fontSize : 13;
            string[] lines = content.text.Split('\n');
            float w = lines.Max(l => l.Sum(ch => ch >= 0x1100 ? size : size * 0.55f));
            return new Vector2(w + padding.left + padding.right, lines.Length * size * 1.3f + padding.top + padding.bottom);
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle(), box = new GUIStyle(), button = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
        public static Color color = new Color(1f, 1f, 1f);
        static Rect? view;          // the open scroll view, in screen coordinates
        static Vector2 scroll;

        static void Draw(string kind, Rect r, string text, float alpha, Font font)
        {
            if (Event.current.type != EventType.Repaint) return;
            if (view is Rect v)
            {
                r.x += v.x - scroll.x; r.y += v.y - scroll.y;
                if (r.y + r.height <= v.y || r.y >= v.y + v.height) return;   // clipped by the view
            }
            Engine.drawn.Add(new Drawn { kind = kind, rect = r, text = text, alpha = alpha, font = font?.name });
        }

        public static void Label(Rect r, string text, GUIStyle style) => Draw("label", r, text, style.normal.textColor.a * color.a, style.font);
        public static void Box(Rect r, GUIContent content, GUIStyle style) => Draw("box", r, content.text, color.a, style.font);
        public static void DrawTexture(Rect r, Texture texture) => Draw("texture", r, texture.width + "x" + texture.height, color.a, null);

        // True in the mouse-up pass of a click inside the button (and inside an open scroll view).
        public static bool Button(Rect r, GUIContent content, GUIStyle style)
        {
            // Unity's button also needs the mouse-down of the click to have started on it; here
            // the position at mouse-up alone decides.
            Draw("button", r, content.text, color.a, style.font);
            return Event.current.type == EventType.MouseUp && r.Contains(Event.current.mousePosition)
                && (view == null || view.Value.Contains(Engine.mouse));
        }

        // Inside the view, Event.current.mousePosition is in content coordinates.
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal,
            bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            // The scroll position comes back unchanged, with none of the scrollbar dragging or
            // wheel scrolling that Unity has.
            view = position; scroll = scrollPosition;
            Event.current.mousePosition = Engine.mouse - new Vector2(position.x, position.y) + scrollPosition;
            return scrollPosition;
        }

        public static void EndScrollView() { view = null; Event.current.mousePosition = Engine.mouse; }
    }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
        /// <summary>
        /// Only the first name is kept and the size is ignored, whereas Unity's font falls back
        /// through all the names it is given.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string[] fontNames, int size) => new Font(fontNames[0]);
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.all.OfType<T>().ToArray();
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        /// <summary>
        /// Pixels are not stored here, unlike in Unity.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { }
        public void Apply() { }
    }

    public static class ImageConversion
    {
        // Reads the size from the PNG header; pixels are not decoded.
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // Data that is not PNG gives false, while Unity's LoadImage also reads JPG.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            tex.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            tex.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class SpriteRenderer : Component
    {
        public bool enabled = true;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public Font font;
    }
}
