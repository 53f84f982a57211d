// Stand-in for Unity's serialized scenes and prefabs: reads the project's plain JSON prefab and level
// files (an object tree, components by type name, serialized field values) and clones object trees
// for Instantiate, copying serialized fields and pointing references inside the tree at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    static class Prefabs
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // ---- loading ----

        internal static GameObject LoadPrefab(string file)
        {
            using (var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                return Build(new[] { doc.RootElement }, false)[0];
        }

        internal static List<GameObject> LoadLevelObjects(string file)
        {
            using (var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                return Build(doc.RootElement.GetProperty("objects").EnumerateArray().ToArray(), true);
        }

        static List<GameObject> Build(JsonElement[] roots, bool level)
        {
            var pending = new List<KeyValuePair<Component, JsonElement>>();
            var made = new List<GameObject>();
            Engine.buildingAsset = true;
            try { foreach (var r in roots) made.Add(BuildObject(r, null, pending)); }
            finally { Engine.buildingAsset = false; }
            Func<string, GameObject> find = path =>
            {
                if (!level) return path == "" ? made[0] : Child(made[0], path);
                var parts = path.Split(new[] { '/' }, 2);
                var root = made.FirstOrDefault(g => g.name == parts[0]);
                return root == null || parts.Length == 1 ? root : Child(root, parts[1]);
            };
            foreach (var p in pending)
                foreach (var f in p.Value.EnumerateObject()) SetMember(p.Key, f.Name, f.Value, find);
            return made;
        }

        static GameObject Child(GameObject root, string path)
        {
            var t = root.transform.Find(path);
            return t == null ? null : t.gameObject;
        }

        static GameObject BuildObject(JsonElement e, Transform parent, List<KeyValuePair<Component, JsonElement>> pending)
        {
            var go = new GameObject(Str(e, "name") ?? "GameObject");
            JsonElement v;
            if (e.TryGetProperty("active", out v)) go.activeFlag = v.GetBoolean();
            if (e.TryGetProperty("layer", out v)) go.layer = v.ValueKind == JsonValueKind.Number ? v.GetInt32() : LayerMask.NameToLayer(v.GetString());
            if (e.TryGetProperty("tag", out v)) go.tag = v.GetString();
            if (parent != null) go.transform.SetParent(parent, false);
            if (e.TryGetProperty("pos", out v)) go.transform.localPosition = (Vector3)Convert(v, typeof(Vector3), null);
            if (e.TryGetProperty("rot", out v)) go.transform.localRotation = Quaternion.Euler((Vector3)Convert(v, typeof(Vector3), null));
            if (e.TryGetProperty("scale", out v)) go.transform.localScale = (Vector3)Convert(v, typeof(Vector3), null);
            if (e.TryGetProperty("components", out v))
                foreach (var ce in v.EnumerateArray())
                {
                    string typeName = Str(ce, "type");
                    var type = Engine.FindType(typeName);
                    if (type == null) { Debug.LogError("Prefab " + go.name + ": no component type " + typeName); continue; }
                    var c = go.GetComponent(type) != null && type == typeof(Transform) ? go.transform : go.AddComponent(type);
                    JsonElement fields;
                    if (ce.TryGetProperty("fields", out fields)) pending.Add(new KeyValuePair<Component, JsonElement>(c, fields));
                }
            if (e.TryGetProperty("children", out v))
                foreach (var ch in v.EnumerateArray()) BuildObject(ch, go.transform, pending);
            return go;
        }

        static string Str(JsonElement e, string name)
        {
            JsonElement v;
            return e.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }

        static void SetMember(object target, string name, JsonElement value, Func<string, GameObject> find)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Fields);
                if (f != null) { f.SetValue(target, Convert(value, f.FieldType, find)); return; }
                var p = t.GetProperty(name, Fields);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, find)); return; }
            }
            Debug.LogError("Prefab: " + target.GetType().Name + " has no field " + name);
        }

        static object Convert(JsonElement v, Type type, Func<string, GameObject> find)
        {
            if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (v.ValueKind == JsonValueKind.Object)
            {
                JsonElement r;
                if (v.TryGetProperty("ref", out r)) { JsonElement t; return AsType(find(r.GetString()), v.TryGetProperty("type", out t) ? Engine.FindType(t.GetString()) : type, "ref " + r.GetString()); }
                if (v.TryGetProperty("res", out r))
                {
                    bool component = typeof(Component).IsAssignableFrom(type);
                    var asset = Resources.Load(r.GetString(), component ? typeof(GameObject) : type);
                    return component ? AsType(asset as GameObject, type, "res " + r.GetString()) : asset;
                }
                object inst = type.GetConstructor(Type.EmptyTypes) != null || type.IsValueType ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
                foreach (var f in v.EnumerateObject()) SetMember(inst, f.Name, f.Value, find);
                return inst;
            }
            if (v.ValueKind == JsonValueKind.Array)
            {
                float[] n = type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color) || type == typeof(Rect) || type == typeof(Quaternion)
                    ? v.EnumerateArray().Select(x => x.GetSingle()).ToArray() : null;
                Func<int, float> at = i => n != null && i < n.Length ? n[i] : 0;
                if (type == typeof(Vector2)) return new Vector2(at(0), at(1));
                if (type == typeof(Vector3)) return new Vector3(at(0), at(1), at(2));
                if (type == typeof(Vector4)) return new Vector4(at(0), at(1), at(2), at(3));
                if (type == typeof(Quaternion)) return Quaternion.Euler(at(0), at(1), at(2));
                if (type == typeof(Color)) return new Color(at(0), at(1), at(2), n.Length > 3 ? n[3] : 1);
                if (type == typeof(Rect)) return new Rect(at(0), at(1), at(2), at(3));
                Type elem = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = v.EnumerateArray().Select(x => Convert(x, elem, find)).ToList();
                if (type.IsArray) { var a = Array.CreateInstance(elem, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var i in items) list.Add(i);
                return list;
            }
            if (type.IsEnum) return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, v.GetInt32()) : Enum.Parse(type, v.GetString());
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type == typeof(bool)) return v.GetBoolean();
            if (type == typeof(LayerMask))
                return (LayerMask)(v.ValueKind == JsonValueKind.Number ? v.GetInt32() : LayerMask.GetMask(v.GetString().Split(';')));
            return System.Convert.ChangeType(v.ValueKind == JsonValueKind.String ? (object)v.GetString() : v.GetDouble(), type, CultureInfo.InvariantCulture);
        }

        static object AsType(GameObject go, Type type, string what)
        {
            if (go == null) { Debug.LogError("Prefab: nothing found for " + what); return null; }
            if (type == typeof(GameObject) || type == typeof(Object)) return go;
            var c = go.GetComponent(type);
            if (c == null) Debug.LogError("Prefab: " + what + " holds no " + type.Name);
            return c;
        }

        // ---- cloning ----

        internal static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            var copy = CloneObject(src, parent, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, p.Key.GetType(), map);
            return copy;
        }

        static GameObject CloneObject(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            go.activeFlag = src.activeFlag;
            map[src] = go;
            map[src.transform] = go.transform;
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.Where(c => !(c is Transform)))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(nc);
                if (c is Behaviour) ((Behaviour)nc).enabledFlag = ((Behaviour)c).enabledFlag;
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (var child in src.transform.children) CloneObject(child.gameObject, go.transform, map, pairs);
            return go;
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            // Only the field itself is checked, not its type, so a dictionary or a class without
            // [Serializable] still counts. Unity skips fields whose type it cannot serialize.
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            for (var t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields).Where(Serialized))
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            // A null value stays null in the clone, even for a [Serializable] class field. Unity's
            // serializer does not keep null for such fields and gives the clone a new default
            // instance.
            if (v == null) return null;
            var o = v as Object;
            if (o != null) { Object m; return map.TryGetValue(o, out m) ? m : v; }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string) return v;
            if (v is Array)
            {
                var a = (Array)v;
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var i in (IList)v) nl.Add(CopyValue(i, map));
                return nl;
            }
            // Values of non-serializable or System types reach the clone as the same reference, so
            // the original and the clone share them. Unity does not carry such values over to the
            // clone at all.
            if (!type.IsSerializable || type.Namespace == "System" || (type.Namespace ?? "").StartsWith("System.")) return v;
            if (type.IsValueType) return v;
            object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(v, copy, type, map);
            return copy;
        }
    }
}
