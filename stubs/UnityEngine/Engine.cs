// Stand-in for Unity's Time, Application, Debug, Input and Analytics (engine not rebuilt): all time is game time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now, real;
        internal static int frame;
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// A fixed step from Player scaled by timeScale, not the measured frame time Unity gives.
        /// </summary>
        public static float deltaTime => (float)(Player.Step * timeScale);
        public static float time => (float)now;
        /// <summary>
        /// Advanced by the player, not read from a wall clock as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => (float)real;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static bool isPlaying => true;
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static void Quit() => Player.Quit();

        // Player.PersistentDataPath, else $PERSISTENT_DATA_PATH, else ./save; made on demand.
        public static string persistentDataPath
        {
            get
            {
                var p = Player.PersistentDataPath;
                if (string.IsNullOrEmpty(p)) p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                // Falls back to a save folder in the working directory, not Unity's per-platform
                // location.
                p = Path.GetFullPath(string.IsNullOrEmpty(p) ? "save" : p).TrimEnd('/', '\\');
                Directory.CreateDirectory(p);
                return p;
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public enum KeyCode { None = 0, Return = 13, Escape = 27, Space = 32 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keys = new();
        internal static Vector3 mouse;
        internal static bool held, down, up;

        public static bool touchSupported => false;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index));
        public static Vector3 mousePosition => mouse;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        /// <summary>
        /// Only logs the event; nothing is sent to Unity Analytics.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var pairs = (eventData ?? new Dictionary<string, object>()).Select(kv => kv.Key + ": " + Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
            Debug.Log("Analytics: " + customEventName + " {" + string.Join(", ", pairs) + "}");
            return AnalyticsResult.Ok;
        }
    }
}
