// Stand-in for Unity engine assets, screen, camera, rendering, audio and data services (Unity engine, not rebuilt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using StbImageWriteSharp;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type type) { m_Type0 = type; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed portrait size whatever the display; Unity reports the real screen or window size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        /// <summary>
        /// Returns the first Camera found, tagged or not; Unity's Camera.main wants an enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();

        float UnitsPerPixel => 2f * orthographicSize / Screen.height;

        /// <summary>
        /// Treats the camera as orthographic and unrotated, with orthographicSize as half the
        /// screen height in world units. At size 5 and 1920 px tall, one pixel is 10/1920 units,
        /// and screen point (540, 960) maps to the camera position. Unity applies the full
        /// projection and rotation.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (s.x - Screen.width / 2f) * UnitsPerPixel, c.y + (s.y - Screen.height / 2f) * UnitsPerPixel, c.z + s.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 c = transform.position;
            return new Vector3((w.x - c.x) / UnitsPerPixel + Screen.width / 2f, (w.y - c.y) / UnitsPerPixel + Screen.height / 2f, w.z - c.z);
        }
    }

    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store sStore;
        static readonly JsonSerializerOptions sOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        static PlayerPrefs() { Player.Resetting += () => sStore = null; }

        /// <summary>
        /// Values are saved to a JSON file under persistentDataPath, not to Unity's platform store
        /// such as the registry or a plist.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Store S
        {
            get
            {
                if (sStore == null)
                    sStore = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), sOptions) : new Store();
                return sStore;
            }
        }

        static void Remove(string key) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); }

        public static int GetInt(string key, int def = 0) => S.ints.TryGetValue(key, out int v) ? v : def;
        public static float GetFloat(string key, float def = 0f) => S.floats.TryGetValue(key, out float v) ? v : def;
        public static string GetString(string key, string def = "") => S.strings.TryGetValue(key, out string v) ? v : def;
        public static void SetInt(string key, int v) { Remove(key); S.ints[key] = v; }
        public static void SetFloat(string key, float v) { Remove(key); S.floats[key] = v; }
        public static void SetString(string key, string v) { Remove(key); S.strings[key] = v; }
        public static bool HasKey(string key) => S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key);
        public static void DeleteAll() { sStore = new Store(); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(S, sOptions));
        }
    }

    public static class JsonUtility
    {
        static JsonSerializerOptions sCompact = Make(false), sPretty = Make(true);

        // Unity's rules: fields only, public ones and [SerializeField] private ones, not [NonSerialized].
        static JsonSerializerOptions Make(bool indent)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(info =>
            {
                if (info.Kind != JsonTypeInfoKind.Object)
                    return;
                info.Properties.Clear();
                for (Type t = info.Type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
                            continue;
                        JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                        p.Get = f.GetValue;
                        p.Set = f.SetValue;
                        info.Properties.Add(p);
                    }
                }
            });
            return new JsonSerializerOptions { TypeInfoResolver = resolver, WriteIndented = indent };
        }

        public static string ToJson(object obj, bool prettyPrint = false) =>
            obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? sPretty : sCompact);

        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, sCompact);
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string name = Path.GetFileName(path);
            if (typeof(T) == typeof(TextAsset))
            {
                // Only .json and .txt files under a Resources folder beside the executable are
                // found; Unity's built resources also hold other text asset types such as .bytes.
                string file = Path.Combine(Application.dataPath, "Resources", path);
                foreach (string ext in new[] { ".json", ".txt" })
                    if (File.Exists(file + ext))
                        return new TextAsset(File.ReadAllText(file + ext)) { name = name } as T;
                return null;
            }
            if (typeof(T) == typeof(GameObject))
                return Player.NewPrefab(name) as T;
            // Any other type gives a new blank object of that name instead of null, so a missing
            // asset never comes back as null here, unlike Unity.
            T blank = (T)Activator.CreateInstance(typeof(T), true);
            blank.name = name;
            return blank;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] mPixels;
        public TextureFormat format { get; }

        Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            mPixels = new Color[width * height];
        }

        public Color[] GetPixels() => (Color[])mPixels.Clone();
        public void SetPixels(Color[] colors) => Array.Copy(colors, mPixels, mPixels.Length);
        /// <summary>
        /// Does nothing: pixels live only in memory, with no GPU upload as in Unity.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = mPixels[y * width + x];
                    int i = ((height - 1 - y) * width + x) * 4;
                    data[i] = c.r; data[i + 1] = c.g; data[i + 2] = c.b; data[i + 3] = c.a;
                }
            using var ms = new MemoryStream();
            new ImageWriter().WritePng(data, width, height, ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        Sprite() : this(null) { }
        // Stand-in only: a blank sprite of that many pixels (100 px = 1 unit).
        public Sprite(string name, float width = 100f, float height = 100f)
        {
            this.name = name;
            rect = new Rect(0, 0, width, height);
            pivot = new Vector2(width / 2, height / 2);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };

        public Vector2 size => rect.size / pixelsPerUnit;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;

        public override Bounds bounds
        {
            get
            {
                Vector2 s = sprite != null ? sprite.size : Vector2.zero;
                Vector3 ls = transform.lossyScale;
                // Centred on the transform position, ignoring rotation and the sprite's pivot;
                // Unity's bounds follow both.
                return new Bounds(transform.position, new Vector3(s.x * Mathf.Abs(ls.x), s.y * Mathf.Abs(ls.y), 0));
            }
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
        {
            float s = t1 != t0 ? (v1 - v0) / (t1 - t0) : 0;
            return new AnimationCurve(new Keyframe(t0, v0, 0, s), new Keyframe(t1, v1, s, 0));
        }

        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) =>
            new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));

        public float Evaluate(float t)
        {
            if (keys == null || keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (t > b.time) continue;
                float d = b.time - a.time, u = (t - a.time) / d, u2 = u * u, u3 = u2 * u;
                return (2 * u3 - 3 * u2 + 1) * a.value + (u3 - 2 * u2 + u) * d * a.outTangent
                    + (-2 * u3 + 3 * u2) * b.value + (u3 - u2) * d * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    // Silent: no audio device; it only keeps what was asked.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true once set, since no playback advances; in Unity it turns false when
        /// the clip ends. PlayOneShot plays nothing and changes nothing.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void PlayOneShot(AudioClip clip) { }
    }
}
