// Stand-in for Unity's editor API (UnityEditor), which can't run here: the window, its controls and
// its dialogs, as the project's code calls them. Dialogs are console prompts that read the chosen
// path as one line of standard input; an empty line, or none, is Cancel.
using System;
using System.IO;
using UnityEngine;

namespace UnityEditor {
    [AttributeUsage(AttributeTargets.Method)]
    public class MenuItemAttribute : Attribute {
        public string menuItem;

        public MenuItemAttribute(string itemName) {
            menuItem = itemName;
        }
    }

    public class EditorWindow : UnityEngine.Object {
        public static EditorWindow focusedWindow;
        public Rect position = new Rect(0, 0, 800, 600);

        // One window of a type: it is opened the first time and focused.
        public static T GetWindow<T>(string title) where T : EditorWindow, new() {
            if (!(focusedWindow is T)) {
                focusedWindow = new T();
            }
            return (T)focusedWindow;
        }

        // The caller repaints after every event anyway.
        public void Repaint() {
        }
    }

    public static class EditorStyles {
        public static GUIStyle toolbar = "toolbar";
        public static GUIStyle toolbarButton = "toolbarButton";
        public static GUIStyle toolbarPopup = "toolbarPopup";
        public static GUIStyle boldLabel = "boldLabel";
    }

    public static class EditorGUILayout {
        // Returns the rect of the toolbar at the window's top, which is 18 high.
        public static Rect BeginHorizontal(GUIStyle style = null) {
            return new Rect(0, 0, EditorWindow.focusedWindow.position.width, 18);
        }

        public static void EndHorizontal() {
        }

        public static int Popup(int selectedIndex, string[] displayedOptions, GUIStyle style) {
            GUILayout.Label(displayedOptions[selectedIndex]);
            int picked = Array.IndexOf(displayedOptions, Event.current.commandName);
            if (picked < 0 || !Event.Clicks(displayedOptions[picked])) {
                return selectedIndex;
            }
            EditorGUI.changed = true;
            return picked;
        }
    }

    public static class EditorGUI {
        internal static bool changed;

        public static void BeginChangeCheck() {
            changed = false;
        }

        public static bool EndChangeCheck() {
            return changed;
        }

        public static void DrawTextureTransparent(Rect position, Texture image) {
            GUILayout.Label("DrawTextureTransparent " + position);
        }

        public static void DrawRect(Rect rect, Color color) {
            GUILayout.Label("DrawRect " + rect);
        }
    }

    public static class EditorGUIUtility {
        public static void AddCursorRect(Rect position, MouseCursor mouse) {
        }
    }

    public static class EditorUtility {
        static string Ask(string title) {
            Console.WriteLine(title + ":");
            string answer = Console.ReadLine();
            return string.IsNullOrEmpty(answer) ? string.Empty : answer;
        }

        // Like Unity's, these return the full path.
        public static string OpenFolderPanel(string title, string folder, string defaultName) {
            string path = Ask(title);
            return path == string.Empty ? path : Path.GetFullPath(path);
        }

        public static string OpenFilePanel(string title, string directory, string extension) {
            return OpenFolderPanel(title, directory, string.Empty);
        }

        // Returns the path as given, relative to the project folder.
        public static string SaveFilePanelInProject(string title, string defaultName, string extension, string message) {
            return Ask(title);
        }

        public static bool DisplayDialog(string title, string message, string ok) {
            Console.WriteLine(title + ": " + message + " [" + ok + "]");
            return true;
        }
    }
}
