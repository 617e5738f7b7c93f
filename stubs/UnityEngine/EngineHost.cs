// Stand-in for the Unity engine (UnityEngine): the engine's frame loop. EngineHost is the host
// program's handle on it (load the scene, run frames, feed input and screen changes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static bool QuitRequested;

        public static IList<GameObject> SceneObjects
        {
            get { return Engine.objects.Where(g => g.InScene).ToList(); }
        }

        public static void LoadScene()
        {
            Engine.loaded = true;
            foreach (GameObject g in Engine.objects.ToArray())
                if (g.InScene && g.activeInHierarchy) Engine.AwakeObject(g);
        }

        public static void RunFrame() { Engine.RunFrame(); }

        public static void RegisterPrefab(string path, GameObject prefab)
        {
            prefab.isPrefab = true;
            Resources.prefabs[path] = prefab;
        }

        public static void SetAxis(string axis, float value) { Input.axes[axis] = value; }
        public static void PressKey(KeyCode key) { Engine.pressed.Add(key); }

        public static void SetScreen(int width, int height, float dpi)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.dpi = dpi;
        }

        public static void SetOrientation(ScreenOrientation orientation) { Screen.orientation = orientation; }

        public static void SendApplicationPause(bool paused)
        {
            foreach (MonoBehaviour m in Engine.Behaviours())
                if (m.awoken) Engine.Send(m, "OnApplicationPause", paused);
        }
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        // Every behaviour and collider, in the order they were added.
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<KeyCode> pressed = new List<KeyCode>();
        internal static bool loaded;
        private static HashSet<(Collider, Collider)> overlaps = new HashSet<(Collider, Collider)>();

        internal static void Add(GameObject g, Component c)
        {
            c.go = g;
            g.components.Add(c);
            if (c is MonoBehaviour m) behaviours.Add(m);
            if (c is Collider col) colliders.Add(col);
        }

        internal static bool Alive(Component c) { return !c.destroyed && c.go.InScene && c.go.activeInHierarchy; }

        // Every behaviour on an active scene object.
        internal static List<MonoBehaviour> Behaviours() { return behaviours.FindAll(Alive); }

        internal static void Collect(Transform t, List<GameObject> into, Func<GameObject, bool> filter)
        {
            if (filter(t.gameObject)) into.Add(t.gameObject);
            foreach (Transform c in t.children) Collect(c, into, filter);
        }

        internal static void AwakeObject(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour m && loaded && Alive(m)) m.DoAwake();
        }

        internal static void AwakeHierarchy(Transform root)
        {
            var list = new List<GameObject>();
            Collect(root, list, g => true);
            foreach (GameObject g in list) AwakeObject(g);
        }

        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Calls a method by name (private too) with no argument or one; returns its result.
        internal static object Call(object target, string methodName, object value)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, methodName), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == methodName && m.GetParameters().Length <= 1) { method = m; break; }
                methods[(type, methodName)] = method;
            }
            if (method == null) return null;
            ParameterInfo[] ps = method.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { value ?? (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) };
            return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        // A message from the engine: as in the engine, an exception in a script is logged and
        // the frame goes on.
        internal static void Send(object target, string methodName, object value)
        {
            try { Call(target, methodName, value); }
            catch (Exception e) { Debug.LogError(e); }
        }

        internal static Bounds WorldBox(Transform t, Vector3[] points)
        {
            Vector3 min = t.TransformPoint(points[0]), max = min;
            foreach (Vector3 p in points)
            {
                Vector3 w = t.TransformPoint(p);
                min = Vector3.Min(min, w);
                max = Vector3.Max(max, w);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        internal static void RunFrame()
        {
            Time.frameCount++;
            // Game time moves by a fixed 1/60 s times timeScale each frame, whatever real time
            // passed, where Unity measures the frame's real length; with timeScale 0.5 a frame
            // adds 1/120 s.
            Time.deltaTime = 1f / 60f * Time.timeScale;
            Time.time += Time.deltaTime;
            // A key given to PressKey counts as down for exactly the next frame and as up in the
            // frame after, where Unity follows the real key state.
            Input.up.Clear();
            Input.up.UnionWith(Input.down);
            Input.down.Clear();
            Input.down.UnionWith(pressed);
            pressed.Clear();

            // Behaviours added during the frame start in the next one.
            MonoBehaviour[] frame = behaviours.ToArray();
            foreach (MonoBehaviour m in frame)
                if (m.awoken && !m.started && m.enabled && Alive(m))
                {
                    m.started = true;
                    Send(m, "Start", null);
                }
            foreach (MonoBehaviour m in frame)
                if (m.started && m.enabled && Alive(m)) Send(m, "Update", null);
            // Triggers are checked after Update here, where Unity's physics step runs before it.
            CheckTriggers();
            foreach (MonoBehaviour m in frame)
                foreach (Coroutine c in m.coroutines.ToArray())
                    if (Alive(m) && c.Ready()) c.Step();
            foreach (MonoBehaviour m in frame)
                if (m.started && m.enabled && Alive(m)) Send(m, "LateUpdate", null);
            DestroyQueued();
        }

        /// <summary>
        /// Only the axis-aligned bounds are compared, no Rigidbody is needed, and only
        /// OnTriggerEnter is sent, with no OnTriggerStay or OnTriggerExit as Unity has.
        /// </summary>
        private static void CheckTriggers()
        {
            List<Collider> live = colliders.FindAll(c => c.enabled && Alive(c));
            var boxes = new Dictionary<Collider, Bounds>();
            Func<Collider, Bounds> box = c => boxes.TryGetValue(c, out Bounds b) ? b : boxes[c] = c.bounds;
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    if (!a.isTrigger && !b.isTrigger || a.go == b.go) continue;
                    if (!Overlap(box(a), box(b))) continue;
                    now.Add((a, b));
                    if (overlaps.Contains((a, b))) continue;
                    SendTrigger(a, b);
                    SendTrigger(b, a);
                }
            overlaps = now;
        }

        private static bool Overlap(Bounds a, Bounds b)
        {
            return a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y
                && a.min.z <= b.max.z && b.min.z <= a.max.z;
        }

        private static void SendTrigger(Collider to, Collider other)
        {
            if (!Alive(to)) return;
            foreach (Component c in to.go.components.ToArray())
                if (c is MonoBehaviour m && !m.destroyed) Send(m, "OnTriggerEnter", other);
        }

        private static void Remove(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour m) { behaviours.Remove(m); m.StopAllCoroutines(); m.RefreshEnabled(); if (m.awoken) Send(m, "OnDestroy", null); }
            if (c is Collider col) colliders.Remove(col);
        }

        private static void DestroyQueued()
        {
            foreach (Object o in destroyQueue.ToArray())
            {
                if (o.destroyed) continue;
                if (o is GameObject g)
                {
                    var list = new List<GameObject>();
                    Collect(g.transform, list, x => true);
                    g.transform.SetParentRaw(null);
                    foreach (GameObject x in list)
                    {
                        foreach (Component c in x.components) Remove(c);
                        x.destroyed = true;
                        objects.Remove(x);
                    }
                }
                else if (o is Component c) { Remove(c); c.go.components.Remove(c); }
                else o.destroyed = true;
            }
            destroyQueue.Clear();
        }
    }
}
