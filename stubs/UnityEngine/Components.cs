// Stand-in of the Unity engine: the built-in components and assets the scripts use (bodies, colliders,
// camera, canvas, animator, audio, textures), Physics, Resources, PlayerPrefs, Application, Debug, Gizmos, and
// Cinemachine's virtual camera.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        internal Vector2? move;

        // Applied at the next physics step.
        public void MovePosition(Vector2 position) => move = position;
    }

    public class Collider2D : Behaviour
    {
        public float radius = 0.5f;
        public bool isTrigger;
    }

    public class BoxCollider : Behaviour
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public static class Physics
    {
        // Answers from the 3D box colliders (axis aligned) of live objects on the mask's layers.
        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            // Only enabled BoxColliders count, as boxes aligned to the world axes that ignore the
            // transform's rotation and scale; Unity tests every 3D collider type with its real
            // shape, rotation and scale.
            foreach (GameObject g in Player.objects.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0))
            {
                foreach (BoxCollider b in g.components.OfType<BoxCollider>().Where(b => b.enabled))
                {
                    Vector3 d = position - g.transform.position - b.center;
                    float x = Math.Max(Math.Abs(d.x) - b.size.x / 2, 0), y = Math.Max(Math.Abs(d.y) - b.size.y / 2, 0), z = Math.Max(Math.Abs(d.z) - b.size.z / 2, 0);
                    if (x * x + y * y + z * z <= radius * radius)
                        return true;
                }
            }
            return false;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Takes the first enabled camera it finds and ignores tags, while Unity's Camera.main is
        /// the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => Player.FindAll<Camera>().FirstOrDefault(c => c.enabled);
        /// <summary>
        /// Returns the point unchanged, while Unity maps screen pixels through the camera's view
        /// and projection and uses z as the distance from the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public class Canvas : Behaviour
    {
        /// <summary>
        /// Does nothing, while Unity brings every canvas's layout and geometry up to date at once.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts = true;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => bools[name] = value;
        /// <summary>
        /// A trigger is kept as a bool that stays true, while Unity resets a trigger once a
        /// transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => bools[name] = true;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public bool isPlaying { get; private set; }

        // Plays nothing; records that it plays.
        public void Play() => isPlaying = clip != null;
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public byte[] bytes;

        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public static class Resources
    {
        static readonly List<(string path, Object asset)> assets = new List<(string, Object)>();

        static string Norm(string path) => path.Replace('\\', '/').Trim('/');

        // GameObjects registered here become assets (prefabs).
        public static void Register(string path, params Object[] list)
        {
            foreach (Object o in list)
            {
                if (o is GameObject g && !g.isAsset)
                {
                    Player.Asset(g);
                }
                assets.Add((Norm(path), o));
            }
        }

        public static T Load<T>(string path) where T : Object => assets.Where(a => a.path == Norm(path)).Select(a => a.asset).OfType<T>().FirstOrDefault();

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string p = Norm(path);
            return assets.Where(a => a.path == p || a.path.StartsWith(p + "/")).Select(a => a.asset).OfType<T>().ToArray();
        }
    }

    public static class PlayerPrefs
    {
        public static string FilePath = "PlayerPrefs.json";
        static Dictionary<string, string> data;
        static string loaded;

        static Dictionary<string, string> Data
        {
            get
            {
                if (loaded != FilePath)
                {
                    loaded = FilePath;
                    data = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                }
                return data;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static void SetInt(string key, int value) => Data[key] = value.ToString();
        public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) => Data[key] = value;
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
    }

    public enum LogType
    {
        Error, Assert, Warning, Log, Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Points at StreamingAssets under the working directory and creates that folder on each
        /// read; in the Unity editor the path is Assets/StreamingAssets and reading it creates
        /// nothing.
        /// </summary>
        public static string streamingAssetsPath => Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets")).FullName;
        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message, "");
        public static void LogWarning(object message) => Write(LogType.Warning, message, "");
        public static void LogError(object message) => Write(LogType.Error, message, "");
        public static void LogException(Exception exception) => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"{type}: {text}{(stackTrace == "" ? "" : "\n" + stackTrace)}");
            Application.Raise(text, stackTrace, type);
        }
    }

    // Editor drawing; the gizmos are never drawn here.
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }
}

namespace Cinemachine
{
    public class CinemachineVirtualCamera : UnityEngine.Behaviour
    {
        public UnityEngine.Transform Follow;
    }
}
