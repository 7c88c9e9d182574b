// Stand-in for the Unity engine: input, screen, time, preferences, clipboard, logging and scene
// loading. Input, the clipboard and the screen are set from outside (the host or a test).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Return = 13, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Mouse0 = 323
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        public static Touch[] touches { get; set; } = new Touch[0];
        public static bool touchSupported { get; set; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetMouseButton(int button) { return held.Contains(KeyCode.Mouse0 + button); }

        /// <summary>Holds (down) or releases a key; KeyCode.Mouse0 is the left button.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) held.Add(key);
            else held.Remove(key);
        }

        internal static void Reset()
        {
            held.Clear();
            mousePosition = new Vector3(0, 0, 0);
            touches = new Touch[0];
            touchSupported = false;
        }
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
    }

    public static class Time
    {
        public static float deltaTime { get; set; } = 1 / 60f;
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        public static string GetString(string key) { string value; return strings.TryGetValue(key, out value) ? value : ""; }
        public static void SetString(string key, string value) { strings[key] = value; }
        public static void DeleteAll() { strings.Clear(); }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Debug
    {
        public static void Log(object message) { System.Console.WriteLine(message); }
        public static void LogError(object message) { System.Console.WriteLine(message); }
    }

    public class UnityException : System.Exception { }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The scene last asked for; null while this one runs.</summary>
        public static string loadedScene { get; internal set; }

        /// <summary>Every object of this scene is destroyed and the name recorded.</summary>
        public static void LoadScene(string sceneName)
        {
            foreach (Transform root in Engine.roots.ToArray()) Object.Destroy(root.gameObject);
            loadedScene = sceneName;
        }
    }
}
