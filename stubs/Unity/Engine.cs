// Stand-in for the Unity engine's player loop: the scene, object life cycle, messages, coroutines,
// Invoke, deferred Destroy and level loading. One Step call advances one frame; the host and tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static List<GameObject> scene = new List<GameObject>();
        static HashSet<Component> awoken = new HashSet<Component>();
        static HashSet<Component> started = new HashSet<Component>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<InvokeEntry> invokes = new List<InvokeEntry>();
        static List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static string pendingLevel;
        internal static bool buildingAsset;

        /// <summary>The folder holding Assets/ (Resources, Levels, settings).</summary>
        public static string projectRoot;
        public static string loadedLevel { get; private set; }

        class InvokeEntry { public MonoBehaviour target; public string method; public double time; public float repeat; }

        /// <summary>Starts a fresh engine: empty scene, time 0, the data path for PlayerPrefs.</summary>
        public static void Init(string persistentDataPath, string root = null)
        {
            foreach (var go in scene.ToList()) DestroyNow(go);
            scene.Clear(); awoken.Clear(); started.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
            pendingLevel = null; loadedLevel = null; Application.quitRequested = false;
            projectRoot = root ?? FindProjectRoot();
            Application.persistentDataPath = persistentDataPath;
            Directory.CreateDirectory(persistentDataPath);
            Time.now = 0; Time.deltaTime = 0; Time.frameCount = 0;
            PlayerPrefs.Load();
            Input.Reset();
            Resources.ClearCache();
            Physics.LoadLayers();
            if (initialized != null) initialized();
        }

        /// <summary>Raised at the end of Init, for other stand-ins that keep state in this process.</summary>
        public static event Action initialized;

        static string FindProjectRoot()
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "Assets", "Levels"))) return d.FullName;
            for (var d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "Assets", "Levels"))) return d.FullName;
            throw new DirectoryNotFoundException("No Assets/Levels folder above " + AppContext.BaseDirectory);
        }

        // ---- the frame ----

        /// <summary>One frame of dt seconds.</summary>
        public static void Step(float dt)
        {
            Time.deltaTime = dt;
            Time.now += dt;
            Time.frameCount++;
            WWW.WaitPending();
            Physics.UpdateTriggers();
            // a behaviour that an earlier call in this phase disabled, deactivated or destroyed is skipped, as in Unity
            foreach (var b in Behaviours()) if (!started.Contains(b) && awoken.Contains(b) && Live(b)) { started.Add(b); Call(b, "Start"); }
            // FixedUpdate is never called in this loop; Unity calls it on a fixed timestep before
            // Update, so code placed there does not run here.
            foreach (var b in Behaviours()) if (started.Contains(b) && Live(b)) Call(b, "Update");
            RunInvokes();
            ResumeCoroutines(false);
            foreach (var b in Behaviours()) if (started.Contains(b) && Live(b)) Call(b, "LateUpdate");
            GUI.Frame(Behaviours().Where(b => started.Contains(b)).ToList());
            ResumeCoroutines(true);
            Input.EndFrame();
            ProcessDestroys();
            if (pendingLevel != null) { string l = pendingLevel; pendingLevel = null; DoLoadLevel(l); }
        }

        /// <summary>Runs frames of dt for the given seconds of game time.</summary>
        public static void Run(float seconds, float dt = 0.05f)
        {
            for (float t = 0; t < seconds - 1e-6f; t += dt) Step(dt);
        }

        /// <summary>Runs frames until the condition holds; false when maxSeconds of game time passed first.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30, float dt = 0.05f)
        {
            for (float t = 0; t < maxSeconds; t += dt)
            {
                if (condition()) return true;
                Step(dt);
            }
            return condition();
        }

        static List<MonoBehaviour> Behaviours()
        {
            return scene.Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>().Where(Live)).ToList();
        }

        static bool Live(MonoBehaviour b) { return b.enabledFlag && !b.destroyed && b.gameObject.activeInHierarchy; }

        // ---- the scene ----

        internal static void Register(GameObject go) { scene.Add(go); }
        public static IEnumerable<GameObject> AllObjects() { return scene.Where(g => !g.destroyed).ToList(); }
        public static IEnumerable<GameObject> Roots() { return AllObjects().Where(g => g.transform.parent == null); }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            var active = scene.Where(g => !g.destroyed && g.activeInHierarchy).ToList();
            if (type == typeof(GameObject) || type == typeof(Object)) return active.Cast<Object>();
            return active.SelectMany(g => g.components.Where(c => type.IsInstanceOfType(c) && !c.destroyed)).Cast<Object>();
        }

        /// <summary>Sends a message to every MonoBehaviour of every active object (non-public and inherited methods too).</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (var b in Behaviours()) Call(b, message, args);
        }

        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            string key = type.FullName + ":" + name + ":" + argCount;
            MethodInfo m;
            if (methodCache.TryGetValue(key, out m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount);
            methodCache[key] = m;
            return m;
        }

        /// <summary>Calls the named method if the component has it (with the args, or with none); true when called.</summary>
        public static bool Call(Component c, string name, params object[] args)
        {
            var m = FindMethod(c.GetType(), name, args.Length) ?? (args.Length > 0 ? FindMethod(c.GetType(), name, 0) : null);
            if (m == null) return false;
            try
            {
                object r = m.Invoke(c, m.GetParameters().Length == 0 ? null : args);
                // Any called method that returns IEnumerator starts a coroutine here, Update and
                // LateUpdate included; Unity runs Start this way but rejects Update as a
                // coroutine.
                if (r is IEnumerator && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, (IEnumerator)r);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        internal static bool IsAwake(Component c) { return awoken.Contains(c); }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null) { Debug.LogError("AddComponent: no such type"); return null; }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && go.GetComponent(req) == null) AddComponent(go, req);
            var c = (Component)Activator.CreateInstance(type, true);
            go.Attach(c);
            if (!go.isAsset && go.activeInHierarchy) Awaken(c);
            return c;
        }

        static void Awaken(Component c)
        {
            if (!(c is Behaviour) || awoken.Contains(c) || c.destroyed) return;
            awoken.Add(c);
            Call(c, "Awake");
            if (((Behaviour)c).enabledFlag && !c.destroyed && c.gameObject.activeInHierarchy) Call(c, "OnEnable");
        }

        /// <summary>After an object's activity may have changed: Awake/OnEnable or OnDisable down its tree.</summary>
        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            foreach (var g in go.SelfAndDescendants(true).ToList())
            {
                if (!g.activeSelf && g != go) continue;
                foreach (var c in g.components.ToList().OfType<Behaviour>())
                {
                    if (now) { if (!awoken.Contains(c)) Awaken(c); else if (c.enabledFlag) Call(c, "OnEnable"); }
                    else
                    {
                        if (awoken.Contains(c) && c.enabledFlag) Call(c, "OnDisable");
                        if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, x => true);
                    }
                }
            }
        }

        // ---- instantiate ----

        public static Object Instantiate(Object original, Vector3? position, Quaternion? rotation, Action<GameObject> beforeAwake)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy;
            buildingAsset = true;
            try { copy = Prefabs.CloneTree(src, null, map); }
            finally { buildingAsset = false; }
            copy.name = src.name + "(Clone)";
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            foreach (var g in copy.SelfAndDescendants(true)) { g.isAsset = false; scene.Add(g); }
            if (beforeAwake != null) beforeAwake(copy);
            AwakenTree(copy);
            return original is GameObject ? (Object)copy : map[original];
        }

        internal static void AwakenTree(GameObject root)
        {
            foreach (var g in root.SelfAndDescendants(false).ToList())
                foreach (var c in g.components.ToList()) if (g.activeInHierarchy) Awaken(c);
        }

        // ---- destroy ----

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void ProcessDestroys()
        {
            var due = pendingDestroy.Where(p => p.Value <= Time.time + 1e-5f).ToList();
            foreach (var p in due) { pendingDestroy.Remove(p); DestroyNow(p.Key); }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (var c in go.components.ToList()) DestroyComponent(c, active);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                go.destroyed = true;
                scene.Remove(go);
            }
            else if (obj is Component && !(obj is Transform)) DestroyComponent((Component)obj, ((Component)obj).gameObject.activeInHierarchy);
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed) return;
            var b = c as Behaviour;
            if (b != null && awoken.Contains(c))
            {
                if (active && b.enabledFlag) Call(c, "OnDisable");
                Call(c, "OnDestroy");
            }
            if (c is MonoBehaviour) { StopCoroutines((MonoBehaviour)c, x => true); CancelInvoke((MonoBehaviour)c, null); }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
            awoken.Remove(c); started.Remove(c);
        }

        internal static void DontDestroyOnLoad(Object obj)
        {
            var go = obj is GameObject ? (GameObject)obj : ((Component)obj).gameObject;
            go.transform.root.gameObject.keepOnLoad = true;
        }

        // ---- levels ----

        internal static void LoadLevel(string name) { pendingLevel = name; }

        /// <summary>Loads Assets/Levels/&lt;name&gt;.level now: what the last level held goes, DontDestroyOnLoad objects stay.</summary>
        public static void LoadLevelNow(string name)
        {
            pendingLevel = null;
            DoLoadLevel(name);
        }

        static void DoLoadLevel(string name)
        {
            string path = Path.Combine(projectRoot, "Assets", "Levels", name + ".level");
            if (!File.Exists(path)) { Debug.LogError("Level '" + name + "' couldn't be loaded: no file " + path); return; }
            foreach (var root in Roots().Where(g => !g.keepOnLoad).ToList()) DestroyNow(root);
            loadedLevel = name;
            var roots = Prefabs.LoadLevelObjects(path);
            foreach (var r in roots) { foreach (var g in r.SelfAndDescendants(true)) { g.isAsset = false; scene.Add(g); } }
            foreach (var r in roots) AwakenTree(r);
            int index = Application.LevelIndex(name);
            Broadcast("OnLevelWasLoaded", index);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException("routine");
            var co = new Coroutine { owner = owner, routine = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in coroutines.Where(c => c.owner == (object)owner && !c.done && which(c)).ToList()) { co.done = true; coroutines.Remove(co); }
        }

        static bool IsWaiting(Coroutine co, bool endOfFrame)
        {
            object w = co.waitingOn;
            if (w is WaitForEndOfFrame) return !endOfFrame;
            if (endOfFrame || co.yieldFrame == Time.frameCount) return true; // null, seconds, WWW...: checked from the next frame on
            if (w is WaitForSeconds) return Time.now < co.resumeTime;
            if (w is YieldInstruction) return ((YieldInstruction)w).keepWaiting;
            return false;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done || co.owner == null || IsWaiting(co, endOfFrame)) continue;
                Advance(co);
            }
        }

        static void Advance(Coroutine co)
        {
            while (!co.done && co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; co.stack.Clear(); }
                if (co.done) return;
                if (!more) { if (co.stack.Count > 0) co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
                co.waitingOn = y;
                co.yieldFrame = Time.frameCount;
                if (y is WaitForSeconds) co.resumeTime = Time.now + ((WaitForSeconds)y).seconds;
                return;
            }
            if (co.stack.Count == 0) { co.done = true; coroutines.Remove(co); }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { target = target, method = method, time = Time.now + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.Where(x => x.time <= Time.now).ToList())
            {
                if (i.target == null) { invokes.Remove(i); continue; }
                if (i.repeat > 0) i.time += i.repeat; else invokes.Remove(i);
                Call(i.target, i.method);
            }
        }

        // ---- types ----

        static bool assembliesLoaded;

        /// <summary>The game's scripts may not be loaded yet when a level names them.</summary>
        static void LoadProjectAssemblies()
        {
            if (assembliesLoaded) return;
            assembliesLoaded = true;
            foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                try { Assembly.Load(AssemblyName.GetAssemblyName(dll)); } catch (Exception) { }
        }

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        /// <summary>A component type by full or short name, from every loaded assembly.</summary>
        public static Type FindType(string name)
        {
            Type t;
            if (typeCache.TryGetValue(name, out t)) return t;
            LoadProjectAssemblies();
            var all = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } });
            t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x)) ?? all.FirstOrDefault(x => x.Name == name);
            if (t != null) typeCache[name] = t;
            return t;
        }
    }
}
