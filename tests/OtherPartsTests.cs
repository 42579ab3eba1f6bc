/*
 * Checks the smaller parts of the app in the host. IXVETOSounds plays, replaces and stops sounds
 * as AudioSources on a SoundManager object. mazeUIControl walks a role along waypoints and stops
 * at questions, and DriftAnimations and RotationActionController move and rock an object.
 * UIManager, DUIRayIgnore and Tool helpers are called directly. Each test begins with
 * AppHost.NewScene, builds the objects a component needs, steps frames through Host and asserts on
 * what changed. Maze assembles the maze screen for each test, and Screens exposes two UIManager
 * helpers to the test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OtherPartsTests
{
    static AudioSource[] Sounds()
    {
        // Returns an empty array when no SoundManager exists, so a count of zero also covers the
        // case where the manager is gone.
        GameObject manager = GameObject.Find("SoundManager");
        return manager == null ? new AudioSource[0] : manager.GetComponents<AudioSource>();
    }

    // A sound plays from Sounds/ on the kept SoundManager, is removed after the clip's time, and stops by name.
    [Fact]
    public void SoundPlaysIsRemovedWhenDoneAndStopsByName()
    {
        AppHost.NewScene();
        IXVETOSounds.PlaySounds("你真棒", false);
        Host.Step();
        AudioSource source = Sounds().Single();
        Assert.Equal("你真棒", source.clip.name);
        Assert.True(source.isPlaying);
        // Loading another scene leaves the SoundManager and its source in place. The source is
        // removed only once the clip's time has passed, which here is within one second.
        Application.LoadLevel("Other");
        Host.StepFor(0.2f);
        Assert.Single(Sounds());
        Assert.True(Host.StepUntil(() => Sounds().Length == 0, 1));

        IXVETOSounds.PlaySounds("你真棒", false);
        Host.Step();
        // Stopping by name removes the source rather than leaving a stopped one behind.
        IXVETOSounds.StopSpecifiedSound("你真棒");
        Host.Step();
        Assert.Empty(Sounds());

        // A delay holds the sound at its start until the delay is over.
        IXVETOSounds.PlaySounds("你真棒", false, 0.3f);
        Host.StepFor(0.2f);
        // At 0.2 seconds into a 0.3-second delay the source still reports time 0; within the next
        // 0.3 seconds its time advances.
        Assert.Equal(0, Sounds().Single().time);
        Assert.True(Host.StepUntil(() => Sounds().Single().time > 0, 0.3f));
    }

    // Replaying a playing sound adds another source, or replaces the playing one when asked to; another sound
    // asked for meanwhile plays too.
    [Fact]
    public void ReplayingAPlayingSoundAddsOrReplacesIt()
    {
        AppHost.NewScene();
        IXVETOSounds.PlaySounds("你真棒", false);
        Host.Step();
        AudioSource first = Sounds().Single();
        // true replaces the playing sound: the count stays at one, but the source is a new
        // AudioSource.
        IXVETOSounds.PlaySounds("你真棒", true);
        Host.Step();
        AudioSource second = Sounds().Single();
        Assert.NotSame(first, second);
        // false adds a source, so two sources of the same clip play side by side.
        IXVETOSounds.PlaySounds("你真棒", false);
        Host.Step();
        Assert.Equal(2, Sounds().Length);
        // A different clip asked for with true starts playing at once, with no frame stepped, as
        // the last source.
        IXVETOSounds.PlaySounds("请再来一遍", true);
        Assert.Equal("请再来一遍", Sounds().Last().clip.name);
        Assert.True(Sounds().Last().isPlaying);
    }

    /// <summary>
    /// Builds the maze screen with the answers, the game-over panel and the trap hidden. Every
    /// field of mazeUIControl is set before the screen is activated, so the control starts with all
    /// of them in place.
    /// </summary>
    class Maze
    {
        public mazeUIControl control;
        public GameObject role, answerA, answerB, back, retry, trap, gameOver;

        public Maze()
        {
            GameObject screen = AppHost.Screen("Maze");
            role = AppHost.Child(screen, "Role");
            back = AppHost.Child<Button>(screen, "Button_back").gameObject;
            answerA = AppHost.Child<Button>(screen, "AnswerA").gameObject;
            answerB = AppHost.Child<Button>(screen, "AnswerB").gameObject;
            gameOver = AppHost.Child(screen, "GameOver");
            retry = AppHost.Child<Button>(gameOver, "Retry").gameObject;
            trap = AppHost.Child(screen, "Trap1");
            // The trap sits 50 below the third waypoint, (20, 0), where the first question is
            // asked.
            trap.transform.localPosition = new Vector3(20, -50, 0);
            foreach (GameObject go in new[] { answerA, answerB, gameOver, trap })
                go.SetActive(false);
            control = screen.AddComponent<mazeUIControl>();
            // There are eight waypoints. With the default questions the role stops at the third,
            // (20, 0), and the seventh, (40, 20), as the walk test shows.
            control.listWayPoints = new List<Vector2> { new Vector2(0, 0), new Vector2(10, 0), new Vector2(20, 0),
                new Vector2(20, 10), new Vector2(30, 10), new Vector2(40, 10), new Vector2(40, 20), new Vector2(50, 20) };
            control.role = role;
            control.moveSpeed = 300;
            control.btnAnswer1_A = answerA.GetComponent<Button>();
            control.btnAnswer1_B = answerB.GetComponent<Button>();
            control.btnRetry = retry.GetComponent<Button>();
            control.BtnBack = AppHost.Child<Button>(gameOver, "Back");
            control.trap1 = trap;
            control.gameOver = gameOver;
            screen.SetActive(true);
        }
    }

    // The role walks to the question; the right answer walks on to the next one, and after the last one to the
    // last waypoint, where it stops; a right answer on the last waypoint leaves it there.
    [Fact]
    public void MazeRoleWalksToQuestionAndRightAnswerWalksOn()
    {
        AppHost.NewScene();
        Maze maze = new Maze();
        Assert.True(Host.StepUntil(() => maze.answerA.activeSelf, 2));
        Assert.Equal(new Vector3(20, 0, 0), maze.role.transform.position);
        Assert.True(maze.answerB.activeSelf);

        Host.Click(maze.answerA);
        // A right answer hides the answers at once, before any frame is stepped.
        Assert.False(maze.answerB.activeSelf);
        Assert.True(Host.StepUntil(() => maze.answerA.activeSelf, 2));
        Assert.Equal(new Vector3(40, 20, 0), maze.role.transform.position);
        Host.Click(maze.answerA);
        Host.StepFor(0.5f);
        // After the last question the role walks to the final waypoint, (50, 20), and stays there
        // with no answers shown.
        Assert.Equal(new Vector3(50, 20, 0), maze.role.transform.position);
        Assert.False(maze.answerA.activeSelf);
        Assert.Empty(Host.Exceptions);

        AppHost.NewScene();
        maze = new Maze();
        // Here questions holds waypoint indices: 7 puts the only question on the last waypoint.
        // The right answer then has nowhere to walk and must not throw.
        maze.control.questions = new[] { 7 };
        Assert.True(Host.StepUntil(() => maze.answerA.activeSelf, 2));
        Host.Click(maze.answerA);
        Host.StepFor(0.5f);
        Assert.Equal(new Vector3(50, 20, 0), maze.role.transform.position);
        Assert.Empty(Host.Exceptions);
    }

    // The wrong answer shows the trap, the role falls in and the game is over; retry puts it back; back
    // opens the main scene through the loading scene.
    [Fact]
    public void MazeWrongAnswerEndsGameRetryRestartsBackGoesToMain()
    {
        AppHost.NewScene();
        Maze maze = new Maze();
        Assert.True(Host.StepUntil(() => maze.answerB.activeSelf, 2));
        Host.Click(maze.answerB);
        // The wrong answer shows the trap at once; the role then drops to (20, -20) and the
        // game-over panel appears.
        Assert.True(maze.trap.activeSelf);
        Assert.True(Host.StepUntil(() => maze.gameOver.activeSelf, 2));
        Assert.Equal(new Vector3(20, -20, 0), maze.role.transform.position);

        Host.Click(maze.retry);
        Assert.False(maze.gameOver.activeSelf);
        Assert.False(maze.trap.activeSelf);
        // Retry hides both and puts the role at (977, 650), not back on the first waypoint.
        Assert.Equal(new Vector3(977, 650, 0), maze.role.transform.position);

        // Whenever LoadingScene loads, this adds a LoadingSceneController with a Slider, so the
        // load can carry on to the main scene.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == "LoadingScene")
                new GameObject("Loading").AddComponent<LoadingSceneController>().ProgressBar = new GameObject("Bar").AddComponent<Slider>();
        };
        Host.Click(maze.back);
        Host.Step();
        Assert.Equal("LoadingScene", Host.Scene);
        Assert.True(Host.StepUntil(() => Host.Scene == "LoveKeyboardMainScene", 3));
    }

    // The drift stays within its range and moves, at a fractional speed too; the rocking goes up to its maximum
    // and back.
    [Fact]
    public void DriftStaysInRangeAndRockingGoesUpAndBack()
    {
        AppHost.NewScene();
        GameObject go = new GameObject("Cloud");
        go.transform.localPosition = new Vector3(100, 100, 0);
        // The drift may move the cloud at most 3 either way from (100, 100).
        DriftAnimations drift = go.AddComponent<DriftAnimations>();
        drift.RangeX = 3;
        drift.RangeY = 3;
        RotationActionController rock = go.AddComponent<RotationActionController>();
        rock.maxRotation = 0.03f;
        HashSet<Vector3> places = new HashSet<Vector3>();
        float top = 0;
        bool back = false;
        // Each frame records the cloud's place and the highest rotation z seen so far. back turns
        // true once z falls to 0 or below after having been positive. Stepping stops once the rock
        // has returned and more than two places have been seen, or after 4 seconds.
        Host.StepUntil(() =>
        {
            places.Add(go.transform.localPosition);
            top = Mathf.Max(top, go.transform.localRotation.z);
            back |= top > 0 && go.transform.localRotation.z <= 0;
            return back && places.Count > 2;
        }, 4);
        Assert.True(places.Count > 2);
        Assert.All(places, p => Assert.True(System.Math.Abs(p.x - 100) <= 3 && System.Math.Abs(p.y - 100) <= 3));
        // z is the quaternion component, not degrees. The range lets the rock pass 0.03 by up to
        // half as much again.
        Assert.InRange(top, 0.03f, 0.045f);
        Assert.True(back);

        // At a fractional speed it still lands on a target (a whole offset from its start) and goes on.
        drift.speed = 0.3f;
        Vector3 from = go.transform.localPosition;
        Assert.True(Host.StepUntil(() =>
        {
            Vector3 p = go.transform.localPosition;
            return p != from && p.x == Mathf.RoundToInt(p.x) && p.y == Mathf.RoundToInt(p.y);
        }, 4));
    }

    /// <summary>
    /// Wraps two UIManager helpers so the test can call them through this subclass.
    /// </summary>
    class Screens : UIManager
    {
        public void Load(GameObject button, string scene) { LoadToSpecificScene(button, scene); }
        public void Open(GameObject go) { OpenSpecificChildUI(go); }
    }

    // Rays pass through; screens are enabled, disabled and opened; this machine's IPv4 address; files checked.
    [Fact]
    public void SmallHelpersWork()
    {
        AppHost.NewScene();
        GameObject panel = new GameObject("Panel");
        // IsRaycastLocationValid returns false, so rays pass through the panel to whatever lies
        // behind it.
        Assert.False(panel.AddComponent<DUIRayIgnore>().IsRaycastLocationValid(new Vector2(1, 1), Camera.main));

        Screens ui = new GameObject("UI").AddComponent<Screens>();
        Collider collider = panel.AddComponent<Collider>();
        // false only disables the collider, true also deactivates the object, and MakeUIValid
        // undoes both.
        ui.MakeUIInvalid(panel, false);
        Assert.False(collider.enabled);
        Assert.True(panel.activeSelf);
        ui.MakeUIInvalid(panel, true);
        Assert.False(panel.activeSelf);
        ui.MakeUIValid(panel);
        Assert.True(panel.activeSelf && collider.enabled);
        GameObject child = new GameObject("Child");
        child.SetActive(false);
        ui.Open(child);
        Assert.True(child.activeSelf);
        // Loading a scene disables the button's collider at once, and after one frame the host is
        // in LoadingScene.
        ui.Load(panel, "MusicScene");
        Assert.False(collider.enabled);
        Host.Step();
        Assert.Equal("LoadingScene", Host.Scene);

        // GetIP must give an IPv4 address held by one of this machine's network interfaces.
        string ip = Tool.GetIP();
        Assert.Equal(System.Net.Sockets.AddressFamily.InterNetwork, IPAddress.Parse(ip).AddressFamily);
        Assert.Contains(ip, NetworkInterface.GetAllNetworkInterfaces()
            .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address.ToString()));

        string file = Path.Combine(Application.persistentDataPath, "a.txt");
        // CheckFile tests only whether the file is present: an empty file counts.
        Assert.False(Tool.CheckFile(file));
        File.WriteAllText(file, "");
        Assert.True(Tool.CheckFile(file));
    }
}
