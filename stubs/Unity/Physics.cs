// Stand-in for Unity's physics, plain: sphere and box colliders (boxes axis-aligned), raycasts and
// sphere overlaps over them with layer masks, OnTriggerEnter when a trigger starts to overlap.
// Layer names come from Assets/Layers.txt ("index name" a line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        int mask;
        public int value { get { return mask; } set { mask = value; } }
        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int v) { return new LayerMask { mask = v }; }
        public static int NameToLayer(string name) { return names.Where(p => p.Value == name).Select(p => p.Key).DefaultIfEmpty(-1).First(); }
        public static int GetMask(params string[] layerNames) { return layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l); }

        internal static void Load(string file)
        {
            names.Clear();
            foreach (var line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
            {
                var parts = line.Trim().Split(new[] { ' ' }, 2);
                int i;
                if (parts.Length == 2 && int.TryParse(parts[0], out i)) names[i] = parts[1].Trim();
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        [SerializeField] bool enabledFlag = true;
        public bool isTrigger;
        public Vector3 center;
        internal bool Live { get { return enabledFlag && !destroyed && gameObject.activeInHierarchy; } }
        internal virtual Vector3 Closest(Vector3 p) { return transform.TransformPoint(center); }
        internal virtual bool RayHit(Vector3 origin, Vector3 dir, out float dist) { dist = 0; return false; }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        float WorldRadius { get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 c = transform.TransformPoint(center), d = p - c;
            return d.magnitude <= WorldRadius ? p : c + d.normalized * WorldRadius;
        }
        internal override bool RayHit(Vector3 o, Vector3 dir, out float dist)
        {
            Vector3 c = transform.TransformPoint(center), m = o - c;
            float r = WorldRadius, b = Vector3.Dot(m, dir), q = Vector3.Dot(m, m) - r * r;
            dist = 0;
            if (q > 0 && b > 0) return false;
            float disc = b * b - q;
            if (disc < 0) return false;
            dist = Math.Max(0, -b - (float)Math.Sqrt(disc));
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        void Bounds(out Vector3 min, out Vector3 max)
        {
            Vector3 c = transform.TransformPoint(center), h = Vector3.Scale(transform.lossyScale, size) * 0.5f;
            h = new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z));
            min = c - h; max = c + h;
        }
        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 min, max; Bounds(out min, out max);
            return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
        }
        internal override bool RayHit(Vector3 o, Vector3 dir, out float dist)
        {
            Vector3 min, max; Bounds(out min, out max);
            float tmin = 0, tmax = float.MaxValue;
            dist = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-8f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
                float t1 = (min[i] - o[i]) / dir[i], t2 = (max[i] - o[i]) / dir[i];
                tmin = Math.Max(tmin, Math.Min(t1, t2)); tmax = Math.Min(tmax, Math.Max(t1, t2));
                if (tmin > tmax) return false;
            }
            dist = tmin;
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        static HashSet<Tuple<Collider, Collider>> touching = new HashSet<Tuple<Collider, Collider>>();

        internal static void LoadLayers()
        {
            touching.Clear();
            LayerMask.Load(Path.Combine(Engine.projectRoot, "Assets", "Layers.txt"));
        }

        static IEnumerable<Collider> Colliders(int mask)
        {
            return Object.FindObjectsOfType<Collider>().Where(c => c.Live && (mask & (1 << c.gameObject.layer)) != 0);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            // Trigger colliders are always skipped, and there is no trigger option. Unity's
            // Raycast hits triggers by default through Physics.queriesHitTriggers. When the origin
            // is inside a sphere or box, this stub reports a hit at distance 0, while Unity does
            // not report colliders that contain the ray origin.
            foreach (var c in Colliders(layerMask).Where(c => !c.isTrigger))
            {
                float d;
                if (c.RayHit(origin, dir, out d) && d <= best)
                {
                    best = d; found = true;
                    // The hit normal is the reversed ray direction rather than the surface normal
                    // that Unity reports.
                    hitInfo = new RaycastHit { collider = c, distance = d, point = origin + dir * d, normal = -dir };
                }
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Colliders(layerMask).Where(c => (c.Closest(position) - position).sqrMagnitude <= radius * radius).ToArray();
        }

        static bool Overlap(Collider a, Collider b)
        {
            Vector3 pa = b.Closest(a.Closest(b.transform.TransformPoint(b.center)));
            return (a.Closest(pa) - pa).sqrMagnitude < 1e-4f;
        }

        /// <summary>Each frame: OnTriggerEnter to both sides when a trigger starts to overlap another collider.</summary>
        internal static void UpdateTriggers()
        {
            var all = Object.FindObjectsOfType<Collider>().Where(c => c.Live).ToList();
            var now = new HashSet<Tuple<Collider, Collider>>();
            // Pairs are tested with no Rigidbody involved, whereas Unity sends trigger messages
            // only when at least one of the two colliders has a Rigidbody.
            foreach (var t in all.Where(c => c.isTrigger))
                foreach (var o in all)
                    if (o != t && o.gameObject != t.gameObject && Overlap(t, o)) now.Add(Tuple.Create(t, o));
            foreach (var pair in now.Where(p => !touching.Contains(p)).ToList())
            {
                if (pair.Item1.Live && pair.Item2.Live) pair.Item1.gameObject.SendMessage("OnTriggerEnter", pair.Item2, SendMessageOptions.DontRequireReceiver);
                if (pair.Item1.Live && pair.Item2.Live) pair.Item2.gameObject.SendMessage("OnTriggerEnter", pair.Item1, SendMessageOptions.DontRequireReceiver);
            }
            touching = now;
        }
    }
}
