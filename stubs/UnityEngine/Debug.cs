// Stand-in for the Unity engine (UnityEngine): Debug (to standard error) and Gizmos (recorded, not drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { System.Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { System.Console.Error.WriteLine("Warning: " + message); }
        public static void LogError(object message) { System.Console.Error.WriteLine("Error: " + message); }
    }

    public static class Gizmos
    {
        public struct Line { public Color color; public Vector3 from, to; }
        public static readonly List<Line> Lines = new List<Line>();
        public static Color color = Color.white;
        /// <summary>
        /// Each line is only recorded in Lines; Unity's Gizmos draws it in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { Lines.Add(new Line { color = color, from = from, to = to }); }
    }
}
