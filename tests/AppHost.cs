using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Server;
using UnityEngine;

// The host's part for the tests: one web backend stand-in for the whole run, whose
// address the app reads at start, and each screen built as its scene would be.
public static class AppHost
{
    public static readonly WebBackend Server = StartServer();

    // Explicit, so that the server starts (and its address is set) on the first use of any member, e.g. NewScene.
    static AppHost() { }

    static WebBackend StartServer()
    {
        WebBackend server = WebBackend.Start(0);
        Environment.SetEnvironmentVariable("PIANO_SERVER_HOST", "127.0.0.1");
        Environment.SetEnvironmentVariable("PIANO_SERVER_PORT", server.Port.ToString());
        return server;
    }

    // A new scene: the engine reset (and with it the kept sound manager), a new persistent data folder (and so new
    // preferences), no piano, the app's first music notice (a classroom lesson's would make a course read from
    // Resources), the main camera, the canvas toasts go to, and the kept objects the app's static constructors made once (reading the instances runs
    // those constructors before the reset ends their objects, so that they run no later).
    public static void NewScene()
    {
        object[] made = { CommonInformation.Instance, AndroidReturnEvent.Instance, SocketConnect.instance, CommandController.instance, CMD_ClassRoomController.instance, InteractionController.instance };
        Host.Reset();
        Host.PersistentDataPath = Directory.CreateTempSubdirectory().FullName;
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;
        GlobalDataHandle.SelectedMusicNotice = null;
        SocketConnect.needConnect = false;
        typeof(GlobalDataHandle).GetField("userPreferenceUtil", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(IXVETOSounds).GetField("isHaveSoundsManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        MainCamera();
        new GameObject("Canvas").AddComponent<Canvas>();
        CommonInformation.Instance = Kept<CommonInformation>();
        AndroidReturnEvent.Instance = Kept<AndroidReturnEvent>();
        SocketConnect.instance = Kept<SocketConnect>();
        CommandController.instance = Kept<CommandController>();
        CMD_ClassRoomController.instance = Kept<CMD_ClassRoomController>();
        InteractionController.instance = Kept<InteractionController>();
    }

    // The scene's camera, tagged MainCamera, unless the scene still has one (a scene load ends it).
    public static void MainCamera()
    {
        if (Camera.main != null)
            return;
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
    }

    static T Kept<T>() where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        UnityEngine.Object.DontDestroyOnLoad(go);
        return go.AddComponent<T>();
    }

    // Logs in through the app's own request, as the log-in screen does.
    public static void LogIn(string user, string password)
    {
        new GameObject("Login").AddComponent<LoginRequest>();
        bool done = false;
        UnitySingleton<LoginRequest>.Instance.Request(user, password, data => done = true);
        Xunit.Assert.True(Host.StepUntil(() => done, 5));
    }

    // The course's zip from the server, unzipped into the data folder as the activity leaves it.
    public static void Unzip(int courseId)
    {
        using (var client = new HttpClient())
        {
            byte[] zip = client.GetByteArrayAsync(Server.Url + "/iknow/app/piano/music/" + courseId + ".zip").Result;
            new ZipArchive(new MemoryStream(zip)).ExtractToDirectory(Host.PersistentDataPath);
        }
    }

    // A server that answers every request with 502 and a page that is not JSON, as a failing gateway does.
    public static readonly string FailingServer = StartFailingServer();

    static string StartFailingServer()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
        free.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(() =>
        {
            while (true)
            {
                HttpListenerResponse response = listener.GetContext().Response;
                response.StatusCode = 502;
                response.Close(Encoding.UTF8.GetBytes("<html><body>502 Bad Gateway</body></html>"), false);
            }
        });
        return url;
    }

    // Points one of the app's addresses (a field of GlobalInfomationUtilClass, its initial values set first so that
    // they do not come after) at the failing server while test runs.
    public static void Failing(string url, Action test)
    {
        RuntimeHelpers.RunClassConstructor(typeof(GlobalInfomationUtilClass).TypeHandle);
        FieldInfo field = typeof(GlobalInfomationUtilClass).GetField(url, BindingFlags.NonPublic | BindingFlags.Static);
        object kept = field.GetValue(null);
        field.SetValue(null, FailingServer);
        try
        {
            test();
        }
        finally
        {
            field.SetValue(null, kept);
        }
    }

    // A screen's root, inactive until the host has set it up.
    public static GameObject Screen(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    public static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    public static T Child<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    public static string Toast()
    {
        GameObject text = GameObject.Find("Canvas/ToastMessage(Clone)/Panel/Text");
        return text == null ? null : text.GetComponent<UnityEngine.UI.Text>().text;
    }
}
