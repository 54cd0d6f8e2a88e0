// Stand-in for the game engine's (Unity's) services: time, input, plain box physics, the
// components the scripts use, logging, files and prefs, JSON, scenes and the host's entry
// (EngineHost) that registers scenes and assets, runs frames and resets the world.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using StbImageWriteSharp;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public enum KeyCode
    {
        None, A, D, E, F, P, S, W, Space, Escape, LeftShift, F2
    }

    public enum ForceMode
    {
        Force, Impulse
    }

    public enum CursorLockMode
    {
        None, Locked
    }

    public enum TextureFormat
    {
        RGB24
    }

    public static class Time
    {
        /// <summary>
        /// All three return the host's fixed step, whereas in Unity deltaTime and unscaledDeltaTime
        /// follow each frame's real duration.
        /// </summary>
        public static float deltaTime => EngineHost.step;
        public static float fixedDeltaTime => EngineHost.step;
        public static float unscaledDeltaTime => EngineHost.step;
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => EngineHost.held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => GetKey(key) && !EngineHost.heldBefore.Contains(key);
        public static bool GetKeyDown(string name) => GetKeyDown(Enum.Parse<KeyCode>(name.Replace(" ", ""), true));

        public static float GetAxisRaw(string axis) => axis switch
        {
            "Horizontal" => (GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.A) ? 1 : 0),
            "Vertical" => (GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.S) ? 1 : 0),
            _ => 0,
        };

        /// <summary>
        /// Keyboard axes fall through to GetAxisRaw with no smoothing, unlike Unity's GetAxis,
        /// which eases toward the target value.
        /// </summary>
        public static float GetAxis(string axis) => axis switch
        {
            "Mouse X" => EngineHost.mouse.x,
            "Mouse Y" => EngineHost.mouse.y,
            _ => GetAxisRaw(axis),
        };
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.WriteLine($"Exception: {e.GetType().Name}: {e.Message} {e.StackTrace?.Split('\n')[0].Trim()}");

        /// <summary>
        /// Empty here, while Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string path = EngineHost.dataPath ?? Path.Combine(Directory.GetCurrentDirectory(), "persistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Unlike Unity, nothing closes: OnApplicationQuit runs on each active behaviour and quit
        /// is set, but neither Frame nor Run reads that flag.
        /// </summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in World.Active<MonoBehaviour>())
            {
                World.Call(mb, "OnApplicationQuit");
            }
            EngineHost.quit = true;
        }
    }

    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> prefs;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, string> Prefs => prefs ??= File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        public static string GetString(string key) => Prefs.TryGetValue(key, out string value) ? value : "";

        /// <summary>
        /// Writes the whole file on every call, while Unity keeps changes in memory until
        /// PlayerPrefs.Save or a normal quit.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Prefs[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// IncludeFields makes System.Text.Json write public fields and public properties but no
        /// private [SerializeField] fields, unlike Unity's JsonUtility, which takes fields only,
        /// those included.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object =>
            EngineHost.resources.Where(r => r.folder == path).Select(r => r.asset).OfType<T>().ToArray();
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Texture2D : Texture
    {
        byte[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 3];
        }

        // Nothing renders here, so the active render texture is blank.
        public void ReadPixels(Rect source, int destX, int destY) => Array.Clear(pixels);

        /// <summary>
        /// Empty here, while Unity uploads the pixel data to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlue, stream);
            return stream.ToArray();
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out Vector2 value) ? value : default;
    }

    public class Light : Behaviour
    {
        public Color color;
    }

    public class Camera : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
        public float scaleFactor = 1;
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
    }

    public class Animator : Behaviour
    {
        internal readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public string playedState;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && (bool)v;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) ? (float)v : 0;
        public void Play(string stateName) => playedState = stateName;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public class Collider : Component
    {
        public Vector3 center;
        internal virtual Vector3 Size => Vector3.one;
        public Bounds bounds => new Bounds(transform.position + center, Size);
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        internal override Vector3 Size => size;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2;
        internal override Vector3 Size => new Vector3(radius * 2, height, radius * 2);
    }

    public class Rigidbody : Component
    {
        public float mass = 1;
        public Vector3 velocity;
        public bool isKinematic;

        /// <summary>
        /// Velocity changes at once, whereas Unity applies added forces at the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) =>
            velocity += mode == ForceMode.Impulse ? force / mass : force * Time.fixedDeltaTime / mass;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal static readonly List<(Collider, Collider)> ignored = new List<(Collider, Collider)>();

        /// <summary>
        /// The ignore argument is dropped and neither Step nor Raycast reads this list, whereas
        /// Unity stops collisions for the pair and turns them back on when given false.
        /// </summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore) => ignored.Add((collider1, collider2));

        static IEnumerable<Collider> Colliders(int layerMask) => World.Active<Collider>().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0);

        /// <summary>
        /// Each collider is tested as an unrotated, unscaled box from its bounds, so a capsule or a
        /// turned box is hit as that box, not as its real shape as in Unity.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            float[] o = { origin.x, origin.y, origin.z }, dir = { d.x, d.y, d.z };
            foreach (Collider c in Colliders(layerMask))
            {
                Vector3 min = c.bounds.min, max = c.bounds.max;
                float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
                float near = 0, far = maxDistance;
                bool inside = true;
                for (int i = 0; i < 3; i++)
                {
                    inside &= o[i] > lo[i] && o[i] < hi[i];
                    if (MathF.Abs(dir[i]) < 1e-7f)
                    {
                        far = o[i] < lo[i] || o[i] > hi[i] ? -1 : far;
                        continue;
                    }
                    float t1 = (lo[i] - o[i]) / dir[i], t2 = (hi[i] - o[i]) / dir[i];
                    near = MathF.Max(near, MathF.Min(t1, t2));
                    far = MathF.Min(far, MathF.Max(t1, t2));
                }
                if (!inside && near <= far && (hitInfo.collider == null || near < hitInfo.distance))
                {
                    hitInfo = new RaycastHit { collider = c, point = origin + d * near, distance = near };
                }
            }
            return hitInfo.collider != null;
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) =>
            Raycast(start, end - start, out hitInfo, Vector3.Distance(start, end), ~0);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask) => Colliders(layerMask).Any(c =>
        {
            Vector3 min = c.bounds.min, max = c.bounds.max;
            var closest = new Vector3(Math.Clamp(position.x, min.x, max.x), Math.Clamp(position.y, min.y, max.y), Math.Clamp(position.z, min.z, max.z));
            return Vector3.Distance(closest, position) <= radius;
        });

        // Non-kinematic bodies move by their velocity with gravity and rest on the top of a collider below.
        internal static void Step()
        {
            // Bodies pass sideways through colliders and only downward motion onto a top face is
            // stopped, unlike Unity's solver, which resolves contact from every side.
            List<Collider> colliders = World.Active<Collider>();
            foreach (Rigidbody rb in World.Active<Rigidbody>().Where(r => !r.isKinematic))
            {
                rb.velocity += gravity * Time.fixedDeltaTime;
                Vector3 from = rb.transform.position, to = from + rb.velocity * Time.fixedDeltaTime;
                foreach (Collider c in colliders.Where(c => !c.transform.IsChildOf(rb.transform)))
                {
                    Bounds b = c.bounds;
                    if (rb.velocity.y <= 0 && to.x >= b.min.x && to.x <= b.max.x && to.z >= b.min.z && to.z <= b.max.z &&
                        b.max.y <= from.y + 1e-4f && b.max.y >= to.y)
                    {
                        to.y = b.max.y;
                        rb.velocity.y = 0;
                    }
                }
                rb.transform.position = to;
            }
        }
    }

    namespace SceneManagement
    {
        public struct Scene
        {
            public string name, path;
            internal Action build;
        }

        public static class SceneManager
        {
            public static Scene GetActiveScene() => EngineHost.activeScene;
            public static void LoadScene(string sceneName) => EngineHost.Load(sceneName);

            /// <summary>
            /// The scene loads on the third load check in Frame after this call: progress goes to
            /// 0.45, then 0.9, then Load runs, whereas Unity's timing follows the actual load work.
            /// </summary>
            public static AsyncOperation LoadSceneAsync(string sceneName)
            {
                var op = new AsyncOperation();
                EngineHost.loading.Add((op, sceneName));
                return op;
            }
        }
    }

    // The host's entry (stand-in only): scenes and assets it registers, frames, input and reset.
    public static class EngineHost
    {
        public static float step = 0.02f;
        public static string dataPath;
        public static Vector2 mouse;
        public static bool quit;
        public static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> heldBefore = new HashSet<KeyCode>();
        public static int frame { get; private set; }
        internal static double time;
        internal static Scene activeScene;
        internal static readonly List<Scene> scenes = new List<Scene>();
        internal static readonly List<(string folder, Object asset)> resources = new List<(string, Object)>();
        internal static readonly List<(AsyncOperation op, string scene)> loading = new List<(AsyncOperation, string)>();
        public static event Action FrameEnded;
        public static event Action WorldReset;

        public static void RegisterScene(string name, string path, Action build) => scenes.Add(new Scene { name = name, path = path, build = build });

        public static List<GameObject> ActiveObjects() => World.ActiveObjects().ToList();

        public static void RegisterResource(string folder, Object asset) => resources.Add((folder, asset));

        // Builds objects without lifecycle calls; Awake and OnEnable run once the whole build is done.
        public static void Build(Action build)
        {
            World.building++;
            try
            {
                build();
            }
            finally
            {
                World.building--;
            }
            foreach (GameObject root in World.roots.ToList())
            {
                World.Refresh(root);
            }
        }

        // Turns a built object into an asset that lives outside every scene.
        public static GameObject MakePrefab(GameObject root)
        {
            World.roots.Remove(root);
            root.isAsset = true;
            return root;
        }

        public static void Load(string sceneName)
        {
            Scene scene = scenes.First(s => s.name == sceneName || s.path == sceneName);
            foreach (GameObject root in World.roots.Where(r => !r.keepOnLoad).ToList())
            {
                Object.Destroy(root);
            }
            activeScene = scene;
            Build(scene.build);
        }

        /// <summary>
        /// Each Frame runs exactly one FixedUpdate pass and one physics step, while Unity runs as
        /// many fixed steps as the elapsed time needs, possibly none.
        /// </summary>
        public static void Frame()
        {
            frame++;
            time = frame * (double)step;
            List<MonoBehaviour> behaviours = World.Active<MonoBehaviour>();
            foreach (MonoBehaviour mb in behaviours.Where(b => b.onEnabled && !b.started))
            {
                mb.started = true;
                if (World.Call(mb, "Start") is System.Collections.IEnumerator routine)
                {
                    mb.StartCoroutine(routine);
                }
            }
            Each(behaviours, "FixedUpdate");
            Physics.Step();
            Each(behaviours, "Update");
            World.RunCoroutines();
            FrameEnded?.Invoke();
            foreach (var (op, scene) in loading.ToList())
            {
                if (op.progress < 0.9f)
                {
                    op.progress = Math.Min(0.9f, op.progress + 0.45f);
                    continue;
                }
                loading.Remove((op, scene));
                Load(scene);
                op.Finish();
            }
            heldBefore = new HashSet<KeyCode>(held);
            mouse = default;
        }

        static void Each(List<MonoBehaviour> behaviours, string message)
        {
            foreach (MonoBehaviour mb in behaviours.Where(b => b.onEnabled))
            {
                World.Call(mb, message);
            }
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / step); i++)
            {
                Frame();
            }
        }

        public static void Reset()
        {
            foreach (GameObject root in World.roots.ToList())
            {
                Object.Destroy(root);
            }
            World.coroutines.Clear();
            scenes.Clear();
            resources.Clear();
            loading.Clear();
            held.Clear();
            heldBefore.Clear();
            Physics.ignored.Clear();
            PlayerPrefs.prefs = null;
            RenderTexture.active = null;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            activeScene = default;
            frame = 0;
            time = 0;
            quit = false;
            WorldReset?.Invoke();
        }
    }
}
