// The host's side of the engine stand-in (no Unity counterpart): resets the engine, steps frames on the real
// clock, stands in for touches, keys and the app's focus, and keeps what the app asked of the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        public static bool Quitted;
        public static readonly List<string> OpenedUrls = new List<string>();
        public static readonly List<string> Movies = new List<string>();
        // Every Debug.Log line (errors prefixed "Error: ", exceptions "Exception: "), and the exceptions scripts threw.
        public static readonly List<string> Log = new List<string>();
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static RuntimePlatform Platform
        {
            get { return Application.platformValue; }
            set { Application.platformValue = value; }
        }

        public static string PersistentDataPath
        {
            get { return Application.dataPath; }
            set { Application.dataPath = value; }
        }

        public static NetworkReachability InternetReachability
        {
            get { return Application.reachability; }
            set { Application.reachability = value; }
        }

        public static string Scene { get { return SceneManager.GetActiveScene().name; } }

        // Ends every object (OnDisable, OnDestroy), drops coroutines, invokes, pending loads and destroys, keys,
        // cached assets, sceneLoaded handlers and the lists above; restarts the clock; settings back to defaults
        // (Android, reachable, persistent data in <app dir>/PersistentData, scene "").
        public static void Reset()
        {
            Runtime.Reset();
            SceneManager.Reset();
            Resources.Reset();
            Input.Reset();
            Application.Reset();
            Screen.sleepTimeout = -2;
            Quitted = false;
            OpenedUrls.Clear();
            Movies.Clear();
            lock (Log)
                Log.Clear();
            lock (Exceptions)
                Exceptions.Clear();
            AndroidHost.Clear();
        }

        // Each frame sleeps about 10 ms, so that the clock moves.
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Runtime.Frame();
                Thread.Sleep(10);
            }
        }

        public static void StepFor(float seconds)
        {
            double end = Runtime.clock.Elapsed.TotalSeconds + seconds;
            while (Runtime.clock.Elapsed.TotalSeconds < end)
                Step();
        }

        public static bool StepUntil(Func<bool> cond, float timeoutSeconds)
        {
            double end = Runtime.clock.Elapsed.TotalSeconds + timeoutSeconds;
            while (!cond())
            {
                if (Runtime.clock.Elapsed.TotalSeconds >= end)
                    return false;
                Step();
            }
            return true;
        }

        // Clicks the object's Button or Toggle if it is active, enabled and interactable; false if nothing took it.
        public static bool Click(GameObject go)
        {
            var button = go.GetComponent<Button>();
            if (button != null && button.Clickable)
            {
                Runtime.Guard(() => button.onClick.Invoke());
                return true;
            }
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null && toggle.Clickable)
            {
                Runtime.Guard(() => toggle.Click());
                return true;
            }
            return false;
        }

        // Sends the pointer event to the first IPointerDownHandler on the object or its parents, as Unity's
        // event system does; false if none (or the object is inactive).
        public static bool PointerDown(GameObject go)
        {
            return Pointer<IPointerDownHandler>(go, h => h.OnPointerDown(new PointerEventData(EventSystem.current)));
        }

        public static bool PointerUp(GameObject go)
        {
            return Pointer<IPointerUpHandler>(go, h => h.OnPointerUp(new PointerEventData(EventSystem.current)));
        }

        static bool Pointer<T>(GameObject go, Action<T> send)
        {
            if (!go.activeInHierarchy)
                return false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                bool found = false;
                foreach (Component c in t.gameObject.GetComponents<Component>())
                    if (c is T && (!(c is Behaviour) || ((Behaviour)c).enabled))
                    {
                        found = true;
                        Runtime.Guard(() => send((T)(object)c));
                    }
                if (found)
                    return true;
            }
            return false;
        }

        // GetKeyDown(key) is true during the next frame.
        public static void PressKey(KeyCode key) { Input.pressed.Add(key); }

        public static void SetFocus(bool focus) { Runtime.Broadcast("OnApplicationFocus", focus); }
        public static void SetPause(bool pause) { Runtime.Broadcast("OnApplicationPause", pause); }
    }
}
