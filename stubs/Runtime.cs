// Stand-in for the Unity engine's runtime services (UnityEngine): time, logging, quitting, the
// cursor, PlayerPrefs, the clipboard, attributes, placeholder assets, cameras, audio that prints
// what it plays, and CanvasGroup. No window, no sound device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// Prints to standard output with a "Warning: " prefix, where Unity logs a warning entry to
        /// its console.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }

    public static class Application
    {
        /// <summary>Set by Quit; the host ends the program when it reads it.</summary>
        public static bool HasQuit { get; set; }

        public static void Quit() => HasQuit = true;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, float> values = new Dictionary<string, float>();
        private static string path;

        /// <summary>The host names the file that Save writes; what it holds is read at once.</summary>
        public static void Open(string filePath)
        {
            path = filePath;
            values.Clear();
            if (!File.Exists(path)) return;
            foreach (string[] pair in File.ReadAllLines(path).Select(l => l.Split('=')).Where(p => p.Length == 2))
                values[pair[0]] = float.Parse(pair[1], CultureInfo.InvariantCulture);
        }

        public static float GetFloat(string key, float defaultValue) => values.TryGetValue(key, out float v) ? v : defaultValue;
        public static void SetFloat(string key, float value) => values[key] = value;

        public static void Save()
        {
            // Writes nothing until Open has named a file, whereas Unity's PlayerPrefs.Save writes
            // to the platform's own storage with no setup.
            if (path != null) File.WriteAllLines(path, values.Select(p => p.Key + "=" + p.Value.ToString("R", CultureInfo.InvariantCulture)));
        }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is dropped, so nothing adds the required component, unlike Unity, which adds it
        /// when this component is added.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale) =>
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Sound: {0} at volume {1:0.##}", clip.name, volumeScale));

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) =>
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Sound: {0} at {1} at volume {2:0.##}", clip.name, position, volume));
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
