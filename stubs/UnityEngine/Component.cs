// Stand-in for Unity's Component, Behaviour and MonoBehaviour: enabled state, coroutines, Invoke, SendMessage.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectValue;
        internal bool awoken;
        internal bool started;

        public GameObject gameObject { get { return gameObjectValue; } }
        public Transform transform { get { return gameObjectValue.transform; } }

        public string tag
        {
            get { return gameObjectValue.tag; }
            // Any string is stored as the tag here; Unity throws a UnityException when the tag is
            // not one defined in the project's tag list.
            set { gameObjectValue.tag = value; }
        }

        internal override string GetName() { return gameObjectValue == null ? "" : gameObjectValue.name; }
        internal override void SetName(string value) { if (gameObjectValue != null) gameObjectValue.name = value; }

        public T GetComponent<T>() { return gameObjectValue.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObjectValue.GetComponent(type); }
        public Component GetComponent(string type) { return gameObjectValue.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObjectValue.GetComponents<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        internal bool onEnableCalled;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                    return;
                enabledValue = value;
                if (gameObjectValue == null || !gameObjectValue.activeInHierarchy)
                    return;
                if (value)
                    Runtime.Wake(this);
                else
                    Runtime.Disable(this);
            }
        }

    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Runtime.StartCoroutine(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Runtime.FindMethod(GetType(), methodName, value);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value });
            return Runtime.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) { Runtime.StopCoroutines(this, c => c.root == routine); }
        public void StopCoroutine(Coroutine routine) { Runtime.StopCoroutines(this, c => c == routine); }
        public void StopCoroutine(string methodName) { Runtime.StopCoroutines(this, c => c.methodName == methodName); }
        public void StopAllCoroutines() { Runtime.StopCoroutines(this, c => true); }

        public void Invoke(string methodName, float time) { Runtime.AddInvoke(this, methodName, time); }
    }
}
