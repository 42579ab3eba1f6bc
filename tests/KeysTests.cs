using System.Collections;
using System.Reflection;
using CSharpSynth.Synthesis;
using RenteVio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class KeysTests
{
    // Renders the next 16384 samples (longer than a note's release in stereo): true if any is not silent.
    static bool Sounds(StreamSynthesizer synth)
    {
        float[] buffer = new float[16384];
        synth.GetNext(buffer);
        foreach (float sample in buffer)
            if (sample != 0)
                return true;
        return false;
    }

    // Steps frames for the given time, rendering each frame: how many times a sound began.
    static int CountClicks(StreamSynthesizer synth, float seconds)
    {
        int clicks = 0;
        bool sounding = false;
        float end = Time.realtimeSinceStartup + seconds;
        while (Time.realtimeSinceStartup < end)
        {
            Host.Step();
            bool now = Sounds(synth);
            if (now && !sounding)
                clicks++;
            sounding = now;
        }
        return clicks;
    }

    // The piano's messages (several pairs in one) and the on-screen keys press and release keys in KbdReciver
    // and colour them on the panel; ids outside 1..88 are ignored.
    [Fact]
    public void PianoMessagesAndScreenKeysPressAndColourKeys()
    {
        AppHost.NewScene();
        GameObject screen = AppHost.Screen("Keys");
        AppHost.Child<KbdReciver>(screen, "KbdReciver");
        KeyboardPanel panel = AppHost.Child<KeyboardPanel>(screen, "KeyboardPanel");
        panel._keyObjList = new Button[88];
        for (int i = 0; i < 88; i++)
        {
            GameObject key = AppHost.Child(panel.gameObject, "key" + i);
            key.AddComponent<Image>();
            panel._keyObjList[i] = key.AddComponent<Button>();
            key.AddComponent<KeyBoardKeyButton>();
        }
        screen.SetActive(true);
        Host.Step();
        KbdReciver keys = KbdReciver.Instance;
        Image key44 = panel._keyObjList[43].GetComponent<Image>();

        GameObject.Find("KbdReciver").SendMessage("GetKeyboardMessage", "1,44,1,40,1,0,1,89,");
        Assert.True(keys.CheckMapByKeyID(44));
        Assert.True(keys.CheckMapByKeyID(40));
        Assert.False(keys.CheckMapByKeyID(89));
        Assert.Equal(Color.blue, key44.color);
        keys.GetKeyboardMessage("0,44,0,40,");
        Assert.True(keys.CheckAllRelease());
        Assert.Equal(Color.white, key44.color);
        keys.GetKeyboardMessage("1,44,0,44,");
        Assert.False(keys.CheckMapByKeyID(44));

        GameObject key88 = panel._keyObjList[87].gameObject;
        Assert.True(Host.PointerDown(key88));
        Assert.True(keys.CheckMapByKeyID(88));
        Assert.Equal(Color.blue, key88.GetComponent<Image>().color);
        Assert.True(Host.PointerUp(key88));
        Assert.True(keys.CheckAllRelease());
        Assert.Equal(Color.white, key88.GetComponent<Image>().color);
        Assert.Empty(Host.Exceptions);
    }

    // The metronome plays its fixed number of clicks through a SynthUtil; the endless one clicks until stopped,
    // holds while isPlayFinished and goes on when it is cleared.
    [Fact]
    public void MetronomeClicksThroughSynthUtil()
    {
        AppHost.NewScene();
        SynthUtil synthUtil = new GameObject("SynthUtil").AddComponent<SynthUtil>();
        StreamSynthesizer synth = synthUtil.GetSynthesizer();
        Metronome metronome = new Metronome(synthUtil);
        synthUtil.StartCoroutine(metronome.PlayGuideBeat(200, 3));
        Assert.Equal(3, CountClicks(synth, 1.2f));

        IEnumerator endless = metronome.PlayGuideBeatInfinite(500);
        synthUtil.StartCoroutine(endless);
        Assert.True(CountClicks(synth, 1.2f) >= 2);
        metronome.isPlayFinished = true;
        Host.StepFor(0.6f);
        Assert.Equal(0, CountClicks(synth, 0.8f));
        metronome.isPlayFinished = false;
        Assert.True(CountClicks(synth, 0.6f) >= 1);
        synthUtil.StopCoroutine(endless);
        metronome.StopBeat();
        Assert.Equal(0, CountClicks(synth, 0.6f));
    }

    // MidiController's metronome clicks through a SynthUtil that is set up, has an AudioSource to be heard
    // through and outlives a scene load.
    [Fact]
    public void MidiControllerMetronomeClicks()
    {
        AppHost.NewScene();
        MidiController midi = new MidiController();
        SceneManager.LoadScene("Other");
        Host.Step();
        Assert.NotNull(GameObject.Find("SynthUtil").GetComponent<AudioSource>());
        SynthUtil.Instance.StartCoroutine(midi.metronome.PlayGuideBeat(200, 2));
        Assert.Empty(Host.Exceptions);
        Assert.Equal(2, CountClicks(SynthUtil.Instance.GetSynthesizer(), 0.9f));
    }

    // SynthUtil turns notes on and off in the synthesizer, shifted per platform (Android one down, iPhone 20
    // up), and the synthesizer renders them into samples.
    [Theory]
    [InlineData(RuntimePlatform.Android, 39)]
    [InlineData(RuntimePlatform.IPhonePlayer, 60)]
    [InlineData(RuntimePlatform.WindowsPlayer, 40)]
    public void SynthUtilShiftsNotesPerPlatform(RuntimePlatform platform, int synthNote)
    {
        AppHost.NewScene();
        Host.Platform = platform;
        SynthUtil synthUtil = new GameObject("SynthUtil").AddComponent<SynthUtil>();
        StreamSynthesizer synth = synthUtil.GetSynthesizer();
        Assert.False(Sounds(synth));
        synthUtil.NoteOn(40);
        Assert.True(Sounds(synth));
        synth.NoteOff(1, synthNote);
        Sounds(synth);
        Assert.False(Sounds(synth));

        synthUtil.NoteOn(40);
        synthUtil.NoteOff(40);
        Sounds(synth);
        Assert.False(Sounds(synth));
        synthUtil.NoteOn(40);
        synthUtil.NoteOffAll();
        Assert.False(Sounds(synth));

        // Each audio callback renders just the block it fills: a note let go still fades in the second block.
        synthUtil.NoteOn(40);
        synthUtil.NoteOff(40);
        float[] block = new float[2048];
        MethodInfo filter = typeof(SynthUtil).GetMethod("OnAudioFilterRead", BindingFlags.NonPublic | BindingFlags.Instance);
        filter.Invoke(synthUtil, new object[] { block, 2 });
        filter.Invoke(synthUtil, new object[] { block = new float[2048], 2 });
        Assert.Contains(block, s => s != 0);
    }
}
