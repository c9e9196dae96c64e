// Stand-in for Unity's immediate-mode GUI (UnityEngine), which can't run here. The screen is standard
// output: on a Repaint event each control prints one line. A button or popup entry is clicked by an
// ExecuteCommand event whose commandName is its label; layout calls only keep the code running.
using System;

namespace UnityEngine {
    public enum EventType {
        MouseDown = 0,
        MouseUp = 1,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        Repaint = 7,
        Used = 12,
        ExecuteCommand = 14
    }

    public enum KeyCode {
        None = 0,
        Delete = 127,
        LeftAlt = 308
    }

    public enum MouseCursor {
        Pan = 13
    }

    public class Event {
        public static Event current = new Event { type = EventType.Repaint };
        public EventType type;
        public int button;
        public bool alt;
        public KeyCode keyCode;
        public Vector2 mousePosition;
        public Vector2 delta;
        public string commandName;

        public void Use() {
            type = EventType.Used;
        }

        internal static bool Repainting {
            get { return current.type == EventType.Repaint; }
        }

        internal static bool Clicks(string label) {
            if (current.type != EventType.ExecuteCommand || current.commandName != label) {
                return false;
            }
            current.Use();
            return true;
        }
    }

    public class GUIStyle {
        public string name;

        public static implicit operator GUIStyle(string name) {
            return new GUIStyle { name = name };
        }

        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) {
        }
    }

    public class GUISkin {
        public GUIStyle window = "window";
    }

    public static class GUIUtility {
        public static int hotControl;
    }

    public static class GUI {
        public static GUISkin skin = new GUISkin();

        public static void BeginClip(Rect position) {
        }

        public static void EndClip() {
        }

        /// <summary>
        /// Both scrollbars only clamp value to the range from the left or top value to the end
        /// value minus size, and never read the event. Unlike Unity's scrollbars, they draw nothing
        /// and can't be dragged.
        /// </summary>
        public static float HorizontalScrollbar(Rect position, float value, float size, float leftValue, float rightValue) {
            return Math.Max(leftValue, Math.Min(value, rightValue - size));
        }

        public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue) {
            return Math.Max(topValue, Math.Min(value, bottomValue - size));
        }
    }

    public static class GUILayout {
        public static bool Button(string text, GUIStyle style) {
            Label(text);
            return Event.Clicks(text);
        }

        public static void Label(string text, GUIStyle style = null) {
            if (Event.Repainting) {
                Console.WriteLine(text);
            }
        }

        public static void BeginVertical(string text, GUIStyle style) {
            Label(text);
        }

        public static void EndVertical() {
        }

        public static void BeginArea(Rect screenRect) {
        }

        public static void EndArea() {
        }

        public static void Space(float pixels) {
        }

        public static void FlexibleSpace() {
        }
    }
}
