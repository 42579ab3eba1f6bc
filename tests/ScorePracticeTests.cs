using System;
using System.Collections.Generic;
using System.Reflection;
using Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScorePracticeTests
{
    // The HomeworkPratice scene: the objects the scripts find by name, the synthesizer, the key receiver, the
    // note prefabs (templates kept under an inactive object) and the inspector fields.
    static HomeworkPraticeControl BuildScreen(PRATICE_TYPE type, int book = 1)
    {
        AppHost.NewScene();
        GlobalDataHandle.SelectedBook = book;
        GlobalDataHandle.SelectedMusicNotice = new MusicNotice() { type = type, book = book, course = 1, index = 1, times = 3 };
        GameObject screen = AppHost.Screen("HomeworkPratice");
        AppHost.Child<SynthUtil>(screen, "SynthUtil");
        AppHost.Child<KbdReciver>(screen, "KbdReciver");
        AppHost.Child<AudioSource>(screen, "accompaniment");
        AppHost.Child<Canvas>(screen, "staffCanvas");
        AppHost.Child<RectTransform>(screen, "panelScore").sizeDelta = new Vector2(900, 500);
        AppHost.Child<RectTransform>(screen, "scrollContent").sizeDelta = new Vector2(900, 0);
        GameObject templates = AppHost.Child(screen, "Templates");
        templates.SetActive(false);
        GameObject noteObject = AppHost.Child(templates, "NoteObject");
        noteObject.tag = "PlayNoteTag";
        noteObject.AddComponent<NoteObject>();
        GameObject drawnNote = AppHost.Child(templates, "Note");
        drawnNote.AddComponent<Image>();
        drawnNote.AddComponent<NoteControl>();
        HomeworkPraticeControl control = AppHost.Child<HomeworkPraticeControl>(screen, "Control");
        control.notePrefab = noteObject;
        control.notePrefabs = new List<GameObject> { drawnNote };
        control.endInfoObj = AppHost.Child(screen, "endInfo");
        control.endInfoObj.SetActive(false);
        foreach (FieldInfo field in typeof(HomeworkPraticeControl).GetFields())
            if (field.FieldType == typeof(Text) || field.FieldType == typeof(Slider))
                field.SetValue(control, AppHost.Child(screen, field.Name).AddComponent(field.FieldType));
            else if (field.FieldType == typeof(Button))
            {
                GameObject button = AppHost.Child(screen, field.Name);
                button.AddComponent<Image>();
                field.SetValue(control, button.AddComponent<Button>());
            }
        control.start1Arr = CountInImages(screen);
        control.start2Arr = CountInImages(screen);
        screen.SetActive(true);
        return control;
    }

    static Image[] CountInImages(GameObject screen)
    {
        Image[] images = new Image[4];
        for (int i = 0; i < 4; i++)
        {
            images[i] = AppHost.Child<Image>(screen, "start" + i);
            images[i].gameObject.SetActive(false);
        }
        return images;
    }

    // The piano: steps frames until done, and as the accompaniment reaches each beat releases the keys it holds
    // and presses this beat's in one message (a wrong key for the right hand at wrongBeat).
    static void PlayPiano(Func<bool> done, int wrongBeat)
    {
        AudioSource audio = GameObject.Find("accompaniment").GetComponent<AudioSource>();
        int last = -1;
        int[] held = new int[0];
        Assert.True(Host.StepUntil(() =>
        {
            int beat = (int)Math.Floor((audio.time * 1000 - 4000) / 500);
            if (beat != last && last < PracticeTests.Right.Length)
            {
                string msg = "";
                foreach (int key in held)
                    msg += "0," + key + ",";
                held = beat < 0 || beat >= PracticeTests.Right.Length ? new int[0]
                    : new int[] { beat == wrongBeat ? PracticeTests.Right[beat] + 1 : PracticeTests.Right[beat], PracticeTests.Left[beat] };
                foreach (int key in held)
                    msg += "1," + key + ",";
                if (msg.Length > 0)
                    KbdReciver.Instance.GetKeyboardMessage(msg);
                last = Math.Max(beat, -1);
            }
            return done();
        }, 25));
    }

    // A homework piece: the score drawn by DrawScrore, counted in, played with tone checking, the notes coloured
    // by their verdict, the score scrolled to its top, paused and resumed, and at the end the end panel with the right
    // and wrong counts.
    [Fact]
    public void HomeworkScorePracticeColoursNotesAndEndsWithItsPanel()
    {
        HomeworkPraticeControl control = BuildScreen(PRATICE_TYPE.HOMEWORK);
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.BLUETOOTH;
        Host.Step();
        Transform staff = GameObject.Find("staffCanvas").transform;
        Transform scroll = GameObject.Find("scrollContent").transform;
        Assert.Equal(32, staff.childCount);
        Assert.Equal("小小音阶", GameObject.Find("txtTitle").GetComponent<Text>().text);
        Assert.Equal("《小小音阶》", control.txtScoreTitle.text);
        Assert.Equal(350, ((RectTransform)scroll).sizeDelta.y);

        Assert.True(Host.Click(control.btnStart.gameObject));
        Assert.Equal("暂停-关闭", control.btnStart.GetComponent<Image>().sprite.name);
        Assert.Equal("停止-滑动", control.btnStop.GetComponent<Image>().sprite.name);
        Host.Step();
        Assert.Equal(240, scroll.localPosition.y);
        Assert.True(control.start1Arr[0].gameObject.activeSelf);
        AudioSource audio = GameObject.Find("accompaniment").GetComponent<AudioSource>();
        Assert.True(Host.StepUntil(() => Host.Click(control.btnStart.gameObject), 5));
        Assert.False(audio.isPlaying);
        Assert.True(Host.Click(control.btnStart.gameObject));
        Assert.True(audio.isPlaying);
        PlayPiano(() => control.endInfoObj.activeSelf, 4);

        Assert.Equal("1", control.txtWrong.text);
        Assert.Equal("31", control.txtRight.text);
        Assert.Equal(NoteControl.faultColor, staff.GetChild(8).GetComponent<Image>().color);
        Assert.Equal(NoteControl.highLightColor, staff.GetChild(9).GetComponent<Image>().color);
        Assert.True(control.txtMp3Saving.gameObject.activeSelf);
        Assert.Equal("开始-滑动", control.btnStart.GetComponent<Image>().sprite.name);
        Assert.Contains(AndroidHost.Calls, c => c.Item1 == "MicrophoneRecordStart");
        Assert.Contains(AndroidHost.Calls, c => c.Item1 == "MicrophoneRecordStop");
        GameObject.Find("Control").SendMessage("RecordListener", "/rec.mp3");
        Assert.True(control.btnCommit.gameObject.activeSelf);
        Assert.False(control.txtMp3Saving.gameObject.activeSelf);
        Assert.Empty(Host.Exceptions);
    }

    // Homework without a piano says so and does not start; the accompaniment and metronome switches; with a
    // piano, stop during the count-in.
    [Fact]
    public void HomeworkWithoutPianoDoesNotStart()
    {
        HomeworkPraticeControl control = BuildScreen(PRATICE_TYPE.HOMEWORK);
        Host.Step();
        Host.Click(control.btnStart.gameObject);
        Assert.True(Host.StepUntil(() => AppHost.Toast() == "请先返回主界面连接钢琴", 2));
        Assert.Null(control.btnStart.GetComponent<Image>().sprite);
        Assert.False(control.start1Arr[0].gameObject.activeSelf);
        Assert.True(Host.Click(control.btnAccompanimentState.gameObject));
        Assert.True(GameObject.Find("accompaniment").GetComponent<AudioSource>().mute);
        Assert.Equal("伴奏-关闭", control.btnAccompanimentState.GetComponent<Image>().sprite.name);
        Assert.True(Host.Click(control.btnMetro.gameObject));
        Assert.Equal("节拍器-关闭", control.btnMetro.GetComponent<Image>().sprite.name);

        // with the piano, stop ends the count-in and the accompaniment
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.BLUETOOTH;
        Host.Click(control.btnStart.gameObject);
        Host.Step();
        Assert.True(Host.Click(control.btnStop.gameObject));
        Assert.False(GameObject.Find("accompaniment").GetComponent<AudioSource>().isPlaying);
        Assert.False(control.start1Arr[0].gameObject.activeSelf);
        Assert.Equal("开始-滑动", control.btnStart.GetComponent<Image>().sprite.name);
    }

    // A classroom lesson (book 2's course, loaded from Resources) starts 8 s after the teacher's start without a
    // piano, disables its buttons, shows each row of its score (two rows of four measures, 250 apart, here only 100
    // below the first) while it is played and at its end sends the interaction-complete request.
    [Fact]
    public void ClassroomLessonStartsByItselfAndReportsItsEnd()
    {
        ClassroomServer server = new ClassroomServer("一班", 0, new List<ClassChild>());
        server.AnnouncePort = 9; // the class list is not this test's: announce to the discard port
        server.Start();
        try
        {
            HomeworkPraticeControl control = BuildScreen(PRATICE_TYPE.INTERACTION, 2);
            InteractionController.instance.musicPlayStartTime = DateTime.Now.AddSeconds(-7.5);
            SocketConnect.instance.Init("127.0.0.1", server.Port);
            Assert.True(Host.StepUntil(() => SocketConnect.needConnect, 5));
            Host.Step();
            Assert.False(control.btnStart.enabled);
            Assert.True(Host.StepUntil(() => AppHost.Toast() == "请先返回主界面连接钢琴", 2));
            Assert.Equal(55, GameObject.Find("staffCanvas").transform.childCount);
            AudioSource audio = GameObject.Find("accompaniment").GetComponent<AudioSource>();
            Transform scroll = GameObject.Find("scrollContent").transform;
            HashSet<float>[] shown = { new HashSet<float>(), new HashSet<float>() };
            PlayPiano(() =>
            {
                if (audio.time > 4.5f && audio.time < 19.5f && Math.Abs(audio.time - 12) > 0.5f)
                    shown[audio.time < 12 ? 0 : 1].Add(scroll.localPosition.y);
                return server.InteractionCompletes.Count > 0;
            }, -1);
            Assert.Equal(new[] { 240f }, shown[0]);
            Assert.Equal(new[] { 340f }, shown[1]);
            Assert.Equal("{\"classID\":0,\"uid\":\"\",\"type\":0,\"courseID\":0}", server.InteractionCompletes[0]);
            Assert.False(control.endInfoObj.activeSelf);
            Assert.False(control.btnStart.enabled);
        }
        finally
        {
            SocketConnect.needConnect = false;
            SocketConnect.instance.CloseSocket();
            server.Stop();
        }
    }

    // A note mark's correct, wrong, upcoming and normal looks; a quarter note turns red when clicked and turns
    // its stem up or down.
    [Fact]
    public void NoteMarkColoursAndQuarterTurnsRed()
    {
        AppHost.NewScene();
        NoteMark mark = new GameObject("mark").AddComponent<NoteMark>();
        mark.img = mark.gameObject.AddComponent<Image>();
        mark.SetHighLightColor();
        Assert.Equal("correct", mark.img.sprite.name);
        Assert.Equal(Color.white, mark.img.color);
        mark.SetFaultColor();
        Assert.Equal("wrong", mark.img.sprite.name);
        mark.SetPreColor();
        Assert.Equal((Color)new Color32(36, 175, 244, 136), mark.img.color);
        mark.SetNormalColor();
        Assert.Equal("noteMark", mark.img.sprite.name);
        Assert.Equal(0, mark.img.color.a);

        GameObject quarter = AppHost.Screen("Quarter");
        quarter.AddComponent<Image>();
        quarter.AddComponent<Button>();
        Image note = AppHost.Child<Image>(quarter, "Note");
        Image bar = AppHost.Child<Image>(AppHost.Child(note.gameObject, "Stem"), "Bar");
        Quarter script = quarter.AddComponent<Quarter>();
        quarter.SetActive(true);
        Host.Step();
        Assert.True(Host.Click(quarter));
        Assert.Equal(Color.red, note.material.color);
        Assert.Same(note.material, bar.material);
        script.ToHigh();
        Assert.Equal(180, quarter.transform.localEulerAngles.z);
        script.ToLow();
        Assert.Equal(0, quarter.transform.localEulerAngles.z);
    }
}
