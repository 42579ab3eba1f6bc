/*
 * Exercises the main-scene controllers in the host. Each test starts a fresh scene with
 * AppHost.NewScene and builds only the GameObjects a controller needs, using AppHost.Screen and
 * AppHost.Child. It then activates them, steps frames with Host.Step and checks Host.Scene and
 * component state. Loaded finishes scene changes that pass through LoadingScene: it builds the
 * loading screen and returns the scene that screen opens. Static values such as
 * GlobalDataHandle.SelectedBook and ScrollBgController's fields carry over from one scene to the
 * next, and the map tests rely on this and reset it where they need to.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MainSceneTests
{
    // Runs the loading screen as its scene would and gives the scene it opens.
    internal static string Loaded()
    {
        // Callers must already be in LoadingScene, as after a click that loads through it. The
        // controller gets its slider and its text before the screen is activated, so they are
        // there on its first frame.
        Assert.Equal("LoadingScene", Host.Scene);
        GameObject screen = AppHost.Screen("Loading");
        LoadingSceneController loading = screen.AddComponent<LoadingSceneController>();
        loading.ProgressBar = AppHost.Child<Slider>(screen, "Progress");
        loading.ProgressBarText = AppHost.Child<Text>(screen, "ProgressText");
        screen.SetActive(true);
        // Waits up to 10 seconds of stepped frames for the loading controller to switch scenes,
        // and fails the test if it never does.
        Assert.True(Host.StepUntil(() => Host.Scene != "LoadingScene", 10));
        return Host.Scene;
    }

    static GameObject ButtonWith<T>() where T : Component
    {
        // The screen is named after T and gets its Button before T is added. Activating last lets
        // T start with the Button already in place.
        GameObject button = AppHost.Screen(typeof(T).Name);
        button.AddComponent<Button>();
        button.AddComponent<T>();
        button.SetActive(true);
        return button;
    }

    // Each music theory item shows its item's name or hides itself; a click opens the item's scene.
    [Fact]
    public void MusicTheoryItemsShowTheirNameAndOpenTheirScene()
    {
        AppHost.NewScene();
        // Book 1, course 1 decides what the three items show. Only the first two get names, and
        // the third hides itself.
        GlobalDataHandle.SelectedBook = 1;
        GlobalDataHandle.SelectedCourse = 1;
        GameObject[] items = new GameObject[3];
        CourseTests.CourseInfoScreen(screen =>
        {
            for (int i = 0; i < 3; i++)
            {
                items[i] = AppHost.Child<Button>(screen, "MusicQua" + i).gameObject;
                AppHost.Child<Text>(items[i], "Text");
                items[i].AddComponent<MusicQuaItemController>().itemIndex = i;
            }
        });
        Assert.Equal("音符迷宫", items[0].transform.Find("Text").GetComponent<Text>().text);
        Assert.Equal("认识五线谱", items[1].transform.Find("Text").GetComponent<Text>().text);
        Assert.False(items[2].activeSelf);

        // The second item's scene is not made yet ("sceneName"): its click stays.
        Assert.True(Host.Click(items[1]));
        Host.Step();
        Assert.Equal("", Host.Scene);
        // The first item's click goes through the loading screen, and Loaded follows it on to
        // MazeScene.
        Assert.True(Host.Click(items[0]));
        Host.Step();
        Assert.Equal("MazeScene", Loaded());
    }

    // The story movie plays from its name, or from the downloaded file when it exists.
    [Fact]
    public void MovieButtonPlaysStoryMovieDownloadedFileFirst()
    {
        AppHost.NewScene();
        GlobalDataHandle.SelectedBook = 1;
        // Book 1, course 2 gives the movie name story1-2 and the download folder Config0102, which
        // uses two digits each for book and course.
        GlobalDataHandle.SelectedCourse = 2;
        GameObject button = ButtonWith<MovieBtnController>();
        // No downloaded file exists yet, so this first click plays the movie by its name.
        Host.Click(button);
        string file = Path.Combine(Host.PersistentDataPath, "Config0102", "story1-2.mp4");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        // One byte is written; the second click needs only the file to be present to play it.
        File.WriteAllBytes(file, new byte[1]);
        Host.Click(button);
        Assert.Equal(new[] { "story1-2.mp4", "file://" + Host.PersistentDataPath + "/Config0102/story1-2.mp4" }, Host.Movies);
    }

    static GameObject[] MapImages(float mapX, out GameObject content)
    {
        // The content is placed at mapX before ScrollBgController is added, so the controller sees
        // that position on its first frame. The images start at 0, 2048 and -2048: centre, right
        // and left.
        GameObject screen = AppHost.Screen("Map");
        content = AppHost.Child(screen, "Content");
        content.transform.localPosition = new Vector3(mapX, 0, 0);
        GameObject[] images = new GameObject[3];
        float[] x = { 0, 2048, -2048 };
        for (int i = 0; i < 3; i++)
        {
            images[i] = AppHost.Child<Image>(content, "img" + (i + 1)).gameObject;
            images[i].transform.localPosition = new Vector3(x[i], 0, 0);
        }
        ScrollBgController bg = content.AddComponent<ScrollBgController>();
        bg.img1 = images[0];
        bg.img2 = images[1];
        bg.img3 = images[2];
        // The canvas scales the map to the screen: its images, 2048 apart, are 1024 apart on the screen.
        screen.transform.localScale = new Vector3(0.5f, 0.5f, 1);
        // Activating and stepping once lets the controller lay out the images for the starting
        // position before callers move the content.
        screen.SetActive(true);
        Host.Step();
        return images;
    }

    // The map's three images wrap round as it scrolls either way, and keep their places when the map returns.
    [Fact]
    public void MapImagesWrapAsMapScrollsAndKeepTheirPlacesOnReturn()
    {
        AppHost.NewScene();
        // initPos and curIndex are static, so they survive AppHost.NewScene. initPos is cleared
        // here so state left by earlier tests doesn't decide this layout.
        ScrollBgController.initPos = false;
        GameObject content;
        GameObject[] images = MapImages(0, out content);
        // At -1100 the map is more than half an image (1024) to the left. img3 moves from the left
        // end, -2048, to the right end, 2048 + 2048 = 4096, and curIndex becomes 2.
        content.transform.localPosition = new Vector3(-1100, 0, 0);
        Host.Step();
        Assert.Equal(4096, images[2].transform.localPosition.x);
        Assert.Equal(2, ScrollBgController.curIndex);
        // Scrolling back to 0 returns img3 to -2048 and curIndex to 1, so the wrapping works in
        // both directions.
        content.transform.localPosition = new Vector3(0, 0, 0);
        Host.Step();
        Assert.Equal(-2048, images[2].transform.localPosition.x);
        Assert.Equal(1, ScrollBgController.curIndex);
        content.transform.localPosition = new Vector3(-1100, 0, 0);
        Host.Step();
        Assert.Equal(2, ScrollBgController.curIndex);

        // The map comes back where it was left (CourseController), its images where they were.
        AppHost.NewScene();
        // The new map starts at -1100 with curIndex still 2 from the static state, and its first
        // frame already puts img3 at 4096.
        images = MapImages(-1100, out content);
        Assert.Equal(4096, images[2].transform.localPosition.x);
        // At -4000 the next wrap moves img1 from 0 to beyond img3: 4096 + 2048 = 6144, and
        // curIndex becomes 3.
        content.transform.localPosition = new Vector3(-4000, 0, 0);
        Host.Step();
        Assert.Equal(6144, images[0].transform.localPosition.x);
        Assert.Equal(3, ScrollBgController.curIndex);
    }

    // The rank button opens RankScene unless there; the list has listCount rows and fits them; close goes back.
    [Fact]
    public void RankSceneListsRowsAndClosesToCourseChoice()
    {
        AppHost.NewScene();
        GameObject rank = ButtonWith<RankBtnController>();
        // From another scene the click goes through the loading screen to RankScene.
        Host.Click(rank);
        Host.Step();
        Assert.Equal("RankScene", Loaded());

        GameObject screen = AppHost.Screen("Rank");
        screen.AddComponent<RankController>().closeBtn = AppHost.Child<Button>(screen, "Close").gameObject;
        RectTransform list = AppHost.Child<RectTransform>(screen, "List");
        // Two lists check the row count and the height each sizes itself to. Five rows give 400
        // with the first row at -40, and two rows give 275.
        list.gameObject.AddComponent<RankListController>().listCount = 5;
        RectTransform shortList = AppHost.Child<RectTransform>(screen, "ShortList");
        shortList.gameObject.AddComponent<RankListController>().listCount = 2;
        screen.SetActive(true);
        Host.Step();
        // This rank button is made while already in RankScene, and its click below must not reload
        // the scene.
        rank = ButtonWith<RankBtnController>();
        Assert.Equal(5, list.childCount);
        Assert.Equal(-40, list.GetChild(0).localPosition.y);
        Assert.Equal(400, list.sizeDelta.y);
        Assert.Equal(275, shortList.sizeDelta.y);

        Host.Click(rank);
        Host.Step();
        Assert.Equal("RankScene", Host.Scene);
        // Close loads through the loading screen back to CourseChoiceScene.
        Host.Click(screen.transform.Find("Close").gameObject);
        Host.Step();
        Assert.Equal("CourseChoiceScene", Loaded());
    }

    static GameObject CourseChoiceButton<T>(out GameObject map) where T : Component
    {
        // Builds the course choice screen with its LKConfigRequest, the map with its
        // CourseController, and a Button carrying T. The map is handed out so the test can move it
        // and read where it is restored.
        GameObject screen = AppHost.Screen("CourseChoice");
        AppHost.Child(screen, "Requests").AddComponent<LKConfigRequest>();
        map = AppHost.Child(screen, "Map");
        map.AddComponent<CourseController>();
        GameObject button = AppHost.Child<Button>(screen, "Button").gameObject;
        button.AddComponent<T>();
        screen.SetActive(true);
        Host.Step();
        return button;
    }

    // The homework and sign buttons remember the map's position and open their scene unless there; the back
    // button opens CourseInfoScene.
    [Fact]
    public void SceneButtonsRememberMapPositionAndOpenTheirScene()
    {
        AppHost.NewScene();
        AppHost.LogIn("xiaoming", "123456");
        GameObject map;
        GameObject button = CourseChoiceButton<SignBtnController>(out map);
        // The position is set after the screen's first frame, so it is the one the sign click has
        // to remember.
        map.transform.localPosition = new Vector3(-300, 0, 0);
        Host.Click(button);
        Host.Step();
        // Sign opens its scene directly after one frame, without going through the loading screen.
        Assert.Equal("SignScene", Host.Scene);

        button = CourseChoiceButton<HomeWorkBtnController>(out map);
        // A new course choice screen brings the map back to -300, where it was left before the
        // sign click.
        Assert.Equal(-300, map.transform.localPosition.x);
        map.transform.localPosition = new Vector3(-600, 0, 0);
        Host.Click(button);
        Host.Step();
        Assert.Equal("HomeworkScene", Host.Scene);

        // A homework button outside any course choice screen is clicked while already in
        // HomeworkScene. The scene must not change and no new exception may appear.
        button = ButtonWith<HomeWorkBtnController>();
        int exceptions = Host.Exceptions.Count;
        Host.Click(button);
        Host.Step();
        Assert.Equal("HomeworkScene", Host.Scene);
        Assert.Equal(exceptions, Host.Exceptions.Count);

        CourseChoiceButton<SignBtnController>(out map);
        // The map returns to -600, the place the homework click remembered.
        Assert.Equal(-600, map.transform.localPosition.x);
        button = ButtonWith<BackBtnController>();
        Host.Click(button);
        Host.Step();
        Assert.Equal("CourseInfoScene", Host.Scene);
    }
}
