// Stand-in for Unity's player loop: the scene's objects, the lifecycle (Awake, OnEnable, Start, Update, OnDisable,
// OnDestroy), coroutines and their yield instructions, Invoke, end-of-frame destruction, Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeAt;
        internal int yieldFrame;
        internal bool done;
    }

    public static class Time
    {
        /// <summary>
        /// Unlike Unity, which scales Time.time and Time.deltaTime by Time.timeScale and caps
        /// deltaTime at Time.maximumDeltaTime, this stub has no time scale and no cap. Here time is
        /// the wall-clock seconds at the start of the current frame, and deltaTime is the raw gap
        /// since the previous frame.
        /// </summary>
        public static float time { get { return Runtime.frameTime; } }
        public static float deltaTime { get { return Runtime.deltaTime; } }
        /// <summary>
        /// In Unity this counts from application startup; here the clock restarts whenever
        /// Runtime.Reset runs.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)Runtime.clock.Elapsed.TotalSeconds; } }
    }

    internal static class Runtime
    {
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static float frameTime;
        internal static float deltaTime;
        internal static int frameCount;
        static readonly List<GameObject> objects = new List<GameObject>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<Coroutine> endOfFrame = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<Tuple<MonoBehaviour, string, float>> invokes = new List<Tuple<MonoBehaviour, string, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static readonly object[] noArgs = new object[0];

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static GameObject[] Objects() { return objects.ToArray(); }

        internal static void Reset()
        {
            foreach (GameObject go in Objects())
                if (go.transform.parent == null)
                    DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            endOfFrame.Clear();
            destroyQueue.Clear();
            invokes.Clear();
            clock.Restart();
            frameTime = deltaTime = 0;
            frameCount = 0;
        }

        // One frame: Start, Update, Invoke, coroutines, end of frame, destruction, scene load.
        internal static void Frame()
        {
            frameCount++;
            float now = (float)clock.Elapsed.TotalSeconds;
            deltaTime = now - frameTime;
            frameTime = now;
            Input.BeginFrame();
            SceneManager.AdvanceAsync();
            for (int pass = 0; pass < 10 && RunStarts(); pass++)
            {
            }
            foreach (GameObject go in Objects())
                foreach (Component c in go.components.ToArray())
                {
                    var b = c as MonoBehaviour;
                    if (b != null && b.started && b.enabledValue && !b.destroyed && go.activeInHierarchy)
                        Call(b, "Update");
                }
            foreach (Tuple<MonoBehaviour, string, float> inv in invokes.ToArray())
            {
                if (inv.Item3 > frameTime || !invokes.Remove(inv) || inv.Item1.destroyed)
                    continue;
                MethodInfo m = FindMethod(inv.Item1.GetType(), inv.Item2, null);
                if (m != null)
                    Call(inv.Item1, m, null);
            }
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && co.yieldFrame < frameCount && Ready(co))
                    Resume(co);
            List<Coroutine> eof = endOfFrame;
            endOfFrame = new List<Coroutine>();
            foreach (Coroutine co in eof)
                if (!co.done)
                    Resume(co);
            coroutines.RemoveAll(c => c.done);
            foreach (KeyValuePair<Object, float> d in destroyQueue.ToArray())
                if (d.Value <= frameTime && destroyQueue.Remove(d))
                    DestroyNow(d.Key);
            SceneManager.ApplyPendingLoad();
            Input.EndFrame();
        }

        static bool RunStarts()
        {
            bool any = false;
            foreach (GameObject go in Objects())
                foreach (Component c in go.components.ToArray())
                {
                    var b = c as MonoBehaviour;
                    if (b == null || b.started || !b.awoken || !b.enabledValue || b.destroyed || !go.activeInHierarchy)
                        continue;
                    b.started = true;
                    any = true;
                    MethodInfo m = FindMethod(b.GetType(), "Start", null);
                    if (m == null)
                        continue;
                    var routine = Call(b, m, null) as IEnumerator;
                    if (routine != null)
                        StartCoroutine(b, routine, null);
                }
            return any;
        }

        // Awake once, then OnEnable, for a component whose object is active in the hierarchy.
        internal static void Wake(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy)
                return;
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour)
                    Call(c, "Awake");
            }
            var b = c as Behaviour;
            if (b != null && b.enabledValue && !b.onEnableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.onEnableCalled = true;
                Call(b, "OnEnable");
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.onEnableCalled)
                return;
            b.onEnableCalled = false;
            Call(b, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (!was && now)
                Activate(go);
            else if (was && !now)
                Deactivate(go);
        }

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy)
                return;
            foreach (Component c in go.components.ToArray())
                Wake(c);
            foreach (Transform child in go.transform.children.ToArray())
                Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour)
                    Disable((Behaviour)c);
                if (c is MonoBehaviour)
                    StopCoroutines((MonoBehaviour)c, co => true);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    Deactivate(child.gameObject);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, frameTime + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            var go = obj as GameObject;
            if (go == null)
            {
                var c = (Component)obj;
                // Destroying a Transform is silently ignored here, while Unity also refuses it but
                // logs an error.
                if (c is Transform)
                    return;
                EndComponent(c);
                c.gameObject.components.Remove(c);
                return;
            }
            foreach (Transform child in go.transform.children.ToArray())
                DestroyNow(child.gameObject);
            foreach (Component c in go.components.ToArray())
                EndComponent(c);
            go.transform.AttachTo(null, -1);
            go.destroyed = true;
            objects.Remove(go);
        }

        static void EndComponent(Component c)
        {
            if (c is Behaviour)
                Disable((Behaviour)c);
            if (c is MonoBehaviour)
            {
                StopCoroutines((MonoBehaviour)c, co => true);
                CancelInvoke((MonoBehaviour)c, null);
                if (c.awoken)
                    Call(c, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static MethodInfo FindMethod(Type type, string name, object arg)
        {
            string key = type.FullName + ":" + name + ":" + (arg == null ? "" : arg.GetType().FullName);
            MethodInfo found;
            if (methods.TryGetValue(key, out found))
                return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethod)
                        continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg)))
                    {
                        found = m;
                        break;
                    }
                    if (ps.Length == 0 && found == null)
                        found = m;
                }
            methods[key] = found;
            return found;
        }

        internal static object Call(Component target, string method)
        {
            MethodInfo m = FindMethod(target.GetType(), method, null);
            return m == null || m.GetParameters().Length > 0 ? null : Call(target, m, null);
        }

        // Calls a script's method; an exception is logged, as Unity does, and the frame goes on.
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args ?? noArgs);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return null;
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
                return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine, methodName = methodName };
            co.stack.Push(routine);
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        static bool Ready(Coroutine co)
        {
            object w = co.waitFor;
            if (w is WaitForEndOfFrame)
                return false;
            if (w is WaitForSeconds)
                return frameTime >= co.resumeAt;
            if (w is AsyncOperation)
                return ((AsyncOperation)w).isDone;
            if (w is Coroutine)
                return ((Coroutine)w).done;
            if (w is CustomYieldInstruction)
                return !((CustomYieldInstruction)w).keepWaiting;
            return true;
        }

        // Runs the coroutine to its next yield; a yielded IEnumerator runs nested.
        static void Resume(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                        co.done = true;
                    continue;
                }
                object cur = top.Current;
                if (cur is IEnumerator && !(cur is CustomYieldInstruction))
                {
                    co.stack.Push((IEnumerator)cur);
                    continue;
                }
                co.waitFor = cur;
                co.yieldFrame = frameCount;
                if (cur is WaitForSeconds)
                    co.resumeAt = frameTime + ((WaitForSeconds)cur).seconds;
                if (cur is WaitForEndOfFrame)
                    endOfFrame.Add(co);
                return;
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine co in coroutines)
                if (co.owner == (object)owner && match(co))
                    co.done = true;
        }

        internal static void AddInvoke(MonoBehaviour owner, string name, float delay)
        {
            invokes.Add(Tuple.Create(owner, name, frameTime + delay));
        }

        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            invokes.RemoveAll(i => i.Item1 == (object)owner && (name == null || i.Item2 == name));
        }

        // Calls OnApplicationFocus / OnApplicationPause on every behaviour of an active object.
        internal static void Broadcast(string method, bool value)
        {
            foreach (GameObject go in Objects())
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour) || c.destroyed || !go.activeInHierarchy)
                        continue;
                    MethodInfo m = FindMethod(c.GetType(), method, value);
                    if (m != null && m.GetParameters().Length == 1)
                        Call(c, m, new object[] { value });
                }
        }
    }
}
