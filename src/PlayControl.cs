/*
 * Builds a playable sequence of NoteObject components, with start times and durations in
 * milliseconds, from either a MusicXml score or database score records, and keeps the playback
 * clock for it. Each constructor turns the tempo into milliseconds per quarter, settles a
 * divisions value, and then calls the matching _MakeSequence overload. That overload instantiates
 * the note prefab per note or timeline entry and splits the results into the two lists held in
 * staves. The database build also places mark objects on the page images and spreads chord
 * noteheads sideways through ProcChordMark. SetInputInfo later re-flags the built notes as input
 * or mute per staff and measure, while Play, Stop and Reset shift _startTime and _pauseTime to
 * start, pause and resume.
 */
using UnityEngine;
using System.Collections.Generic;
using CSharpSynth.Synthesis;
using CSharpSynth.Sequencing;
using CSharpSynth.Midi;
using MusicXml;
using UnityEngine.UI;

public class PlayControl {

    public enum WAIT_STATUS {
        NOWAIT = 0,
        WAIT,
    };
    public enum CHECK_FLAG {
        TONE = 0,
        TIME = 1,
        TONE_TIME = 2,
    };
    public enum INPUT_LEVEL
    {
        EASY = 0,
        NORMAL = 1,
        HARD = 2,
    };

    private enum PLAY_STATE
    {
        NONE,
        READY,
        PLAY,
        STOP
    };


    /// <summary>
    /// Indexed by the INPUT_LEVEL value, so EASY, NORMAL and HARD pick entries 0, 1 and 2, and the
    /// chosen entry is exposed as LevelFactor.
    /// </summary>
    private float[] _levelFactorArray = { 0.3f, 0.2f, 0.1f };

    /// <summary>
    /// Normalises a measure range: a start of zero or less becomes 1, and a count below 1 means the
    /// whole piece. For example (0, 4) gives start 1, count 4, playAll false, while (3, 0) gives
    /// start 3 with playAll true.
    /// </summary>
    public class PlayMeasureInfo
    {
        public bool playAll;
        public int measureCount;
        public int startMeasure = 1;
        public PlayMeasureInfo()
        {
            playAll = true;
        }
        public PlayMeasureInfo(int start, int count)
        {
            playAll = false;
            if (start <= 0) startMeasure = 1; else startMeasure = start;
            if (count < 1) playAll = true; else measureCount = count;
        }
    }

    /// <summary>
    /// When false, the XML build ignores repeat barlines, fine measures and da capo, and plays the
    /// measure list straight through.
    /// </summary>
    private bool _originalXML = true;
    private MusicXml.Score _score;
    private PLAY_STATE _playState;
    private int _currentTimeInMS;
    private int _startTime;
    private int _pauseTime;
    private int _quarterSpeedInMS;
    private float _divisions;
    private int _totalTime;

    /// <summary>
    /// Holds two lists once a sequence is built: index 0 for staff 1 and index 1 for staff 2.
    /// SetInputInfo and ClearNoteStatus read it.
    /// </summary>
    public List<List<NoteObject>> staves;

    private StreamSynthesizer _midiStreamSynthesizer;
    public int _midiNoteVolume = 100;
    public int _midiInstrument = 1;
    public float _beatPerMinute = 0;

    private GameObject _pcNotePrefab;
    private GameObject _noteMark;
    private NoteObject.SendPlayNoteInfomationDelegate _listener;
    /// <summary>
    /// Per-staff position counters; both are set back to 0 whenever a sequence is built.
    /// </summary>
    private int[] idxStaff;
    private float _levelFactor;
    private WAIT_STATUS _waitStatus;

    private CHECK_FLAG _checkFlag;

    /// <summary>
    /// One int array of measure indexes per staff, where list index 0 is staff 1. A null list
    /// changes the default answer of CheckInput and CheckMute, as described there.
    /// </summary>
    private List<int[]> _inputMeasureArrList;
    private List<int[]> _muteMeasureArrList;

    private List<MusicXml.Measure> _playList;
    private List<RawImage> _pngPageList;

    // DB
    private ScoreDbScoreInfo _dbScoreInfo = null;
    private List<ScoreDbNote> _dbNotes = null;
    private List<ScoreDbMeasure> _dbMeasures = null;
    private List<ScoreDbTimeline> _dbTimeline = null;

    public SynthUtil synUtil;
    private bool _isPlaying;
    /// <summary>
    /// noteID of the last note before the da capo jump in the XML build; ClearNoteStatus leaves
    /// notes up to this id alone.
    /// </summary>
    public int dacapoID;
    /// <summary>
    /// First node of the prev/next chain of NoteObjects that the database build creates and
    /// ProcChordMark walks.
    /// </summary>
    private NoteObject _psItemListHead;

    /// <summary>
    /// The tempo and divisions come from the score before _MakeSequence runs, because every note
    /// time is computed from them.
    /// </summary>
    public PlayControl(MusicXml.Score score, GameObject NoteCtrlPre, bool playOnCreate = true, PlayMeasureInfo measureToPlay = null,
        NoteObject.SendPlayNoteInfomationDelegate listener = null, List<MusicXml.Measure> playList = null, bool oriXML = true)
    {
        synUtil = SynthUtil.Instance;

        _score = score;
        _listener = listener;

        MusicXml.Part part1 = score.GetPart(1);
        MusicXml.Measure measure1 = part1.GetMeasureList()[0];
        _beatPerMinute = score.GetBeatsPerMinute();
        // Milliseconds per quarter note; at 120 beats per minute this is 60000 / 120 = 500.
        _quarterSpeedInMS = (int)(60000f / _beatPerMinute);
        // Divisions come from the first measure of part 1 only, so every later note duration is
        // scaled by that one value.
        _divisions = float.Parse(measure1.divisions);

        _levelFactor = _levelFactorArray[(int)INPUT_LEVEL.EASY];
        _waitStatus = WAIT_STATUS.NOWAIT;

        _currentTimeInMS = 0;
        _startTime = Mathf.RoundToInt(Time.time * 1000);
        _midiStreamSynthesizer = synUtil.GetSynthesizer();

        _pcNotePrefab = NoteCtrlPre;
        _playList = playList;
        _originalXML = oriXML;

        idxStaff = new int[2];
        // Play state becomes READY only after the sequence is built; Play uses READY to restart
        // the clock from zero.
        if (_MakeSequence(_originalXML) == true)
        {
            idxStaff[0] = 0;
            idxStaff[1] = 0;
            _playState = PLAY_STATE.READY;
        }
        _isPlaying = playOnCreate;
    }

    //DB初始化
    public PlayControl(ScoreDbScoreInfo dbInfo, List<ScoreDbTimeline> dbTimeline, List<ScoreDbMeasure> dbMeasure, List<ScoreDbNote> dbNote, 
        GameObject NoteCtrlPre, GameObject noteMark, List<RawImage> pngPageList, NoteObject.SendPlayNoteInfomationDelegate listener = null, List<MusicXml.Measure> playList = null)
    {
        // Marks the instance as built from database records.
        isCreateByDB = true;

        _listener = listener;
        _noteMark = noteMark;
        _pngPageList = pngPageList;
        _dbMeasures = dbMeasure;
        _dbNotes = dbNote;
        _dbScoreInfo = dbInfo;
        _dbTimeline = dbTimeline;

        synUtil = SynthUtil.Instance;

        
        _beatPerMinute = dbInfo.tempo;
        _quarterSpeedInMS = (int)(60000f / _beatPerMinute);
        Debug.Log("_beatPerMinute :" + _beatPerMinute + " _quarterSpeedInMS:" + _quarterSpeedInMS);
        // The divisions value is rescaled by the beat type. With divisions 480 and beatType 8 it
        // becomes 240, so a note of duration 480 lasts two quarters, 1000 ms at 120 beats per
        // minute; with beatType 2 it becomes 960, and the same note lasts 250 ms.
        if (dbInfo.beatType == 8)
            _divisions = dbInfo.divisions / 2f;
        else if(dbInfo.beatType == 2)
            _divisions = dbInfo.divisions * 2f;
        else
            _divisions = dbInfo.divisions;

        _levelFactor = _levelFactorArray[(int)INPUT_LEVEL.EASY];
        _waitStatus = WAIT_STATUS.NOWAIT;

        _midiStreamSynthesizer = synUtil.GetSynthesizer();
        _currentTimeInMS = 0;
        _startTime = Mathf.RoundToInt(Time.time * 1000);

        _pcNotePrefab = NoteCtrlPre;

        idxStaff = new int[2];
        if (_MakeSequence(dbInfo) == true)
        {
            idxStaff[0] = 0;
            idxStaff[1] = 0;
            _playState = PLAY_STATE.READY;
        }
        // A database-built instance never starts playing on creation; a caller has to call Play or
        // set IsPlaying.
        _isPlaying = false;
    }

    public int QuarterSpeedInMs { get { return _quarterSpeedInMS; }}
    public int MidiNoteVolume { get { return _midiNoteVolume; } }
    public int MidiInstrument { get { return _midiInstrument; } }
    public StreamSynthesizer MidiStreamSynthesizer { get { return _midiStreamSynthesizer; } }
    public float LevelFactor { get { return _levelFactor; } }
    public WAIT_STATUS WaitStatus { get { return _waitStatus; } }
    public int CheckFlags { get { return (int)_checkFlag; } }
    public int TotleTime { get { return _totalTime; } }

    public bool IsPlaying
    {
        get { return _isPlaying; }
        set { _isPlaying = value; }
    }

    // for Play
    public void SetInputInfo(List<int[]> inputMeasures, List<int[]> muteMeasures = null, WAIT_STATUS waitType = WAIT_STATUS.NOWAIT, CHECK_FLAG checkFlag = CHECK_FLAG.TONE, INPUT_LEVEL level = INPUT_LEVEL.EASY)
    {
        _inputMeasureArrList = inputMeasures;
        _muteMeasureArrList = muteMeasures;
        _waitStatus = waitType;
        _checkFlag = checkFlag;
        _levelFactor = _levelFactorArray[(int)level];

        int staveCnt = 0;
        // The staff count is taken from the score for the XML build, or from staffAmount in the
        // database info; each counted staff indexes into staves.
        if (_score != null)
        {
            staveCnt = _score.GetStaves();
        }
        else
        {
            staveCnt = _dbScoreInfo.staffAmount;
        }
        Debug.Log("staveCnt " + staveCnt);
        for (int idxStave = 0; idxStave < staveCnt; idxStave++)
        {
            foreach (NoteObject note in staves[idxStave])
            {
                bool isInput = CheckInput(note.idxMeasure, idxStave);
                bool isMute = CheckMute(note.idxMeasure, idxStave);
                note.isInputType = isInput;
                note.isMuteType = isMute;
            }
        }
    }

    public int TimeLine
    {
        get { return _currentTimeInMS; }
        set { _currentTimeInMS = value; }
    }

    public void CalTime()
    {
    }

    /// <summary>
    /// Moving the reference start later by ms shrinks the elapsed time measured from it by the same
    /// amount.
    /// </summary>
    public void RollbackTime(int ms)
    {
        _startTime += ms;
    }

    /// <summary>
    /// With no input table, every measure counts as input; a staff beyond the table's length has no
    /// input measures; otherwise the measure index must appear in that staff's array.
    /// </summary>
    private bool CheckInput(int idxMeasure, int idxStaff)
    {
        if (_inputMeasureArrList == null) return true;
        if (idxStaff >= _inputMeasureArrList.Count) return false;
        foreach (var idxArr in _inputMeasureArrList[idxStaff])
        {
            if (idxMeasure == idxArr) return true;
        }
        return false;
    }

    /// <summary>
    /// Unlike CheckInput, a missing table means nothing is muted.
    /// </summary>
    private bool CheckMute(int idxMeasure, int idxStaff)
    {
        if (_muteMeasureArrList == null) return false;
        if (idxStaff >= _muteMeasureArrList.Count) return false;
        foreach (var idxArr in _muteMeasureArrList[idxStaff])
        {
            if (idxMeasure == idxArr) return true;
        }
        return false;
    }

    /// <summary>
    /// From READY the clock starts at the current time. After a paused Stop, _startTime moves
    /// forward by the paused interval: paused at 5000 ms and resumed at 8000 ms adds 3000, so the
    /// elapsed time skips the pause.
    /// </summary>
    public void Play()
    {
        if (_playState == PLAY_STATE.READY)
        {
            _startTime = Mathf.RoundToInt(Time.time * 1000);
            _currentTimeInMS = 0;
        }
        else if (_playState == PLAY_STATE.STOP)
        {
            _startTime += (Mathf.RoundToInt(Time.time * 1000) - _pauseTime); 
        }
        this._isPlaying = true;
    }

    /// <summary>
    /// Every call silences the synthesizer and leaves the state at STOP. A full stop also resets
    /// the timeline and removes the spawned notes, while a pause only records when it happened, for
    /// Play to use.
    /// </summary>
    public void Stop(bool isPaused = false)
    {
        this._isPlaying = false;
        this._playState = PLAY_STATE.STOP;
        this._midiStreamSynthesizer.NoteOffAll(false);

        if (!isPaused)
        {
            this._currentTimeInMS = 0;

            // Objects tagged PlayNoteTag are destroyed only on a full stop, so a pause keeps them
            // on screen.
            GameObject[] gameObjectsPlayNote = GameObject.FindGameObjectsWithTag("PlayNoteTag");
            foreach (GameObject gameObjectPlayNote in gameObjectsPlayNote)
            {
                MonoBehaviour.Destroy(gameObjectPlayNote);
            }
        }
        else
        {
            _pauseTime = Mathf.RoundToInt(Time.time * 1000);
        }
    }

    /// <summary>
    /// For an XML score this rereads the tempo and divisions and rebuilds the whole sequence. For a
    /// database-built instance only the stop and the clock restart take place.
    /// </summary>
    public void Reset()
    {
        Stop();
        this._startTime = Mathf.RoundToInt(Time.time * 1000);

        if (_score != null)
        {
            this._beatPerMinute = _score.GetBeatsPerMinute();
            this._divisions = _score.Divisions;
            this._quarterSpeedInMS = (int)(60000f / _beatPerMinute);

            if (_MakeSequence(_originalXML) == true)
            {
                idxStaff[0] = 0;
                idxStaff[1] = 0;
                _playState = PLAY_STATE.READY;
            }
        }
    }

    bool isCreateByDB = false;
    /// <summary>
    /// Builds the sequence from the database timeline. Each timeline entry becomes one NoteObject,
    /// linked to the previous one, with times taken from the entry's tick and the note's duration,
    /// and with a mark placed on the correct page image.
    /// </summary>
    private bool _MakeSequence(ScoreDbScoreInfo dbInfo)
    {
        // All pages are switched on first: Unity's FindGameObjectsWithTag only finds active
        // objects, so tagged objects under hidden pages could not be found and destroyed
        // otherwise. Every page after the first is then hidden again.
        for (int i = 0; i < _pngPageList.Count; i++)
        {
            _pngPageList[i].gameObject.SetActive(true);
        }
        GameObject[] gameObjectsPlayNote = GameObject.FindGameObjectsWithTag("PlayNoteTag");
        foreach (GameObject gameObjectPlayNote in gameObjectsPlayNote)
        {
            MonoBehaviour.Destroy(gameObjectPlayNote);
        }

        for (int i = 0; i < _pngPageList.Count; i++)
        {
            if (i > 0)
            {
                _pngPageList[i].gameObject.SetActive(false);
            }
        }

        this.staves = new List<List<NoteObject>>();
        List<NoteObject> noteObjectStaff1 = new List<NoteObject>();
        List<NoteObject> noteObjectStaff2 = new List<NoteObject>();
        int maxNotePlayTime = 0;
        // Timeline entries are processed in list order, and that order sets both the prev/next
        // chain and the staff lists.
        int timeCount = _dbTimeline.Count;
        Transform noteObjectsParentTrans = GameObject.Find("noteObjects").transform;
        NoteObject preNoteControl = null;
        for (int i = 0; i < timeCount; i++)
        {
            // The timeline refers to notes by a 1-based number, hence every _dbNotes lookup below
            // uses noteID - 1.
            int noteID = _dbTimeline[i].note;
            GameObject gameObjectPc = GameObject.Instantiate(_pcNotePrefab);
            #region New PC Note
            NoteObject pc = (NoteObject)gameObjectPc.GetComponent("NoteObject");
            if(i == 0)
            {
                _psItemListHead = pc;
            }
            // Builds the doubly linked chain: each new node points back to the previous one, and
            // the previous one is pointed forward to it.
            pc.next = null;
            pc.prev = preNoteControl;
            if (pc.prev)
                pc.prev.next = pc;

            // noteID here is the timeline index, not the database note number.
            pc.noteID = i;
            pc.isPlay = false;
            pc.idxMeasure = _dbTimeline[i].measure;
            pc.oringeNote = null;
            pc.pc = this;
            pc.dbNote = _dbNotes[noteID - 1];
            pc.isChord = _dbNotes[noteID - 1].bChord;
            pc.isRest = _dbNotes[noteID - 1].bRest;
            if(_dbNotes[noteID - 1].isStaccato == 1)
            {
                pc.isStaccato = true;
            }
            else
            {
                pc.isStaccato = false;
            }
            GameObject gameObjectMark = null;
            //此处需考虑和弦的情况
            if (pc.isRest)
            {
                pc.mark = null;
                pc.key = 0;
            }
            else
            {
                bool isChord = false;//如果是和弦的音符，则依据第一个音符的相关信息得到标记数据
                // A note whose database number already appears earlier on the same staff reuses
                // that note's key and mark, so each number has a single mark object on the page.
                // Notes with any other staff number skip this search and always get a fresh mark.
                if (_dbNotes[noteID - 1].staffNum == 1)
                {
                    foreach (NoteObject note in noteObjectStaff1)
                    {
                        if (note.dbNote.number == pc.dbNote.number)
                        {
                            pc.key = note.key;
                            pc.mark = note.mark;
                            isChord = true;
                            break;
                        }
                    }
                }   
                else if(_dbNotes[noteID - 1].staffNum == 2)
                {
                    foreach (NoteObject note in noteObjectStaff2)
                    {
                        if (note.dbNote.number == pc.dbNote.number)
                        {
                            pc.key = note.key;
                            pc.mark = note.mark;
                            isChord = true;
                            break;
                        }
                    }
                }
                if (!isChord)
                {
                    // A fresh mark goes onto the page named by the timeline entry (page numbers
                    // are 1-based) at the position that SetMark works out.
                    pc.key = _dbNotes[noteID - 1].keyValue + 20;
                    gameObjectMark = GameObject.Instantiate(_noteMark);
                    SetMark(noteID, _pngPageList[_dbTimeline[i].page - 1].transform, gameObjectMark);
                    // Only notes that get a fresh mark are moved under the noteObjects parent;
                    // rests and notes that reuse a mark keep their default parent.
                    gameObjectPc.transform.SetParent(noteObjectsParentTrans);
                    pc.mark = gameObjectMark.GetComponent<NoteMark>();
                }
            }
            
            // Duration in ms, one less than the exact length. With duration 960, divisions 480 and
            // a 500 ms quarter: 960 / 480 * 500 = 1000, minus 1 gives 999.
            pc.duration = (int)((_dbNotes[noteID - 1].duration / _divisions) * _quarterSpeedInMS) - 1;
            pc.timeFromStart = (int)((_dbTimeline[i].tick / _divisions) * _quarterSpeedInMS);
            // A chord note takes the timing and staccato flag of the node before it, so all chord
            // members start and end together.
            if (pc.isChord && pc.prev != null)
            {
                pc.duration = pc.prev.duration;
                pc.timeFromStart = pc.prev.timeFromStart;
                pc.isStaccato = pc.prev.isStaccato;
            }
            pc.SendPlayNoteInfoEvent += _listener;
            // Staff 1 notes go to the first list; any other staff number goes to the second list
            // and is checked against input and mute tables as staff index 1.
            if (_dbNotes[noteID - 1].staffNum == 1)
            {
                pc.isInputType = CheckInput(pc.idxMeasure, 0);
                pc.isMuteType = CheckMute(pc.idxMeasure, 0);
                noteObjectStaff1.Add(pc);
            }
            else
            {
                pc.isInputType = CheckInput(pc.idxMeasure, 1);
                pc.isMuteType = CheckMute(pc.idxMeasure, 1);
                noteObjectStaff2.Add(pc);
            }
            // The total length is the end of the last timeline entry rather than a maximum over
            // all entries.
            maxNotePlayTime = pc.timeFromStart + pc.duration;
            preNoteControl = pc;
            #endregion
        }
        // At least one timeline entry is needed here, since preNoteControl is only set inside the
        // loop.
        preNoteControl.isLastNote = true;
        _totalTime = maxNotePlayTime;
        // Chord layout runs after the loop because it reads the final positions of every mark.
        ProcChordMark();

        this.staves.Add(noteObjectStaff1);
        this.staves.Add(noteObjectStaff2);
        Debug.Log("DB曲谱总长：" + _totalTime / 1000.0f);
        return true;
    }

    //处理和弦显示
    private void ProcChordMark()
    {
        //获取和弦音符
        List<List<NoteObject>> chordList = new List<List<NoteObject>>();
        // Walks the chain and collects groups made of a non-chord note followed by its chord
        // notes. A group is kept only if no kept group starts with the same database note number,
        // so repeated passes over the same notes are laid out once.
        NoteObject preNote = _psItemListHead;
        List<NoteObject> list = new List<NoteObject>();
        list.Add(preNote);
        while(preNote != null)
        {
            if (preNote.isChord)
            {
                list.Add(preNote);
            }
            if (!preNote.isChord)
            {
                // A count above 1 means the running group holds a base note plus at least one
                // chord member.
                if (list.Count > 1)
                {
                    if(chordList.Count > 0)
                    {
                        bool isExist = false;
                        foreach(List<NoteObject> l in chordList)
                        {
                            if(list[0].dbNote.number == l[0].dbNote.number)
                            {
                                isExist = true;
                                break;
                            }
                        }
                        if (!isExist)
                        {
                            chordList.Add(list);
                            // A new list is created after storing, because the Clear below would
                            // otherwise empty the group just kept in chordList.
                            list = new List<NoteObject>();
                        }
                    }
                    else
                    {
                        chordList.Add(list);
                        list = new List<NoteObject>();
                    }

                }
                // Every non-chord note closes the previous group and starts a new one with itself.
                list.Clear();
                list.Add(preNote);
            }
            preNote = preNote.next;
        }
        // Handles a piece ending on a chord, where no later non-chord note closed the last group.
        if (list.Count > 1 && !chordList.Exists(l => l[0].dbNote.number == list[0].dbNote.number))
        {   //曲谱以和弦结束
            chordList.Add(list);
        }
        Debug.Log("chord 数量：" + chordList.Count);
        // Converts database page units to page image units: the page image height divided by the
        // stored page height.
        float scale = _pngPageList[0].rectTransform.sizeDelta.y / _dbScoreInfo.pageHeight;
        //按符杆上下处理
        foreach(List<NoteObject> list2 in chordList)
        {
            int count = list2.Count;
            int singleCount = 1;
            int idx = 0;
            // The x position of the group's first mark, taken before any shifting, is the base for
            // every note in the group.
            Vector3 mark = list2[0].mark.GetComponent<RectTransform>().anchoredPosition;
            float stemWidth = 2 * 10f;//符杆宽度，按两个小节线宽度来
            // Two notes are close enough to share a cluster when their y gap is below this value;
            // for example a scale of 0.5 gives 4.5 * 0.5 * 2 = 4.5.
            float noteheadInterval = 4.5f * scale * 2;
            Debug.Log("处理和弦 *** 音符数 " + count + " ** measure：" + list2[0].idxMeasure + " ** staff：" + list2[0].dbNote.staffNum + 
                " ** Step：" + list2[0].dbNote.step);
            // An explicit stem direction in the data wins; with any other value the direction is
            // worked out from the pitches.
            bool isDown = false;
            if (list2[0].dbNote.stem.Equals("down"))
            {
                isDown = true;
            }
            else if (list2[0].dbNote.stem.Equals("up"))
            {
                isDown = false;
            }
            else
            {
                
                isDown = CheckStemDown(list2);
            }
            if (isDown)
            {
                while(idx < count)
                {
                    // When only the last note is left unclustered, the loop stops, so that note
                    // keeps its position.
                    if (count - 1 == idx)
                    {
                        break;
                    }
                    singleCount = 1;
                    for(int i = idx + 1;i < count; i++)
                    {
                        // The gap is signed, next minus previous, so a note lower than the one
                        // before always counts as close and joins the cluster.
                        if (list2[i].mark.transform.localPosition.y - list2[i - 1].mark.transform.localPosition.y < noteheadInterval)
                        {
                            singleCount++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    Debug.Log("当前处理和弦数：" + singleCount);
                    // With stem down, an even-sized cluster shifts its 1st, 3rd and later
                    // odd-numbered notes left by stemWidth; an odd-sized one shifts the 2nd, 4th
                    // and so on. A cluster of three keeps notes 1 and 3 at the base x and moves
                    // note 2 left.
                    bool isEven = singleCount % 2 == 0;
                    Debug.Log("音符基准位置：" + mark.x);
                    for (int j = 0; j < singleCount; j++)
                    {
                        Vector3 mark2 = list2[idx + j].mark.GetComponent<RectTransform>().anchoredPosition;
                        Debug.Log("当前处理音符id：" + (idx + j) + "取模：" + (j % 2));
                        if (isEven)
                        {
                            if (j % 2 == 0)
                            {
                                Debug.Log("低音音符左移：" + (mark.x - stemWidth));
                                list2[idx + j].mark.GetComponent<RectTransform>().anchoredPosition = new Vector3(mark.x - stemWidth, mark2.y, mark2.z);
                            }
                            else
                            {
                                Debug.Log("偶数音符在基准位置：" + mark.x);
                                list2[idx + j].mark.GetComponent<RectTransform>().anchoredPosition = new Vector3(mark.x, mark2.y, mark2.z);
                            }
                        }
                        else
                        {
                            if (j % 2 == 0)
                            {
                                Debug.Log("低音音符在基准位置：" + (mark.x - stemWidth));
                                list2[idx + j].mark.GetComponent<RectTransform>().anchoredPosition = new Vector3(mark.x, mark2.y, mark2.z);
                            }
                            else
                            {
                                Debug.Log("偶数音符在左移：" + mark.x);
                                list2[idx + j].mark.GetComponent<RectTransform>().anchoredPosition = new Vector3(mark.x - stemWidth, mark2.y, mark2.z);
                            }
                        }
                    }
                    idx += singleCount;
                    Debug.Log("已处理和弦数：" + idx);
                }
            }
            else
            {
                Debug.Log("符干朝上");
                // With stem up, the notes at odd j (the 2nd, 4th and so on) move right by
                // stemWidth and the rest stay at the base x, whatever the cluster size.
                while (idx < count)
                {
                    if (count - 1 == idx)
                    {
                        break;
                    }
                    singleCount = 1;
                    for (int i = idx + 1; i < count; i++)
                    {
                        if (list2[i].mark.transform.localPosition.y - list2[i - 1].mark.transform.localPosition.y < noteheadInterval)
                        {
                            singleCount++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    Debug.Log("当前处理和弦数：" + singleCount);
                    
                    Debug.Log("音符基准位置：" + mark.x);
                    for (int j = 0; j < singleCount; j++)
                    {
                        Vector3 mark2 = list2[idx + j].mark.GetComponent<RectTransform>().anchoredPosition;
                        Debug.Log("当前处理音符id：" + (idx + j) + "取模：" + (j % 2));
                        if(j % 2 == 1)
                        {
                            Debug.Log("偶数音符右移：" + (mark.x - stemWidth));
                            list2[idx + j].mark.GetComponent<RectTransform>().anchoredPosition = new Vector3(mark.x + stemWidth, mark2.y, mark2.z);
                        }
                        else
                        {
                            Debug.Log("奇数音符在基准位置：" + mark.x);
                            list2[idx + j].mark.GetComponent<RectTransform>().anchoredPosition = new Vector3(mark.x, mark2.y, mark2.z);
                        }
                    }
                    idx += singleCount;
                    Debug.Log("已处理和弦数：" + idx);
                }
            }
        }
    }

    //判断符干是否是向下的
    private bool CheckStemDown(List<NoteObject> list)
    {
        // Sums each note's distance in staff steps from a reference note; a positive sum means the
        // chord lies mostly above the reference and the stem goes down.
        string noC = "B";
        int octave = 4;
        int count = 0;
        int highCount = 0;
        // Staff 2 measures from D3: C is -1, D is 0 and E to B are 1 to 5.
        if(list[0].dbNote.staffNum == 2)
        {
            noC = "D";
            octave = 3;
            foreach(NoteObject ns in list)
            {
                int n = 0;
                if(ns.dbNote.step.Equals("C"))
                {
                    n = -1;
                }
                else if (ns.dbNote.step.Equals("B"))
                {
                    n = 5;
                }
                else if (ns.dbNote.step.Equals("A"))
                {
                    n = 4;
                }
                else if (ns.dbNote.step.Equals("G"))
                {
                    n = 3;
                }
                else if (ns.dbNote.step.Equals("F"))
                {
                    n = 2;
                }
                else if (ns.dbNote.step.Equals("E"))
                {
                    n = 1;
                }
                // Each octave away from the reference adds or removes 7 steps.
                n += (ns.dbNote.octave - octave) * 7;
                // On staff 2 a note counts as high when its keyValue is at least 30.
                if(ns.dbNote.keyValue >= 30)
                {
                    highCount++;
                }
                count += n;
            }
        }
        else
        {
            // Staff 1 measures from B4: C to A are -6 to -1 and B is 0, and a note counts as high
            // when its octave is above 4.
            foreach(NoteObject ns in list)
            {
                int n = 0;
                if (ns.dbNote.step.Equals("A"))
                {
                    n = -1;
                }
                else if (ns.dbNote.step.Equals("G"))
                {
                    n = -2;
                }
                else if (ns.dbNote.step.Equals("F"))
                {
                    n = -3;
                }
                else if (ns.dbNote.step.Equals("E"))
                {
                    n = -4;
                }
                else if (ns.dbNote.step.Equals("D"))
                {
                    n = -5;
                }
                else if (ns.dbNote.step.Equals("C"))
                {
                    n = -6;
                }
                n += (ns.dbNote.octave - octave) * 7;
                if (ns.dbNote.octave > octave)
                {
                    highCount++;
                }
                count += n;
            }
        }
        // For example, C5 and E5 on staff 1 give (-6 + 7) + (-4 + 7) = 4, which is positive, so
        // the stem goes down. G2 and B2 on staff 2 give (3 - 7) + (5 - 7) = -6, so the stem goes
        // up.
        if (count > 0)
        {
            return true;
        }
        else if (count < 0)
        {
            return false;
        }
        else
        {
            // On a zero sum the stem goes down when high notes are at least half of the chord; A4
            // with C5 sums to 0 with one high note out of two, so the result is down.
            if (list.Count - highCount <= highCount)
            {
                return true;
            }
            return false;
        }
    }

    //得到音符的标记数据（DB）
    private void SetMark(int noteID, Transform pageParent, GameObject mark)
    {
        // noteID is the 1-based database note number, the same value the timeline holds.
        ScoreDbNote note = _dbNotes[noteID - 1];
        ScoreDbNote preNote = null;
        ScoreDbNote nextNote = null;
        // Converts the note's measure number into an index into _dbMeasures by subtracting the
        // first measure's number, which assumes the measures are stored in order without gaps.
        int idxMeasure = _dbNotes[noteID - 1].measureNum - _dbMeasures[0].number;
        float scale = _pngPageList[0].rectTransform.sizeDelta.y / _dbScoreInfo.pageHeight;

        mark.transform.SetParent(pageParent);
        Vector3 pos = new Vector3(0, 0, 0);
        if (noteID - 2 >= 0)
        {
            preNote = _dbNotes[noteID - 2];
        }
        if (noteID < _dbNotes.Count)
        {
            nextNote = _dbNotes[noteID];
        }
        //计算音符的标记在PNG中的位置
        float markOffsetY = CalNoteYPosition(note, idxMeasure);
        // The mark sits at the note's x plus its measure's left edge plus 2, and at the measure's
        // top edge moved by the pitch offset, all scaled to the page image and set relative to the
        // page parent.
        pos.x = (note.x + _dbMeasures[idxMeasure].left_x + 2) * scale;
        pos.y = (-_dbMeasures[idxMeasure].top_y + markOffsetY) * scale;

        mark.GetComponent<RectTransform>().anchoredPosition = pos;
    }

    //计算标记的Y轴偏移位置（DB）
    private float CalNoteYPosition(ScoreDbNote note, int measureIndex)
    {
        float unitWidth = 5 * 2;   //一个间距为5，并且y轴的一个“步”为2
        // Base offset for staff 1 is -50 + 5 + 2 = -43; rests return it unchanged on either staff,
        // and each letter step below is worth half a unitWidth, 5.
        float markOffsetY = -50 + unitWidth / 2 + 2;

        // Rest Note
        if (note.bRest) return markOffsetY;

        // On staff 1 an F clef raises the base by 6 units (60), since the same pitch sits higher
        // on that clef.
        if (note.staffNum == 1)
        {
            if (_dbMeasures[measureIndex].clefs[note.staffNum - 1].sign.Equals("F"))
            {
                markOffsetY += unitWidth * 6;
            }
        }
        else if (note.staffNum == 2)
        {
            // Staff 2 starts below staff 1 by the measure's staff distance, and a G clef there
            // lowers the base by 60.
            markOffsetY = -_dbMeasures[measureIndex].staffDistance - 3 * unitWidth + unitWidth / 2 + 2;
            if (_dbMeasures[measureIndex].clefs[note.staffNum - 1].sign.Equals("G"))
            {
                markOffsetY -= unitWidth * 6;
            }
        }
        
        // Each letter above C adds 5, so B adds 30.
        switch (note.step)
        {
            case "C":
                //默认处理
                break;

            case "D":
                markOffsetY += unitWidth / 2 * 1;
                break;

            case "E":
                markOffsetY += unitWidth / 2 * 2;
                break;

            case "F":
                markOffsetY += unitWidth / 2 * 3;
                break;

            case "G":
                markOffsetY += unitWidth / 2 * 4;
                break;

            case "A":
                markOffsetY += unitWidth / 2 * 5;
                break;

            case "B":
                markOffsetY += unitWidth / 2 * 6;
                break;

            default:
                break;
        }

        // An octave is seven steps of 5, or 35, counted from octave 4 after removing the octave
        // shift. On staff 1 with a G clef, E5 gives -43 + 10 + 35 = 2.
        markOffsetY += (note.octave - note.octaveShift - 4) * unitWidth * 3.5f;
        return markOffsetY;
    }


    // for XML
    private bool _MakeSequence(bool originalXML = true)
    {
        // 清除已经存在的音符画片段
        GameObject[] gameObjectsPlayNote = GameObject.FindGameObjectsWithTag("PlayNoteTag");
        foreach (GameObject gameObjectPlayNote in gameObjectsPlayNote)
        {
            MonoBehaviour.Destroy(gameObjectPlayNote);
        }

        // Builds the sequence from the XML measures with a running time cursor, finePos, that each
        // note advances by its length. Chords step it back to share a start time, backups rewind
        // it for the next voice, and repeat or da capo markings re-run earlier measures by
        // changing the loop index.
        int noteID = 0;

        this.staves = new List<List<NoteObject>>();
        NoteObject preNoteControl = null;
        // -1 means no repeat is in progress; a positive count is the number of jumps back still
        // due at the current backward barline.
        int repeatCount = -1;
        // Only the first part is built: the loop ends with a break after that part's staves are
        // added.
        foreach (MusicXml.Part part in _score.GetPartList())
        {
            List<NoteObject> noteObjectStaff1 = new List<NoteObject>();
            List<NoteObject> noteObjectStaff2 = new List<NoteObject>();
            int finePos = 0;
            bool isFine = false;
            // Without a supplied play list, the part's own measures are used, and the field keeps
            // them for later rebuilds.
            if (_playList == null) _playList = part.GetMeasureList();
            Debug.Log("PlaySequence Data Info");
            for (int i = 0; i < _playList.Count; i++)
            {
                MusicXml.Measure measure = _playList[i];
                // The note counter and the last non-chord note start fresh in each measure, so
                // backupID and the chord lookups refer to this measure only.
                int noteIndex = 0;
                NoteObject preNote = null;
                foreach (MusicXml.Note note in measure.GetNoteList())
                {
                    GameObject gameObjectPc = GameObject.Instantiate(_pcNotePrefab);
                    NoteObject npc = (NoteObject)gameObjectPc.GetComponent("NoteObject");
                    gameObjectPc.transform.SetParent(GameObject.Find("scrollContent").transform);
                    noteIndex++;
                    npc.noteID = noteID++;
                    npc.isPlay = false;
                    // A 1-based position in the play list, so a repeated measure gives the same
                    // idxMeasure on each pass.
                    npc.idxMeasure = i + 1;
                    npc.oringeNote = note;
                    if (note.drawObj != null)
                    {
                        // Puts any drawn note back to its normal colour before playback.
                        NoteControl noteCtrl = (NoteControl)note.drawObj.GetComponent("NoteControl");
                        noteCtrl.SetNormalColor();
                    }
                    npc.pc = this;
                    npc.isChord = note.isChord;
                    // A chord note moves the cursor back by the previous base note's full length
                    // (duration + 1), so it starts together with that note.
                    if (!note.isChord)
                    {
                        preNote = npc;
                    }
                    else if (note.isChord && preNote != null)
                    {
                        finePos -= preNote.duration + 1;
                    }
                    if (note.isRest == false)
                    {
                        npc.isRest = false;
                        npc.key = GetKey(note);
                    }
                    else
                    {
                        npc.isRest = true;
                    }
                    // With duration "960", divisions 480 and a 500 ms quarter this gives 999, and
                    // the cursor then moves on by 1000.
                    npc.duration = (int)(float.Parse(note.duration) / _divisions * _quarterSpeedInMS) - 1;
                    if (npc.isChord)
                    {
                        npc.duration = preNote.duration;
                    }
                    // The start time is the cursor position before this note is added.
                    npc.timeFromStart = finePos;
                    finePos += (npc.duration + 1);
                    npc.SendPlayNoteInfoEvent += _listener;
                    // Notes whose staff is neither "1" nor "2" are instantiated but go into
                    // neither list.
                    if (note.staff == "1")
                    {
                        //判断是否输入类
                        npc.isInputType = CheckInput(npc.idxMeasure, 0);
                        npc.isMuteType = CheckMute(npc.idxMeasure, 0);
                        noteObjectStaff1.Add(npc);
                    }
                    else if (note.staff == "2")
                    {
                        npc.isInputType = CheckInput(npc.idxMeasure, 1);
                        npc.isMuteType = CheckMute(npc.idxMeasure, 1);
                        noteObjectStaff2.Add(npc);
                    }
                    // After the note whose 1-based place equals backupID, the cursor rewinds by
                    // the backup length so the next notes start earlier in the measure; a backup
                    // of "480" at the values above rewinds 500 ms.
                    if (measure.backupID == noteIndex)
                    {
                        finePos -= (int)(((float.Parse(measure.backupDuration) / _divisions) * _quarterSpeedInMS));
                    }

                    preNoteControl = npc;
                }

                // A backward barline reads its repeat count on first arrival and then jumps back
                // while any repeats remain.
                if (originalXML && measure.barlineInfo.repeatString.Equals("backward"))
                {
                    if (repeatCount == -1)
                    {
                        repeatCount = measure.barlineInfo.repeatTimes;
                    }
                    if (repeatCount > 0)
                    {
                        Debug.Log("Make music note Sequence: Repeat Backward times(" + repeatCount + ")");
                        repeatCount--;
                        int  preMeasureID = i;
                        // Starting from -1, the backward search runs all the way to measure 0, so
                        // i ends at the earliest forward barline before this one, minus one, and
                        // the loop's i++ lands on it. With no forward barline, play restarts at
                        // measure 0. Example: forward at 2 and backward at 4 with one repeat plays
                        // 0-4, then 2-4, then continues.
                        i = -1;
                        do
                        {
                            preMeasureID--;
                            if (preMeasureID < 0)
                                break;
                            if (_playList[preMeasureID].barlineInfo.repeatString.Equals("forward"))
                            {
                                i = preMeasureID - 1;
                            }
                        } while (preMeasureID > 0);
                        Debug.Log("Make music note Sequence: Repeat Backward from measure ID(" + i + ")");
                        continue;
                    }
                    else if (!isFine)
                    {   //本段反复已完成，下一段反复重新计数
                        // Once the repeats are used up the count returns to -1, so the next
                        // backward barline starts its own count.
                        repeatCount = -1;
                    }

                }

                // After the da capo jump, the build stops at the measure marked as fine.
                if(originalXML && isFine && measure.fineMeasure == i + 1)
                {
                    break;
                }
                // On the da capo measure the last note id is saved, playback restarts from measure
                // 0, and repeatCount is set to 0 so backward barlines no longer jump back.
                if (originalXML && measure.dacapo && !isFine)
                {
                    dacapoID = preNoteControl.noteID;
                    isFine = true;
                    repeatCount = 0;    //从头再奏时不再反复
                    i = -1;
                    Debug.Log("Set Da Capo ID: " + dacapoID);
                }
            }
            // The total length is the final cursor position, including every repeated section.
            _totalTime = finePos;
            this.staves.Add(noteObjectStaff1);
            this.staves.Add(noteObjectStaff2);
            break;
        }
        // At least one note must have been built, since preNoteControl stays null otherwise.
        preNoteControl.isLastNote = true;
        Debug.Log("曲谱总长：" + _totalTime / 1000.0f);
        return true;
    }

    /// <summary>
    /// Resets the cursor marker on the drawn notes of the XML sequence; it reads each note's
    /// oringeNote.
    /// </summary>
    public void ClearNoteStatus()
    {
        foreach (List<NoteObject> staff in staves)
            foreach (NoteObject note in staff)
            {
                // Notes up to dacapoID are skipped; with the default of 0, the first note is
                // skipped too.
                if (note.noteID <= dacapoID) continue;
                GameObject note2d = note.oringeNote.drawObj;
                if (note2d != null)
                {
                    NoteControl nc1 = (NoteControl)note2d.GetComponent("NoteControl");
                    if (nc1 != null)
                    {
                        nc1.SetCursor(note.oringeNote, false, Color.green);
                    }
                }
            }
    }

    /// <summary>
    /// Maps step, alter and octave to a key number counted from 60 at C4, with a semitone per step.
    /// </summary>
    private int GetKey(MusicXml.Note note)
    {
        int key = 60;   // C4
        if (note.step == "C")
        {
            key += 0;
        }
        else if (note.step == "D")
        {
            key += 2;
        }
        else if (note.step == "E")
        {
            key += 4;
        }
        else if (note.step == "F")
        {
            key += 5;
        }
        else if (note.step == "G")
        {
            key += 7;
        }
        else if (note.step == "A")
        {
            key += 9;
        }
        else if (note.step == "B")
        {
            key += 11;
        }
        // alter is added as whole semitones, so "1" raises the note and "-1" lowers it.
        key += int.Parse(note.alter);
        int octave = int.Parse(note.octave);
        // For example D5 with alter "0" gives 60 + 2 + 0 + 12 = 74, and C#4 gives 60 + 0 + 1 + 0 =
        // 61.
        key += (octave - 4) * 12;

        return key;
    }

}
