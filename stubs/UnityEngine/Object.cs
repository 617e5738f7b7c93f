// Stand-in for the Unity engine (UnityEngine): Object, the base of everything in a scene
// (Destroy, Instantiate as a deep copy of a hierarchy, FindObjectOfType, null once destroyed).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Marks engine bookkeeping that Instantiate does not copy.
    [AttributeUsage(AttributeTargets.Field)]
    internal class NoCopy : Attribute { }

    public class Object
    {
        [NoCopy] internal bool destroyed;
        private string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.destroyQueue.Add(obj); }
        public static void DontDestroyOnLoad(Object target) { }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in Engine.objects)
                if (go.InScene && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public static Object Instantiate(Object original) { return Instantiate(original, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Instantiate(original, (Action<Transform>)(t => { t.position = position; t.rotation = rotation; }));
        }

        static Object Instantiate(Object original, Action<Transform> place)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyHierarchy(source.transform, map).gameObject;
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            copy.transform.localPosition = source.transform.position;
            copy.transform.localRotation = source.transform.rotation;
            place?.Invoke(copy.transform);
            Engine.AwakeHierarchy(copy.transform);
            return (Object)map[original];
        }

        static Transform CopyHierarchy(Transform source, Dictionary<object, object> map)
        {
            GameObject s = source.gameObject;
            GameObject c = new GameObject(s.name);
            c.tag = s.tag;
            c.activeSelf_ = s.activeSelf;
            map[s] = c;
            map[source] = c.transform;
            c.transform.localPosition = source.localPosition;
            c.transform.localRotation = source.localRotation;
            c.transform.localScale = source.localScale;
            foreach (Component comp in s.components)
            {
                if (comp is Transform) continue;
                Component n = (Component)Activator.CreateInstance(comp.GetType(), true);
                Engine.Add(c, n);
                map[comp] = n;
            }
            foreach (Transform child in source.children)
                CopyHierarchy(child, map).SetParentRaw(c.transform);
            return c.transform;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType)
            {
                if (t == typeof(Transform)) return;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NoCopy), false)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is Delegate) return null;
            if (value is Object) return map.TryGetValue(value, out object mapped) ? mapped : value;
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map), i);
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            return value;
        }
    }
}
