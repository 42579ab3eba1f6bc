// Stand-in for Unity's UnityEngine.Object: names, destroyed objects equal to null, Destroy, DontDestroyOnLoad,
// FindObjectOfType and Instantiate (a deep copy of the hierarchy with its references remapped to the copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int instanceId = System.Threading.Interlocked.Increment(ref nextId);
        string m_Name = "";
        internal bool destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value; }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }
        public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && IsNull(this); }
        public override int GetHashCode() { return instanceId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
                Runtime.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
            // The flag goes on the root of the object's hierarchy even when a child is passed.
            // Unity only accepts root objects or their components, and for anything else it logs a
            // warning and keeps nothing.
            if (go != null)
                go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in Runtime.Objects())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    return go;
                Component c = go.GetComponent(type);
                if (c != null)
                    return c;
            }
            return null;
        }

        public static Object Instantiate(Object original) { return Clone(original, null, false); }
        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent, false); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Clone(original, parent, instantiateInWorldSpace); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false); }

        static Object Clone(Object original, Transform parent, bool worldSpace)
        {
            if (IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original is Component ? ((Component)original).gameObject : original as GameObject;
            if (srcGo == null)
            {
                // An object outside any hierarchy is copied with MemberwiseClone, which is a
                // shallow copy, so its reference-type fields stay shared with the original.
                // Unity's Instantiate copies the serialized data instead.
                Object copy = (Object)original.MemberwiseClone();
                copy.m_Name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component)
                    CopyFields((Component)pair.Key, (Component)pair.Value, map);
            Transform t = root.transform;
            Transform srcT = srcGo.transform;
            if (parent != null && worldSpace)
            {
                t.position = srcT.position;
                t.SetParent(parent, true);
            }
            else if (parent != null)
                t.SetParent(parent, false);
            else
                t.localPosition = srcT.position;
            Runtime.Activate(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false);
            go.tag = src.tag;
            go.activeSelfValue = src.activeSelf;
            map[src] = go;
            foreach (Component c in src.components)
            {
                Component copy;
                if (c is Transform)
                    copy = c is RectTransform ? go.EnsureRectTransform() : go.transform;
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    go.AttachComponent(copy);
                }
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
                CloneTree(child.gameObject, map).transform.AttachTo(go.transform, -1);
            return go;
        }

        // Engine components copy every field they declare; the app's components copy what Unity serializes
        // (public or [SerializeField] fields of serializable types); references into the copied hierarchy
        // point at the copy.
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour)
                ((Behaviour)dst).enabledValue = ((Behaviour)src).enabledValue;
            for (Type t = src.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || (!engine && !IsSerialized(f)))
                        continue;
                    bool ok;
                    object v = CloneValue(f.GetValue(src), f.FieldType, map, engine, out ok);
                    if (ok)
                        f.SetValue(dst, v);
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            return !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
        }

        static object CloneValue(object v, Type type, Dictionary<Object, Object> map, bool engine, out bool ok)
        {
            ok = true;
            // A null field stays null in the copy, even when its type is a [Serializable] class.
            // Unity's serializer gives such a field a fresh instance of the class.
            if (v == null || v is string || type.IsValueType)
                return v;
            if (v is Object)
            {
                Object mapped;
                return map.TryGetValue((Object)v, out mapped) ? mapped : v;
            }
            if (v is UnityEventBase)
                return Activator.CreateInstance(v.GetType(), true);
            if (v is IList && (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))))
            {
                IList src = (IList)v;
                Type elem = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList copy = type.IsArray ? (IList)Array.CreateInstance(elem, src.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < src.Count; i++)
                {
                    bool elemOk;
                    object e = CloneValue(src[i], elem, map, engine, out elemOk);
                    if (type.IsArray)
                        copy[i] = e;
                    else
                        copy.Add(e);
                }
                return copy;
            }
            if (v.GetType().IsDefined(typeof(SerializableAttribute), false) && v.GetType().Assembly != typeof(object).Assembly)
            {
                object copy = Activator.CreateInstance(v.GetType(), true);
                foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    bool fieldOk;
                    if (!IsSerialized(f))
                        continue;
                    object fv = CloneValue(f.GetValue(v), f.FieldType, map, engine, out fieldOk);
                    if (fieldOk)
                        f.SetValue(copy, fv);
                }
                return copy;
            }
            ok = engine;
            return v;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }
}
