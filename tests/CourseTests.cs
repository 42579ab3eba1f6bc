/*
 * Drives the course flow end to end through the Host test harness: scene loading through
 * LoadingScene, log-out, the user bar, the course choice screen with its update panel, and the
 * course info screen. The builder helpers create each screen from named children and wire the
 * controller fields the way a scene would. They then activate the screen so its controllers start.
 * The facts click, press keys and step frames through Host, then check texts, active states, the
 * current scene and the calls AndroidHost records. State lives in static fields such as
 * GlobalDataHandle and loadingBar, so each fact starts with AppHost.NewScene and sets the
 * selections it depends on before building a screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CourseTests
{
    /// <summary>
    /// Reassigned by the sceneLoaded handler each time LoadingScene opens, so it always points at
    /// the newest LoadingScene's bar; the loading fact samples it every frame.
    /// </summary>
    static Slider loadingBar;

    // Builds LoadingScene's screen whenever it opens, as the scene would.
    static void BuildLoadingSceneOnOpen()
    {
        // The handler is attached to a static event, so it stays attached for every later load in
        // the process and acts only on LoadingScene; a fact must call this before anything loads
        // LoadingScene.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name != "LoadingScene")
                return;
            GameObject screen = AppHost.Screen("Loading");
            loadingBar = AppHost.Child<Slider>(screen, "ProgressBar");
            // The bar is handed to the controller before the screen is activated, so it is already
            // set when the controller starts.
            screen.AddComponent<LoadingSceneController>().ProgressBar = loadingBar;
            screen.SetActive(true);
        };
    }

    // The course choice screen: the map's CourseController over three course buttons, the update panel, the requests.
    static CourseItemController[] CourseScreen(out CourseUpdateController update)
    {
        // MyConfig is static, so a config left by an earlier fact would still be set; clearing it
        // makes every course screen start without one.
        GlobalDataHandle.MyConfig = null;
        GameObject screen = AppHost.Screen("CourseChoice");
        AppHost.Child(screen, "Requests").AddComponent<LKConfigRequest>().gameObject.AddComponent<CourseUpdateRequest>();
        // The panel named CourseUpdatePanl starts hidden; the facts treat its becoming active as
        // the sign that a course click got its answer.
        GameObject panel = AppHost.Child(screen, "CourseUpdatePanl");
        panel.SetActive(false);
        update = panel.AddComponent<CourseUpdateController>();
        update.Panel1 = AppHost.Child(panel, "Panel1");
        update.Panel2 = AppHost.Child(panel, "Panel2");
        update.CloseBtn = AppHost.Child<Button>(panel, "Close");
        update.UpdateBtn = AppHost.Child<Button>(update.Panel1, "Update");
        update.BtnTxt = AppHost.Child<Text>(update.UpdateBtn.gameObject, "Text");
        update.ContentText = AppHost.Child<Text>(update.Panel1, "Content");
        update.LoadSli = AppHost.Child<Slider>(update.Panel1, "LoadSli");
        // The slider runs from 0 to 100 instead of Unity's default 0 to 1.
        update.LoadSli.maxValue = 100;
        update.LoadTxt = AppHost.Child<Text>(update.LoadSli.gameObject, "Text");
        update.ContinueBtn = AppHost.Child<Button>(update.Panel2, "Continue");
        update.CancelBtn = AppHost.Child<Button>(update.Panel2, "Cancel");
        GameObject map = AppHost.Child(screen, "Map");
        map.AddComponent<CourseController>();
        // Exactly three buttons, Course1 to Course3, each given its one-based index and the shared
        // update panel; the screen can hide the second and third, as the textbook fact checks.
        CourseItemController[] items = new CourseItemController[3];
        for (int i = 0; i < items.Length; i++)
        {
            Button button = AppHost.Child<Button>(map, "Course" + (i + 1));
            // Each button gets a Text child, where the course name appears.
            AppHost.Child<Text>(button.gameObject, "Text");
            items[i] = button.gameObject.AddComponent<CourseItemController>();
            items[i].courseIndex = i + 1;
            items[i].CourseUpdatePanl = panel;
        }
        screen.SetActive(true);
        // Waits until the first button is active, with a limit of 7 passed to StepUntil; a screen
        // that never shows it fails the fact here instead of at a later click.
        Assert.True(Host.StepUntil(() => items[0].gameObject.activeSelf, 7));
        return items;
    }

    // The course info screen with two piece panels and what addItems adds.
    internal static CourseInfoController CourseInfoScreen(Action<GameObject> addItems = null)
    {
        AppHost.MainCamera();
        GameObject screen = AppHost.Screen("CourseInfo");
        CourseInfoController info = screen.AddComponent<CourseInfoController>();
        info.TitleText = AppHost.Child<Text>(screen, "Title").gameObject;
        info.musicPracticeBtn = AppHost.Child<Button>(screen, "MusicPractice").gameObject;
        info.closeBtn = AppHost.Child<Button>(screen, "Close").gameObject;
        info.PracticeBtn = AppHost.Child<Button>(screen, "Practice").gameObject;
        // Two panels, ScorePanl0 and ScorePanl1, each with a txtScoreTitle text; a course with one
        // piece leaves the second panel hidden.
        for (int i = 0; i < 2; i++)
        {
            GameObject panl = AppHost.Child(screen, "ScorePanl" + i);
            AppHost.Child<Text>(panl, "txtScoreTitle");
            info.ScorePanlList.Add(panl);
        }
        // addItems receives the screen before activation, so any extra children already exist when
        // the controller starts.
        if (addItems != null)
            addItems(screen);
        screen.SetActive(true);
        // One frame runs so the controller has filled in the screen before the caller reads it.
        Host.Step();
        return info;
    }

    // LoadingScene loads the target asynchronously, its bar rising to 1, then the target opens.
    [Fact]
    public void LoadingSceneRaisesItsBarAndOpensTheTarget()
    {
        AppHost.NewScene();
        BuildLoadingSceneOnOpen();
        LoadManager.LoadLoadingScene("CourseInfoScene");
        // After one frame the current scene is LoadingScene, which then loads CourseInfoScene
        // itself.
        Host.Step();
        Assert.Equal("LoadingScene", Host.Scene);
        List<float> values = new List<float>();
        // Records the bar on every frame until the target is current; the next line compares the
        // values with a sorted copy, so 0.3, 0.9, 1 passes and 0.3, 0.2, 1 fails.
        Assert.True(Host.StepUntil(() => { values.Add(loadingBar.value); return Host.Scene == "CourseInfoScene"; }, 5));
        Assert.Equal(values.OrderBy(v => v), values);
        Assert.Equal(1f, values.Last());
    }

    // The log-out tip panel opens and closes; log-out clears the saved user and the selections and opens
    // LoginScene through LoadingScene.
    [Fact]
    public void LogOutClearsTheUserAndOpensLogin()
    {
        AppHost.NewScene();
        // A stored user and non-default selections make the reset to 1 and the empty username
        // visible after log-out.
        GlobalDataHandle.getUserPreferenceUtil.SetUserInfo("xiaoming", "123456");
        GlobalDataHandle.SelectedBook = 2;
        GlobalDataHandle.SelectedCourse = 3;
        GameObject screen = AppHost.Screen("CourseChoice");
        GameObject tip = AppHost.Child(screen, "LoginOutTipPanl");
        tip.SetActive(false);
        Button open = AppHost.Child<Button>(screen, "LoginOut");
        LoginOutController logOut = open.gameObject.AddComponent<LoginOutController>();
        logOut.LoginOutTipPanl = tip;
        logOut.TipCloseBtn = AppHost.Child<Button>(tip, "TipClose");
        logOut.CloseBtn = AppHost.Child<Button>(tip, "Close");
        logOut.LoginOutBtn = AppHost.Child<Button>(tip, "LoginOutBtn");
        screen.SetActive(true);
        BuildLoadingSceneOnOpen();

        // Three rounds, each reopening the tip first: the tip close button, the panel close
        // button, then log-out itself.
        Host.Click(open.gameObject);
        Assert.True(tip.activeSelf);
        Host.Click(logOut.TipCloseBtn.gameObject);
        Assert.False(tip.activeSelf);
        Host.Click(open.gameObject);
        Host.Click(logOut.CloseBtn.gameObject);
        Assert.False(tip.activeSelf);
        Host.Click(open.gameObject);
        Host.Click(logOut.LoginOutBtn.gameObject);
        // A fresh UserPreferenceUtil reads the stored user again, so this checks what was saved;
        // the username comes back as an empty string.
        Assert.Equal(string.Empty, new UserPreferenceUtil().GetUserInfo().username);
        Assert.Equal(1, GlobalDataHandle.SelectedBook);
        Assert.Equal(1, GlobalDataHandle.SelectedCourse);
        // The reset happens within the click, but the scene change shows only after one more
        // frame.
        Host.Step();
        Assert.Equal("LoadingScene", Host.Scene);
        Assert.True(Host.StepUntil(() => Host.Scene == "LoginScene", 5));
    }

    // The user bar shows the logged-in child's name and class from the server and the selected book.
    [Fact]
    public void UserBarShowsTheChildFromTheServerAndTheBook()
    {
        AppHost.NewScene();
        AppHost.LogIn("xiaoming", "123456");
        GlobalDataHandle.CurLoginUser = string.Empty;
        GlobalDataHandle.SelectedBook = 2;
        GameObject screen = AppHost.Screen("TopBtn");
        AppHost.Child(screen, "Requests").AddComponent<UserInfoRequest>();
        TopBtnController bar = screen.AddComponent<TopBtnController>();
        bar.NameText = AppHost.Child<Text>(screen, "Name");
        bar.BookText = AppHost.Child<Text>(screen, "Book");
        bar.ClassText = AppHost.Child<Text>(screen, "Class");
        screen.SetActive(true);

        // Waits for the class text, then checks the name and book texts in the same frame.
        Assert.True(Host.StepUntil(() => bar.ClassText.text == "一年级一班", 7));
        Assert.Equal("姓名：王小明", bar.NameText.text);
        Assert.Equal("第二册", bar.BookText.text);

        // An answer with an error keeps the bar as it was.
        AppHost.Failing("userDataURL", bar.Reload);
        Assert.True(Host.StepUntil(() => Host.Log.Contains("数据请求错误 UserInfoRequest"), 5));
        // One more frame after the error is logged gives the bar time to react; the class text
        // must still be the old one.
        Host.Step();
        Assert.Equal("一年级一班", bar.ClassText.text);
        Assert.Empty(Host.Exceptions);
    }

    // The course buttons show the server's course names and those the book lacks hide; back twice quits.
    [Fact]
    public void CourseButtonsFollowTheServersTextbookAndBackTwiceQuits()
    {
        AppHost.NewScene();
        // Book 2 has only one course, so only the first button stays visible.
        GlobalDataHandle.SelectedBook = 2;
        CourseUpdateController update;
        CourseItemController[] items = CourseScreen(out update);
        Assert.Equal("第一课 八分音符", items[0].transform.Find("Text").GetComponent<Text>().text);
        Assert.False(items[1].gameObject.activeSelf);
        Assert.False(items[2].gameObject.activeSelf);

        // A single Escape leaves the app running; only the second press quits.
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.False(Host.Quitted);
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.True(Host.Quitted);
    }

    // A course not yet on the device shows "下载"; its download is unzipped by the activity into the data folder
    // and CourseInfoScene opens on it.
    [Fact]
    public void NewCourseDownloadsUnzipsAndOpensCourseInfo()
    {
        AppHost.NewScene();
        AppHost.LogIn("xiaoming", "123456");
        GlobalDataHandle.SelectedBook = 2;
        CourseUpdateController update;
        CourseItemController[] items = CourseScreen(out update);
        Host.Click(items[0].gameObject);
        Assert.True(Host.StepUntil(() => update.gameObject.activeSelf, 7));
        Assert.Equal("当前处于WIFI环境下", update.ContentText.text);
        Assert.Equal("下载", update.BtnTxt.text);

        Host.Click(update.UpdateBtn.gameObject);
        // The label switches to the downloading form as soon as the button is clicked, before any
        // frame runs.
        Assert.StartsWith("下载中(", update.LoadTxt.text);
        Assert.True(Host.StepUntil(() => Host.Scene == "CourseInfoScene", 10));
        string data = Application.persistentDataPath;
        // The unzip call is recorded with temp.zip in the data folder as the source and the data
        // folder, with a trailing slash, as the target.
        Assert.Contains(AndroidHost.Calls, c => c.method == "UnzipFile" && (string)c.args[0] == data + "/temp.zip" && (string)c.args[1] == data + "/");
        Assert.True(File.Exists(Path.Combine(data, "Config0201", "Book2Score0101.db")));
        // An info screen built in the opened scene reads the unzipped data, so its title and first
        // piece come from the downloaded course.
        CourseInfoController info = CourseInfoScreen();
        Assert.Equal("第一课 八分音符", info.TitleText.GetComponent<Text>().text);
        Assert.Equal("快乐的八分音符", info.ScorePanlList[0].transform.Find("txtScoreTitle").GetComponent<Text>().text);
        Assert.Equal(1, ConfigDataHandle.Instance.LoadCouseData(2, 1).version);
    }

    // A course newer on the server says "更新"; close hides the panel; during a download it asks first, close
    // again and continue go back, cancel stops the download but not a course click's request; a failed download
    // opens nothing; without network the button only asks to reconnect.
    [Fact]
    public void UpdatePanelCloseContinueCancelAndNetworkStates()
    {
        AppHost.NewScene();
        AppHost.LogIn("xiaoming", "123456");
        GlobalDataHandle.SelectedBook = 1;
        CourseUpdateController update;
        CourseItemController[] items = CourseScreen(out update);
        // Carrier data gives the panel a different wording from the WIFI text checked in the
        // download fact.
        Host.InternetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Host.Click(items[0].gameObject);
        Assert.True(Host.StepUntil(() => update.gameObject.activeSelf, 7));
        Assert.Equal("当前处于数据流量环境下", update.ContentText.text);
        Assert.Equal("更新", update.BtnTxt.text);
        Host.Click(update.CloseBtn.gameObject);
        Assert.False(update.gameObject.activeSelf);

        Host.Click(items[0].gameObject);
        Assert.True(Host.StepUntil(() => update.gameObject.activeSelf, 7));
        // Update, then close during the download, shows the confirm panel Panel2; a second close
        // goes back to Panel1 and hides Panel2; close then continue also returns to Panel1.
        Host.Click(update.UpdateBtn.gameObject);
        Host.Click(update.CloseBtn.gameObject);
        Assert.True(update.Panel2.activeSelf);
        Host.Click(update.CloseBtn.gameObject);
        Assert.True(update.Panel1.activeSelf);
        Assert.False(update.Panel2.activeSelf);
        Host.Click(update.CloseBtn.gameObject);
        Host.Click(update.ContinueBtn.gameObject);
        Assert.True(update.Panel1.activeSelf);
        Host.Click(update.CloseBtn.gameObject);
        // A course click followed at once by cancel: the panel hides, but the click's request
        // still answers within one second and shows the panel again; no scene and no unzip call
        // follow.
        Host.Click(items[0].gameObject);
        Host.Click(update.CancelBtn.gameObject);
        Assert.False(update.gameObject.activeSelf);
        Host.StepFor(1);
        Assert.True(update.gameObject.activeSelf);
        Assert.Equal(string.Empty, Host.Scene);
        Assert.Empty(AndroidHost.Calls);

        // A download the server answers with an error says so, and neither unzips nor opens the course.
        bool opened = false;
        // ShowPanl takes a server-style answer, a number and an optional callback for when the
        // course opens; here the music address points at the failing server, so the download
        // fails.
        update.ShowPanl(JsonMapper.ToObject("{\"result\":1,\"music\":\"" + AppHost.FailingServer + "\"}"), 0, () => opened = true);
        Host.Click(update.UpdateBtn.gameObject);
        Assert.True(Host.StepUntil(() => AppHost.Toast() == "请检查网络连接", 5));
        // Waits half a second more so that any late callback would have set opened.
        Host.StepFor(0.5f);
        Assert.False(opened);
        Assert.Empty(AndroidHost.Calls);

        // With no network the panel shows a warning and the button still reads download; a click
        // only relabels it to reconnect and keeps it visible.
        Host.InternetReachability = NetworkReachability.NotReachable;
        update.gameObject.SetActive(true);
        update.ShowPanl(JsonMapper.ToObject("{\"result\":1,\"music\":\"x\"}"), 0);
        Assert.Equal("网络异常请检查网络", update.ContentText.text);
        Assert.Equal("下载", update.BtnTxt.text);
        Host.Click(update.UpdateBtn.gameObject);
        Assert.Equal("重新连接", update.BtnTxt.text);
        Assert.True(update.UpdateBtn.gameObject.activeSelf);
    }

    // A course click without network toasts and sends nothing; a second click while the request runs is
    // refused; a current course opens CourseInfoScene.
    [Fact]
    public void CourseClickWithoutNetworkOrTwiceIsRefusedAndCurrentCourseOpens()
    {
        AppHost.NewScene();
        AppHost.LogIn("xiaoming", "123456");
        // Course 201 is unzipped beforehand so the first course is already current; SelectedCourse
        // starts at 0, so a value of 1 afterwards shows that the click chose it.
        AppHost.Unzip(201);
        GlobalDataHandle.SelectedBook = 2;
        GlobalDataHandle.SelectedCourse = 0;
        CourseUpdateController update;
        CourseItemController[] items = CourseScreen(out update);
        Host.InternetReachability = NetworkReachability.NotReachable;
        // No network: one click and one frame give the network toast, and half a second later
        // still no scene has opened.
        Host.Click(items[0].gameObject);
        Host.Step();
        Assert.Equal("请检查网络连接", AppHost.Toast());
        Host.StepFor(0.5f);
        Assert.Equal(string.Empty, Host.Scene);

        Host.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // Two clicks in the same frame: the second arrives while the first request is running and
        // is refused with the busy toast.
        Host.Click(items[0].gameObject);
        Host.Click(items[0].gameObject);
        Host.Step();
        Assert.Equal("正在请求数据,请勿重复点击!", AppHost.Toast());
        Assert.True(Host.StepUntil(() => Host.Scene == "CourseInfoScene", 7));
        Assert.Equal(1, GlobalDataHandle.SelectedCourse);
        // A current course opens directly, so the update panel never shows.
        Assert.False(update.gameObject.activeSelf);
    }

    // The course info shows the title and one panel per piece; practice opens NormalPratice through
    // LoadingScene; close and the back key open CourseChoiceScene.
    [Fact]
    public void CourseInfoShowsPiecesPracticeOpensAndCloseReturns()
    {
        AppHost.NewScene();
        GlobalDataHandle.SelectedBook = 1;
        GlobalDataHandle.SelectedCourse = 1;
        BuildLoadingSceneOnOpen();
        CourseInfoController info = CourseInfoScreen();
        // This course has one piece, so only the first panel is active.
        Assert.Equal("第一课 认识中央C", info.TitleText.GetComponent<Text>().text);
        Assert.True(info.ScorePanlList[0].activeSelf);
        Assert.Equal("小小音阶", info.ScorePanlList[0].transform.Find("txtScoreTitle").GetComponent<Text>().text);
        Assert.False(info.ScorePanlList[1].activeSelf);
        Host.Click(info.PracticeBtn);
        Host.Step();
        Assert.Equal("LoadingScene", Host.Scene);
        Assert.True(Host.StepUntil(() => Host.Scene == "NormalPratice", 5));

        // A fresh info screen is built after the practice scene has opened; its close button leads
        // to CourseChoiceScene.
        Host.Click(CourseInfoScreen().closeBtn);
        Host.Step();
        Assert.Equal("CourseChoiceScene", Host.Scene);
        info = CourseInfoScreen();
        // Unity's == treats a destroyed object as null, so info == null shows that the Escape
        // press destroyed the screen along with its scene.
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.True(info == null);
        Assert.Equal("CourseChoiceScene", Host.Scene);
    }
}
