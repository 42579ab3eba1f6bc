/*
 * Runs the piano practice screen for one piece. It loads the piece's MusicXML, accompaniment
 * audio, page images and score database, and builds a PlayControl from them. The highlight box and
 * cursor then move over the page image as PlayControl reports notes. The start button plays the
 * accompaniment and runs WaitForStart, which counts in with clicks and countdown images and then
 * starts PlayControl. After that, Update feeds PlayControl a millisecond timeline from the DSP
 * clock and clicks the metronome on each beat. NoteInfoListener tallies right and wrong notes and,
 * at the end of the score, shows the results panel or, for homework, ends the recording and offers
 * upload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using MusicXml.Domain;
using CSharpSynth.Effects;
using CSharpSynth.Midi;
using CSharpSynth.Sequencer;
using CSharpSynth.Synthesis;
using RenteVio;
using MusicXml;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Runtime.InteropServices;

/// <summary>
/// 练琴界面控制
/// </summary>

public class PraticeControl : MonoBehaviour
{
    public Text txtTitle;
    public GameObject notePrefab;
    public GameObject noteMarkPrefab;
    public List<GameObject> notePrefabs;
    public GameObject endInfoObj;
    private GameObject objBtnEnd;
    private Score currentScore;
    private PlayControl pc;
    private SynthUtil synUtil;
    /// <summary>
    /// Receives synthesizer samples on each audio callback; it is reallocated whenever the
    /// callback's buffer length differs.
    /// </summary>
    private float[] sampleBuffer;
    private StreamSynthesizer _midiStreamSynthesizer;
    private Metronome metroCtrl;
    private bool isAllRight = true;
    private float scrollHeight;
    private CourseData courseData;

    //右侧功能按钮
    public Button btnStop;
    public Button btnPause;
    public Button btnStart;  
    public Button btnBack;
    public Button btnAccompanimentState;
    public Button btnMetro;
    public Button btnLink;
    public Button btnAgain;
    public Button btnEnd;
    public Button btnClose;//弹出框中X
    public Button btnPlayback;//示范
    public Button btnCommit;
    public Button btnHomeworkReplay;
    public Button btnReplay;
    public Text txtTimeElapse;
    public Image[] start1Arr;

    public Slider sliderPlay;

    //播放控制
    private float speed;
    /// <summary>
    /// Timeline position in milliseconds at which Update plays the next metronome click. It is
    /// reset to 0 on start and advanced by one beat each click.
    /// </summary>
    private float beatPoint;
    /// <summary>
    /// Multiplier applied to every synthesizer sample in OnAudioFilterRead, so 0 silences all
    /// clicks and 1 lets them through.
    /// </summary>
    private float gain = 1f;
    private bool isPlayback = false;
    private bool isPlaying = false;
    private bool isScoreFinished = false;
    private bool isAccompaniment = true;
    private bool isMetro = true;
    private bool isPause = false;
    /// <summary>
    /// Update skips metronome clicks while this is set.
    /// </summary>
    private bool isWait = false;
    //播放控制 结束
    List<RawImage> pngPageList = new List<RawImage>();
    private float firstSystemTopY = -65;                                // 任何一个谱面的第一行，都从这个点开始放
    /// <summary>
    /// Visible height subtracted when deciding whether a last-system measure needs the page shifted
    /// further.
    /// </summary>
    private float viewHeight = 700;                                     // 用于计算是否翻页
    /// <summary>
    /// Padding in database units added below a measure by GetBottomY.
    /// </summary>
    private float BottomSpace = 30;

    private AudioSource audioSource;
    private RectTransform scrollRT;
    public GameObject panelSound;
    public GameObject panelPlay;
    //work 界面赋值
    public Text txtScoreTitle;
    public Text txtStudentName;
    public Text txtDate;
    public Text txtFinishedTime1;
    public Text txtTotalTimes1;
    public Text txtRight;
    public Text txtWrong;
    public Text txtMp3Saving;
    public Text txtCommit;
    public GameObject homeworkEnd;
    //work 界面赋值
    //ImagePanl相关控制变量
    public Image imgMeasureBG;
    public Image imgSystemCursor;
    public GameObject ImagePanl;

    RawImage targetPngPage;
    List<ScoreDbTimeline> dbTimeLine;
    List<ScoreDbNote> dbNote;
    List<ScoreDbMeasure> dbMeasure;
    ScoreDbScoreInfo dbScoreInfo;
    /// <summary>
    /// Converts database page coordinates to UI units: the page image's height divided by the
    /// database page height.
    /// </summary>
    float scale;
    /// <summary>
    /// Like scale but also multiplied by the page image's local Y scale; it is used for horizontal
    /// offsets of the highlight and cursor.
    /// </summary>
    float pngScale;
    /// <summary>
    /// Base anchored position for the page image, set in Start to (0, firstSystemTopY).
    /// </summary>
    private Vector2 offsetForPage;

    /// <summary>
    /// DSP time treated as the start of the accompaniment. On resume it is moved forward by the
    /// paused span, so elapsed time excludes pauses.
    /// </summary>
    private double accompanimentStartTime;
    private double accompanimentPauseTime;
    /// <summary>
    /// Seconds from accompaniment start to pc.Play. Update subtracts it so that timeline 0 falls
    /// right after the count-in.
    /// </summary>
    private float preludeTime;

    /// <summary>
    /// Measures of part 1 of the MusicXML; their count sizes the arrays given to
    /// PlayControl.SetInputInfo.
    /// </summary>
    private List<Measure> measureListForPC_Draw;
    /// <summary>
    /// Set when PlayControl starts playing and cleared on reset or end; Update drives the timeline
    /// only while it is set.
    /// </summary>
    private bool newPlayTag = false;

    private int rightCount;
    private int errorCount;
    private bool isRecord;

    /// <summary>
    /// Native functions linked into the iOS player; they are called only when the platform is
    /// IPhonePlayer.
    /// </summary>
    [DllImport("__Internal")]
    static extern void StartRecord(string path);
    [DllImport("__Internal")]
    static extern void StopRecord(string path);
    [DllImport("__Internal")]
    static extern void ResetRecord();

    private void Awake()
    {
        // Runs before Start, so the synthesizer, metronome and accompaniment source exist before
        // LoadResource assigns the clip. The source is found by the object name "accompaniment".
        synUtil = SynthUtil.Instance;
        _midiStreamSynthesizer = synUtil.GetSynthesizer();
       
        sampleBuffer = new float[4096];
        metroCtrl = new Metronome(synUtil);
        audioSource = GameObject.Find("accompaniment").GetComponent<AudioSource>();
        if (GlobalDataHandle.SelectedMusicNotice.type == PRATICE_TYPE.HOMEWORK)
        {
            // Homework hides the demo button from the outset.
            btnPlayback.gameObject.SetActive(false);
        }
    }

    // Use this for initialization
    void Start()
    {

        // A USB connection is opened only when both the global connect type and the stored
        // preference say USB.
        if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.USB)
        {
            var type = GlobalDataHandle.getUserPreferenceUtil.GetPianoConnType();
            if (type == "usb")
            {
                KbdReciver.Instance.connect(type);
            }
        }

        if (GlobalDataHandle.SelectedMusicNotice.type == PRATICE_TYPE.HOMEWORK)
        {
            InitHomework();
        }
        // Must come before ResetVarAndCtrls, which reads pngPageList, the database tables and
        // currentScore that this fills.
        LoadResource();

        // Set before ResetVarAndCtrls because SetupScoreDisplay positions the page from it.
        offsetForPage = new Vector2(0, firstSystemTopY);

        ResetVarAndCtrls();
        InitButtons();
        // isMetro starts true, so this first toggle leaves the screen with the metronome off and
        // gain at 0.
        OnBtnMetro();
    }

    void OnDestroy()
    {
        Debug.Log("Pratice destroy");
        // Stops a recording still running when the scene is left.
        if (isRecord) StopRecord();
    }

    void InitHomework()
    {
        txtScoreTitle.text = "《" + GlobalDataHandle.SelectedMusicNotice.name + "》";
        txtTotalTimes1.text = GlobalDataHandle.SelectedMusicNotice.times.ToString();
        txtFinishedTime1.text = GlobalDataHandle.SelectedMusicNotice.progress.ToString();
        DateTime dt = DateTime.Now;
        // Month and day are written without zero padding.
        txtDate.text = dt.Year + "年" + dt.Month + "月" + dt.Day + "日";
        txtStudentName.text = GlobalDataHandle.CurLoginUser;
    }

    void LoadResource()
    {
        int course = GlobalDataHandle.SelectedCourse;
        // A course index of 0 or below falls back to course 1.
        if (course <= 0)
        {
            course = 1;
        }
        courseData = ConfigDataHandle.Instance.LoadCouseData(GlobalDataHandle.SelectedBook, course);
        txtTitle.text = courseData.musicInfo[GlobalDataHandle.SelectedMusicIndex].name;

        // Resource folders are numbered from 1 while SelectedMusicIndex counts from 0, so index 0
        // loads music 1.
        var musicID = GlobalDataHandle.SelectedMusicIndex + 1;
        var resourcePath = MusicResourcePath.GetMusicResourcePath(GlobalDataHandle.SelectedBook, course, musicID);

        // 读取谱面XML/mp3/db
        // xml
        WWW www = new WWW("file://" + resourcePath.xmlPath);
        // The empty loop blocks the frame until the file read finishes. The same pattern is used
        // for the mp3 and each page image.
        while (!www.isDone)
        {
        }
        var xmlText = www.text;
        www.Dispose();

        // mp3
        var mp3Url = "file://" + resourcePath.mp3Path;
        WWW mp3Www = new WWW(mp3Url);
        while (!mp3Www.isDone)
        {
        }
        // Assigned here so InitButtons can later size the slider from the clip length.
        audioSource.clip = mp3Www.GetAudioClip();
        mp3Www.Dispose();

        // png
        for (var i = 0; i < resourcePath.pngList.Count; i++)
        {
            // Pages are appended in list order, so database page number n maps to pngPageList[n -
            // 1].
            LoadImage(resourcePath.pngList[i]);
        }

        currentScore = new Score(xmlText);
        // Treated as beats per minute: WaitForStart uses 60 / speed seconds per beat and Update
        // uses 60000 / speed milliseconds.
        speed = (float)courseData.musicInfo[GlobalDataHandle.SelectedMusicIndex].speed;

        ScoreDatabase dataBase = new ScoreDatabase(resourcePath.dbPath);
        dbTimeLine = dataBase.GetTimeLineTable();
        dbMeasure = dataBase.GetMeasureTable();
        dbNote = dataBase.GetNoteTable();
        // Score info is derived from the measure table, so the measures must be read first; the
        // connection is closed once all four are in memory.
        dbScoreInfo = dataBase.GetScoreInfo(dbMeasure);
        dataBase.CloseSqlConnection();
    }


    private void ResetVarAndCtrls()
    {
        // Called from Start, after stop, and when the demo is toggled, so each run begins with
        // zero counts and hidden end panels.
        rightCount = 0;
        errorCount = 0;

        homeworkEnd.SetActive(false);
        endInfoObj.SetActive(false);

        measureListForPC_Draw = currentScore.GetPart(1).GetMeasureList();

        newPlayTag = false;
        // Overrides the database tempo with the course speed before PlayControl is built from
        // dbScoreInfo.
        dbScoreInfo.tempo = speed;

        // Example: a page image 1000 units high over a database page height of 2000 gives scale
        // 0.5, so a measure top_y of 400 maps to 200 UI units.
        scale = pngPageList[0].rectTransform.sizeDelta.y / dbScoreInfo.pageHeight;
        pngScale = scale * pngPageList[0].rectTransform.localScale.y;

        // Builds a new PlayControl on every reset, replacing the one held in pc.
        SetUpPlayCtrl();

        var staffCount = courseData.musicInfo[GlobalDataHandle.SelectedMusicIndex].staffCount;
        // Single-staff pieces shrink the cursor and highlight to 40% height.
        if (staffCount == 1)
        {
            imgSystemCursor.transform.localScale = new Vector3(1f, 0.4f, 1f);
            imgMeasureBG.transform.localScale = new Vector3(1f, 0.4f, 1f);
        }
        // Positions the page and highlight on note 1.
        SetupScoreDisplay(1);
        if (isRecord) StopRecord();
    }


    private void SetUpPlayCtrl()
    {
        pc = new PlayControl(dbScoreInfo, dbTimeLine, dbMeasure, dbNote, notePrefab, noteMarkPrefab, pngPageList, NoteInfoListener, null);
        // isPlayback must already be set, because it selects which arrays PlayControl receives.
        if (isPlayback)
        {
            // 示范
            var wait = new List<int[]>();
            // Demo: one -1 per measure. Both list entries are the same array object.
            int[] tmp = new int[measureListForPC_Draw.Count];
            for (int i = 0; i < measureListForPC_Draw.Count; i++)
            {
                tmp[i] = -1;
            }

            wait.Add(tmp);
            wait.Add(tmp);

            // 设定播放控制输入信息
            pc.SetInputInfo(wait, null, PlayControl.WAIT_STATUS.NOWAIT, PlayControl.CHECK_FLAG.TIME, PlayControl.INPUT_LEVEL.EASY);
        }
        else
        {
            // 练习
            var wait = new List<int[]>();
            // Practice: index 0 stays 0 and index i holds i, unless the teacher list names measure
            // i, which gets -1. Example: 4 measures with teacher list {2} gives [0, 1, -1, 3, 4].
            int[] tmp = new int[measureListForPC_Draw.Count + 1];

            for (var i = 1; i <= measureListForPC_Draw.Count; i++)
            {
                tmp[i] = i;
                if (courseData.musicInfo[GlobalDataHandle.SelectedMusicIndex].teacherMeasureList != null && courseData.musicInfo[GlobalDataHandle.SelectedMusicIndex].teacherMeasureList.Length > 0)
                {
                    for (var j = 0; j < courseData.musicInfo[GlobalDataHandle.SelectedMusicIndex].teacherMeasureList.Length; j++)
                    {
                        if (courseData.musicInfo[GlobalDataHandle.SelectedMusicIndex].teacherMeasureList[j] == i)
                        {
                            tmp[i] = -1;
                        }
                    }
                }
            }

            // Both list entries reference the same array, so changing one changes the other.
            wait.Add(tmp);
            wait.Add(tmp);

            // 设定播放控制输入信息
            pc.SetInputInfo(wait, null, PlayControl.WAIT_STATUS.NOWAIT, PlayControl.CHECK_FLAG.TIME, PlayControl.INPUT_LEVEL.EASY);
        }
    }

    private void SetupScoreDisplay(int crtNote, bool isEnd = false)
    {
        // 棒读所有信息
        var firstMeasureNum = dbMeasure[0].number;
        // Note numbers are 1-based, so anything below 1 leaves the display unchanged.
        if (crtNote < 1)
        {
            return;
        }
        // Measures are indexed by number minus the first measure's number. Example: a first
        // measure of 1 and measureNum 5 give dbMeasure[4].
        var measureNum = dbNote[crtNote - 1].measureNum;
        var mes = dbMeasure[measureNum - firstMeasureNum];

        var isLastSystem = false;
        // Page numbers and system numbers within a page are 1-based. The current measure is on the
        // last system when its system equals the page's system count.
        var lastSystemCount = dbScoreInfo.pages[mes.page - 1].systems.Count;

        var pageInfImage = dbScoreInfo.pages[mes.page - 1]; 
        // 只要测量段本身是在乐谱的最后一个行位置，那么它的top_y总是0。因此需要结合点击键位置以后top_y变化，判断是否要竖直移动乐谱
        // 级数测量段是在最后一个行上，而且是最后一个测量段，且不是第一个测量段，那么它的top_y本来就是0，与之前的行位置一致。因此，需要自身行与前一个位置的总和。
        var fixed_yPos = 0f;
        var fixed_topY = 0f;
        // Only on the last system of a multi-system page are fixed_topY and fixed_yPos computed;
        // otherwise both stay 0.
        if (lastSystemCount == mes.system)
        {
            isLastSystem = true;
            if (lastSystemCount > 1)
            {
                // 乘积系统位置只算到top_y为0的测量段的第一个，后面+基础高度即可
                var idxPrevMeasure = measureNum - firstMeasureNum - 1;
                // Walks back to the nearest measure on an earlier system. Example: that measure's
                // top_y of 300 and the current one of 520 at scale 0.5 give fixed_topY 150 and
                // fixed_yPos 110.
                while (dbMeasure[idxPrevMeasure].system >= lastSystemCount)
                {
                    idxPrevMeasure--;
                }
                fixed_topY = dbMeasure[idxPrevMeasure].top_y * scale;
                fixed_yPos = (mes.top_y - dbMeasure[idxPrevMeasure].top_y) * scale;
            }
        }

        // 背影设定
        var size = new Vector2(mes.width * scale, mes.height * scale);
        imgMeasureBG.rectTransform.sizeDelta = size;

        size = new Vector2(3, mes.height * scale);
        imgSystemCursor.rectTransform.sizeDelta = size;

        // 判断是否乐谱要移动
        var pos = new Vector2(offsetForPage.x, offsetForPage.y + mes.top_y * scale);   // 背影用的位置，印在png上时的Y坐标。是否要让乐谱滚动，需要看是否是最后一行的最终测量段了
        var markPos = new Vector2();
        if (isLastSystem && lastSystemCount != 1)
        {
            // PNG上Y轴基准位置：包含两部分，一部分是进入页面后的指定行（fixed_topY）；另外一部分是绝对定位本来的行坐标(firstSystemTopY)
            var pageBottomPaddingY = GetBottomY(measureNum);
            var newYBasePostion = fixed_topY + firstSystemTopY;
            var nextYBasePostion = pageBottomPaddingY * scale - newYBasePostion - viewHeight;   // 后面-基础高度及下符一定的空间高度是为了避免最底行位置进入底端

            // Example: base 150 + -65 = 85 and bottom (520 + 120 + 30) × 0.5 = 335 give 335 - 85 -
            // 700 = -450, so the else branch places the page at 85 and the highlight at -65 - 110.
            if (nextYBasePostion > 0)
            {
                pos = new Vector2(offsetForPage.x, newYBasePostion + nextYBasePostion);
                markPos = new Vector2(offsetForPage.x + mes.left_x * pngScale, firstSystemTopY - fixed_yPos + nextYBasePostion);
            }
            else
            {
                pos = new Vector2(offsetForPage.x, newYBasePostion);
                markPos = new Vector2(offsetForPage.x + mes.left_x * pngScale, firstSystemTopY - fixed_yPos);
            }
        }
        else
        {
            markPos = new Vector2(offsetForPage.x + mes.left_x * pngScale, firstSystemTopY);
        }
        // The page image is swapped only when the measure is on a different page than the one
        // showing: the old page is hidden and the new one shown.
        if (targetPngPage == null || targetPngPage != pngPageList[mes.page - 1])
        {
            if (targetPngPage != null)
            {
                targetPngPage.gameObject.SetActive(false);
            }
            targetPngPage = pngPageList[mes.page - 1];
            targetPngPage.gameObject.SetActive(true);
        }

        targetPngPage.rectTransform.anchoredPosition = pos;
        // The cursor's X is the measure's left edge plus the note's X, both scaled by pngScale.
        var msMarkPosition = new Vector2(markPos.x + dbNote[crtNote - 1].x * pngScale, markPos.y);

        if (isEnd)
        {
            // At the end of the score the cursor sits 20 units inside the measure's right edge;
            // the width is scaled by scale, not pngScale.
            msMarkPosition.x = markPos.x + mes.width * scale - 20;
        }
        imgSystemCursor.rectTransform.anchoredPosition = msMarkPosition;
        imgMeasureBG.rectTransform.anchoredPosition = markPos;
    }

    private float GetBottomY(int measureNum)
    {
        // Returns the measure's bottom plus BottomSpace in database units; the caller multiplies
        // the whole sum by scale.
        var firstMeasureNum = dbMeasure[0].number;
        var nextMes = dbMeasure[measureNum - firstMeasureNum];
        var nextTopY = nextMes.top_y + nextMes.height + BottomSpace;
        return nextTopY;
    }

    private void InitButtons()
    {

        // Listeners are added once, from Start; later resets do not add them again.
        btnPlayback.onClick.AddListener(() => { OnBtnPlayback(); });
        btnStart.onClick.AddListener(() => { OnBtnStart(); });
        sliderPlay.minValue = 0;
        // The slider is in seconds of accompaniment; with no clip its range collapses to 0.
        if (audioSource.clip != null)
        {
            sliderPlay.maxValue = audioSource.clip.length;
        }
        else
        {
            sliderPlay.maxValue = 0;
        }
        txtTimeElapse.text = "00:00";
        btnStop.enabled = false;
        btnStop.onClick.AddListener(() => { OnBtnStop(); });
        btnAccompanimentState.onClick.AddListener(() => { OnBtnAccompaniment(); });
        btnMetro.onClick.AddListener(() => { OnBtnMetro(); });
        btnBack.onClick.AddListener(() => { OnBtnBack(); });
        // The end button leaves the scene exactly like the back button.
        btnEnd.onClick.AddListener(() => { OnBtnBack(); });
        btnReplay.onClick.AddListener(() => { OnBtnReplay(); });
        btnHomeworkReplay.onClick.AddListener(() => { OnBtnReplay(); });
        btnCommit.onClick.AddListener(() => { CommitBtnClick(); });
    }

    void OnBtnReplay()
    {
        // Invoke finds OnBtnStart by its name string, so renaming that method would silently break
        // replay. The half-second delay follows the full reset.
        OnBtnStop();
        Invoke("OnBtnStart", 0.5f);
    }

    /// <summary>
    /// 示范 
    /// </summary>
    private void OnBtnPlayback()
    {
        if (!isPlayback)//开始示范
        {
            // The flag is set before ResetVarAndCtrls so the rebuilt PlayControl gets the demo
            // arrays.
            isPlayback = true;
            panelPlay.SetActive(false);
            panelSound.SetActive(false);
            ResetVarAndCtrls();
            // Without accompaniment allowed, the demo only rebuilds controls and swaps the icon;
            // no audio or count-in starts.
            if (courseData.musicPractice.accompaniment)
            {
                audioSource.Play();
                accompanimentStartTime = AudioSettings.dspTime;
                StartCoroutine("WaitForStart");
            }

            var btnPlaybackTexture = Resources.Load<Sprite>("Texture/ScorePratice/V2/停止示范");
            btnPlayback.GetComponent<Image>().sprite = btnPlaybackTexture;
        }
        else
        {
            panelPlay.SetActive(true);
            panelSound.SetActive(true);
            // Stopped by name to match the string-based StartCoroutine; this method is also called
            // from WaitForStart when the demo ends.
            StopCoroutine("WaitForStart");
            audioSource.Stop();

            for (int i = 0; i < start1Arr.Length; i++)
            {
                if (start1Arr[i] != null)
                {
                    start1Arr[i].gameObject.SetActive(false);
                }
            }
            var btnPlaybackTexture = Resources.Load<Sprite>("Texture/ScorePratice/V2/示范");
            btnPlayback.GetComponent<Image>().sprite = btnPlaybackTexture;
            // The flag is cleared before ResetVarAndCtrls so practice arrays are rebuilt.
            isPlayback = false;
            isPlaying = false;
            sliderPlay.value = 0;
            txtTimeElapse.text = string.Format("{0:d2}:{1:d2}", 0, 0);
            ResetVarAndCtrls();
        }
    }

    /// <summary>
    /// 伴奏开关
    /// </summary>
    private void OnBtnAccompaniment()
    {
        Sprite btnAccompanimentTexture;
        if (isAccompaniment)
        {
            isAccompaniment = false;
            btnAccompanimentTexture = Resources.Load<Sprite>("Texture/ScorePratice/V2/伴奏-关闭");
            btnAccompanimentState.GetComponent<Image>().sprite = btnAccompanimentTexture;
            // Only mutes the source; playback continues, so the timeline derived from
            // accompanimentStartTime stays valid.
            audioSource.mute = true;
        }
        else
        {
            btnAccompanimentTexture = Resources.Load<Sprite>("Texture/ScorePratice/V2/伴奏");
            btnAccompanimentState.GetComponent<Image>().sprite = btnAccompanimentTexture;
            isAccompaniment = true;
            audioSource.mute = false;
        }
    }
    /// <summary>
    /// 节拍器开关
    /// </summary>
    private void OnBtnMetro()
    {
        Sprite btnMetroState;
        if (isMetro)
        {
            isMetro = false;
            btnMetroState = Resources.Load<Sprite>("Texture/ScorePratice/V2/节拍器-关闭");
            btnMetro.GetComponent<Image>().sprite = btnMetroState;
            // Because gain scales all synthesizer output, this also silences count-in clicks
            // unless WaitForStart raises gain again.
            gain = 0f;
        }
        else
        {
            btnMetroState = Resources.Load<Sprite>("Texture/ScorePratice/V2/节拍器");
            btnMetro.GetComponent<Image>().sprite = btnMetroState;
            isMetro = true;
            gain = 1f;
        }
    }
    /// <summary>
    /// 教程关闭
    /// </summary>
    private void OnBtnClose()
    {

        btnStart.enabled = true;
    }

    private void OnBtnStart()
    {
        // The first press starts a run. While playing, later presses alternate between pause and
        // resume.
        if (!isPlaying)
        {
            // Without a piano connection, starting is refused, except in the macOS editor.
            if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.NONE && Application.platform != RuntimePlatform.OSXEditor)
            {
                ToastMessage.ShowMessage("请先返回主界面连接钢琴", "Canvas", 2000);
                return;
            }
            btnPlayback.gameObject.SetActive(false);
            sliderPlay.value = 0;
            beatPoint = 0;
            // 开始
            audioSource.Play();
            accompanimentStartTime = AudioSettings.dspTime;
            StartCoroutine("WaitForStart");

            var btnStartState = Resources.Load<Sprite>("Texture/ScorePratice/V2/暂停-关闭");
            btnStart.GetComponent<Image>().sprite = btnStartState;
            btnStartState = Resources.Load<Sprite>("Texture/ScorePratice/V2/停止-滑动");
            btnStop.GetComponent<Image>().sprite = btnStartState;
            // Disabled during the count-in; WaitForStart re-enables it after PlayControl starts.
            btnStart.enabled = false;
            btnStop.enabled = true;
        }
        else
        {
            if (isPause)
            {
                isPause = false;
                var btnStartState = Resources.Load<Sprite>("Texture/ScorePratice/V2/暂停-滑动");
                btnStart.GetComponent<Image>().sprite = btnStartState;

                audioSource.UnPause();
                // Example: started at 100 s and paused at 130 s gives 30 s played. Resuming at 145
                // s sets the start to 115 s, so Update again sees 30 s elapsed.
                var intervalTime = (float)(accompanimentPauseTime - accompanimentStartTime);
                var newAccompanimentStartTime = AudioSettings.dspTime;
                accompanimentStartTime = newAccompanimentStartTime - intervalTime;
            }
            else
            {
                accompanimentPauseTime = AudioSettings.dspTime;
                var btnStartState = Resources.Load<Sprite>("Texture/ScorePratice/V2/开始-滑动");
                btnStart.GetComponent<Image>().sprite = btnStartState;
                audioSource.Pause();
                isPause = true;
            }
        }
    }

    private void OnBtnStop()
    {
        audioSource.Stop();
        // Stops the count-in, the demo end timer and any wait for accompaniment completion.
        StopAllCoroutines();

        for (int i = 0; i < start1Arr.Length; i++)
        {
            if (start1Arr[i] != null)
            {
                start1Arr[i].gameObject.SetActive(false);
            }
        }

        btnStart.gameObject.SetActive(true);
        btnStop.enabled = false;
        btnStart.enabled = true;
        btnPlayback.enabled = true;
        isPlayback = false;
        btnAccompanimentState.enabled = true;
        // The demo button returns only when the course allows accompaniment and this is not
        // homework.
        btnPlayback.gameObject.SetActive(courseData.musicPractice.accompaniment && GlobalDataHandle.SelectedMusicNotice.type != PRATICE_TYPE.HOMEWORK);
        var btnStartState = Resources.Load<Sprite>("Texture/ScorePratice/V2/开始-滑动");
        btnStart.GetComponent<Image>().sprite = btnStartState;
        btnStartState = Resources.Load<Sprite>("Texture/ScorePratice/V2/停止-关闭");
        btnStop.GetComponent<Image>().sprite = btnStartState;

        sliderPlay.value = 0;
        txtTimeElapse.text = string.Format("{0:d2}:{1:d2}", 0, 0);
        isPlaying = false;
        isPause = false;
        isScoreFinished = false;

        ResetVarAndCtrls();

    }

    IEnumerator WaitForStart()
    {
        if (GlobalDataHandle.SelectedMusicNotice.type == PRATICE_TYPE.HOMEWORK)
        {
            // For homework, recording begins with the count-in, before any note is played.
            StartRecord();
        }
        isPlaying = true;
        // Seconds per beat; a speed of 120 gives 0.5 s.
        var time = 60f / speed;

        if (isPlayback)
        {
            audioSource.mute = false;
        }
        else if (!isAccompaniment)
        {
            gain = 1;
            audioSource.mute = true;
        }
        var measureBeats = currentScore.GetFirstMeasureBeats();
        // The count-in spans two measures, so a first measure of 4 beats gives 8 count-in beats.
        var beatCount = measureBeats * 2;
        var preludeBeats = courseData.musicInfo[GlobalDataHandle.SelectedMusicIndex].preludeCount * measureBeats;
        Debug.Log("beatCount " + beatCount);
        // Up to 8 beats shows one countdown image per beat. Longer count-ins show one image per
        // three beats, e.g. 12 beats gives 4 images.
        if (beatCount <= 8)
        {
            for (var i = 0; i < beatCount; i++)
            {
                if (i < start1Arr.Length && start1Arr[i] != null)
                {
                    start1Arr[i].gameObject.SetActive(true);
                }
            }
        }
        else
        {
            // 开始前的前奏的快速重音
            for (var i = 0; i < beatCount / 3; i++)
            {
                if (i < start1Arr.Length && start1Arr[i] != null)
                {
                    start1Arr[i].gameObject.SetActive(true);
                }
            }
        }
        // Waits through the prelude beats not covered by the count-in. Example: preludeCount 4 in
        // 4/4 at speed 120 gives (16 - 8) × 0.5 = 4 s before the clicks.
        var preludeWaitTime = (preludeBeats - beatCount) * time;
        yield return new WaitForSeconds(preludeWaitTime);
        if (beatCount <= 8)
        {
            for (var i = beatCount - 1; i >= 0; i--)
            {
                // The same click Update uses for the metronome. Each click also hides one
                // countdown image, counting down from the last.
                _midiStreamSynthesizer.NoteOn(3, 65, 100, 115);
                _midiStreamSynthesizer.NoteOff(3, 65);
                if (i < start1Arr.Length && start1Arr[i] != null)
                {
                    start1Arr[i].gameObject.SetActive(false);
                }
                yield return new WaitForSeconds(time);
            }
        }
        else
        {
            //开始前的前奏的快速重音
            for (var i = (beatCount / 3) - 1; i >= 0; i--)
            {
                _midiStreamSynthesizer.NoteOn(3, 65, 100, 115);
                _midiStreamSynthesizer.NoteOff(3, 65);
                if (i < start1Arr.Length && start1Arr[i] != null)
                {
                    start1Arr[i].gameObject.SetActive(false);
                }
                // Each click in the long count-in lasts three beats, so the count-in still spans
                // beatCount beats.
                yield return new WaitForSeconds(time * 3);
            }
        }
        // Measured from the actual DSP clock, so the timeline starts at the real end of the
        // count-in.
        preludeTime = (float)(AudioSettings.dspTime - accompanimentStartTime);

        pc.Play();

        btnStart.enabled = true;
        newPlayTag = true;

        if (isPlayback)
        {
            // The demo ends itself after the clip length minus eight beats, by toggling
            // OnBtnPlayback off.
            var waittime = audioSource.clip.length - time * 8;
            yield return new WaitForSeconds(waittime);
            OnBtnPlayback();
        }
        else
        {
            // After the count-in, gain returns to the metronome setting.
            if (isMetro)
            {
                gain = 1f;
            }
            else
            {
                gain = 0f;
            }

            var btnStartState = Resources.Load<Sprite>("Texture/ScorePratice/V2/暂停-滑动");
            btnStart.GetComponent<Image>().sprite = btnStartState;
        }

    }

    private void OnBtnBack()
    {
        // Homework returns to the homework scene; other practice returns to the course info scene.
        if (GlobalDataHandle.SelectedMusicNotice.type == PRATICE_TYPE.HOMEWORK)
        {
            SceneManager.LoadScene("HomeworkScene");
        }
        else
        {
            SceneManager.LoadScene("CourseInfoScene");
        }
    }

    private void OnBtnAgain()
    {
        endInfoObj.SetActive(false);
        btnStart.enabled = true;
        btnPlayback.gameObject.SetActive(courseData.musicPractice.accompaniment);
    }

    private void NoteInfoListener(NoteObject psItem, InputCheckInfo info)
    {
        // 测量段发生变化时，生成一个新的测量段，从而可以显示下一测量段
        if (info.cursorTrigger)
        {
            SetupScoreDisplay(psItem.dbNote.number);
        }
        if (info.lastTrigger)
        {
            // 测量段发声变化时，清除所有前世遗留的音符对象(放在下个段落开始进行，防止某些标记要展示在这段中)
            ClearNoteStatusForNextSegment(psItem);
            // Only input notes that are not rests are tallied: a tone fault counts as wrong,
            // anything else as right.
            if (psItem.isInputType && !psItem.isRest)
            {
                if (psItem._toneFault)
                {
                    errorCount++;
                }
                else
                {
                    rightCount++;
                }
            }
        }

        if (info.endOfScore)
        {

            SetupScoreDisplay(psItem.dbNote.number, true);
            Debug.Log("End");
            // Setting this stops Update's metronome clicks for the rest of the run.
            isScoreFinished = true;

            // The demo shows no results. Practice waits for the accompaniment to stop before
            // showing the end panel.
            if (!isPlayback)
            {
                // 等待伴奏结束
                if (audioSource.isPlaying)
                {
                    StartCoroutine(WaitForAudioComplete());
                }
                else
                {
                    if (GlobalDataHandle.SelectedMusicNotice.type == PRATICE_TYPE.HOMEWORK)
                    {
                        EndOfPlayProcHomework();
                    }
                    else
                    {
                        EndOfPlayProc();
                    }
                    isPlaying = false;
                }
            }
        }
    }

    /// <summary>
    /// 如果本线条恰好是测量段的最后一个时，就不进行下一个测量段的注册
    /// （开始处理根据当前线条的颜色状态，现在及过往的颜色将使用新的Mark对象进行接管）
    /// </summary>
    private void ClearNoteStatusForNextSegment(NoteObject psItem)
    {
        var firstMeasureNum = psItem.idxMeasure - 1;
        if (firstMeasureNum < 0)
        {
            firstMeasureNum = 0;
        }

        // Nothing is cleared after the last note, or when the next note is in the same measure.
        if (psItem.isLastNote)
        {
            return;
        }

        if (psItem.next != null)
        {

            if (psItem.next.idxMeasure == psItem.idxMeasure)
            {
                return;
            }
            else
            {
                // When the next note belongs to an earlier measure index, every note from it
                // onward along the next chain has its mark reset to normal color.
                if (psItem.next.idxMeasure < psItem.idxMeasure)
                {
                    // 发现过去（之前显示届量段的线条),就清理之前的测量段的状态标记(去色)
                    Debug.Log("清理音符标记");
                    var targetItem = psItem.next;
                    while (targetItem != null)
                    {
                        if (targetItem.mark != null)
                        {
                            targetItem.mark.SetNormalColor();
                        }

                        targetItem = targetItem.next;
                    }
                }
            }
        }
    }


    private void SetScrollPosY(float y)
    {
        Vector3 newScrollVec = scrollRT.localPosition;
        newScrollVec.y = y + 240;
        scrollRT.localPosition = newScrollVec;
        GameObject.Find("scrollContent").transform.localPosition = newScrollVec;
    }

    IEnumerator WaitForAudioComplete()
    {
        if (isPlayback)
        {
            yield break;
        }
        // Polls every 0.1 s until the accompaniment is no longer playing, then runs the end
        // processing for the mode.
        while (audioSource.isPlaying)
        {
            yield return new WaitForSeconds(0.1f);
        }
        if (GlobalDataHandle.SelectedMusicNotice.type == PRATICE_TYPE.HOMEWORK)
        {
            EndOfPlayProcHomework();
        }
        else
        {
            EndOfPlayProc();
        }
    }

    /// <summary>
    /// 演奏结束处理，显示评级
    /// </summary>
    private void EndOfPlayProc()
    {
        audioSource.Stop();
        isPlaying = false;
        isPause = false;
        var btnStartState = Resources.Load<Sprite>("Texture/ScorePratice/V2/开始-滑动");
        btnStart.GetComponent<Image>().sprite = btnStartState;
        btnStartState = Resources.Load<Sprite>("Texture/ScorePratice/V2/停止-关闭");
        btnStop.GetComponent<Image>().sprite = btnStartState;
        btnStop.enabled = false;
        btnPlayback.gameObject.SetActive(courseData.musicPractice.accompaniment);
        // The panel is activated first because GameObject.Find only finds active objects, and
        // "info" is looked up inside it.
        endInfoObj.SetActive(true);
        var endInfoTxt = GameObject.Find("info").GetComponent<Text>();
        AudioClip audioClip;
        // A run with zero errors gets the full-marks message and clip; any error selects the other
        // clip and text.
        if (errorCount == 0)
        {
            audioClip = Resources.Load("Sounds/你真棒", typeof(AudioClip)) as AudioClip;
            endInfoTxt.text = "哇 ！你好棒！\n全部都答对了！";
        }
        else
        {
            audioClip = Resources.Load("Sounds/请再来一遍", typeof(AudioClip)) as AudioClip;
            endInfoTxt.text = "你真棒！";
        }
        IXVETOSounds.PlaySounds(audioClip.name, true);

        // Clearing these stops Update from driving the timeline and clicking.
        isScoreFinished = false;
        newPlayTag = false;
    }

    /// <summary>
    /// 演奏结束处理，作业
    /// </summary>
    private void EndOfPlayProcHomework()
    {
        // Stopping the recording starts the save; RecordListener later receives the file and
        // brings the commit button back.
        StopRecord();
        homeworkEnd.SetActive(true);
        audioSource.Stop();
        isPlaying = false;
        isPause = false;
        var btnStartState = Resources.Load<Sprite>("Texture/ScorePratice/V2/开始-滑动");
        btnStart.GetComponent<Image>().sprite = btnStartState;
        btnStartState = Resources.Load<Sprite>("Texture/ScorePratice/V2/停止-关闭");
        btnStop.GetComponent<Image>().sprite = btnStartState;
        btnStop.enabled = false;

        isScoreFinished = false;
        newPlayTag = false;
        txtWrong.text = errorCount.ToString();
        txtRight.text = rightCount.ToString();
        // The saving message shows, and the commit button stays hidden, until RecordListener runs.
        txtMp3Saving.gameObject.SetActive(true);
        btnCommit.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (audioSource.isPlaying)
        {
            // Example: 75.4 s shows as 01:15.
            sliderPlay.value = audioSource.time;
            txtTimeElapse.text = string.Format("{0:d2}:{1:d2}", (int)(audioSource.time / 60), (int)(audioSource.time % 60));
        }
        if (newPlayTag && !isPause)
        {
            // Elapsed accompaniment seconds after the count-in, excluding pauses through the
            // resume shift of accompanimentStartTime.
            var audioTime = (float)(AudioSettings.dspTime - accompanimentStartTime - preludeTime);
            // Example: 2.0 s elapsed gives a timeline of 2000 - 150 = 1850 ms.
            pc.TimeLine = (int)(audioTime * 1000) - 150;

            if (!isPause && !isWait && !isScoreFinished)
            {
                // Adding 150 cancels the offset, so clicks fall on unshifted beats. beatPoint
                // starts at 0, so the first click comes at timeline 0, then every 500 ms at speed
                // 120.
                if (pc.TimeLine + 150 >= beatPoint)
                {
                    _midiStreamSynthesizer.NoteOn(3, 65, 100, 115);
                    _midiStreamSynthesizer.NoteOff(3, 65);
                    beatPoint += 60000 / speed;
                }
            }
        }
    }

    void OnAudioFilterRead(float[] data, int channels)
    {
        // Runs on the audio thread for every output buffer.
        if (_midiStreamSynthesizer == null)
        {
            return;
        }
        if (sampleBuffer.Length != data.Length)
        {
            sampleBuffer = new float[data.Length];
        }
        // The synthesizer fills a buffer the same length as the interleaved output buffer.
        _midiStreamSynthesizer.GetNext(sampleBuffer);
        for (int i = 0; i < data.Length; i++)
        {
            // Example: incoming 0.1 and synth 0.2 at gain 1 give 0.1 × 5 + 0.2 = 0.7.
            data[i] = data[i] * 5f + sampleBuffer[i] * gain;
        }
    }

    void LoadImage(string path)
    {
        WWW www = new WWW("file://" + path);
        while (!www.isDone)
        {
        }
        // Each page is a new instance of the prefab, parented under ImagePanl and hidden;
        // SetupScoreDisplay shows the current page.
        GameObject tmpGo = Resources.Load("Prefab/PlayControl/imgScorePng") as UnityEngine.GameObject;
        tmpGo = Instantiate(tmpGo);
        RawImage tmpPng = tmpGo.GetComponent<RawImage>();
        tmpPng.texture = www.texture;
        tmpPng.gameObject.SetActive(false);
        tmpGo.transform.SetParent(ImagePanl.transform);
        pngPageList.Add(tmpPng);
        if (pngPageList.Count > 1)
        {
            tmpPng.gameObject.SetActive(false);
        }

        www.Dispose();
    }

    private void StartRecord()
    {
        // Android calls the current activity's Java method with the persistent data path. iOS uses
        // the native import. Other platforms do nothing and leave isRecord false.
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                jo.Call("MicrophoneRecordStart", Application.persistentDataPath);
            }
            isRecord = true;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            StartRecord(Application.persistentDataPath);
            isRecord = true;
        }
    }

    private void StopRecord()
    {
        // Mirrors StartRecord per platform and clears isRecord, so OnDestroy and ResetVarAndCtrls
        // do not stop the recording twice.
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                jo.Call("MicrophoneRecordStop");
            }
            isRecord = false;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            StopRecord(Application.persistentDataPath);
            isRecord = false;
        }
    }
    /// <summary>
    /// Holds the saved recording file passed to RecordListener; CommitBtnClick uploads it.
    /// </summary>
    string mp3File = string.Empty;
    /// <summary>
    /// Public so it can receive the message string, which it stores as the file to upload. It then
    /// hides the saving text and enables commit.
    /// </summary>
    public void RecordListener(string msg)
    {
        Debug.Log("RecordListener " + msg);
        mp3File = msg;
        txtMp3Saving.gameObject.SetActive(false);
        btnCommit.gameObject.SetActive(true);
        btnCommit.enabled = true;
    }

    void CommitBtnClick()
    {
        // The button is disabled and hidden and a status text shown while the upload request runs.
        HomeworeUploadRequest.Instance.Request(GlobalDataHandle.SelectedMusicNotice.homeworkID, "commit", 0, mp3File, CommitCallback);
        btnCommit.enabled = false;
        btnCommit.gameObject.SetActive(false);
        txtCommit.gameObject.SetActive(true);
    }

    private void CommitCallback(JsonData data)
    {
        // Refreshes the progress text from SelectedMusicNotice, closes the homework panel and
        // resets the screen through OnBtnStop.
        txtFinishedTime1.text = GlobalDataHandle.SelectedMusicNotice.progress.ToString();
        txtCommit.gameObject.SetActive(false);
        homeworkEnd.SetActive(false);
        OnBtnStop();
    }
}
