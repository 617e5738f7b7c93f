// Stand-in for the Unity engine (UnityEngine): Time, Input, Screen, Application and the on-screen
// keyboard, all fed by the host (EngineHost).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; internal set; }
        internal static float time;
        internal static int frameCount;
    }

    public enum KeyCode { Escape, Return, JoystickButton0, JoystickButton1, JoystickButton7 }

    public static class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
    }

    public enum ScreenOrientation { Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, Landscape = LandscapeLeft }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
        public static float dpi { get; internal set; } = 320f;
        public static ScreenOrientation orientation { get; internal set; } = ScreenOrientation.LandscapeLeft;
    }

    public static class TouchScreenKeyboard
    {
        public static bool visible;
    }

    public enum RuntimePlatform { OSXEditor, WindowsEditor, Android }

    public static class Application
    {
        private static string dataPath;

        /// <summary>
        /// Always Android in this stub, on any machine.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static int targetFrameRate;

        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    // Taken from GAME_DATA_DIR, or else a .game-data folder in the home folder,
                    // and created on first read; Unity gives the app's own storage folder.
                    dataPath = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                    if (string.IsNullOrEmpty(dataPath))
                        dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
                    Directory.CreateDirectory(dataPath);
                }
                return dataPath;
            }
        }

        /// <summary>
        /// Only sets QuitRequested; nothing here ends the program.
        /// </summary>
        public static void Quit() { EngineHost.QuitRequested = true; }
    }
}
