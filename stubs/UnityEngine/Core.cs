// Stand-in for the Unity engine: values, maths, time, logging, saved prefs, resources, JSON and
// the plain components that src/ uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);

        public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);

        public override string ToString() => $"({x:0.00}, {y:0.00})";
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new(0, 0, 0);
    }

    /// <summary>
    /// Kept as Euler angles in [0, 360), which is all that src/ reads back.
    /// </summary>
    public struct Quaternion
    {
        private Vector3 angles;

        public Vector3 eulerAngles => angles;

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { angles = new Vector3(Wrap(x), Wrap(y), Wrap(z)) };
        }

        private static float Wrap(float angle) => (angle % 360 + 360) % 360;
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new(1, 0, 0);
        public static Color green => new(0, 1, 0);
        public static Color blue => new(0, 0, 1);
        public static Color white => new(1, 1, 1);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public override string ToString() => $"RGBA({r:0.00}, {g:0.00}, {b:0.00}, {a:0.00})";
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;

        public static float Sin(float f) => MathF.Sin(f);

        public static int RoundToInt(float f) => (int)Math.Round(f);

        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);

        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1e-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
        }
    }

    public static class Random
    {
        /// <summary>
        /// Draws from [0, 1) through NextSingle, so 1 never comes up, unlike Unity, whose
        /// Random.value can return 1.
        /// </summary>
        public static float value => System.Random.Shared.NextSingle();

        public static int Range(int minInclusive, int maxExclusive) => System.Random.Shared.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        public static float time { get; internal set; }

        /// <summary>
        /// A fixed step of one over targetFrameRate, unlike Unity, which measures how long each
        /// frame took.
        /// </summary>
        public static float deltaTime => 1f / Application.targetFrameRate;
    }

    public static class Application
    {
        public static int targetFrameRate = -1;

        public static void Quit()
        {
            // Only raises Engine.quit, which ends Program's loop, whereas Unity's Application.Quit
            // closes the player.
            Engine.quit = true;
        }
    }

    public struct RefreshRate
    {
        /// <summary>
        /// Always 60 here, whatever the display, unlike Unity, which reports the screen's actual
        /// refresh rate.
        /// </summary>
        public double value => 60;
    }

    public struct Resolution
    {
        public RefreshRate refreshRateRatio => new();
    }

    public static class Screen
    {
        public static Resolution currentResolution => new();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine("[log] " + message);

        public static void LogWarning(object message) => Console.Error.WriteLine("[warning] " + message);

        public static void LogError(object message) => Console.Error.WriteLine("[error] " + message);

        public static void LogException(Exception exception) => Console.Error.WriteLine("[exception] " + exception);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ContextMenu : Attribute
    {
        public readonly string menuItem;

        public ContextMenu(string itemName)
        {
            menuItem = itemName;
        }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
    }

    /// <summary>
    /// Kept in one JSON file, read and written on every call, so saved values outlive the program.
    /// </summary>
    public static class PlayerPrefs
    {
        public static string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");

        private static Dictionary<string, string> Read()
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new();
        }

        private static void Write(Dictionary<string, string> prefs)
        {
            File.WriteAllText(path, JsonSerializer.Serialize(prefs));
        }

        public static bool HasKey(string key) => Read().ContainsKey(key);

        public static string GetString(string key) => Read().GetValueOrDefault(key, "");

        public static void SetString(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            Write(prefs);
        }

        public static void DeleteKey(string key)
        {
            var prefs = Read();
            prefs.Remove(key);
            Write(prefs);
        }

        public static void DeleteAll()
        {
            Write(new());
        }
    }

    public class TextAsset : Object
    {
        public string text;
    }

    /// <summary>
    /// Reads the folder Resources beside the build; only text assets are served.
    /// </summary>
    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (!Directory.Exists(folder))
                return Array.Empty<T>();
            return Directory.GetFiles(folder).Order(StringComparer.Ordinal)
                .Select(file => (T)(Object)new TextAsset { name = Path.GetFileNameWithoutExtension(file), text = File.ReadAllText(file) })
                .ToArray();
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new() { IncludeFields = true };

        /// <summary>
        /// System.Text.Json fills public fields and properties only, so private SerializeField
        /// fields, which Unity's JsonUtility reads, are left untouched.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
    }

    public class Texture2D : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
        public float length;
    }

    /// <summary>
    /// Plays on simulated time: time advances each frame while playing and stops at the clip's end.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float time;
        private bool playing;
        private bool paused;

        public bool isPlaying => playing;

        public void Play()
        {
            playing = true;
            paused = false;
            time = 0;
        }

        public void Stop()
        {
            playing = paused = false;
            time = 0;
        }

        public void Pause()
        {
            paused = playing;
            playing = false;
        }

        public void UnPause()
        {
            playing |= paused;
            paused = false;
        }

        internal void Advance(float deltaTime)
        {
            if (!playing || clip == null)
                return;
            time += deltaTime;
            if (time >= clip.length)
            {
                // A clip that plays to its end stops, and its time goes back to zero.
                Stop();
            }
        }
    }

    public class SpriteRenderer : Behaviour
    {
        public Vector2 size;
        public Color color = Color.white;
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1;
    }

    public class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts = true;
    }
}
