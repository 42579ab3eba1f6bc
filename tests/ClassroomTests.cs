using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ClassroomTests : IDisposable
{
    readonly List<ClassroomServer> servers = new List<ClassroomServer>();
    readonly int broadcastPort = WholeDefine.BROADCAST_PORT;
    readonly int udpLeaveTime = WholeDefine.UPD_LEAVE_TIME;
    readonly int heartbeatLeaveTime = WholeDefine.HEARTBEAT_LEAVE_TIME;
    readonly int connectListenTime = WholeDefine.CONNECT_LISTEN_TIME;

    public ClassroomTests()
    {
        AppHost.NewScene();
        // A port of the test's own for the announcements, away from any other classroom server on this machine.
        using (UdpClient free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            WholeDefine.BROADCAST_PORT = ((IPEndPoint)free.Client.LocalEndPoint).Port;
    }

    // The reset ends the app's sockets. Their heartbeat and receive threads notice within 100 ms and then close
    // SocketConnect.instance's socket, whichever it is by then: let them end.
    public void Dispose()
    {
        Host.Reset();
        Thread.Sleep(300);
        foreach (ClassroomServer server in servers)
            server.Stop();
        WholeDefine.BROADCAST_PORT = broadcastPort;
        WholeDefine.UPD_LEAVE_TIME = udpLeaveTime;
        WholeDefine.HEARTBEAT_LEAVE_TIME = heartbeatLeaveTime;
        WholeDefine.CONNECT_LISTEN_TIME = connectListenTime;
    }

    ClassroomServer StartServer(string className, int port, List<ClassChild> children = null)
    {
        ClassroomServer server = new ClassroomServer(className, port, children ?? new List<ClassChild>());
        server.AnnouncePort = WholeDefine.BROADCAST_PORT;
        server.Start();
        servers.Add(server);
        return server;
    }

    // A class announced as a classroom server does, for addresses the stand-in does not announce.
    static void Announce(string ip, int port, string className)
    {
        byte[] data = Encoding.UTF8.GetBytes("{\"ip\":\"" + ip + "\",\"port\":" + port + ",\"className\":\"" + className + "\"}");
        using (UdpClient udp = new UdpClient())
            udp.Send(data, data.Length, "127.0.0.1", WholeDefine.BROADCAST_PORT);
    }

    static int LogCount(string text)
    {
        lock (Host.Log)
            return Host.Log.FindAll(line => line.Contains(text)).Count;
    }

    static Transform ChoiceClassScreen()
    {
        AppHost.MainCamera();
        GameObject screen = AppHost.Screen("ChoiceClass");
        ChoiceClassController choice = screen.AddComponent<ChoiceClassController>();
        choice.Content = AppHost.Child<RectTransform>(screen, "Content").gameObject;
        screen.SetActive(true);
        Host.Step();
        return choice.Content.transform;
    }

    static string Label(Transform item)
    {
        return item.Find("Text").GetComponent<Text>().text;
    }

    static void JoinClass()
    {
        Transform classes = ChoiceClassScreen();
        Assert.True(Host.StepUntil(() => classes.childCount == 1, 3));
        Host.Click(classes.GetChild(0).gameObject);
        Assert.True(Host.StepUntil(() => Host.Scene == "WaitScene", 5));
    }

    // The logo keeps the screen awake and after 2 s opens the class choice.
    [Fact]
    public void LogoKeepsScreenAwakeAndOpensClassChoice()
    {
        GameObject screen = AppHost.Screen("Logo");
        screen.AddComponent<LogoController>();
        screen.SetActive(true);
        Host.Step();
        Assert.Equal(-1, UnityEngine.Screen.sleepTimeout);
        Host.StepFor(1.8f);
        Assert.Equal("", Host.Scene);
        Assert.True(Host.StepUntil(() => Host.Scene == "ChoiceClassScene", 1));
    }

    // One button per class heard, with its name, on a content as wide as the buttons laid 850 apart; a class
    // silent for the leave time (30 s, shortened) goes.
    [Fact]
    public void ClassChoiceShowsEachClassHeardAndDropsSilentOne()
    {
        WholeDefine.UPD_LEAVE_TIME = 4000;
        ClassroomServer server = StartServer("一班", 0);
        Transform classes = ChoiceClassScreen();
        Assert.True(Host.StepUntil(() => classes.childCount == 1, 3));
        Assert.Equal("一班", Label(classes.GetChild(0)));

        Announce("127.0.0.1|127.0.0.1", server.Port, "二班");
        Assert.True(Host.StepUntil(() => classes.childCount == 2, 3));
        Assert.Equal("二班", Label(classes.GetChild(1)));
        Assert.Equal(classes.GetChild(1).localPosition.x + 850, classes.GetComponent<RectTransform>().sizeDelta.x);

        Assert.True(Host.StepUntil(() => classes.childCount == 1, 8));
        Assert.Equal("一班", Label(classes.GetChild(0)));
    }

    // A class button tries each announced address and toasts when none answers, opens the wait screen when
    // one does; hello gives the key; answered heartbeats keep the connection, their loss closes it; it reconnects
    // until five tries fail, then goes back to the class choice, the wait screen opened once. (Heartbeat and
    // reconnect times shortened.)
    [Fact]
    public void ClassButtonConnectsAndReconnectsUntilFiveFail()
    {
        WholeDefine.HEARTBEAT_LEAVE_TIME = 2500;
        WholeDefine.CONNECT_LISTEN_TIME = 1000;
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        Transform classes = ChoiceClassScreen();
        Announce("127.0.0.1|127.0.0.1", port, "一班");
        Assert.True(Host.StepUntil(() => classes.childCount == 1, 3));
        GameObject button = classes.GetChild(0).gameObject;
        Host.Click(button);
        Assert.True(Host.StepUntil(() => AppHost.Toast() == "连接失败", 12));
        Assert.Equal(2, LogCount("CreateSocket fail"));

        int waitLoads = 0;
        SceneManager.sceneLoaded += (scene, mode) => waitLoads += scene.name == "WaitScene" ? 1 : 0;
        // The first address fails; the server starts before the app tries the second.
        Host.Click(button);
        Assert.True(SpinWait.SpinUntil(() => LogCount("CreateSocket fail") == 3, 6000));
        ClassroomServer server = StartServer("一班", port);
        Assert.True(Host.StepUntil(() => Host.Scene == "WaitScene", 6));
        Assert.True(Host.StepUntil(() => LogCount("mySocketID 2") == 1, 2));

        Host.StepFor(3.5f);
        Assert.Equal(0, LogCount("SocketConnect close reconnect"));
        server.AnswerHeartbeats = false;
        Assert.True(Host.StepUntil(() => LogCount("SocketConnect close reconnect") == 1, 6));
        Assert.True(Host.StepUntil(() => LogCount("mySocketID 3") == 1, 3));

        server.Stop();
        Assert.True(Host.StepUntil(() => Host.Scene == "ChoiceClassScene", 15));
        Assert.Equal(3 + 5, LogCount("CreateSocket fail"));
        Assert.Equal(1, waitLoads);
    }

    // The state lists the children not on line; choosing one enters the class and opens the wait screen;
    // type 2 opens the lesson through the loading screen, type 0 the wait screen; close and kick go back, and the
    // next lesson opens again.
    [Fact]
    public void ClassroomCommandsMoveBetweenScreens()
    {
        List<ClassChild> children = new List<ClassChild>
        {
            new ClassChild { uid = 1, name = "小明", onLine = false },
            new ClassChild { uid = 2, name = "小刚", onLine = true },
            new ClassChild { uid = 3, name = "小红", onLine = false }
        };
        ClassroomServer server = StartServer("一班", 0, children);
        JoinClass();
        server.SendClassState(1, 0, 0, 0);
        Assert.True(Host.StepUntil(() => LogCount("\"type\":1") == 1, 3));
        GameObject screen = AppHost.Screen("ChoiceChild");
        ChoiceChildController choice = screen.AddComponent<ChoiceChildController>();
        choice.Content = AppHost.Child<RectTransform>(screen, "Content").gameObject;
        choice.BackBtn = AppHost.Child<Button>(screen, "Back");
        screen.SetActive(true);
        Host.Step();
        Transform items = choice.Content.transform;
        Assert.Equal(2, items.childCount);
        Assert.Equal("小明", Label(items.GetChild(0)));
        Assert.Equal("小红", Label(items.GetChild(1)));

        List<string> loads = new List<string>();
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            loads.Add(scene.name);
            if (scene.name == "LoadingScene")
            {
                GameObject loading = AppHost.Screen("Loading");
                loading.AddComponent<LoadingSceneController>().ProgressBar = AppHost.Child<Slider>(loading, "Progress");
                loading.SetActive(true);
            }
        };
        Host.Click(items.GetChild(1).gameObject);
        Assert.True(Host.StepUntil(() => loads.Count == 1, 3));
        Assert.True(children[2].onLine);

        DateTime teacherStart = DateTime.Now;
        server.SendClassState(2, 1, 1, 1);
        Assert.True(Host.StepUntil(() => loads.Count == 3, 3));
        MusicNotice notice = GlobalDataHandle.SelectedMusicNotice;
        Assert.Equal(PRATICE_TYPE.INTERACTION, notice.type);
        Assert.Equal(new[] { 1, 1, 1 }, new[] { notice.book, notice.course, notice.index });
        Assert.InRange(InteractionController.instance.musicPlayStartTime, teacherStart, DateTime.Now);

        // After a close, and after a kick and joining again, the teacher's next lesson opens again.
        server.CloseClassroom();
        Assert.True(Host.StepUntil(() => loads.Count == 4, 3));
        server.SendClassState(2, 1, 1, 1);
        Assert.True(Host.StepUntil(() => loads.Count == 6, 3));
        server.Kick();
        Assert.True(Host.StepUntil(() => loads.Count == 7, 3));
        JoinClass();
        server.SendClassState(2, 1, 1, 1);
        Assert.True(Host.StepUntil(() => loads.Count == 10, 3));
        server.SendClassState(0, 0, 0, 0);
        Assert.True(Host.StepUntil(() => loads.Count == 11, 3));
        Assert.Equal(new[] { "WaitScene", "LoadingScene", "HomeworkPratice", "ChoiceClassScene", "LoadingScene", "HomeworkPratice",
            "ChoiceClassScene", "WaitScene", "LoadingScene", "HomeworkPratice", "WaitScene" }, loads);
    }

    // The classroom lesson's end, as the score practice sends it, reaches the server as interaction-complete.
    [Fact]
    public void LessonEndReachesServerAsInteractionComplete()
    {
        ClassroomServer server = StartServer("一班", 0);
        JoinClass();
        InteractionController.instance.RequestInteractionComplete();
        Assert.True(Host.StepUntil(() => server.InteractionCompletes.Count == 1, 3));
        Assert.Contains("\"classID\"", server.InteractionCompletes[0]);
    }
}
