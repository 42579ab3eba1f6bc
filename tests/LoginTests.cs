using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LoginTests
{
    // The log-in screen as its scene builds it, with the request singletons it uses; activated and its first
    // frame stepped.
    static WelcomeSceneUIController LoginScreen()
    {
        GameObject screen = AppHost.Screen("Welcome");
        GameObject requests = AppHost.Child(screen, "Requests");
        requests.AddComponent<CheckVesionRequest>();
        requests.AddComponent<LKConfigRequest>();
        requests.AddComponent<LoginRequest>();
        WelcomeSceneUIController welcome = screen.AddComponent<WelcomeSceneUIController>();
        welcome.LoginBtn = AppHost.Child<Button>(screen, "LoginBtn").gameObject;
        welcome.NameInput = AppHost.Child<InputField>(screen, "NameInput");
        welcome.PasswordInput = AppHost.Child<InputField>(screen, "PasswordInput");
        welcome.CheckVesionPanl = AppHost.Child(screen, "CheckVesionPanl");
        welcome.CheckVesionPanl.SetActive(false);
        welcome.DescribeText = AppHost.Child<Text>(welcome.CheckVesionPanl, "DescribeText");
        welcome.ShowVesionText = AppHost.Child<Text>(welcome.CheckVesionPanl, "ShowVesionText");
        welcome.UpdateBtn = AppHost.Child<Button>(welcome.CheckVesionPanl, "UpdateBtn").gameObject;
        welcome.CloseBtn = AppHost.Child<Button>(welcome.CheckVesionPanl, "CloseBtn").gameObject;
        screen.SetActive(true);
        Host.Step();
        return welcome;
    }

    static void TypeAndClick(WelcomeSceneUIController welcome, string name, string password)
    {
        welcome.NameInput.text = name;
        welcome.PasswordInput.text = password;
        Assert.True(Host.Click(welcome.LoginBtn));
    }

    // A known account stores the token and the user in the preferences file and opens the course choice.
    [Fact]
    public void KnownAccountLogsInAndOpensCourseChoice()
    {
        AppHost.NewScene();
        GlobalDataHandle.Token = "none";
        WelcomeSceneUIController welcome = LoginScreen();
        TypeAndClick(welcome, "xiaoming", "123456");
        Assert.Equal("正在登陆中...", AppHost.Toast());
        Assert.False(welcome.LoginBtn.GetComponent<Button>().enabled);
        Assert.True(Host.StepUntil(() => Host.Scene == "CourseChoiceScene", 7));
        Assert.Equal(32, GlobalDataHandle.Token.Length);
        string saved = File.ReadAllText(Path.Combine(Host.PersistentDataPath, "UserPreference.txt"));
        Assert.Contains("\"username\":\"xiaoming\",\"password\":\"123456\"", saved);
    }

    // A wrong password says so, stores nothing and lets the user try again.
    [Fact]
    public void WrongPasswordToastsAndReenablesButton()
    {
        AppHost.NewScene();
        WelcomeSceneUIController welcome = LoginScreen();
        TypeAndClick(welcome, "xiaoming", "654321");
        Assert.True(Host.StepUntil(() => AppHost.Toast() == "账号或密码错误", 7));
        Assert.True(welcome.LoginBtn.GetComponent<Button>().enabled);
        Assert.Equal("", GlobalDataHandle.getUserPreferenceUtil.GetUserInfo().username);
        Assert.Equal("", Host.Scene);
    }

    // An empty name or password gives its toast and sends nothing.
    [Fact]
    public void EmptyFieldToastsAndSendsNothing()
    {
        AppHost.NewScene();
        WelcomeSceneUIController welcome = LoginScreen();
        TypeAndClick(welcome, "", "123456");
        Assert.Equal("请输入账号", AppHost.Toast());
        TypeAndClick(welcome, "xiaoming", "");
        Assert.Equal("请输入密码", AppHost.Toast());
        Assert.True(welcome.LoginBtn.GetComponent<Button>().enabled);
        Host.StepFor(0.5f);
        Assert.Equal("", Host.Scene);
    }

    // Without a network the click gives its toast and sends nothing.
    [Fact]
    public void NoNetworkToasts()
    {
        AppHost.NewScene();
        WelcomeSceneUIController welcome = LoginScreen();
        Host.InternetReachability = NetworkReachability.NotReachable;
        TypeAndClick(welcome, "xiaoming", "123456");
        Assert.Equal("请检查网络连接", AppHost.Toast());
        Assert.True(welcome.LoginBtn.GetComponent<Button>().enabled);
        Host.StepFor(0.5f);
        Assert.Equal("", Host.Scene);
    }

    // With a current version no panel shows and saved credentials log in by themselves.
    [Fact]
    public void CurrentVersionShowsNoPanelAndSavedUserLogsIn()
    {
        AppHost.NewScene();
        GlobalDataHandle.getUserPreferenceUtil.SetUserInfo("xiaohong", "654321");
        WelcomeSceneUIController welcome = LoginScreen();
        Assert.Equal("xiaohong", welcome.NameInput.text);
        Assert.True(Host.StepUntil(() => Host.Scene == "CourseChoiceScene", 7));
        Assert.False(welcome.CheckVesionPanl.activeSelf);
    }

    // An older version opens the update panel with the new version (and keeps the saved user from logging in);
    // update opens the URL, close hides the panel.
    [Fact]
    public void OlderVersionOpensUpdatePanel()
    {
        AppHost.NewScene();
        GlobalDataHandle.getUserPreferenceUtil.SetUserInfo("xiaoming", "123456");
        GlobalDataHandle.vesion = 1;
        try
        {
            WelcomeSceneUIController welcome = LoginScreen();
            Assert.True(Host.StepUntil(() => welcome.CheckVesionPanl.activeSelf, 7));
            Assert.Equal("3.0.0", welcome.ShowVesionText.text);
            Host.StepFor(0.5f);
            Assert.Equal("", Host.Scene);

            Host.Click(welcome.UpdateBtn);
            Assert.Equal(new[] { "https://download.example/app-3.0.0.apk" }, Host.OpenedUrls);
            Host.Click(welcome.CloseBtn);
            Assert.False(welcome.CheckVesionPanl.activeSelf);
        }
        finally
        {
            GlobalDataHandle.vesion = 2;
        }
    }

    // A forced update hides the close button.
    [Fact]
    public void ForcedUpdateCannotBeClosed()
    {
        AppHost.NewScene();
        GlobalDataHandle.vesion = 1;
        JsonObject latest = (JsonObject)typeof(WebBackend).GetField("latest", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppHost.Server);
        latest["force"] = true;
        try
        {
            WelcomeSceneUIController welcome = LoginScreen();
            Assert.True(Host.StepUntil(() => welcome.CheckVesionPanl.activeSelf, 7));
            Assert.False(welcome.CloseBtn.activeSelf);
            Assert.False(Host.Click(welcome.CloseBtn));
            Assert.True(welcome.CheckVesionPanl.activeSelf);
        }
        finally
        {
            latest["force"] = false;
            GlobalDataHandle.vesion = 2;
        }
    }
}
