// Stand-in for Unity's immediate-mode GUI (UnityEngine: GUI, GUILayout, Event). Nothing is drawn:
// each frame OnGUI runs once, controls return what the user did to them, and what was laid out is
// kept as text. Host-only members (lowercase) play the user: clickcontrol, typeinto, pressmouse,
// dragmouse, and lastdrawn and lastwindow to read back the last frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, Repaint = 7, Layout = 8 }

    public sealed class Event
    {
        public EventType type = EventType.Repaint;
        public Vector2 mousePosition;

        public static Event current { get { return GUI.evt; } }
    }

    public class GUIStyle
    {
    }

    public sealed class GUISkin
    {
        public GUIStyle button = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
        internal float width;
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin = new GUISkin();
        internal static Event evt = new Event();
        internal static Rect window;
        static Event nextevt;
        static string focused = "";
        static string nextname = "";
        static string click;
        static readonly Dictionary<string, string> typing = new Dictionary<string, string>();
        static bool dragging;
        static Vector2 dragfrom, dragto;
        static List<string> drawing = new List<string>();
        static List<string> drawn = new List<string>();

        public static void FocusControl(string name) { focused = name; }
        public static string GetNameOfFocusedControl() { return focused; }
        public static void SetNextControlName(string name) { nextname = name; }

        /// <summary>
        /// A drag that starts inside the area (relative to the window) moves the window.
        /// </summary>
        public static void DragWindow(Rect position)
        {
            Vector2 inside = new Vector2(dragfrom.x - window.x, dragfrom.y - window.y);
            if (!dragging || !position.Contains(inside) || !window.Contains(dragfrom)) return;
            dragging = false;
            window.x += dragto.x - dragfrom.x;
            window.y += dragto.y - dragfrom.y;
        }

        // Host: the control with this text is clicked in the next frame.
        public static void clickcontrol(string text) { click = text; }

        // Host: focuses the text field of that control name and types the text into it.
        public static void typeinto(string controlname, string text)
        {
            focused = controlname;
            typing[controlname] = text;
        }

        // Host: the mouse goes down at a GUI point (origin at the top left) in the next frame.
        public static void pressmouse(Vector2 point)
        {
            nextevt = new Event();
            nextevt.type = EventType.MouseDown;
            nextevt.mousePosition = point;
            Input.mousePosition = new Vector3(point.x, Screen.height - point.y, 0f);
            Input.mousedown = true;
        }

        // Host: the mouse drags from one GUI point to another in the next frame.
        public static void dragmouse(Vector2 from, Vector2 to)
        {
            nextevt = new Event();
            nextevt.type = EventType.MouseDrag;
            nextevt.mousePosition = to;
            dragging = true;
            dragfrom = from;
            dragto = to;
        }

        // Host: what OnGUI laid out in the last frame, one line a control, and where its window was.
        public static List<string> lastdrawn { get { return drawn; } }
        public static Rect lastwindow;

        internal static void record(string line) { drawing.Add(line); }

        internal static string takename()
        {
            string n = nextname;
            nextname = "";
            return n;
        }

        internal static bool takeclick(string text)
        {
            if (click != text) return false;
            click = null;
            return true;
        }

        internal static string taketyped(string name, string text)
        {
            string t;
            if (name.Length == 0 || !typing.TryGetValue(name, out t)) return text;
            typing.Remove(name);
            return t;
        }

        internal static void beginframe()
        {
            evt = nextevt != null ? nextevt : new Event();
            nextevt = null;
            drawing = new List<string>();
        }

        // What the user did and no control took is dropped at the end of the frame.
        internal static void endframe()
        {
            drawn = drawing;
            click = null;
            typing.Clear();
            dragging = false;
        }
    }

    public static class GUILayout
    {
        const float rowheight = 20f;
        static int depth;
        static float height;

        public static GUILayoutOption Width(float width)
        {
            GUILayoutOption o = new GUILayoutOption();
            o.width = width;
            return o;
        }

        /// <summary>
        /// The window grows to hold what was laid out in it, below a 22 pixel title bar.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.record("window " + text);
            GUI.window = screenRect;
            GUI.lastwindow = screenRect;
            height = 22f;
            depth = 0;
            func(id);
            Rect r = GUI.window;
            foreach (GUILayoutOption o in options) r.width = Mathf.Max(r.width, o.width);
            r.height = height + 4f;
            return r;
        }

        static void row(float pixels)
        {
            if (depth == 0) height += pixels;
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            GUI.record("label " + text);
            row(rowheight);
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            string name = GUI.takename();
            text = GUI.taketyped(name, text);
            GUI.record("field " + name + " " + text);
            row(rowheight);
            return text;
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            if (GUI.takeclick(text)) value = !value;
            GUI.record("toggle " + text + " " + value);
            row(rowheight);
            return value;
        }

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return Toggle(value, text, options);
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUI.record("button " + text);
            row(rowheight);
            return GUI.takeclick(text);
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                if (GUI.takeclick(texts[i])) selected = i;
            }
            GUI.record("grid " + string.Join("|", texts) + " " + selected);
            row(rowheight * ((texts.Length + xCount - 1) / xCount));
            return selected;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
            row(rowheight);
            depth++;
        }

        public static void EndHorizontal() { depth--; }

        public static void Space(float pixels) { row(pixels); }
    }
}
