// Stand-in for the Unity engine's built-in components (UnityEngine, UnityEngine.UI): 2D physics
// with circles, the Animator playing one clip with events, renderers, UI, audio, PlayerPrefs,
// Application and Debug. Nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public RigidbodyType2D bodyType;
        [NonSerialized] internal Vector2? _movePosition;

        /// <summary>Applied at the next physics step.</summary>
        public void MovePosition(Vector2 position) => _movePosition = position;

        /// <summary>
        /// There is no mass, so Force mode adds force times fixedDeltaTime straight to the
        /// velocity, where Unity divides by the body's mass; Impulse likewise adds the force
        /// unscaled.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode) => velocity += mode == ForceMode2D.Impulse ? force : force * Time.fixedDeltaTime;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); }
        }
    }

    public class Collision2D
    {
        /// <summary>
        /// Only the other collider is given; Unity's Collision2D also carries contact points and
        /// relative velocity.
        /// </summary>
        public Collider2D collider { get; internal set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
    }

    public static class Physics2D
    {
        private static readonly HashSet<(int, int)> _ignored = new HashSet<(int, int)>();
        private static HashSet<(CircleCollider2D, CircleCollider2D)> _touching = new HashSet<(CircleCollider2D, CircleCollider2D)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { _ignored.Add((layer1, layer2)); _ignored.Add((layer2, layer1)); }
            else { _ignored.Remove((layer1, layer2)); _ignored.Remove((layer2, layer1)); }
        }

        private static List<CircleCollider2D> Colliders() => Host.Running<CircleCollider2D>().Where(c => c.enabled).ToList();

        /// <summary>The nearest circle on the mask's layers that the ray meets, triggers included.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var best = new RaycastHit2D { distance = float.MaxValue };
            Vector2 d = direction.normalized;
            foreach (var c in Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
            {
                Vector2 to = (Vector2)c.transform.position - origin;
                float r = c.WorldRadius, along = to.x * d.x + to.y * d.y, across = to.sqrMagnitude - along * along;
                if (across > r * r) continue;
                float hit = to.sqrMagnitude <= r * r ? 0f : along - (float)Math.Sqrt(r * r - across);
                if (hit < 0 || hit > distance || hit >= best.distance) continue;
                best = new RaycastHit2D { collider = c, distance = hit, point = origin + d * hit };
            }
            if (best.collider == null) best.distance = 0;
            return best;
        }

        /// <summary>Moves the bodies, then sends enter, stay and exit messages for overlapping circles.</summary>
        internal static void Step(float dt)
        {
            // Bodies move by velocity alone, with no gravity and no push-apart on contact, so
            // solid circles pass through each other and only receive messages, unlike Unity's 2D
            // physics.
            foreach (var body in Host.Running<Rigidbody2D>())
            {
                if (body._movePosition.HasValue)
                    body.transform.position = new Vector3(body._movePosition.Value.x, body._movePosition.Value.y, body.transform.position.z);
                else if (body.bodyType != RigidbodyType2D.Static)
                    body.transform.position += (Vector3)(body.velocity * dt);
                body._movePosition = null;
                if (body.angularVelocity != 0) body.transform.Rotate(0f, 0f, body.angularVelocity * dt);
            }

            var colliders = Colliders();
            var now = new HashSet<(CircleCollider2D, CircleCollider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    CircleCollider2D a = colliders[i], b = colliders[j];
                    if (a.gameObject == b.gameObject || _ignored.Contains((a.gameObject.layer, b.gameObject.layer))) continue;
                    float r = a.WorldRadius + b.WorldRadius;
                    if (((Vector2)(a.transform.position - b.transform.position)).sqrMagnitude > r * r) continue;
                    now.Add((a, b));
                    Contact(a, b, _touching.Contains((a, b)) ? "Stay" : "Enter");
                }
            foreach (var pair in _touching.Where(p => !now.Contains(p)))
                if (colliders.Contains(pair.Item1) && colliders.Contains(pair.Item2))
                    Contact(pair.Item1, pair.Item2, "Exit");
            _touching = now;
        }

        private static void Contact(CircleCollider2D a, CircleCollider2D b, string phase)
        {
            bool trigger = a.isTrigger || b.isTrigger;
            // Triggers get Enter and Exit but never Stay, whereas Unity sends OnTriggerStay2D each
            // step while they overlap.
            if (trigger && phase == "Stay") return;
            foreach (var (self, other) in new[] { (a, b), (b, a) })
                foreach (var m in self.gameObject.Components.OfType<MonoBehaviour>())
                    if (trigger) Host.Call(m, "OnTrigger" + phase + "2D", other);
                    else Host.Call(m, "OnCollision" + phase + "2D", new Collision2D { collider = other });
        }
    }

    public enum AnimatorUpdateMode { Normal, UnscaledTime }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public bool loop;
        public AnimationEvent[] events = new AnimationEvent[0];

        public void AddEvent(AnimationEvent evt) => events = events.Append(evt).ToArray();
    }

    /// <summary>
    /// Keeps its parameters and plays one clip from the start whenever its object is activated; an
    /// event calls its method on the components of the animator's object.
    /// </summary>
    public class Animator : Behaviour
    {
        public AnimationClip clip;
        public AnimatorUpdateMode updateMode;
        public float speed = 1f;
        /// <summary>A float parameter that multiplies the speed, if set.</summary>
        public string speedParameter;

        [NonSerialized] private Dictionary<int, object> _parameters = new Dictionary<int, object>();
        [NonSerialized] private float _time = -1f;

        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char ch in name) hash = hash * 31 + ch;
            return hash;
        }

        public void SetBool(int id, bool value) => _parameters[id] = value;
        public bool GetBool(int id) => _parameters.TryGetValue(id, out object v) && (bool)v;
        public void SetFloat(int id, float value) => _parameters[id] = value;
        public float GetFloat(int id) => _parameters.TryGetValue(id, out object v) ? (float)v : 0f;
        /// <summary>
        /// The trigger stays true until it is set again, because there are no transitions to
        /// consume it as Unity's Animator does.
        /// </summary>
        public void SetTrigger(int id) => _parameters[id] = true;

        internal void Restart() => _time = -1f;

        internal void Advance()
        {
            if (clip == null || _time >= clip.length && !clip.loop) return;
            float dt = updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (speedParameter != null) dt *= GetFloat(StringToHash(speedParameter));
            float from = _time;
            _time = Math.Max(_time, 0f) + dt * speed;
            foreach (var e in clip.events.Where(e => e.time > from && e.time <= _time).ToList())
                gameObject.SendMessage(e.functionName);
            if (clip.loop && _time > clip.length && clip.length > 0) _time = Math.Max(_time - clip.length, 0f) - 1e-6f;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        public Vector2 mainTextureOffset;

        public void SetColor(string name, Color value) => _colors[name] = value;
        public Color GetColor(string name) => _colors.TryGetValue(name, out Color c) ? c : Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [NonSerialized] private Material _material;

        /// <summary>A material for this renderer alone.</summary>
        public Material material => _material ??= new Material();
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool mute;
        [NonSerialized] private float _startTime = -1f;

        /// <summary>
        /// A clip that does not loop counts as playing by real time alone, so a timeScale of 0 does
        /// not stop it.
        /// </summary>
        public bool isPlaying => _startTime >= 0 && clip != null && (loop || Time.realtimeSinceStartup < _startTime + clip.length);

        public void PlayDelayed(float delay) => _startTime = Time.realtimeSinceStartup + delay;
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>The folder that the PERSISTENT_DATA_PATH environment variable names.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                // With the variable unset or empty, the path is a persistent folder in the working
                // directory, and each read creates the folder if it is missing.
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Settable here so code can be run without a network; in Unity this property is read-only
        /// and reports the device.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// The stack trace passed to listeners is always empty, unlike Unity, which supplies one.
        /// </summary>
        internal static void Log(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Settable and fixed at "PC" until set; Unity's property is read-only and names the actual
        /// device.
        /// </summary>
        public static string deviceModel { get; set; } = "PC";
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);

        private static void Write(object message, LogType type)
        {
            Console.WriteLine((type == LogType.Log ? "" : type + ": ") + message);
            Application.Log(message?.ToString(), type);
        }
    }

    /// <summary>Kept in PlayerPrefs.json under Application.persistentDataPath; Save writes it.</summary>
    public static class PlayerPrefs
    {
        private static string _file;
        private static Dictionary<string, JsonElement> _values;

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                // When the persistent path changes, values set but not saved are dropped and the
                // new folder's file is read.
                if (file != _file)
                {
                    _file = file;
                    _values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new Dictionary<string, JsonElement>();
                }
                return _values;
            }
        }

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;

        public static void SetString(string key, string value) => Values[key] = JsonSerializer.SerializeToElement(value);
        public static void SetInt(string key, int value) => Values[key] = JsonSerializer.SerializeToElement(value);
        public static void Save()
        {
            string json = JsonSerializer.Serialize(Values);
            File.WriteAllText(_file, json);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public float fillAmount = 1f;
    }
}
