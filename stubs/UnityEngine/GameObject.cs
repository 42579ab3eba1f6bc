// Stand-in for Unity's GameObject: components, active state, tags, Find, SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isAsset;
        internal bool dontDestroyOnLoad;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components)
                AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            AttachComponent(new Transform());
            if (!asset)
                Runtime.Register(this);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)components[0]; } }

        public string tag
        {
            get { return m_Tag; }
            // Nothing checks the value against a tag list, so an undefined tag is simply stored,
            // while Unity throws a UnityException for it.
            set { m_Tag = value; }
        }

        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy
        {
            get
            {
                if (isAsset || destroyed || !activeSelfValue)
                    return false;
                Transform p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
                return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            Runtime.ActiveChanged(this, was);
        }

        internal void AttachComponent(Component c)
        {
            c.gameObjectValue = this;
            components.Add(c);
        }

        internal RectTransform EnsureRectTransform()
        {
            Transform old = transform;
            if (old is RectTransform)
                return (RectTransform)old;
            var rt = new RectTransform();
            rt.gameObjectValue = this;
            rt.CopyTransform(old);
            components[0] = rt;
            old.destroyed = true;
            return rt;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
                return null;
            if (componentType == typeof(RectTransform) || typeof(EventSystems.UIBehaviour).IsAssignableFrom(componentType) || componentType == typeof(Canvas))
            {
                RectTransform rt = EnsureRectTransform();
                if (componentType == typeof(RectTransform))
                    return rt;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            if (activeInHierarchy)
                Runtime.Wake(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if ((c.GetType().Name == type || c.GetType().FullName == type) && !c.destroyed)
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (c is T && !c.destroyed)
                    list.Add((T)(object)c);
            return list.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }

        // Calls the method (any access) on every script of the object, with the value if it takes one.
        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed)
                    continue;
                MethodInfo m = Runtime.FindMethod(c.GetType(), methodName, value);
                if (m == null)
                    continue;
                received = true;
                Runtime.Call(c, m, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
            if (!received)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            foreach (GameObject go in Runtime.Objects())
                if (go.activeInHierarchy && MatchesPath(go, path))
                    return go;
            return null;
        }

        static bool MatchesPath(GameObject go, string[] path)
        {
            Transform t = go.transform;
            for (int i = path.Length - 1; i >= 0; i--)
            {
                if (i == 0 && path[0] == "")
                    return t == null;
                if (t == null || t.gameObject.name != path[i])
                    return false;
                t = t.parent;
            }
            return true;
        }

        /// <summary>
        /// A tag that no object carries gives an empty array in this stub; Unity throws a
        /// UnityException when the tag is not defined in the project.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (GameObject go in Runtime.Objects())
                if (go.activeInHierarchy && go.m_Tag == tag)
                    list.Add(go);
            return list.ToArray();
        }
    }
}
