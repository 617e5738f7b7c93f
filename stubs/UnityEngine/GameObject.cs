// Stand-in for the Unity engine (UnityEngine): GameObject, Component and the component look-ups.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true;
        internal bool isPrefab;
        private readonly Transform transform_;

        /// <summary>
        /// Any string is accepted, unlike Unity, whose tag setter throws for a tag that is not
        /// defined.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform_ = new Transform();
            transform_.go = this;
            components.Add(transform_);
            Engine.objects.Add(this);
        }

        public Transform transform { get { return transform_; } }
        public bool activeSelf { get { return activeSelf_; } }
        public bool activeInHierarchy
        {
            get { return activeSelf_ && (transform_.parent == null || transform_.parent.gameObject.activeInHierarchy); }
        }
        internal bool InScene
        {
            get { return !destroyed && !transform_.root.gameObject.isPrefab; }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelf_) return;
            activeSelf_ = value;
            var list = new List<GameObject>();
            Engine.Collect(transform_, list, g => true);
            foreach (GameObject g in list)
                foreach (Component c in g.components.ToArray())
                {
                    if (!(c is MonoBehaviour m) || m.destroyed) continue;
                    if (!value) m.StopAllCoroutines();
                    if (value && !m.awoken && Engine.loaded && g.InScene && g.activeInHierarchy) m.DoAwake();
                    else m.RefreshEnabled();
                }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            Component c = (Component)Activator.CreateInstance(type);
            Engine.Add(this, c);
            if (c is MonoBehaviour m && Engine.loaded && InScene && activeInHierarchy) m.DoAwake();
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        internal Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        internal T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }
        internal T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
        internal Component GetComponentInChildren(Type type)
        {
            if (!activeInHierarchy) return null;
            Component c = GetComponent(type);
            if (c != null) return c;
            foreach (Transform child in transform_.children)
            {
                c = child.gameObject.GetComponentInChildren(type);
                if (c != null) return c;
            }
            return null;
        }
        internal T[] GetComponentsInChildren<T>()
        {
            var objects = new List<GameObject>();
            Engine.Collect(transform_, objects, g => g.activeInHierarchy);
            var list = new List<T>();
            foreach (GameObject g in objects) list.AddRange(g.GetComponents<T>());
            return list.ToArray();
        }

        // To every behaviour on the object, private methods too, with or without the argument.
        public void SendMessage(string methodName, object value)
        {
            // A message no behaviour can receive does nothing here, where Unity's SendMessage by
            // default logs an error for a missing receiver.
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) Engine.Send(c, methodName, value);
        }

        public static GameObject Find(string name)
        {
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject g in Engine.objects)
            {
                if (g.name != parts[parts.Length - 1] || !g.InScene || !g.activeInHierarchy) continue;
                Transform t = g.transform;
                int i = parts.Length - 2;
                for (; i >= 0; i--)
                {
                    t = t.parent;
                    if (t == null || t.name != parts[i]) break;
                }
                if (i < 0 && (!name.StartsWith("/") || t.parent == null)) return g;
            }
            return null;
        }
    }

    public class Component : Object
    {
        [NoCopy] internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public Component GetComponentInChildren(Type type) { return go.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
        public Renderer renderer { get { return go.GetComponent<Renderer>(); } }
        public Collider collider { get { return go.GetComponent<Collider>(); } }
        public AudioSource audio { get { return go.GetComponent<AudioSource>(); } }
        public Animation animation { get { return go.GetComponent<Animation>(); } }
        public Camera camera { get { return go.GetComponent<Camera>(); } }
    }
}
