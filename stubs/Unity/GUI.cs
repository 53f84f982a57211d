// Stand-in for Unity's IMGUI, plain: OnGUI runs once a frame; GUI.Button returns true once for a label
// that the host pressed; the labels drawn in the last frame are kept for the host's `screen`.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);
        static readonly HashSet<string> pressed = new HashSet<string>();
        static List<string> drawing = new List<string>();

        /// <summary>The buttons and labels drawn in the last frame.</summary>
        public static List<string> drawn { get; private set; } = new List<string>();

        /// <summary>The host presses a button by its label; it answers true once, in the next frame.</summary>
        public static void Press(string label) { pressed.Add(label); }

        internal static void Frame(List<MonoBehaviour> behaviours)
        {
            drawing = new List<string>();
            foreach (var b in behaviours) Engine.Call(b, "OnGUI");
            drawn = drawing;
            pressed.Clear();
        }

        public static bool Button(Rect position, string text)
        {
            drawing.Add("[button] " + text);
            return pressed.Remove(text);
        }

        public static void Label(Rect position, string text) { drawing.Add("[label] " + text); }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            drawing.Add("[window] " + text);
            func(id);
            return clientRect;
        }

        public static void DragWindow() { }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
        public static void EndScrollView() { }
    }
}
