/*
 * Drives the free-practice screen. Practice builds it as its scene does, filling each public
 * GameObject or Component field of PraticeControl with a child of the same name, then unpacks the
 * course and connects the piano. Play feeds timed key messages to the key receiver, and Marks
 * reads the outcome from the note marks' sprites. Right and Left hold the piece's keys and are
 * also read by ScorePracticeTests. Every test ends by checking that no exception was raised.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PracticeTests
{
    // Book1Score0101's keys (keyValue) on each of its 16 beats: right hand, left hand (0: a rest).
    internal static readonly int[] Right = { 40, 42, 44, 45, 47, 45, 44, 42, 40, 44, 47, 44, 42, 44, 42, 40 };
    /// <summary>
    /// Together the hands have 31 notes, 16 right and 15 left. That matches the marks on the page
    /// and the right plus wrong counts in the homework test.
    /// </summary>
    internal static readonly int[] Left = { 28, 32, 35, 32, 23, 27, 30, 27, 28, 32, 35, 32, 23, 27, 28, 0 };

    // NormalPratice for the book's course 1, piece 1 as its scene holds it, the course downloaded from the server and
    // unzipped into the data folder as the activity leaves it, and the piano connected.
    static PraticeControl Practice(MusicNotice notice, int book = 1)
    {
        AppHost.NewScene();
        // The course number is book × 100 + 1, e.g. 101 for book 1 and 201 for book 2.
        AppHost.Unzip(book * 100 + 1);
        GlobalDataHandle.SelectedBook = book;
        GlobalDataHandle.SelectedCourse = 1;
        GlobalDataHandle.SelectedMusicIndex = 0;
        // Null for free practice; the homework test passes its own notice.
        GlobalDataHandle.SelectedMusicNotice = notice;
        GameObject screen = AppHost.Screen("NormalPratice");
        AppHost.Child<SynthUtil>(screen, "SynthUtil");
        AppHost.Child<KbdReciver>(screen, "KbdReciver");
        AppHost.Child<AudioSource>(screen, "accompaniment");
        AppHost.Child(screen, "noteObjects");
        AppHost.Child(screen, "scrollContent");
        AppHost.Child(screen, "Requests").AddComponent<HomeworeUploadRequest>();
        GameObject prefabs = AppHost.Child(screen, "Prefabs");
        // Kept inactive so the templates under it show nothing and run no scripts; notes are
        // copies of them.
        prefabs.SetActive(false);
        GameObject controller = AppHost.Child(screen, "PraticeControl");
        PraticeControl practice = controller.AddComponent<PraticeControl>();
        // GetFields() yields the public fields. A GameObject field gets a child named after it,
        // and a Component field gets a new child carrying that component; a Button also gets an
        // Image because tests read its sprite. Array fields such as start1Arr match neither case
        // and are filled below.
        foreach (FieldInfo field in typeof(PraticeControl).GetFields())
        {
            if (field.FieldType == typeof(GameObject))
                field.SetValue(practice, AppHost.Child(screen, field.Name));
            else if (typeof(Component).IsAssignableFrom(field.FieldType))
            {
                GameObject go = AppHost.Child(screen, field.Name);
                if (field.FieldType == typeof(Button))
                    go.AddComponent<Image>();
                field.SetValue(practice, go.AddComponent(field.FieldType));
            }
        }
        practice.start1Arr = new Image[8];
        for (int i = 0; i < 8; i++)
            practice.start1Arr[i] = AppHost.Child<Image>(screen, "start1_" + i);
        // The end panel's text, which tests find by the name "info".
        AppHost.Child<Text>(practice.endInfoObj, "info");
        practice.notePrefab = AppHost.Child(prefabs, "note");
        practice.notePrefab.tag = "PlayNoteTag";
        practice.notePrefab.AddComponent<NoteObject>();
        practice.noteMarkPrefab = AppHost.Child(prefabs, "noteMark");
        practice.noteMarkPrefab.tag = "PlayNoteTag";
        // Tests read each mark's verdict from this Image's sprite.
        practice.noteMarkPrefab.AddComponent<NoteMark>().img = practice.noteMarkPrefab.AddComponent<Image>();
        // Activating and stepping one frame runs the screen's start-up before the piano connects.
        screen.SetActive(true);
        Host.Step();
        // The piano connects as Bluetooth through the usual callback.
        GameObject.Find("CommonInformation").SendMessage("BleConnectListener", "true");
        return practice;
    }

    // The pupil at the piano: from the first beat (the start button comes back after the count-in) presses the keys
    // of the chosen hands 100 ms into each beat (120 bpm; the score's clock starts 150 ms late) and lets them go 200 ms later.
    static void Play(PraticeControl practice, bool right, bool left)
    {
        // The start button is disabled during the count-in; playing begins once it is enabled
        // again.
        Assert.True(Host.StepUntil(() => practice.btnStart.enabled, 8));
        GameObject piano = GameObject.Find("KbdReciver");
        Stopwatch clock = Stopwatch.StartNew();
        for (int beat = 0; beat < 16; beat++)
        {
            // Holds a leading comma per key of the chosen hands. Beat 0 with both hands gives
            // ",40,28", and beat 15 gives ",40" because its left-hand 0 is a rest.
            string keys = (right ? "," + Right[beat] : "") + (left && Left[beat] > 0 ? "," + Left[beat] : "");
            foreach (string state in new[] { "1", "0" })
            {
                // Press time in ms from the start: 250 + beat × 500, with the release 200 later.
                // Beat 0 is pressed at 250 and released at 450; beat 1 is pressed at 750.
                long at = 250 + beat * 500 + (state == "1" ? 0 : 200);
                // The wait's result is not checked, so a late frame only delays the message.
                Host.StepUntil(() => clock.ElapsedMilliseconds >= at, 2);
                if (keys != "")
                    piano.SendMessage("GetKeyboardMessage", string.Join("", keys.Split(',').Skip(1).Select(k => state + "," + k + ",")));
            }
        }
    }

    static string Sprite(Component c)
    {
        return c.GetComponent<Image>().sprite.name;
    }

    // The sprites of the note marks on the score's pages.
    static List<string> Marks(PraticeControl practice)
    {
        // Walks every page of the score panel and every mark on it; a mark with no sprite is
        // listed as an empty string, so it still counts.
        var marks = new List<string>();
        Transform panel = practice.ImagePanl.transform;
        for (int page = 0; page < panel.childCount; page++)
            for (int i = 0; i < panel.GetChild(page).childCount; i++)
            {
                Image img = panel.GetChild(page).GetChild(i).GetComponent<NoteMark>().img;
                marks.Add(img.sprite == null ? "" : img.sprite.name);
            }
        return marks;
    }

    // Practice counts in, follows the audio clock, marks every note from the piano's keys and ends with the
    // all-right message; played again with no keys it ends with the other one.
    [Fact]
    public void PracticeMarksKeysAndEndsWithItsMessage()
    {
        PraticeControl practice = Practice(null);
        Assert.Equal("小小音阶", GameObject.Find("txtTitle").GetComponent<Text>().text);
        Assert.Equal(1, practice.ImagePanl.transform.childCount);
        // 31 marks on one page, one per note in Right and Left.
        Assert.Equal(31, Marks(practice).Count);

        Host.Click(practice.btnStart.gameObject);
        // At start all count-in images show and the accompaniment plays.
        Assert.True(practice.start1Arr.All(i => i.gameObject.activeSelf));
        Assert.True(GameObject.Find("accompaniment").GetComponent<AudioSource>().isPlaying);
        Play(practice, true, true);
        Assert.True(Host.StepUntil(() => practice.endInfoObj.activeSelf, 3));
        Assert.DoesNotContain(practice.start1Arr, i => i.gameObject.activeSelf);
        Assert.Equal("哇 ！你好棒！\n全部都答对了！", GameObject.Find("info").GetComponent<Text>().text);
        Assert.True(Marks(practice).All(m => m == "correct"));

        // Replay hides the end panel and runs the count-in again, disabling start until it ends.
        Host.Click(practice.btnReplay.gameObject);
        Assert.True(Host.StepUntil(() => !practice.btnStart.enabled, 2));
        Assert.False(practice.endInfoObj.activeSelf);
        // With no keys pressed, every mark ends wrong and the other end message shows.
        Play(practice, false, false);
        Assert.True(Host.StepUntil(() => practice.endInfoObj.activeSelf, 3));
        Assert.Equal("你真棒！", GameObject.Find("info").GetComponent<Text>().text);
        Assert.True(Marks(practice).All(m => m == "wrong"));
        Assert.Empty(Host.Exceptions);
    }

    // Without a piano start only asks for one; stop, pause and resume, the accompaniment and metronome
    // switches and back do what their buttons say.
    [Fact]
    public void PracticeButtonsStopPauseSwitchAndGoBack()
    {
        PraticeControl practice = Practice(null);
        AudioSource audio = GameObject.Find("accompaniment").GetComponent<AudioSource>();
        Assert.Equal("节拍器-关闭", Sprite(practice.btnMetro));
        Host.Click(practice.btnMetro.gameObject);
        Assert.Equal("节拍器", Sprite(practice.btnMetro));
        Host.Click(practice.btnAccompanimentState.gameObject);
        Assert.Equal("伴奏-关闭", Sprite(practice.btnAccompanimentState));
        Assert.True(audio.mute);
        Host.Click(practice.btnAccompanimentState.gameObject);
        Assert.False(audio.mute);

        // With the type cleared on the field, the start click only toasts and no audio starts.
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;
        Host.Click(practice.btnStart.gameObject);
        Host.Step();
        Assert.Equal("请先返回主界面连接钢琴", AppHost.Toast());
        Assert.False(audio.isPlaying);
        GameObject.Find("CommonInformation").SendMessage("BleConnectListener", "true");

        // During practice, stop is live and playback is hidden.
        Host.Click(practice.btnStart.gameObject);
        Assert.Equal("停止-滑动", Sprite(practice.btnStop));
        Assert.False(practice.btnPlayback.gameObject.activeSelf);
        Assert.True(Host.StepUntil(() => practice.btnStart.enabled, 8));
        Assert.Equal("暂停-滑动", Sprite(practice.btnStart));
        Host.Click(practice.btnStart.gameObject);
        Assert.False(audio.isPlaying);
        Assert.Equal("开始-滑动", Sprite(practice.btnStart));
        // While paused, the audio clock stays where it stopped across 0.3 s of frames.
        float paused = audio.time;
        Host.StepFor(0.3f);
        Assert.Equal(paused, audio.time);
        Host.Click(practice.btnStart.gameObject);
        Assert.True(audio.isPlaying);
        Assert.Equal("暂停-滑动", Sprite(practice.btnStart));

        // Stop turns the audio off and disables stop. Start returns to its start sprite, playback
        // shows again and the elapsed time resets to 00:00.
        Host.Click(practice.btnStop.gameObject);
        Assert.False(audio.isPlaying);
        Assert.False(practice.btnStop.enabled);
        Assert.Equal("开始-滑动", Sprite(practice.btnStart));
        Assert.Equal("停止-关闭", Sprite(practice.btnStop));
        Assert.True(practice.btnPlayback.gameObject.activeSelf);
        Assert.Equal("00:00", practice.txtTimeElapse.text);

        Host.Click(practice.btnBack.gameObject);
        Host.Step();
        Assert.Equal("CourseInfoScene", Host.Scene);
        Assert.Empty(Host.Exceptions);
    }

    // The demonstration plays the piece (book 2's, of two rows) with the accompaniment and no keys, every note
    // marked by itself, and comes back to practice by itself.
    [Fact]
    public void DemonstrationPlaysWithoutInputAndEndsByItself()
    {
        PraticeControl practice = Practice(null, 2);
        AudioSource audio = GameObject.Find("accompaniment").GetComponent<AudioSource>();
        Host.Click(practice.btnPlayback.gameObject);
        Assert.Equal("停止示范", Sprite(practice.btnPlayback));
        Assert.False(practice.panelPlay.activeSelf);
        Assert.True(audio.isPlaying);
        // The correct count is read every frame and its highest value is kept; no frame may show a
        // wrong mark.
        int marked = 0;
        Assert.True(Host.StepUntil(() =>
        {
            List<string> marks = Marks(practice);
            Assert.DoesNotContain("wrong", marks);
            marked = Math.Max(marked, marks.Count(m => m == "correct"));
            return practice.panelPlay.activeSelf;
        }, 25));
        // Book 2's piece has 55 notes, all marked correct during the demonstration.
        Assert.Equal(55, marked);
        Assert.Equal("示范", Sprite(practice.btnPlayback));
        Assert.True(practice.panelSound.activeSelf);
        Assert.False(audio.isPlaying);
        Assert.False(practice.endInfoObj.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    // Homework practice records while it plays, ends with the right and wrong counts, the recording's arrival
    // enables commit, commit uploads it and shows the new progress, and back goes to the homework list.
    [Fact]
    public void HomeworkRecordsCountsAndCommitsTheRecording()
    {
        AppHost.NewScene();
        // The upload is filed under this user, as the server check below expects.
        AppHost.LogIn("xiaoming", "123456");
        // A homework notice for homework 1, to be done 3 times.
        var notice = new MusicNotice { type = PRATICE_TYPE.HOMEWORK, homeworkID = 1, name = "小小音阶", times = 3, book = 1, course = 1, index = 1 };
        PraticeControl practice = Practice(notice);
        Assert.False(practice.btnPlayback.gameObject.activeSelf);
        Assert.Equal("《小小音阶》", practice.txtScoreTitle.text);

        Host.Click(practice.btnStart.gameObject);
        Host.Step();
        // Start also starts recording into the persistent data path.
        Assert.Contains(AndroidHost.Calls, c => c.method == "MicrophoneRecordStart" && (string)c.args[0] == Host.PersistentDataPath);
        // Only the right hand plays, so its 16 notes count as right and the 15 left-hand notes as
        // wrong.
        Play(practice, true, false);
        Assert.True(Host.StepUntil(() => practice.homeworkEnd.activeSelf, 3));
        Assert.Contains(AndroidHost.Calls, c => c.method == "MicrophoneRecordStop");
        Assert.Equal("16", practice.txtRight.text);
        Assert.Equal("15", practice.txtWrong.text);
        Assert.True(practice.txtMp3Saving.gameObject.activeSelf);
        Assert.False(practice.btnCommit.gameObject.activeSelf);

        string record = Path.Combine(Host.PersistentDataPath, "record.mp3");
        // A four-byte recording, so the upload checked below carries 4 bytes.
        File.WriteAllBytes(record, new byte[] { 0xFF, 0xFB, 0x10, 0xC0 });
        // The recording's arrival hides the saving text and makes commit clickable.
        practice.gameObject.SendMessage("RecordListener", record);
        Assert.False(practice.txtMp3Saving.gameObject.activeSelf);
        Assert.True(Host.Click(practice.btnCommit.gameObject));
        Assert.True(Host.StepUntil(() => !practice.homeworkEnd.activeSelf, 7));
        Assert.Contains(AppHost.Server.Uploads, u => u.username == "xiaoming" && u.homeworkId == 1 && u.bytes == 4);
        // Progress is the number of this user's uploads for homework 1, capped at the notice's 3
        // times; a single upload gives "1".
        int progress = Math.Min(3, AppHost.Server.Uploads.Count(u => u.username == "xiaoming" && u.homeworkId == 1));
        Assert.Equal(progress.ToString(), practice.txtFinishedTime1.text);
        Assert.False(practice.btnPlayback.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
        // Back from homework leads to the homework list, not the course scene.
        Host.Click(practice.btnBack.gameObject);
        Host.Step();
        Assert.Equal("HomeworkScene", Host.Scene);
    }
}
