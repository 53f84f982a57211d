// Stand-in for Unity's rendering, audio, animation, text, camera and Android components: plain,
// they keep the values set and draw or play nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool enabledFlag = true;
        [SerializeField] Material shared = new Material();
        [NonSerialized] Material own;
        /// <summary>As in Unity: the renderer's own copy of its shared material, made on first use.</summary>
        public Material material { get { return own ?? (own = shared = new Material(shared)); } set { own = shared = value; } }
        public bool enabled { get { return enabledFlag; } set { enabledFlag = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer { public float time = 1; }

    public class ParticleSystem : Component
    {
        public float duration = 1;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public int particleCount { get; private set; }
        public void Emit(int count) { particleCount += count; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        public static int StringToHash(string name) { return name == null ? 0 : name.Aggregate(17, (h, c) => h * 31 + c); }
        public void SetTrigger(int id) { parameters[id] = true; }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetBool(int id, bool value) { parameters[id] = value; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
        public bool GetBool(string name) { object v; return parameters.TryGetValue(StringToHash(name), out v) && v is bool && (bool)v; }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public float characterSize = 1;
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float aspect = 16 / 9f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public float orthographicSize = 5;
        public float depth;
        public int cullingMask = -1;
        public static Camera main { get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); } }

        /// <summary>Plain projection: the camera looks along +z; orthographicSize world units fill half the screen height.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float scale = Screen.height / (2 * orthographicSize);
            Vector3 d = p - transform.position;
            return new Vector3(Screen.width / 2f + d.x * scale, Screen.height / 2f + d.y * scale, d.z);
        }
    }

    /// <summary>Plain: there is no Java here; calls return default values.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public T Call<T>(string method, params object[] args) { return default(T); }
        public void Call(string method, params object[] args) { }
        public T GetStatic<T>(string field) { return default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
