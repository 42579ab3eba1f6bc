/*
 * Checks the homework list, the daily sign-in calendar and the request components against the
 * AppHost test server. Screen builders create the named children and wire controller fields the
 * way a scene would, then activate the screen. Facts log in a user and step frames through Host
 * until an answer shows. They then inspect texts and active states, along with the server's
 * recorded uploads, sign-ins and practice counts. AppHost.Failing makes one named URL answer with
 * an error during an action, which the facts use to check that a failed answer leaves the screen
 * unchanged and lets the next request go out.
 */
using System;
using System.Globalization;
using System.IO;
using LitJson;
using Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HomeworkTests
{
    // The homework screen as its scene builds it: the requests it uses, the list content, its buttons and the
    // course update panel; activated.
    static HomeworkController HomeworkScreen()
    {
        GameObject screen = AppHost.Screen("Homework");
        GameObject requests = AppHost.Child(screen, "Requests");
        requests.AddComponent<HomeworkUpdateRequest>();
        requests.AddComponent<CourseUpdateRequest>();
        requests.AddComponent<LKConfigRequest>();
        HomeworkController home = screen.AddComponent<HomeworkController>();
        // Content is created as a RectTransform because the list fact reads its height after the
        // rows are added.
        home.Content = AppHost.Child<RectTransform>(screen, "Content").gameObject;
        home.CloseBtn = AppHost.Child<Button>(screen, "Close");
        home.UpdataBtn = AppHost.Child<Button>(screen, "Refresh");
        home.CourseUpdatePanl = AppHost.Child(screen, "CourseUpdatePanl");
        home.CourseUpdatePanl.SetActive(false);
        screen.SetActive(true);
        return home;
    }

    /// <summary>
    /// Returns the Text of a named child of a list row; a missing child or Text component throws
    /// and fails the fact.
    /// </summary>
    static string Text(Transform item, string child)
    {
        return item.Find(child).GetComponent<Text>().text;
    }

    // The list shows the server's homework (name, dates, progress, tick when done); refresh asks again.
    [Fact]
    public void HomeworkListShowsServerHomeworkAndRefreshAsksAgain()
    {
        AppHost.NewScene();
        AppHost.LogIn("xiaogang", "112233");
        HomeworkController home = HomeworkScreen();
        Transform content = home.Content.transform;
        // The list is ready when Content holds three rows.
        Assert.True(Host.StepUntil(() => content.childCount == 3, 5));
        Transform first = content.GetChild(0);
        Transform second = content.GetChild(1);
        Assert.Equal("小小音阶", Text(first, "NameText"));
        Assert.Equal("2025-06-02", Text(first, "BeginText"));
        Assert.Equal("2025-06-08", Text(first, "EndText"));
        Assert.Equal("0/3", Text(first, "ProText"));
        Assert.False(first.Find("bg").gameObject.activeSelf);
        // The second row's tick bgGou starts hidden; it shows after the upload below.
        Assert.False(second.Find("bgGou").gameObject.activeSelf);
        // Content is 240 high for these three rows.
        Assert.Equal(240f, content.GetComponent<RectTransform>().sizeDelta.y);

        // An upload by this user for homework 2 is added on the server, so the refreshed list
        // shows the second row as done.
        AppHost.Server.Uploads.Add(new Upload { username = "xiaogang", homeworkId = 2 });
        Assert.True(Host.Click(home.UpdataBtn.gameObject));
        // Refresh destroys the old rows, and Unity's == reports a destroyed row as null; waiting
        // for that and for three rows again makes sure row 1 is read from the new list.
        Assert.True(Host.StepUntil(() => second == null && content.childCount == 3, 5));
        second = content.GetChild(1);
        Assert.Equal("1/1", Text(second, "ProText"));
        Assert.True(second.Find("bgGou").gameObject.activeSelf);

        // A refresh the server answers with an error keeps the list.
        AppHost.Failing("homeworkURL", () => Host.Click(home.UpdataBtn.gameObject));
        Assert.True(Host.StepUntil(() => Host.Log.Contains("数据请求错误 HomeUpdateRequest"), 5));
        Host.Step();
        Assert.Equal(3, content.childCount);
        Assert.Empty(Host.Exceptions);
    }

    // A click on an item of a current course checks for updates and opens its practice.
    [Fact]
    public void HomeworkClickOnCurrentCourseOpensPractice()
    {
        AppHost.NewScene();
        AppHost.LogIn("xiaogang", "112233");
        // Course 201 is unzipped beforehand so the clicked item's course is already current and no
        // update panel is needed.
        AppHost.Unzip(201);
        HomeworkController home = HomeworkScreen();
        bool configured = false;
        // The config is requested directly, and the wait covers both the config and the list, so
        // the click finds both ready.
        UnitySingleton<LKConfigRequest>.Instance.Request(data => configured = true);
        Transform content = home.Content.transform;
        Assert.True(Host.StepUntil(() => configured && content.childCount == 3, 5));

        // Host.Click returns whether the click landed; the third row is the one for homework 3, as
        // checked below.
        Assert.True(Host.Click(content.GetChild(2).Find("Btn").gameObject));
        Assert.True(Host.StepUntil(() => Host.Scene == "LoadingScene", 5));
        // The click stores the item's book 2, course 1, first piece and homework 3 before
        // LoadingScene heads for NormalPratice.
        Assert.Equal(2, GlobalDataHandle.SelectedBook);
        Assert.Equal(1, GlobalDataHandle.SelectedCourse);
        Assert.Equal(0, GlobalDataHandle.SelectedMusicIndex);
        Assert.Equal(3, GlobalDataHandle.SelectedMusicNotice.homeworkID);
        Assert.Equal("NormalPratice", MainSceneTests.Loaded());
    }

    static SignController SignScreen()
    {
        GameObject screen = AppHost.Screen("Sign");
        GameObject requests = AppHost.Child(screen, "Requests");
        requests.AddComponent<DailySignRequest>();
        requests.AddComponent<DailySignHistoryRequest>();
        SignController sign = screen.AddComponent<SignController>();
        sign.LeftBtn = AppHost.Child<Button>(screen, "Left");
        sign.RightBtn = AppHost.Child<Button>(screen, "Right");
        sign.SignBtn = AppHost.Child<Button>(screen, "Sign");
        sign.CloseBtn = AppHost.Child<Button>(screen, "Close");
        sign.DateTxt = AppHost.Child<Text>(screen, "Date");
        sign.MonTxt = AppHost.Child<Text>(screen, "Mon");
        // 42 day cells, six rows of seven, each with a number text and a SignPanl mark.
        for (int i = 0; i < 42; i++)
        {
            GameObject day = AppHost.Child(screen, "Day" + i);
            AppHost.Child<Text>(day, "NumTxt");
            AppHost.Child(day, "SignPanl");
            sign.DayPanlList.Add(day);
        }
        screen.SetActive(true);
        // One frame lets the controller draw the current month before the facts read it.
        Host.Step();
        return sign;
    }

    static void AssertMonth(SignController sign, DateTime month)
    {
        // DayOfWeek counts Sunday as 0, so the first day goes in that column and cells before it
        // or after the last day stay hidden; a 30-day month starting Tuesday (2) shows cells 2 to
        // 31, numbered 1 to 30.
        int first = (int)month.DayOfWeek;
        int days = DateTime.DaysInMonth(month.Year, month.Month);
        Assert.Equal(month.Year + "年" + month.Month + "月/", sign.DateTxt.text);
        // The month name is compared in the invariant culture, so the system locale has no effect.
        Assert.Equal(month.ToString("MMMM", CultureInfo.InvariantCulture), sign.MonTxt.text);
        for (int i = 0; i < 42; i++)
        {
            bool shown = i >= first && i < first + days;
            Assert.Equal(shown, sign.DayPanlList[i].activeSelf);
            if (shown)
                Assert.Equal((i - first + 1).ToString(), sign.DayPanlList[i].transform.Find("NumTxt").GetComponent<Text>().text);
        }
    }

    // The calendar is right for every month of four years back (so a leap February), across year ends both ways.
    [Fact]
    public void SignCalendarIsRightForEveryMonthAcrossYears()
    {
        AppHost.NewScene();
        AppHost.LogIn("xiaohong", "654321");
        SignController sign = SignScreen();
        DateTime month = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        // Checks, then steps back, 49 times: months 0 to 48 back are checked and the screen ends
        // 49 back; the second loop steps forward first, so it checks 48 back up to the current
        // month.
        for (int i = 0; i < 49; i++, month = month.AddMonths(-1))
        {
            AssertMonth(sign, month);
            Host.Click(sign.LeftBtn.gameObject);
        }
        for (int i = 0; i < 49; i++)
        {
            Host.Click(sign.RightBtn.gameObject);
            month = month.AddMonths(1);
            AssertMonth(sign, month);
        }
    }

    // Signing in marks today from the server's history; a second history request while one runs is refused;
    // without network the sign-in toasts and sends nothing.
    [Fact]
    public void SignInMarksTodayFromServerHistory()
    {
        AppHost.NewScene();
        AppHost.LogIn("xiaohong", "654321");
        SignController sign = SignScreen();
        // Right, clicked just after the screen opens, meets the first history request still
        // running and is refused with the busy toast.
        Host.Click(sign.RightBtn.gameObject);
        Host.Step();
        Assert.Equal("正在请求数据,请勿重复点击!", AppHost.Toast());
        Host.Click(sign.LeftBtn.gameObject);
        Assert.True(Host.StepUntil(() => Host.Log.Contains("Success DailySignHistoryRequest"), 5));

        Host.InternetReachability = NetworkReachability.NotReachable;
        Host.Click(sign.SignBtn.gameObject);
        Host.Step();
        Assert.Equal("请检查网络连接", AppHost.Toast());
        // Without network the sign-in reaches nothing on the server.
        Assert.Empty(AppHost.Server.SignIns("xiaohong"));

        Host.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        DateTime today = DateTime.Now;
        // Today's cell is the weekday of the 1st plus the day minus 1; a month starting Wednesday
        // (3) gives cell 12 on the 10th.
        GameObject mark = sign.DayPanlList[(int)today.AddDays(1 - today.Day).DayOfWeek + today.Day - 1].transform.Find("SignPanl").gameObject;
        Assert.False(mark.activeSelf);
        Host.Click(sign.SignBtn.gameObject);
        Assert.True(Host.StepUntil(() => mark.activeSelf, 5));
        // Exactly one sign-in is stored, dated today as yyyy-MM-dd.
        Assert.Equal(today.ToString("yyyy-MM-dd"), Assert.Single(AppHost.Server.SignIns("xiaohong")));

        // A month the server answers with an error lets the next month be asked at once.
        AppHost.Failing("signHistoryURL", () => Host.Click(sign.LeftBtn.gameObject));
        Assert.True(Host.StepUntil(() => Host.Log.Contains("数据请求错误 DailySignHistoryRequest"), 5));
        Host.Click(sign.RightBtn.gameObject);
        Assert.True(Host.StepUntil(() => mark.activeSelf, 5));
        Assert.Empty(Host.Exceptions);
    }

    // A practice is reported to the server, which counts it, and its answer is handed back.
    [Fact]
    public void PracticeIsReportedToServer()
    {
        AppHost.NewScene();
        AppHost.LogIn("xiaoming", "123456");
        new GameObject("Requests").AddComponent<MusicPracticeRequest>();
        int before = AppHost.Server.PracticeCount("xiaoming");
        JsonData answer = null;
        UnitySingleton<MusicPracticeRequest>.Instance.Request(data => answer = data);
        Assert.True(Host.StepUntil(() => answer != null, 5));
        // The answer's state is 1, and the server's count goes up by exactly one.
        Assert.Equal("1", answer["state"].ToString());
        Assert.Equal(before + 1, AppHost.Server.PracticeCount("xiaoming"));
    }

    // A request the server answers with an error page calls back with null, and takes the
    // next request at once.
    [Theory]
    [InlineData("checkVesionUrl")]
    [InlineData("logingURL")]
    [InlineData("lkConfigUrl")]
    [InlineData("courseUpdateUrl")]
    [InlineData("homeworkUploadURL")]
    [InlineData("signURL")]
    [InlineData("practiceMusicURL")]
    public void ErrorAnswerCallsBackWithNull(string url)
    {
        AppHost.NewScene();
        GameObject requests = new GameObject("Requests");
        // A 4-byte file at record.mp3 gives the upload request a file to send.
        string mp3 = Path.Combine(Host.PersistentDataPath, "record.mp3");
        File.WriteAllBytes(mp3, new byte[4]);
        int answers = 0;
        // Back adds 1 for a null answer and 9 for any other, so a real answer overshoots and the
        // wait for exactly 1 or 2 times out.
        void Back(JsonData data) { answers += data == null ? 1 : 9; }
        Action request = null;
        switch (url)
        {
            case "checkVesionUrl": requests.AddComponent<CheckVesionRequest>(); request = () => UnitySingleton<CheckVesionRequest>.Instance.Request("android", "", 2, Back); break;
            case "logingURL": requests.AddComponent<LoginRequest>(); request = () => UnitySingleton<LoginRequest>.Instance.Request("xiaoming", "123456", Back); break;
            case "lkConfigUrl": requests.AddComponent<LKConfigRequest>(); request = () => UnitySingleton<LKConfigRequest>.Instance.Request(Back); break;
            case "courseUpdateUrl": requests.AddComponent<CourseUpdateRequest>(); request = () => UnitySingleton<CourseUpdateRequest>.Instance.Request(201, 0, Back); break;
            case "homeworkUploadURL": requests.AddComponent<HomeworeUploadRequest>(); request = () => UnitySingleton<HomeworeUploadRequest>.Instance.Request(1, "commit", 0, mp3, Back); break;
            case "signURL": requests.AddComponent<DailySignRequest>(); request = () => UnitySingleton<DailySignRequest>.Instance.Request(Back); break;
            case "practiceMusicURL": requests.AddComponent<MusicPracticeRequest>(); request = () => UnitySingleton<MusicPracticeRequest>.Instance.Request(Back); break;
        }
        // Two requests in a row inside Failing: the second must also call back, so a failed
        // request cannot leave the component busy.
        AppHost.Failing(url, () =>
        {
            request();
            Assert.True(Host.StepUntil(() => answers == 1, 5));
            request();
            Assert.True(Host.StepUntil(() => answers == 2, 5));
        });
        // No exception may escape from either error answer.
        Assert.Empty(Host.Exceptions);
    }
}
