using System;
using System.IO;
using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace VellaNo.Service.TexturePacker.Example
{
    /// <summary>
    /// Plays the editor's part: opens the window from its menu item, then feeds it the user's actions,
    /// one a line, each followed by a repaint that prints the screen.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int projectPath = Array.IndexOf(args, "-projectPath");
            if (projectPath >= 0)
            {
                Directory.SetCurrentDirectory(args[projectPath + 1]);
            }
            // The editor's menu finds [MenuItem] methods in the editor script assembly.
            foreach (Type type in Assembly.Load("Assembly-CSharp-Editor").GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                {
                    if (method.GetCustomAttribute<MenuItemAttribute>()?.menuItem == "VellaNo/TexturePacker")
                    {
                        method.Invoke(null, null);
                    }
                }
            }
            EditorWindow window = EditorWindow.focusedWindow;
            Send(window, null);
            string action;
            while ((action = Console.ReadLine()) != null && action != "quit")
            {
                Send(window, action);
                Send(window, null);
            }
        }

        /// <summary>
        /// Calls the window's OnGUI with the action's event, or with a Repaint event, which prints
        /// the screen, where the action is null.
        /// </summary>
        static void Send(EditorWindow window, string action)
        {
            try
            {
                if (action == null)
                {
                    Console.WriteLine("----");
                }
                Event.current = action == null ? new Event { type = EventType.Repaint } : ParseAction(action);
                window.GetType().GetMethod("OnGUI").Invoke(window, null);
            }
            catch (Exception e)
            {
                // As the editor's console logs an exception thrown from OnGUI.
                Console.WriteLine(e.InnerException ?? e);
            }
        }

        /// <summary>
        /// click LABEL, mousedown X Y [BUTTON], mouseup X Y [BUTTON], mousedrag DX DY [BUTTON],
        /// keydown KEY, keyup KEY; alt at the end holds Alt.
        /// </summary>
        static Event ParseAction(string action)
        {
            string[] words = action.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            bool click = words[0] == "click";
            Event e = new Event { type = Enum.Parse<EventType>(click ? "ExecuteCommand" : words[0], true), alt = words[words.Length - 1] == "alt" };
            if (click)
            {
                e.commandName = action.Substring(action.IndexOf("click") + 5).Trim();
            }
            else if (e.type == EventType.KeyDown || e.type == EventType.KeyUp)
            {
                e.keyCode = Enum.Parse<KeyCode>(words[1]);
            }
            else
            {
                Vector2 point = new Vector2(float.Parse(words[1]), float.Parse(words[2]));
                e.mousePosition = e.type == EventType.MouseDrag ? Vector2.zero : point;
                e.delta = e.type == EventType.MouseDrag ? point : Vector2.zero;
                e.button = words.Length > 3 && words[3] != "alt" ? int.Parse(words[3]) : 0;
            }
            return e;
        }
    }
}
