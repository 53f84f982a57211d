// Stand-in for Unity's services: Time, Debug, Application, PlayerPrefs, Resources and assets, Input,
// Screen, SystemInfo and WWW/WWWForm (real HTTP).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;
        public static float time { get { return (float)now; } }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Debug.isDebugBuild: the start's --debug.</summary>
        public static bool isDebugBuild { get; set; }
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        /// <summary>
        /// The context object is ignored here. Unity uses it to point at the object that logged.
        /// </summary>
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception e) { Write(LogType.Exception, e); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
            var cb = Application.logMessageReceived;
            // Listeners always get an empty stack trace from this stub. Unity passes the trace of
            // the call.
            if (cb != null) cb(text, "", type);
        }
    }

    /// <summary>Editor gizmos: plain, nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static LogCallback logMessageReceived;
        public static string persistentDataPath { get; internal set; }
        /// <summary>
        /// This stub always answers true, and it reports a local network as always reachable. Unity
        /// reflects the real play state and the real connection.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static bool quitRequested { get; internal set; }
        /// <summary>
        /// Nothing closes here; the stub only sets quitRequested for the host to read and logs the
        /// call. Unity's Quit shuts the player down.
        /// </summary>
        public static void Quit() { quitRequested = true; Debug.Log("Application.Quit"); }
        public static void LoadLevel(string name) { Engine.LoadLevel(name); }

        internal static int LevelIndex(string name)
        {
            var names = Directory.GetFiles(Path.Combine(Engine.projectRoot, "Assets", "Levels"), "*.level")
                .Select(Path.GetFileNameWithoutExtension).OrderBy(n => n == "Boot" ? "" : n, StringComparer.Ordinal).ToList();
            return names.IndexOf(name);
        }
    }

    /// <summary>Kept in a file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values = new Dictionary<string, string>();
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        internal static void Load()
        {
            values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(values)); }
        /// <summary>
        /// Every Set, DeleteKey and DeleteAll writes the whole file at once. Unity keeps changes in
        /// memory until Save or quit.
        /// </summary>
        static void Set(string key, string v) { values[key] = v; Save(); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
        public static string GetString(string key, string defaultValue = "") { string v; return values.TryGetValue(key, out v) ? v : defaultValue; }
        /// <summary>
        /// All values are stored as strings, so a key set with SetString("7") reads back as 7 here.
        /// Unity stores each key with its type, so reading it with the wrong getter gives the
        /// default.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) { string v; int r; return values.TryGetValue(key, out v) && int.TryParse(v, out r) ? r : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0)
        {
            string v; float r;
            return values.TryGetValue(key, out v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out r) ? r : defaultValue;
        }
        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void DeleteKey(string key) { values.Remove(key); Save(); }
        public static void DeleteAll() { values.Clear(); Save(); }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    /// <summary>A blank placeholder: the file's name, no pixels.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class AudioClip : Object { public float length { get; internal set; } }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { }
        public Material(Material source) { color = source.color; name = source.name; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<Type, string[]> extensions = new Dictionary<Type, string[]>
        {
            { typeof(GameObject), new[] { ".prefab" } },
            { typeof(TextAsset), new[] { ".bytes", ".txt" } },
            { typeof(Texture2D), new[] { ".png" } },
            { typeof(AudioClip), new[] { ".wav" } },
        };

        internal static void ClearCache() { cache.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type)
        {
            string key = type.FullName + "|" + path;
            Object o;
            if (cache.TryGetValue(key, out o)) return o;
            string basePath = Path.Combine(Engine.projectRoot, "Assets", "Resources", path);
            foreach (var kind in extensions.Where(k => type.IsAssignableFrom(k.Key) || k.Key == typeof(Texture2D) && type == typeof(Texture)))
                foreach (var ext in kind.Value)
                    if (File.Exists(basePath + ext))
                    {
                        o = LoadFile(basePath + ext, kind.Key);
                        o.name = Path.GetFileName(path);
                        return cache[key] = o;
                    }
            return null;
        }

        static Object LoadFile(string file, Type kind)
        {
            if (kind == typeof(GameObject)) return Prefabs.LoadPrefab(file);
            if (kind == typeof(TextAsset)) return new TextAsset { bytes = File.ReadAllBytes(file) };
            // Any .png gives a blank 64 by 64 texture, and any .wav gives a clip whose length is 1
            // second. Unity reads the real size and length from the file.
            if (kind == typeof(Texture2D)) return new Texture2D(64, 64);
            return new AudioClip { length = 1 };
        }
    }

    public enum KeyCode
    {
        None, Space, UpArrow, DownArrow, RightArrow, LeftArrow
    }

    /// <summary>Keys and axes that the host sets.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed && held.Remove(key)) up.Add(key);
        }
        public static void SetAxis(string name, float value) { axes[name] = value; }
        internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); axes.Clear(); }
        internal static void EndFrame() { down.Clear(); up.Clear(); }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        /// <summary>
        /// An axis the host never set reads as 0. Unity throws an ArgumentException for an axis
        /// that is not set up in the project.
        /// </summary>
        public static float GetAxis(string name) { float v; return axes.TryGetValue(name, out v) ? v : 0; }
    }

    public static class Screen
    {
        /// <summary>
        /// These are plain writable fields with fixed starting values. Unity's Screen.width and
        /// height are read-only and give the real window size.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
    }

    public static class SystemInfo
    {
        public static string deviceName { get { return Environment.MachineName; } }
    }

    /// <summary>Form fields for a WWW post.</summary>
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) { fields.Add(new KeyValuePair<string, string>(name, value)); }
        public void AddField(string name, int value) { AddField(name, value.ToString()); }
    }

    /// <summary>Real HTTP. The game's URLs name hosts that don't exist here: WWW.proxy (or the
    /// HTTP_PROXY environment variable) points them at the stand-in server on this machine.</summary>
    public class WWW : YieldInstruction, IDisposable
    {
        public static string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY");
        static HttpClient client;
        static string clientProxy;
        static readonly List<WWW> pending = new List<WWW>();

        readonly Task task;
        byte[] data;
        bool done;

        public string url { get; private set; }
        string failure;
        public string error { get { return done ? failure : null; } }
        public bool isDone { get { return done; } }
        /// <summary>
        /// Progress jumps from 0 straight to 1. Unity reports fractional progress while the
        /// download runs.
        /// </summary>
        public float progress { get { return isDone ? 1 : 0; } }
        public byte[] bytes { get { return done && data != null ? data : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        internal override bool keepWaiting { get { return !isDone; } }

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            var content = form == null ? null : new FormUrlEncodedContent(form.fields);
            task = Send(form == null ? HttpMethod.Get : HttpMethod.Post, content);
            lock (pending) pending.Add(this);
        }

        static HttpClient Client()
        {
            if (client == null || clientProxy != proxy)
            {
                var handler = new HttpClientHandler();
                if (!string.IsNullOrEmpty(proxy)) { handler.Proxy = new WebProxy(proxy); handler.UseProxy = true; }
                client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(20) };
                clientProxy = proxy;
            }
            return client;
        }

        async Task Send(HttpMethod method, HttpContent content)
        {
            try
            {
                var response = await Client().SendAsync(new HttpRequestMessage(method, url) { Content = content }).ConfigureAwait(false);
                data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) { failure = e.InnerException != null ? e.InnerException.Message : e.Message; }
        }

        /// <summary>At the start of a frame: waits (a little, in real time) for requests in flight, so a local
        /// answer lands within a frame; as in Unity, a request's state changes only between frames.</summary>
        internal static void WaitPending()
        {
            WWW[] inFlight;
            lock (pending) inFlight = pending.ToArray();
            if (inFlight.Length == 0) return;
            Task.WaitAll(inFlight.Select(w => w.task).ToArray(), 10000);
            lock (pending)
                foreach (var w in inFlight.Where(w => w.task.IsCompleted)) { w.done = true; pending.Remove(w); }
        }

        /// <summary>
        /// Dispose does nothing here, so a request in flight keeps running until it finishes.
        /// Unity's Dispose aborts the request.
        /// </summary>
        public void Dispose() { }
    }
}
