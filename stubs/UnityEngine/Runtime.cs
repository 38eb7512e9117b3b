// Plain stand-in for the Unity engine: input, application, preferences, log, screen, camera,
// physics raycasts, rendering objects, textures and resources. The host sets the input state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, KeypadEnter, Mouse0
    }

    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyDown(KeyCode k) => down.Contains("key:" + k);
        public static bool GetKeyUp(KeyCode k) => up.Contains("key:" + k);
        /// <summary>
        /// An undefined button reads as not pressed, and GetAxis below gives 0 for an unknown axis.
        /// Unity throws an ArgumentException for a button or axis name that is not set up in its
        /// input settings.
        /// </summary>
        public static bool GetButtonDown(string b) => down.Contains("button:" + b);
        public static bool GetButtonUp(string b) => up.Contains("button:" + b);
        public static bool anyKeyDown => down.Count > 0;
        public static float GetAxis(string axis) => axes.TryGetValue(axis, out var v) ? v : 0f;

        // The host's side.
        public static void PressKey(KeyCode k, bool pressed) => Set("key:" + k, pressed);
        public static void PressButton(string b, bool pressed) => Set("button:" + b, pressed);
        public static void SetAxis(string axis, float value) => axes[axis] = value;

        static void Set(string id, bool pressed)
        {
            if (pressed && held.Add(id)) down.Add(id);
            if (!pressed && held.Remove(id)) up.Add(id);
        }

        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Reset() { held.Clear(); EndFrame(); axes.Clear(); mousePosition = Vector3.zero; }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }

    public static class Application
    {
        internal static bool quitRequested;
        public static bool QuitRequested => quitRequested;
        public static string persistentDataPath { get; set; } = Path.GetFullPath("data");
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Quit only sets a flag for the host to read, unlike a Unity player, which ends the
        /// application.
        /// </summary>
        public static void Quit() => quitRequested = true;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string File_ => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Values()
        {
            if (values != null && loadedFrom == File_) return values;
            loadedFrom = File_;
            values = File.Exists(File_)
                ? File.ReadAllLines(File_).Select(l => l.Split('\t', 2)).Where(p => p.Length == 2)
                    .ToDictionary(p => p[0], p => p[1].Replace("\\n", "\n"))
                : new Dictionary<string, string>();
            return values;
        }

        static void Store(string key, string value)
        {
            Values()[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(File_, values.Select(p => p.Key + "\t" + p.Value.Replace("\n", "\\n")));
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Values().TryGetValue(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : defaultValue;
        public static void SetInt(string key, int value) => Store(key, value.ToString(CultureInfo.InvariantCulture));
        public static string GetString(string key, string defaultValue = "") => Values().TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Store(key, value);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("[log] " + message);
        public static void LogError(object message) => Console.WriteLine("[error] " + message);
    }

    public struct Resolution { public int width, height, refreshRate; }

    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = refreshRate };
        public static int refreshRate { get; set; } = 30;
    }

    public struct NetworkPlayer { public string ipAddress; }

    public static class Network
    {
        /// <summary>This machine's address, from the setting UNITY_IP (127.0.0.1 by default).</summary>
        public static NetworkPlayer player => new NetworkPlayer { ipAddress = Environment.GetEnvironmentVariable("UNITY_IP") ?? "127.0.0.1" };
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public float distance;
        public Transform transform;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        /// <summary>Layer names; the host declares its own beside Unity's built-in ones.</summary>
        public static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static readonly List<string> Declared = new List<string>(Names);
        public static int NameToLayer(string name) => Declared.IndexOf(name);
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        internal override string Describe() => $"alpha {alpha:F3}";
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero, size = Vector3.one;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            float best = maxDistance;
            foreach (var box in Engine.Live<BoxCollider>())
            {
                if ((layerMask & (1 << box.gameObject.layer)) == 0) continue;
                var t = box.transform;
                var inv = Quaternion.Inverse(t.rotation);
                var s = Vector3.Scale(t.lossyScale, box.size);
                var c = t.TransformPoint(box.center);
                var o = inv * (ray.origin - c);
                var d = inv * ray.direction;
                float near = 0, far = best;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                    float half = (i == 0 ? s.x : i == 1 ? s.y : s.z) / 2;
                    if (Math.Abs(di) < 1e-8f) { miss = Math.Abs(oi) > half; continue; }
                    float t1 = (-half - oi) / di, t2 = (half - oi) / di;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                    miss = near > far;
                }
                // A ray that starts inside a box still hits it, with near left at 0. Unity's
                // Physics.Raycast does not detect colliders that contain the ray's origin.
                if (miss || near > best) continue;
                best = near;
                hit = new RaycastHit { distance = near, transform = t };
            }
            return hit.transform != null;
        }
    }

    public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }

    public class Camera : Behaviour
    {
        public StereoTargetEyeMask stereoTargetEye = StereoTargetEyeMask.Both;
        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

        internal override string Describe() => "stereoTargetEye " + stereoTargetEye;
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        byte[] rgba;
        public Texture2D(int width, int height) { this.width = width; this.height = height; rgba = new byte[width * height * 4]; }

        public bool LoadImage(byte[] data)
        {
            try
            {
                var image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = image.Width; height = image.Height; rgba = image.Data;
                return true;
            }
            catch (Exception) { return false; }
        }

        public byte[] EncodeToPNG()
        {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot arguments are dropped, unlike Unity, which keeps them as the sprite's
        /// rect and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture.name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        public void SetFloat(string property, float value) => floats[property] = value;
    }

    public class Renderer : Component
    {
        Material material_;
        public Material material { get => material_ ??= new Material(); set => material_ = value; }
        internal override string Describe() =>
            $"material color {material.color} texture {material.mainTexture?.name} offset {material.mainTextureOffset}";
    }

    public class MeshRenderer : Renderer { }

    public static class Resources
    {
        /// <summary>The folder that stands for the project's Resources folders; set by the host.</summary>
        public static string Root { get; set; } = "Resources";

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(Root, path);
            // Only texture types load here, read from every file directly in the folder. Files
            // that fail to decode are skipped, and any other type gives an empty array. Unity's
            // Resources.LoadAll returns assets of any type.
            if (!Directory.Exists(dir) || !typeof(Texture).IsAssignableFrom(systemTypeInstance)) return new Object[0];
            var result = new List<Object>();
            foreach (var file in Directory.GetFiles(dir).OrderBy(f => f))
            {
                var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
                if (tex.LoadImage(File.ReadAllBytes(file))) result.Add(tex);
            }
            return result.ToArray();
        }
    }
}
