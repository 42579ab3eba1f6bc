// Stand-in for Unity's Application, scenes (SceneManager, AsyncOperation), Debug, Input, Screen, Handheld,
// Camera, Collider, Material, Shader: plain state the host can read and set through Host.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public static class Application
    {
        internal static RuntimePlatform platformValue;
        internal static NetworkReachability reachability;
        internal static string dataPath;

        static Application() { Reset(); }

        internal static void Reset()
        {
            platformValue = RuntimePlatform.Android;
            reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            dataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
        }

        public static RuntimePlatform platform { get { return platformValue; } }
        public static NetworkReachability internetReachability { get { return reachability; } }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
        }

        public static string loadedLevelName { get { return SceneManager.GetActiveScene().name; } }

        public static void OpenURL(string url) { Host.OpenedUrls.Add(url); }
        public static void Quit() { Host.Quitted = true; }
        public static void LoadLevel(string name) { SceneManager.LoadScene(name); }
        public static AsyncOperation LoadLevelAsync(string levelName) { return SceneManager.LoadAsync(levelName); }
    }

    // Scene load progress: 0.1 a frame up to 0.9, where it waits for allowSceneActivation; activation then takes
    // ten frames (0.01 a frame) and the scene changes at the end of the frame where progress reaches 1.
    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        internal int steps;
        bool m_Done;

        public bool allowSceneActivation { get; set; }
        public bool isDone { get { return m_Done; } internal set { m_Done = value; } }
        public float progress { get { return m_Done ? 1f : steps == 90 ? 0.9f : steps / 100f; } }

        internal AsyncOperation() { allowSceneActivation = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Write("", message); }
        public static void LogError(object message) { Write("Error: ", message); }

        public static void LogException(Exception exception)
        {
            lock (Host.Exceptions)
                Host.Exceptions.Add(exception);
            Write("Exception: ", exception);
        }

        static void Write(string prefix, object message)
        {
            string line = prefix + (message == null ? "Null" : message.ToString());
            lock (Host.Log)
                Host.Log.Add(line);
            Console.WriteLine(line);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public static class Input
    {
        internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool multiTouchEnabled { get; set; }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        internal static void BeginFrame()
        {
            down = pressed;
            pressed = new HashSet<KeyCode>();
        }

        internal static void EndFrame() { down = new HashSet<KeyCode>(); }

        internal static void Reset()
        {
            pressed.Clear();
            down = new HashSet<KeyCode>();
            multiTouchEnabled = true;
        }
    }

    public static class Screen
    {
        public static int width { get { return 2048; } }
        public static int height { get { return 1536; } }
        public static int sleepTimeout { get; set; } = -2;
    }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path)
        {
            Host.Movies.Add(path);
            return true;
        }
    }

    public sealed class Camera : Behaviour
    {
        // The first enabled camera on an active object tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled)
                        return c;
                }
                return null;
            }
        }
    }

    public class Collider : Behaviour
    {
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        internal static readonly Material defaultMaterial = new Material(new Shader { name = "UI/Default" });

        public Material(Shader shader) { this.shader = shader; color = Color.white; }

        public Shader shader { get; set; }
        public Color color { get; set; }
        // "_Color" is the material's main colour, as in Unity.
        public void SetColor(string name, Color value)
        {
            if (name == "_Color")
                color = value;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal string sceneName;
        public string name { get { return sceneName; } }
    }

    public static class SceneManager
    {
        static string activeScene = "";
        static string pendingLoad;
        static readonly List<AsyncOperation> loading = new List<AsyncOperation>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return new Scene { sceneName = activeScene }; }

        // Takes effect at the end of the frame.
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { pendingLoad = sceneName; }

        internal static AsyncOperation LoadAsync(string sceneName)
        {
            var op = new AsyncOperation { sceneName = sceneName };
            loading.Add(op);
            return op;
        }

        internal static void AdvanceAsync()
        {
            foreach (AsyncOperation op in loading.ToArray())
            {
                if (op.steps < 90)
                    op.steps += 10;
                else if (op.allowSceneActivation && ++op.steps >= 100)
                {
                    loading.Remove(op);
                    pendingLoad = op.sceneName;
                    op.isDone = true;
                }
            }
        }

        // Destroys every object not kept by DontDestroyOnLoad, changes the active scene, then tells sceneLoaded.
        internal static void ApplyPendingLoad()
        {
            if (pendingLoad == null)
                return;
            string name = pendingLoad;
            pendingLoad = null;
            foreach (GameObject go in Runtime.Objects())
                if (go.transform.parent == null && !go.dontDestroyOnLoad)
                    Runtime.DestroyNow(go);
            activeScene = name;
            UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler != null)
                Runtime.Guard(() => handler(GetActiveScene(), LoadSceneMode.Single));
        }

        internal static void Reset()
        {
            activeScene = "";
            pendingLoad = null;
            loading.Clear();
            sceneLoaded = null;
        }
    }
}
