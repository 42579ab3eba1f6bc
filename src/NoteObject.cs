/*
 * Each NoteObject follows one score note against the shared PlayControl timeline and, on every
 * frame while playback runs, either plays it automatically or grades the player's key. Start
 * derives time marks from the note's start, length and level factor. The check methods step
 * through these marks, fill an InputCheckInfo and send it through SendPlayNoteInfoEvent. Pitch
 * mode only asks whether the key was struck in time, while rhythm mode also counts held sections
 * and measures the hold, which FinishedNote turns into a score rate.
 */
using System;

using UnityEngine;

using psnet;
using MusicXml;
using CSharpSynth.Timing;
using CSharpSynth.Midi;
using CSharpSynth.Sequencer;
using CSharpSynth.Synthesis;

/// <summary>
/// Per-frame report sent to listeners; Clear runs at the start of each check, so the flags describe
/// only the current frame, except bingoCount, which Clear leaves at its last value.
/// </summary>
public class InputCheckInfo
{
	public bool toneFault;
	public bool timeFault;
	public int bingoCount = 1;
	public bool firstTrigger;
	public bool lastTrigger;
	public bool endOfScore;
	public bool waitForInput;
	public bool pressed;
	public bool triggerAdvanced;
	public bool actualEnd;
	public bool bingo;
	public float scoreRate;
	public bool cursorTrigger;
	public void Clear()
	{
		toneFault = false;
		timeFault = false;
		firstTrigger = false;
		lastTrigger = false;
		endOfScore = false;
		waitForInput = false;
		pressed = false;
		actualEnd = false;
		triggerAdvanced = false;
		bingo = false;
		scoreRate = 0;
		cursorTrigger = false;
	}
}



public class NoteObject : UnityEngine.MonoBehaviour
{
	// 是否检测动态变量
	public bool isDectecting = true;

	public delegate void SendPlayNoteInfomationDelegate(NoteObject psItem, InputCheckInfo info);
	public event SendPlayNoteInfomationDelegate SendPlayNoteInfoEvent;

	// 弹奏结束标志
	bool _finished = false;
	// 弹奏错误标志
	public bool _toneFault = false;
	// 弹奏时间错误标志
	bool _timeFault = false;
	bool _firstTriiger = false;
	bool _cursorTrigger = false;

	private static int PRE_TIME_MS = 100;
	private static int CURSOR_TIME = 100;
	public static int MIN_CHECK_TIME = 400;

	/// <summary>
	/// Time marks set in Start: t0 opens input checking, t1 to t4 split the note into sections, t5
	/// ends it, and pressDeadline is the last moment a rhythm-mode press still counts as correct.
	/// </summary>
	private float t0;
	private float pressDeadline;
	private float t1;
	private float t2;
	private float t3;
	private float t4;
	private float t5;

	// 音符ID
	public int noteID = 0;
	// 音高（对应的弹奏键）
	public int key = 0;
	// 音长
	public int duration = 0;
	// 和弦标志
	public bool isChord = false;
	// 是否是休止符
	public bool isRest = false;
	// 在该乐谱中的时间
	public int timeFromStart = 0;
	// 弹奏模式的时候，标记noteObject是手动控制还是自动模式下控制
	public bool isPressed = false;
	// 标记该noteObject是否是大谱表中最后一个noteObject
	public bool isLastNote = false;
	// 指向上一个noteObject
	public NoteObject prev = null;
	// 指向下一个noteObject
	public NoteObject next = null;

	public MusicXml.Note oringeNote = null;
	public NoteMark mark = null;

	public ScoreDbNote dbNote = null;
	public bool isPlay = false;
	public int idxMeasure;

	// 是否输入模式
	public bool isInputType = false;
	// 是否静音模式
	public bool isMuteType = false;
	public PlayControl pc = null;
	/// <summary>
	/// Becomes true once the key is seen up inside the window, so a key still held from an earlier
	/// note does not count as a new press.
	/// </summary>
	private bool isReleaseBeforePress = false;
	private bool checkpoint1 = false;
	private bool checkpoint2 = false;
	private bool checkpoint3 = false;
	private bool checkpoint4 = false;
	public InputCheckInfo info;

    public bool isStaccato = false;//是否是跳音
	// 该NoteObject是否对应一个反复记号（用于判定文件中丢失）
	public bool dacapo = false;

	void Start()
	{
		info = new InputCheckInfo();
		// With timeFromStart 1000, duration 1000 and LevelFactor 0.1: t0 = 1000 - 100*1.2 = 880,
		// pressDeadline = 1700, t1 = 1100, interval = (1000-100-100)/4 = 200, so t2 = 1300, t3 =
		// 1500, t4 = 1700 and t5 = 2000.
		t0 = timeFromStart - PRE_TIME_MS * (1 + 2 * pc.LevelFactor);
		if (t0 < 0) {
			t0 = 0;
		}
		pressDeadline = timeFromStart + duration * (0.6f + pc.LevelFactor);
		t1 = timeFromStart + duration * pc.LevelFactor;
		beginAutoTime = timeFromStart - duration * 0.1f;
		endAutoTime = timeFromStart + duration * 0.8f;
		float tInterval = (duration - PRE_TIME_MS - duration * pc.LevelFactor) / 4;
		t2 = t1 + tInterval; ;
		t3 = t2 + tInterval;
		t4 = t3 + tInterval;
		t5 = timeFromStart + duration;

		checkpoint1 = false;
		checkpoint2 = false;
		checkpoint3 = false;
		checkpoint4 = false;

		_waitStatus = pc.WaitStatus;
		synUtil = SynthUtil.Instance;
		sampleBuffer = new float[2 * 2048];
	}

	void Update()
	{
		// After FinishedNote the note does nothing more, and nothing runs while PlayControl is
		// missing or stopped.
		if (_finished) {
			return;
		}

		if (pc == null) {
			return;
		}

		if (!pc.IsPlaying) {
			return;
		}

		if (!isInputType) {
			PlayNote();
		} else {
			CheckNote();
		}
	}

	/// <summary>
	/// 判断弹的时候是否与此时的乐谱对应。
	/// </summary>
	void CheckNote()
	{
		if (pc.CheckFlags == (int)PlayControl.CHECK_FLAG.TONE) {
			CheckNoteTone();
		} else {
			CheckNoteTime();
		}
	}

	//检查音高
	void CheckNoteTone()
	{
		info.Clear();
		// Until the timeline reaches CURSOR_TIME before t0, the note only reports an empty info;
		// on the frame it arrives it reports cursorTrigger and still returns, so checking starts
		// on the next frame.
		if (!_cursorTrigger) {
			// 进入光标检测范围
			if (pc.TimeLine >= t0 - CURSOR_TIME) {
				_cursorTrigger = true;
				info.cursorTrigger = _cursorTrigger;
			}
			if (SendPlayNoteInfoEvent != null) {
				SendPlayNoteInfoEvent(this, info);
			}
			return;
		}
		// 超出检测范围的处理
		if (pc.TimeLine >= t5) {
			if (!isPressed && key != 0) {
				_toneFault = true;
				info.toneFault = _toneFault;
			}
			SetNoteStatus(_toneFault);
			Debug.Log("Check Note Input Finished!,time:" + pc.TimeLine);
			// Execution continues below after this call, so the finishing frame still runs the
			// checks and its event carries lastTrigger and actualEnd.
			FinishedNote();
		}
		// From t4 on, no new press is accepted and the current fault state is shown as final.
		if (pc.TimeLine >= t4) {
			SetNoteStatus(_toneFault);
			isDectecting = false;
		}
		//检测范围内的处理
		if (isDectecting && key != 0)
		{
			if(pc.TimeLine>=t0)
			{
				if (!isReleaseBeforePress)
				{
					if (timeFromStart == 0)
					{
						isReleaseBeforePress = true;
					}
					else if (!KbdReciver.Instance.CheckMapByKeyID(key-20))
					{
						isReleaseBeforePress = true;
					}
				}
				if (!_firstTriiger && (pc.TimeLine >= timeFromStart))
				{
					info.firstTrigger = true;
					_firstTriiger = true;
				}
				// 检测是否弹到了
				if (KbdReciver.Instance.CheckMapByKeyID(key -20) && isReleaseBeforePress)
				{
					// A press counts only after a release has been seen; it ends detection at once
					// and clears any pending wait.
					info.triggerAdvanced = true;
					info.bingo = true;
					isPressed = true;
					info.pressed = isPressed;
					_toneFault = false;
					isDectecting = false;
					if (isWait)
					{
						isWait = false;
						info.waitForInput = isWait;
						if (_waitStatus == PlayControl.WAIT_STATUS.WAIT)
						{
							_toneFault = false;
						}
					}
					SetNoteStatus(_toneFault);
				}
				else if (!isReleaseBeforePress)
				{
					// Key still held from before: wait mode pauses for input instead of marking a
					// fault.
					if (_waitStatus == PlayControl.WAIT_STATUS.WAIT)
					{
						isWait = true;
						info.waitForInput = isWait;
					}
					else
					{
						_toneFault = true;
						SetNoteStatus(_toneFault);
					}
				}
				else if(!KbdReciver.Instance.CheckMapByKeyID(key-20))
				{
					// Key up with no press yet: marked as a fault for now, which a later press
					// clears.
					_toneFault = true;
                    if (_waitStatus == PlayControl.WAIT_STATUS.WAIT)
					{
						isWait = true;
						info.waitForInput = isWait;
					}
				}
			}
			else
			{
				return;
			}
		}
		else if (key == 0)
		{
			_toneFault = false;
			isDectecting = false;
			if ((pc.TimeLine > timeFromStart) && !_firstTriiger)
			{
				_firstTriiger = true;
				info.firstTrigger = _firstTriiger;
			}
		}
		info.toneFault = _toneFault;
		if (SendPlayNoteInfoEvent != null)
		{
			SendPlayNoteInfoEvent(this, info);
		}
	}

	//检查节奏
	void CheckNoteTime()
	{
		info.Clear();
		if (!_cursorTrigger)
		{
			// 进入光标检测范围
			if (pc.TimeLine >= t0 - CURSOR_TIME) {
				_cursorTrigger = true;
				info.cursorTrigger = _cursorTrigger;
			}
			if (SendPlayNoteInfoEvent != null) {
				SendPlayNoteInfoEvent(this, info);
			}
			return;
		}
		// The wait state is copied into every frame's info here, since Clear reset it.
		info.waitForInput = isWait;
		//判断音弹完的处理
		if (pc.TimeLine > t5)
		{
			if(key > 0)
			{
				info.toneFault = _toneFault;
				SetNoteStatus(_toneFault);
			}
			// 超出检测范围的处理
			if (isPressed && (pressedTime == 0))
			{
				pressedTime = pc.TimeLine - firstPressTime;
			}
			FinishedNote();
		}
		// 超出检测范围的处理
		if (_waitStatus == PlayControl.WAIT_STATUS.WAIT)
		{
			// In wait mode, detection runs to t5 rather than t4.
			if (pc.TimeLine >= t5)
			{
				isDectecting = false;
			}
		}
		else
		{
			if (pc.TimeLine >= t4)
			{
				isDectecting = false;
			}
		}
		//检测范围内的处理
		if (isDectecting && key != 0)
		{
			if (pc.TimeLine >= t0)
			{
				if (!isReleaseBeforePress)
				{
					bool isTieStop = false;
					if (oringeNote != null)
					{
						isTieStop = oringeNote.isTieStop;
					}
					else
					{
						isTieStop = dbNote.tie.Contains("stop");
					}
					// This tests t0 rather than timeFromStart, so a note whose window was clamped
					// to zero skips the release requirement, as do tie-stop notes.
					if (t0 == 0)
					{
						isReleaseBeforePress = true;
					}
					else if (isTieStop)
					{
						isReleaseBeforePress = true;
					}
					else if (!KbdReciver.Instance.CheckMapByKeyID(key - 20))
					{
						isReleaseBeforePress = true;
					}
				}
				if (!_firstTriiger && (pc.TimeLine >= timeFromStart))
				{
					info.firstTrigger = true;
					_firstTriiger = true;
				}
				// 检测是否弹到了
				if (KbdReciver.Instance.CheckMapByKeyID(key-20) && isReleaseBeforePress)
				{
					isPressed = true;
					info.pressed = isPressed;
                    // 记录第一次按着的时刻，为了评分
                    if (firstPressTime == 0)
					{
						firstPressTime = pc.TimeLine;
					}
					// 短音符的情况
					if (duration <= MIN_CHECK_TIME)
					{
						// Short or staccato notes give a single bingo worth 3, and curBingoCount
						// keeps it from repeating.
						if (curBingoCount == 0)
						{
							info.bingo = true;
							info.bingoCount = 3;
							curBingoCount = 3;
						}
					}
					else
					{												// 持续时间较长的音符
                        // 跳音判定bingo需要为3
                        if (isStaccato)
                        {
                            if (curBingoCount == 0)
                            {
                                info.bingo = true;
                                info.bingoCount = 3;
                                curBingoCount = 3;
                            }
                        }
						else if (pc.TimeLine < t1)
						{
							// Longer notes give one bingo for each section (before t1, t2, t3 and
							// t4) in which the key is seen held, so a note held throughout gets
							// four.
							if (!checkpoint1)
							{
                                checkpoint1 = true;
								info.bingo = true;
								info.bingoCount = 1;
							}
						}
						else if (pc.TimeLine < t2)
						{
							if (!checkpoint2)
							{
								checkpoint2 = true;
								info.bingo = true;
								info.bingoCount = 1;
							}
						}
						else if (pc.TimeLine < t3)
						{
							if (!checkpoint3)
							{
								checkpoint3 = true;
								info.bingo = true;
								info.bingoCount = 1;
							}
						}
						else if (pc.TimeLine < t4)
						{
							if (!checkpoint4)
							{
								checkpoint4 = true;
								info.bingo = true;
								info.bingoCount = 1;
							}
						}
					}
					// A press before pressDeadline marks the note correct; a later press clears a
					// fault only through the wait branch below.
					if (pc.TimeLine < pressDeadline)
					{
						_toneFault = false;
						SetNoteStatus(_toneFault);
					}
					if (_waitStatus == PlayControl.WAIT_STATUS.WAIT && (isWait))
					{
						isWait = false;
						info.waitForInput = isWait;
						_toneFault = false;
						SetNoteStatus(_toneFault);
					}
				}
				else if (isPressed)
				{
					// A release after a press fixes the hold time and ends detection, so pressing
					// again does not extend it.
					pressedTime = pc.TimeLine - firstPressTime;
					_toneFault = false;
					isDectecting = false;
				}
				else
				{
					if (_waitStatus == PlayControl.WAIT_STATUS.WAIT)
					{
						// Wait mode waits only after t2 with no press; a tie-stop note instead
						// stops detection.
						if (pc.TimeLine > t2)
						{
							bool isTieStop = false;
							if (oringeNote != null)
							{
								isTieStop = oringeNote.isTieStop;
							}
							else
							{
								isTieStop = dbNote.tie.Contains("stop");
							}
							if (isTieStop)
							{
								isDectecting = false;
							}
							else
							{
								isWait = true;
								info.waitForInput = isWait;
							}
							_toneFault = false;
						}
					}
					else
					{
                        if (pc.TimeLine > pressDeadline)
						{
							_toneFault = true;
							SetNoteStatus(_toneFault);
							isDectecting = false;
						}
					}
				}
			}
			else
			{
				return;
			}
		}
		else if (key == 0)
		{
			_toneFault = false;
			isDectecting = false;
		}
		info.toneFault = _toneFault;
		if (SendPlayNoteInfoEvent != null)
		{
			SendPlayNoteInfoEvent(this, info);
		}
	}

	/// <summary>
	/// Runs once, when the timeline passes t5; it sets the final fault state and a score rate from
	/// 0 to 1 in info.
	/// </summary>
	void FinishedNote()
	{
		info.actualEnd = true;
		info.lastTrigger = true;
		_finished = true;
		if (!isPressed && (key != 0))
		{
			info.scoreRate = 0;
			if (_waitStatus == PlayControl.WAIT_STATUS.WAIT)
			{
				_toneFault = false;
			}
			else
			{
				_toneFault = true;
			}
			SetNoteStatus(_toneFault);
		}
		else if (key == 0)
		{
			_toneFault = false;
		}
		else if (pc.CheckFlags == (int)PlayControl.CHECK_FLAG.TONE)
		{
			// Pitch mode gives full credit to any pressed note.
			info.scoreRate = 1.0f;
		}
		else
		{
			// With duration 1000 and LevelFactor 0.1, tFactor = 1000*0.7 - 100 = 600, so a hold of
			// 450 scores 0.75, and a hold of 240 scores 0.4, which is below 0.5 and marked a fault
			// outside wait mode. If tFactor is not positive, the rate stays at 0 from Clear.
			float tFactor = duration * (0.9f - pc.LevelFactor * 2) - PRE_TIME_MS;
			if (tFactor > 0)
			{
				info.scoreRate = pressedTime / tFactor;
				if (info.scoreRate > 1.0f)
				{
					info.scoreRate = 1.0f;
				}
				else if (info.scoreRate < 0.5f)
				{
					if (_waitStatus == PlayControl.WAIT_STATUS.WAIT)
					{
						_toneFault = false;
					}
					else
					{
						_toneFault = true;
					}
					SetNoteStatus(info.timeFault || _toneFault);
				}
			}
		}
		// The last note stops the shared PlayControl, which halts Update on every note using it.
		if (isLastNote) {
			Debug.Log ("曲谱结束");
			info.endOfScore = true;
			pc.IsPlaying = false;
		}
	}

    // 设置note状态
	void SetNoteStatus(bool fault)
	{
		// Prefers the NoteControl on the drawn MusicXml note and falls back to mark only without
		// one; if drawObj is not a GameObject, nothing changes.
		NoteControl nc = null;
		if (oringeNote != null) {
			GameObject go = oringeNote.drawObj as GameObject;
			if (go == null) {
				return;
			}
			nc = (NoteControl)go.GetComponent ("NoteControl");
		}
		if (fault)
		{
			if (nc != null)
			{
				nc.SetFaultColor();
			}
			else if (mark != null)
			{
				mark.SetFaultColor();
			}
		}
		else
		{
			if (nc != null)
			{
				nc.SetHighLightColor();
			}
			else if (mark != null)
			{
				mark.SetHighLightColor();
			}
		}

	}

	private SynthUtil synUtil = null;
	void PlayNote()
	{
		info.Clear();
		if (!_cursorTrigger)
		{
			// 进入光标检测范围
			if (pc.TimeLine >= t0 - CURSOR_TIME) {
				_cursorTrigger = true;
				info.cursorTrigger = _cursorTrigger;
			}
			if (SendPlayNoteInfoEvent != null) {
				SendPlayNoteInfoEvent(this, info);
			}
			return;
		}
		info.toneFault = false;
        // From t4 the synth note is released unless the score note starts a tie, which lets the
        // sound carry into the tied note; without dbNote, no release is sent.
        if (pc.TimeLine >= t4)
		{
			if (dbNote != null)
			{
				if (!dbNote.tie.Contains("start"))
				{
					pc.synUtil.NoteOff(key, 1);
				}
			}
			SetNoteStatus(info.toneFault);
		}
		//判断音弹完的处理
		if (pc.TimeLine >= t5)
		{
			FinishedNote();
			SetNoteStatus(false);
		}

		//音的开始（此时想要弹这个音）
		if(!_firstTriiger && (pc.TimeLine >= timeFromStart))
		{
			info.firstTrigger = true;
			_firstTriiger = true;
        }

		if(SendPlayNoteInfoEvent != null)
		{
			SendPlayNoteInfoEvent(this, info);
		}
	}

	private float[] sampleBuffer;
	float gain = 1f;

	/// <summary>
	/// Pulls the next synth block into sampleBuffer and mixes it over the incoming audio, which is
	/// cut to a tenth while the synth is scaled by gain times 10.
	/// </summary>
	void OnAudioFilterRead(float[] data, int channels)
	{
		pc.synUtil.GetSynthesizer().GetNext(sampleBuffer);
		//Simple gain volume control
		for (int i = 0; i < data.Length; ++i)
		{
			data [i] = data [i] * 0.1f + sampleBuffer [i] * gain * 10;
		}
	}

	#region Player Auto
	/// <summary>
	/// firstPressTime is when the key was first seen held, and pressedTime is how long until
	/// release or the note's end; FinishedNote uses it for the rhythm score.
	/// </summary>
	private int firstPressTime;
	private int pressedTime;
	private bool isWait;
	private PlayControl.WAIT_STATUS _waitStatus;
	private int curBingoCount;
	float beginAutoTime;
	float endAutoTime;
	bool autoPlay = false;
	bool autoPlayEnd = false;
	#endregion
}
