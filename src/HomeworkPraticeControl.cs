/*
 * Runs one homework practice session for a single score in a Unity scene. Start loads the score
 * and its accompaniment, builds a PlayControl that judges piano input and a DrawScrore that draws
 * the staff, then wires up the buttons. The Start button launches the WaitForStart coroutine,
 * which starts recording and the accompaniment, shows a count-in, and then calls pc.Play. While
 * playing, Update derives the judging timeline from the accompaniment's playback time and sounds
 * metronome clicks, and OnAudioFilterRead mixes the synthesizer into the audio. NoteInfoListener
 * counts results, scrolls the staff and detects the end, after which EndOfPlayProc stops recording
 * and shows the result panel. In interaction mode every button stays disabled and playback starts
 * on its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RenteVio;
using CSharpSynth.Midi;
using CSharpSynth.Synthesis;
using LitJson;
using MusicXml;
using ScoreDrawing;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Runtime.InteropServices;

public class HomeworkPraticeControl : MonoBehaviour
{
    public Text txtTitle;           // 曲谱标题Text
    public GameObject notePrefab;   // 音符prefab
    public List<GameObject> notePrefabs;    // 带装饰音音符prefab
    public GameObject endInfoObj;   // 结束信息窗体
    private GameObject objBtnEnd;   // 结束按钮
    private Score currentScore;     // 当前曲谱
    private DrawScrore ds;          // DrawScrore对象
    private PlayControl pc;         // PlayControl对象
    private SynthUtil synUtil;
    /// <summary>
    /// Reused synthesis buffer; OnAudioFilterRead reallocates it whenever the audio block size
    /// changes.
    /// </summary>
    private float[] sampleBuffer;
    private StreamSynthesizer _midiStreamSynthesizer = null;
    private Metronome metroCtrl;
    private float scrollHeight;     //滚动区域高
    private CourseData courseData;  //课程数据
    public Button btnStop;                  // "停止"按钮
    public Button btnStart;                 // "开始"按钮
    public Button btnBack;                 // "返回"按钮
    public Button btnAccompanimentState; //"伴奏播放状态"按钮
    public Button btnMetro;             //节拍器按钮
    public Button btnAgain;             // 曲谱结束后的“再来一次”按钮
    public Button btnCommit;            // 曲谱结束后的"保存、提交"按钮
    public Button btnClose;             // 曲谱结束后的“关闭”按钮
    public Button btnError;             // 曲谱结束后的“分析错误”按钮
    public Text txtMetro;           // 节拍器变化状态文本
    public Text txtMp3Saving;
    public Text txtCommit;
    public Image[] start1Arr;
    public Image[] start2Arr;
    private int speed;              //速度
    public Text txtFinishedTimes;
    public Text txtTotalTimes;
    public Text txtScoreTitle;
    public Text txtStudentName;
    public Text txtDate;
    public Text txtFinishedTime1;
    public Text txtTotalTimes1;
    public Text txtRight;
    public Text txtWrong;
    public Slider sliderPlay;
    public Text txtTimeElapse;
    private int noteWrong;          //错音次数
    private int noteRight;          //正确音次数
    /// <summary>
    /// Timeline position in ms at which Update sounds the next metronome click; it is reset to 0 on
    /// each start.
    /// </summary>
    private int beatPoint;
    /// <summary>
    /// Set by CommitCallback; once true, later endings also show the error-analysis button.
    /// </summary>
    private bool isCommitted = false;
    private RectTransform scrollRT;
    private bool isPause = false;   //是否处于暂停状态
    private bool isPlaying = false; //是否正在演奏
    /// <summary>
    /// True between the score's last judged note and the end of the accompaniment; it suppresses
    /// metronome clicks in Update.
    /// </summary>
    private bool isScoreFinished = false;   //曲谱已经结束，还没有播放完毕
    private AudioSource audioSource;
    /// <summary>
    /// Multiplier applied to all synthesizer samples in OnAudioFilterRead; 0 silences the metronome
    /// and 1 plays it at full level.
    /// </summary>
    private float gain = 1.0f;
    /// <summary>
    /// Recording path delivered through RecordListener and sent with the upload; it stays empty
    /// until that callback arrives.
    /// </summary>
    private string mp3File = string.Empty;
    private bool isAccompaniment = true;    //是否有伴奏
    private bool isMetro = true;    //是否节拍器正在运行
    /// <summary>
    /// "__Internal" binds to functions linked statically into the iOS player; the parameterless
    /// instance StartRecord/StopRecord wrappers below call these overloads only on iPhone.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "xxxtest")]
    static private extern void xxxtest();
    /// <summary>
    /// 原生开始录音
    /// </summary>
    /// <param name="path"></param>
    [DllImport("__Internal", EntryPoint = "StartRecord")]
    static private extern void StartRecord(string path);
    /// <summary>
    /// 原生停止录音
    /// </summary>
    /// <param name="path"></param>
    [DllImport("__Internal", EntryPoint = "StopRecord")]
    static private extern void StopRecord(string path);
    /// <summary>
    /// Used only by OnBtnBack on iOS to reset the native recorder before leaving the scene.
    /// </summary>
    [DllImport("__Internal")]
    static private extern void ResetRecord();

    #region 初始化、开始方法
    /// <summary>
    /// Gets the synthesizer before Start so that OnAudioFilterRead, which can run on the audio
    /// thread at any time, finds it ready. The scene must contain a GameObject named
    /// "accompaniment".
    /// </summary>
    private void Awake()
    {
        ToastMessage.scale = new Vector3(1, 1, 1);

        synUtil = SynthUtil.Instance;
        _midiStreamSynthesizer = synUtil.GetSynthesizer();
        sampleBuffer = new float[4096];
        metroCtrl = new Metronome(synUtil);
        audioSource = GameObject.Find("accompaniment").GetComponent<AudioSource>();
    }
    void Start()
    {
        Debug.Log("HomeworkPraticeControl begin");
        //钢琴初始化
        if (GlobalDataHandle.ConnectType != CommonInformation.ConnectType.NONE)
        {
            string pianoType = GlobalDataHandle.getUserPreferenceUtil.GetPianoConnType();
            if (pianoType == "usb") //USB连接方式，需要再connect
            {
                KbdReciver.Instance.connect(pianoType);
            }
        }
        int courseDataIndex = GlobalDataHandle.SelectedMusicNotice.course;
        //获取当前课程配置文件
        courseData = ConfigDataHandle.Instance.LoadCouseData(GlobalDataHandle.SelectedMusicNotice.book,
            courseDataIndex);
        string scoreText;
        //曲谱读取
        if ((GlobalDataHandle.SelectedBook == 1 && courseDataIndex <= 1) ||
                GlobalDataHandle.SelectedMusicNotice.type == PRATICE_TYPE.INTERACTION)
        {
            scoreText = Resources.Load<TextAsset>(string.Format("ConfigFile/Config{0:d2}{1:d2}/Book{0}Score{1:d2}{2:d2}",
                GlobalDataHandle.SelectedMusicNotice.book, GlobalDataHandle.SelectedMusicNotice.course, GlobalDataHandle.SelectedMusicNotice.index)).text;
        }
        else
        {
            string path = string.Format("{3}/Config{0:d2}{1:d2}/Book{0}Score{1:d2}{2:d2}.xml",
                GlobalDataHandle.SelectedMusicNotice.book, GlobalDataHandle.SelectedMusicNotice.course,
                GlobalDataHandle.SelectedMusicNotice.index, Application.persistentDataPath);
            Debug.Log("曲谱文件名: " + path);
            WWW playingScore = new WWW("file://" + path);
            // Busy-waits on the main thread until the local file is read, so the frame blocks for
            // the whole load.
            while (!playingScore.isDone) { }
            scoreText = playingScore.text;
            playingScore.Dispose();
        }
        currentScore = new Score(scoreText);

        //文曲星初始化（PlayControl）对象准备
        speed = courseData.musicPractice.metronomeConfig.standard;
        // A non-negative configured speed overrides the score's tempo; a negative one means the
        // score's own tempo is kept and copied into speed, which Update and the guide beat use.
        if (speed >= 0)
        {
            currentScore.SetBeatsPerMinute(speed);
        }
        else //小于0，从配置文件
        {
            speed = (int)currentScore.GetBeatsPerMinute();
        }

        // NoteInfoListener is the judging callback. SetInputInfo marks which measures count as
        // player input and asks for tone checking with no waiting for the player.
        pc = new PlayControl(currentScore, notePrefab, false,
                null, NoteInfoListener, null, true);
        pc.SetInputInfo(courseData.musicPractice.inputMeasureList, null, PlayControl.WAIT_STATUS.NOWAIT, PlayControl.CHECK_FLAG.TONE, PlayControl.INPUT_LEVEL.EASY);

        bool isHorizontalLayout = false;
        ds = new DrawScrore(currentScore, GameObject.Find("staffCanvas").GetComponent<Canvas>(),
                notePrefabs, null, isHorizontalLayout);
        // Draw returns the total height of the drawn staff, which sizes the scroll content so it
        // can scroll to the last row.
        scrollHeight = ds.Draw(new Vector2(220, -100));

        GameObject content = GameObject.Find("scrollContent");
        Rect contentRect = content.GetComponent<RectTransform>().rect;
        contentRect.height = scrollHeight;
        content.GetComponent<RectTransform>().sizeDelta = new Vector2(contentRect.width, contentRect.height);
        scrollRT = content.GetComponent<RectTransform>();
        // 标题显示
        Text txtPS = GameObject.Find("txtTitle").GetComponent<Text>();
        txtPS.text = currentScore.GetTitle();
        txtScoreTitle.text = "《" + txtPS.text + "》";
        txtTotalTimes.text = GlobalDataHandle.SelectedMusicNotice.times.ToString();
        txtTotalTimes1.text = txtTotalTimes.text;
        txtFinishedTimes.text = GlobalDataHandle.SelectedMusicNotice.progress.ToString();
        txtFinishedTime1.text = txtFinishedTimes.text;
        DateTime now = DateTime.Now;
        txtDate.text = now.Year + "年" + now.Month + "月" + now.Day + "日";
        txtStudentName.text = GlobalDataHandle.CurLoginUser;
        string audioPath;
        // Same three sources as the score, with interaction mode checked first; the clip shares
        // the score's base name, and the Resources path has no extension.
        if (GlobalDataHandle.SelectedMusicNotice.type == PRATICE_TYPE.INTERACTION)
        {
            audioPath = string.Format("ConfigFile/Config{0:d2}{1:d2}/Book{0}Score{1:d2}{2:d2}", GlobalDataHandle.SelectedMusicNotice.book,
                 courseDataIndex, GlobalDataHandle.SelectedMusicNotice.index);
            audioSource.clip = Resources.Load<AudioClip>(audioPath);

        }
        else if (GlobalDataHandle.SelectedBook == 1 && courseDataIndex <= 1)
        {
            audioPath = string.Format("ConfigFile/Config{0:d2}{1:d2}/Book{0}Score{1:d2}{2:d2}", GlobalDataHandle.SelectedMusicNotice.book, courseDataIndex,
                GlobalDataHandle.SelectedMusicNotice.index);
            audioSource.clip = Resources.Load<AudioClip>(audioPath);
        }
        else
        {
            audioPath = string.Format("file://{3}/Config{0:d2}{1:d2}/Book{0}Score{1:d2}{2:d2}.mp3",
              GlobalDataHandle.SelectedMusicNotice.book, courseDataIndex, GlobalDataHandle.SelectedMusicNotice.index,
              Application.persistentDataPath);
            WWW audioFile = new WWW(audioPath);
            while (!audioFile.isDone) { }
            audioSource.clip = audioFile.GetAudioClip();
            audioFile.Dispose();
        }

        InitButtons();

        // Interaction mode starts itself; other modes wait for the Start button.
        if (GlobalDataHandle.SelectedMusicNotice.type == PRATICE_TYPE.INTERACTION)
        {
            StartCoroutine(StartPlay());
        }
    }

    /// <summary>
    /// Polls every frame until 8000 ms have passed since the interaction controller's music start
    /// time, then starts. If that time has already passed, it still yields one frame first, because
    /// elapsedMs starts at 0.
    /// </summary>
    private IEnumerator StartPlay()
    {
        //wait until 8s
        double elapsedMs = 0;
        while (elapsedMs < 8000)
        {
            elapsedMs = (DateTime.Now - InteractionController.instance.musicPlayStartTime).TotalMilliseconds;
            yield return new WaitForEndOfFrame();
        }
        OnBtnStart();
    }

    /// <summary>
    /// The Start listener is always attached, but the other listeners are attached only outside
    /// interaction mode. The slider range is the clip length in seconds, or 0 when there is no
    /// clip.
    /// </summary>
    private void InitButtons()
    {
        btnStart.onClick.AddListener(() =>
        {
            OnBtnStart();
        });
        sliderPlay.minValue = 0;
        if (audioSource.clip != null)
        {
            sliderPlay.maxValue = audioSource.clip.length;
        }
        else
        {
            sliderPlay.maxValue = 0;
        }
        txtTimeElapse.text = "00:00";

        if (GlobalDataHandle.SelectedMusicNotice.type != PRATICE_TYPE.INTERACTION)
        {
            btnStop.onClick.AddListener(() =>
            {
                OnBtnStop();
            });
            btnAccompanimentState.onClick.AddListener(() =>
            {
                OnBtnAccompaniment();
            });
            btnMetro.onClick.AddListener(() =>
            {
                OnBtnMetro();
            });
            btnBack.onClick.AddListener(() =>
            {
                OnBtnBack();
            });
            btnAgain.onClick.AddListener(() =>
            {
                OnBtnAgain();
            });
            btnCommit.onClick.AddListener(() =>
            {
                CommitBtnClick();
            });
            btnError.onClick.AddListener(() =>
            {
                endInfoObj.SetActive(true);

            });
        }

        // Stop stays disabled until a performance begins.
        btnStop.enabled = false;
        btnError.gameObject.SetActive(false);
        BtnStateInteraction();
    }

    /// <summary>
    /// Acts as a three-way toggle: start when not playing, resume when paused, otherwise pause.
    /// Pausing only pauses the accompaniment, and because Update computes pc.TimeLine from
    /// audioSource.time, judging freezes with it.
    /// </summary>
    private void OnBtnStart()
    {
        if (!isPlaying)
        {   //未演奏，初始化，准备开始演奏
            // Without a piano, a toast is shown outside the macOS editor; normal mode aborts, but
            // interaction mode continues anyway.
            if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.NONE && Application.platform != RuntimePlatform.OSXEditor)
            {
                ToastMessage.ShowMessage("请先返回主界面连接钢琴", "Canvas");
                if (GlobalDataHandle.SelectedMusicNotice.type != PRATICE_TYPE.INTERACTION)
                {
                    return;
                }
            }

            // Clears the counters and sets beatPoint to 0 so the first metronome click falls at
            // timeline 0.
            pc.Reset();
            sliderPlay.value = 0;
            beatPoint = 0;
            noteWrong = 0;
            noteRight = 0;
            Sprite tocuped = Resources.Load<Sprite>("Texture/ScorePratice/V2/暂停-关闭");
            btnStart.GetComponent<Image>().sprite = tocuped;
            // Start is disabled through the count-in; WaitForStart re-enables it.
            btnStart.enabled = false;
            if (GlobalDataHandle.SelectedMusicNotice.type != PRATICE_TYPE.INTERACTION)
            {   //演奏中可停止
                tocuped = Resources.Load<Sprite>("Texture/ScorePratice/V2/停止-滑动");
                btnStop.GetComponent<Image>().sprite = tocuped;
                btnStop.enabled = true;
            }
            // Started by name because StopCoroutine with a string only stops coroutines that were
            // started with that string, which is how OnBtnStop cancels it.
            StartCoroutine("WaitForStart");
        }
        else if (isPause)
        {   //暂停，开始演奏
            isPause = false;
            audioSource.UnPause();
            Sprite tocuped = Resources.Load<Sprite>("Texture/ScorePratice/V2/暂停-滑动");
            btnStart.GetComponent<Image>().sprite = tocuped;
        }
        else
        {   //正在演奏，暂停
            isPause = true;
            audioSource.Pause();
            Sprite tocuped = Resources.Load<Sprite>("Texture/ScorePratice/V2/开始-滑动");
            btnStart.GetComponent<Image>().sprite = tocuped;
        }

        BtnStateInteraction();
    }

    /// <summary>
    /// Cancels both named coroutines so that neither pc.Play nor EndOfPlayProc runs after a stop,
    /// and hides the count-in images in case the stop came during the count-in.
    /// </summary>
    private void OnBtnStop()
    {
        StopCoroutine("WaitForAudioComplete");  //防止死锁
        StopCoroutine("WaitForStart");  //防止死锁
        audioSource.Stop(); //停止伴奏
        foreach (Image img in start1Arr)
        {
            if (img != null)
            {
                img.gameObject.SetActive(false);
            }
        }
        foreach (Image img in start2Arr)
        {
            if (img != null)
            {
                img.gameObject.SetActive(false);
            }
        }
        pc.Stop(false);
        btnStop.enabled = false;
        btnStart.enabled = true;
        pc.ClearNoteStatus();
        Sprite tocuped = Resources.Load<Sprite>("Texture/ScorePratice/V2/开始-滑动");
        btnStart.GetComponent<Image>().sprite = tocuped;

        tocuped = Resources.Load<Sprite>("Texture/ScorePratice/V2/停止-关闭");
        btnStop.GetComponent<Image>().sprite = tocuped;

        sliderPlay.value = 0;
        txtTimeElapse.text = string.Format("{0:d2}:{1:d2}", 0, 0);
        isPause = false;
        isPlaying = false;
        isScoreFinished = false;

        BtnStateInteraction();

    }

    /// <summary>
    /// Mutes instead of stopping so that audioSource.time keeps advancing and keeps driving the
    /// judging timeline.
    /// </summary>
    private void OnBtnAccompaniment()
    {
        if (isAccompaniment) //正在进行伴奏
        {
            isAccompaniment = false;
            Sprite tocuped = Resources.Load<Sprite>("Texture/ScorePratice/V2/伴奏-关闭");
            btnAccompanimentState.GetComponent<Image>().sprite = tocuped;
            audioSource.mute = true;
        }
        else
        {
            Sprite tocuped = Resources.Load<Sprite>("Texture/ScorePratice/V2/伴奏");
            btnAccompanimentState.GetComponent<Image>().sprite = tocuped;
            audioSource.mute = false;
            isAccompaniment = true;
        }
    }


    /// <summary>
    /// Changes only gain; WaitForStart reads isMetro again to restore gain after the count-in.
    /// </summary>
    private void OnBtnMetro()   //节拍器开关
    {
        if (isMetro)//开着
        {
            isMetro = false;
            Sprite tocuped = Resources.Load<Sprite>("Texture/ScorePratice/V2/节拍器-关闭");
            btnMetro.GetComponent<Image>().sprite = tocuped;
            gain = 0;
        }
        else
        {
            Sprite tocuped = Resources.Load<Sprite>("Texture/ScorePratice/V2/节拍器");
            btnMetro.GetComponent<Image>().sprite = tocuped;
            isMetro = true;
            gain = 1;
        }
    }

    /// <summary>
    /// Uploads the homework with the recorded path and shows the "uploading" text until
    /// CommitCallback hides it.
    /// </summary>
    private void CommitBtnClick()
    {
        UnitySingleton<HomeworeUploadRequest>.Instance.Request(GlobalDataHandle.SelectedMusicNotice.homeworkID, "commit", 0, mp3File, CommitCallback);
        btnCommit.enabled = false;
        btnCommit.gameObject.SetActive(false);  //按钮消失
        txtCommit.gameObject.SetActive(true);   //上传文字显示
    }

    private void OnBtnError()
    {
        endInfoObj.SetActive(true);
    }

    /// <summary>
    /// Resets the native recorder through the Android activity method or the iOS extern, then
    /// returns to the homework scene.
    /// </summary>
    private void OnBtnBack()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("MicrophoneRecordReset");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            ResetRecord();
        }
        SceneManager.LoadScene("HomeworkScene");
    }

    /// <summary>
    /// Only closes the result panel and re-enables Back; a new run begins from the Start button,
    /// which EndOfPlayProc re-enabled.
    /// </summary>
    private void OnBtnAgain()
    {
        endInfoObj.SetActive(false);
        btnBack.enabled = true;

    }

    private void OnBtnClose()
    {
        btnStart.enabled = true;
        btnBack.enabled = true;
    }

    /// <summary>
    /// isPlaying is set at once, so Update runs during the count-in while the timeline is still
    /// negative. time is the length of one beat in seconds; at 60 bpm it is 1 s.
    /// </summary>
    IEnumerator WaitForStart()
    {
        isPlaying = true;
        SetScrollPosY(0);
        float time = 60 / currentScore.GetBeatsPerMinute();

        if (GlobalDataHandle.SelectedMusicNotice.type != PRATICE_TYPE.INTERACTION)
        {
            // Recording starts right before the accompaniment so both begin together.
            StartRecord();//开始录音
        }
        audioSource.Play(); //播放伴奏

        if (isAccompaniment)
        {
        }
        else//无伴奏，前2秒为节拍提示
        {
            //播放2秒节拍器
            gain = 1; // 2秒节拍按曲速播放一遍不能关闭
            // Without accompaniment, a guide beat of 8 beats at the practice speed is played, with
            // gain forced to 1 so the metronome switch cannot silence it.
            StartCoroutine(metroCtrl.PlayGuideBeat(speed, 8));
        }

        // Count-in: each start1Arr image lights up for one beat and stays on until the whole set
        // is hidden, then start2Arr does the same. The count-in lasts as many beats as the two
        // arrays hold in total.
        foreach (Image img in start1Arr)
        {
            if (img != null)
            {
                img.gameObject.SetActive(true);
            }
            yield return new WaitForSeconds(time);
        }
        foreach (Image img in start1Arr)
        {
            if (img != null)
            {
                img.gameObject.SetActive(false);
            }
        }

        foreach (Image img in start2Arr)
        {
            if (img != null)
            {
                img.gameObject.SetActive(true);
            }
            yield return new WaitForSeconds(time);
        }
        foreach (Image img in start2Arr)
        {
            if (img != null)
            {
                img.gameObject.SetActive(false);
            }
        }

        // Judging begins only after the count-in. gain returns to the user's metronome setting
        // because the guide beat may have forced it to 1.
        pc.Play();
        if (isMetro)
        {
            gain = 1;
        }
        else
        {
            gain = 0;
        }
        if (GlobalDataHandle.SelectedMusicNotice.type != PRATICE_TYPE.INTERACTION)
        {   //数拍结束后可暂停
            Sprite tocuped = Resources.Load<Sprite>("Texture/ScorePratice/V2/暂停-滑动");
            btnStart.GetComponent<Image>().sprite = tocuped;
            btnStart.enabled = true;
        }
        BtnStateInteraction();
    }


    /// <summary>
    /// On platforms other than Android and iPhone nothing is recorded, so RecordListener is never
    /// reached.
    /// </summary>
    private void StartRecord()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("MicrophoneRecordStart", Application.persistentDataPath);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            StartRecord(Application.persistentDataPath);
        }
    }

    private void StopRecord()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("MicrophoneRecordStop");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            StopRecord(Application.persistentDataPath);
        }
    }

    /// <summary>
    /// Stores the received message as the recording path, hides the "saving" text that
    /// EndOfPlayProc showed, and reveals the commit button.
    /// </summary>
    public void RecordListener(string msg)
    {
        Debug.Log("RecordListener " + msg);
        mp3File = msg;
        txtMp3Saving.gameObject.SetActive(false);
        btnCommit.gameObject.SetActive(true);
    }

    #endregion

    #region 音符判定回调及相关方法

    /// <summary>
    /// 检查演奏时的音符回调函数
    /// </summary>
    /// <param name="psItem">NoteObject元素，其中包括演奏数据</param>
    /// <param name="info">演奏成功的相关信息，包括开始、结束等各种状态）</param>
    private void NoteInfoListener(NoteObject psItem, InputCheckInfo info)
    {
        // When a note first triggers, its cursor is lit light blue on staff "1" and yellow on
        // other staves; when the note actually ends, the cursor turns green.
        if (info.firstTrigger)
        {
            NoteControl noteContrl = (NoteControl)psItem.oringeNote.drawObj.GetComponent("NoteControl");
            if (psItem.oringeNote.staff == "1")
            {
                noteContrl.SetCursor(psItem.oringeNote, true, new Color(33f / 255, 210.0f / 255, 1, 1));
            }
            else
            {
                noteContrl.SetCursor(psItem.oringeNote, true, new Color(217.0f / 255, 217.0f / 255, 89.0f / 255, 1));    //黄色
            }
        }
        if (info.actualEnd)
        {
            NoteControl noteContrl = (NoteControl)psItem.oringeNote.drawObj.GetComponent("NoteControl");
            noteContrl.SetCursor(psItem.oringeNote, false, Color.green);
        }
        // noteRight counts every judged input note that reaches its last trigger, wrong ones
        // included, and noteWrong counts those with a tone fault. EndOfPlayProc shows noteRight −
        // noteWrong as correct: 10 finished with 3 wrong shows 7 right and 3 wrong.
        if (psItem.isInputType) //判定引擎
        {   //输入音乐种类为input
            if (info.lastTrigger)
            {
                noteRight++;
            }
            if (info.toneFault && info.lastTrigger)
            {
                noteWrong++;
            }
        }

        RectTransform rtScore = GameObject.Find("panelScore").GetComponent<RectTransform>();
        //曲谱滚动
        float posY = ((psItem.idxMeasure + 3) / 4 - 1) * (DrawScrore.STAFF_HEIGHT + (currentScore.GetStaves() - 1) * DrawScrore.STAFF_SPACE);
        if (posY > scrollRT.rect.height - rtScore.rect.height)
        {
            posY = scrollRT.rect.height - rtScore.rect.height;
        }
        if (posY < 0)
        {
            posY = 0;
        }
        // Scrolls only when a note starts, not on every callback.
        if (info.firstTrigger)  //音符开始时滚动
        {
            SetScrollPosY(posY);
        }

        // If the accompaniment is still playing, the ending waits for it through a named coroutine
        // that OnBtnStop can cancel; otherwise it ends immediately.
        if (info.endOfScore)
        {   //曲谱结束，等待音频播放结束
            isScoreFinished = true;
            if (audioSource.isPlaying)
            {
                StartCoroutine("WaitForAudioComplete");
            }
            else
            {   //音频已播放结束
                EndOfPlayProc();
                isPlaying = false;
            }
        }
        // When the note with dacapoID fully ends, all note statuses are cleared so the repeat pass
        // is judged from scratch.
        if (psItem.noteID == pc.dacapoID)
        {   //达蹦曲谱头，清除相关状态
            if (info.actualEnd)
            {
                pc.ClearNoteStatus();
            }
        }

    }

    /// <summary>
    /// 设置Y位置
    /// </summary>
    /// <param name="y"></param>
    private void SetScrollPosY(float y)
    {
        // The fixed offset of 240 makes y = 0 show the top of the score.
        Vector3 scrollLoc = scrollRT.localPosition;
        scrollLoc.y = y + 240;
        scrollRT.localPosition = scrollLoc;
    }

    /// <summary>
    /// Polls every 0.1 s until the accompaniment stops, then runs the same ending as the immediate
    /// path.
    /// </summary>
    IEnumerator WaitForAudioComplete()
    {
        while (audioSource.isPlaying)
        {
            yield return new WaitForSeconds(0.1f);
        }
        EndOfPlayProc();
        isPlaying = false;

    }
    /// <summary>
    /// 曲谱播放结束处理
    /// </summary>
    private void EndOfPlayProc()
    {
        BtnStateInteraction();
        // 发送课程状态
        if (GlobalDataHandle.SelectedMusicNotice.type == PRATICE_TYPE.INTERACTION)
        {
            InteractionController.instance.RequestInteractionComplete();
        }
        btnBack.enabled = false;
        if (GlobalDataHandle.SelectedMusicNotice.type != PRATICE_TYPE.INTERACTION)
        {
            txtMp3Saving.gameObject.SetActive(true);
            StopRecord();
            btnCommit.enabled = true;
            endInfoObj.SetActive(true);
            this.txtWrong.text = noteWrong.ToString();
            this.txtRight.text = (noteRight - noteWrong).ToString();
            // The error-analysis button appears only after a successful commit in this scene.
            if(isCommitted)
            {
                btnError.gameObject.SetActive(true);
            }
            else
            {
                btnError.gameObject.SetActive(false);
            }
            btnBack.enabled = false;
            Sprite tocuped = Resources.Load<Sprite>("Texture/ScorePratice/V2/开始-滑动");
            btnStart.GetComponent<Image>().sprite = tocuped;

            tocuped = Resources.Load<Sprite>("Texture/ScorePratice/V2/停止-关闭");
            btnStop.GetComponent<Image>().sprite = tocuped;

            btnStop.enabled = false;
            btnStart.enabled = true;
        }

        isPause = false;
        isScoreFinished = false;

        BtnStateInteraction();
    }

    /// <summary>
    /// 专门处理互动课情况下按钮行为
    /// </summary>
    private void BtnStateInteraction()
    {
        if (GlobalDataHandle.SelectedMusicNotice.type == PRATICE_TYPE.INTERACTION)
        {
            btnStop.enabled = false;
            btnAccompanimentState.enabled = false;
            btnMetro.enabled = false;
            btnBack.enabled = false;
            btnAgain.enabled = false;
            btnCommit.enabled = false;
            btnError.enabled = false;
            btnStart.enabled = false;
        }
    }

    private void CommitCallback(JsonData data)
    {
        // The response data is not read; the finished count is read again from
        // SelectedMusicNotice.progress.
        txtFinishedTimes.text = GlobalDataHandle.SelectedMusicNotice.progress.ToString();
        txtFinishedTime1.text = txtFinishedTimes.text;
        txtCommit.gameObject.SetActive(false);  //上传文字隐藏
        isCommitted = true;
        endInfoObj.SetActive(false);
        btnBack.enabled = true;
        btnError.gameObject.SetActive(true);
    }

    /// <summary>
    /// Timeline in ms = accompaniment time minus two measures of the first measure's beats. For
    /// example, with 4 beats at 120 bpm, 2000 × 4 × 0.5 = 4000 ms, so the timeline reaches 0 four
    /// seconds into the audio.
    /// </summary>
    void Update()
    {
        if (isPlaying)
        {
            pc.TimeLine = (int)(audioSource.time * 1000) - (int)(2000 * currentScore.GetPart(1).GetMeasureList()[0].beats * (60f / speed));
            //播放进度控制
            sliderPlay.value = audioSource.time;
            // Shows elapsed time as mm:ss; 75.4 s shows as "01:15".
            txtTimeElapse.text = string.Format("{0:d2}:{1:d2}", (int)(audioSource.time / 60), (int)(audioSource.time % 60));
            if (!isPause && !isScoreFinished)
            {   // 手动控制节拍器  如果pc同时也在控制节拍器的话，会有2路节拍器同时播放
                // Plays at most one click per frame, then moves beatPoint forward by one beat (500
                // ms at 120 bpm). If frames lag, the clicks catch up over later frames.
                if (pc.TimeLine >= beatPoint)
                {
                    _midiStreamSynthesizer.NoteOn(3, 65, 100, 115);
                    _midiStreamSynthesizer.NoteOff(3, 65);
                    beatPoint += 60000 / speed;
                }
            }
        }
    }

    /// <summary>
    /// Unity calls this on the audio thread with each output block. The synthesizer output is added
    /// to the incoming samples after scaling by gain, and the buffer is kept the same length as the
    /// block so GetNext fills exactly one block.
    /// </summary>
    void OnAudioFilterRead(float[] data, int channels)
    {
        //player has not created yet...
        if (_midiStreamSynthesizer == null)
        {
            return;
        }
        if (sampleBuffer.Length != data.Length)
        {   //合成长度与输出块一致
            sampleBuffer = new float[data.Length];
        }
        _midiStreamSynthesizer.GetNext(sampleBuffer);
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = (data[i] * 1.0f) + (sampleBuffer[i] * gain);// 修正节拍器音量，过大以后会有噪音
        }

    }

    #endregion
}

#region 键盘信号数据结构
/// <summary>
/// 键盘信号数据
/// </summary>
public class KeyboardMapItem
{
    /// <summary>
    /// Plain data record for one keyboard key signal; nothing in HomeworkPraticeControl reads or
    /// writes it.
    /// </summary>
    public int keyID;
    public bool isTrigger;      //判定开始
    public bool status;
    public float pressedTime;
    public float upTime;
    public float downTime;
}
#endregion
