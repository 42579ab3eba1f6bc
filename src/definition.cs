/*
 * Holds app-wide state and data access. GlobalDataHandle keeps the current selection, login,
 * version and keyboard connection in static fields that other classes read and write.
 * ConfigDataHandle loads a course's JSON from persistent storage or bundled resources, and
 * GlobalInfomationUtilClass builds the server endpoints. ScoreDatabase reads a score's SQLite
 * tables into lists and a layout summary; its GetScoreInfo needs the measure list from
 * GetMeasureTable, and every read should finish before CloseSqlConnection.
 */
using UnityEngine;
using System.Collections.Generic;

/*--------------------------枚举-------------------------*/


/*---------------------------类-------------------------*/
public static class GlobalDataHandle
{
    public static string name = "GlobalDataHandle";

    //class用户登陆成功后加密
    static string token = "YOUR_TOKEN_HERE";

    //记录练习模式选择哪首曲子
    static int curChoiceCourse = 1;

    //记录练习模式选择的书
    static int curBook = 1;

	// 当前课程难度ID
	static int curDiffcultID = 1;

    //记录用户名
    public static string userName = string.Empty;
    //记录用户班级
    public static string userClass = string.Empty;

	// 客户端版本号
	public static int vesion = 2;

	// 显示的版本号
	public static string showVersion = "3.0.0";

    /// <summary>
    /// Created on first read of getUserPreferenceUtil and reused afterwards.
    /// </summary>
    static UserPreferenceUtil userPreferenceUtil;

	static int curMusicIndex = 0;

	/// <summary>
	/// Written by CommonInformation's connection handlers and read through ConnectType.
	/// </summary>
	static CommonInformation.ConnectType connectType = CommonInformation.ConnectType.NONE;

	static MusicNotice musicNotice = null;

	public static LKConfig lkConfig;


    public static string Token
    {
        get{ return token; }
        set{ token = value; }
    }

    public static UserPreferenceUtil getUserPreferenceUtil
    {
        get
        {
            if (userPreferenceUtil == null)
            {
                userPreferenceUtil = new UserPreferenceUtil();
            }
            return userPreferenceUtil;
        }
    }

    public static int SelectedCourse
    {
        set { curChoiceCourse = value; }
        get{return curChoiceCourse; }
    }

    public static int SelectedBook
    {
        set
        {
            curBook = value;
        }
        get { return curBook; }
    }

	public static int SelectedDiffcultID
	{
		set
		{
			curDiffcultID = value;
		}
		get { return curDiffcultID; }
	}

	public static int SelectedMusicIndex
	{
		get { return curMusicIndex; }
		set { curMusicIndex = value; }
	}

	public static CommonInformation.ConnectType ConnectType
	{
		get { return GlobalDataHandle.connectType; }
		set { GlobalDataHandle.connectType = value; }
	}

	public static MusicNotice SelectedMusicNotice
	{
		get 
		{
			// Built lazily from the selections current at first read. Later changes to
			// SelectedBook, SelectedCourse or SelectedMusicIndex do not update an existing notice,
			// but assigning null makes the next read rebuild it.
			if (GlobalDataHandle.musicNotice == null) {
				GlobalDataHandle.musicNotice = new MusicNotice ();

				GlobalDataHandle.musicNotice.type = PRATICE_TYPE.NORMAL;
				GlobalDataHandle.musicNotice.book = GlobalDataHandle.curBook;
				GlobalDataHandle.musicNotice.course = GlobalDataHandle.curChoiceCourse;
				GlobalDataHandle.musicNotice.index = GlobalDataHandle.curMusicIndex;

			}

			return GlobalDataHandle.musicNotice;
		}
		set { GlobalDataHandle.musicNotice = value; }
	}


	/// <summary>
	/// 注销重置数据
	/// </summary>
	public static void LoginOutReSetData()
	{
		// Sets book, course and music index back to their start values and the difficulty to 0,
		// and clears static flags on ScrollBgController and CourseController.
		curBook = 1;
		curMusicIndex = 0;
		curDiffcultID = 0;
		curChoiceCourse = 1;
		ScrollBgController.initPos = false;
		CourseController.needGotoMyPos = false;
	}


	// 网络通信，可能session
	// 登录
	public static string CurLoginUser
	{
		get { return GlobalDataHandle.userName; }
		set { GlobalDataHandle.userName = value; }
	}

	public static string CurLoginUserClass
	{
		get { return GlobalDataHandle.userClass; }
		set { GlobalDataHandle.userClass = value; }
	}

	/// <summary>
	/// Maps the runtime platform to a short string; the editor and desktop builds get "other".
	/// </summary>
	public static string GetDevtype ()
	{

		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return "ios";
		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			return "android";
		}
		else
		{
			return "other";
		}
	}

	public static string GetChannel()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return "appstore";
		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			return "应用宝";
		}
		else
		{
			return "other";
		}
	}

	public static int GetVesion()
	{
		return vesion;
	}

	public static LKConfig MyConfig
	{
		get{ return lkConfig; }
		set{ lkConfig = value; }
	}

	public static string CurShowVersion
	{
		get { return showVersion; }
		set { showVersion = value; }
	}

}

public class ConfigDataHandle : MonoBehaviour
{
    /// <summary>
    /// Data路径
    /// </summary>
    private static string CourseDataPath = "ConfigFile/CourseDataConfig";

    /// <summary>
    /// Data文件保存路径
    /// </summary>
    private static string filePath;

    private string data;

    private static ConfigDataHandle instance;

    public static ConfigDataHandle Instance
    {
        get
        {
            // The component is added to the main camera's GameObject, so Camera.main must return a
            // camera on first read; once that object is destroyed, Unity's null check makes the
            // next read add a fresh component.
            if (instance == null)
            {
                instance = Camera.main.gameObject.AddComponent<ConfigDataHandle>();
            }
            return instance;
        }
    }




    /// <summary>
    /// 获取乐谱
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public CourseData LoadCouseData(int book, int courseIndex)
    {
        // d2 pads to two digits, so book 3, course 12 gives "/Config0312/Config", read first from
        // persistentDataPath + "/Config0312/Config.txt".
        string bookNum = string.Format("{0:d2}", book);
		string courseNum = string.Format("{0:d2}", courseIndex);
		string configPath = "/Config" + bookNum + courseNum + "/Config";

		string data = string.Empty;
		string path = Application.persistentDataPath + configPath + ".txt";

		System.IO.FileInfo fileInfo = new System.IO.FileInfo (path);
		if (fileInfo.Exists) {
			System.IO.StreamReader sr = new System.IO.StreamReader (path);
			data = sr.ReadToEnd ();
			sr.Close ();
			sr.Dispose ();
		}
        
		// Without a stored file, bundled Resources under ConfigFile are tried only for book 1
		// course 1 or in interaction mode; otherwise data stays empty and goes to the parser as
		// is.
		if(data.Length <= 0)
        {
			if ((book == 1 && courseIndex == 1) ||  ( GlobalDataHandle.SelectedMusicNotice.type == PRATICE_TYPE.INTERACTION))
			{
				path = "ConfigFile" + configPath;

				TextAsset textAsset = Resources.Load<TextAsset>(path);

				if (textAsset != null)
				{
					data = textAsset.text;
				}
				else
				{
					// A missing bundled asset returns an empty CourseData instead of null.
					return new CourseData();
				}
			}
        }

        CourseData curCourseData = null;
		// If parsing throws, the message is logged and null is returned.
		try
		{
			curCourseData = LitJson.JsonMapper.ToObject<CourseData>(data);
		}
		catch (System.Exception ex)
		{
			UnityEngine.Debug.Log(ex.Message);
		}

        return curCourseData;
    }
}
/*---------------------------类-------------------------*/
public class GlobalInfomationUtilClass : MonoBehaviour
{
	/// <summary>
	/// Host and port come from the PIANO_SERVER_HOST and PIANO_SERVER_PORT environment variables
	/// with built-in fallbacks; the update endpoints read the same variables, so both bases match.
	/// </summary>
	private static string dns=System.Environment.GetEnvironmentVariable("PIANO_SERVER_HOST")??"app.example";
	private static string updateDns=System.Environment.GetEnvironmentVariable("PIANO_SERVER_HOST")??"app.example";
	private static string port=System.Environment.GetEnvironmentVariable("PIANO_SERVER_PORT")??"80";
	private static string updatePort=System.Environment.GetEnvironmentVariable("PIANO_SERVER_PORT")??"80";

	/// <summary>
	/// Static fields initialize in textual order, so these URL fields must stay below the host and
	/// port fields they concatenate, or those parts would be missing from them.
	/// </summary>
	private static string baseUrl="http://"+dns+":"+port+"/iknow";
	private static string baseUpdateUrl="http://"+updateDns+":"+updatePort+"/iknow";
	private static string logingURL = baseUrl + "/app/piano/login";
	private static string userDataURL = baseUrl + "/app/piano/child/info";
	private static string homeworkURL = baseUrl + "/app/piano/homework/daily";
	private static string signURL = baseUrl + "/app/piano/bonus_point/daily/gain";
	private static string signHistoryURL = baseUrl + "/app/piano/bonus_point/daily/history";
	private static string practiceMusicURL = baseUrl + "/app/piano/bonus_point/practice/gain";
	private static string homeworkUploadURL = baseUrl + "/app/piano/homework/upload";
	private static string checkVesionUrl = baseUrl + "/app/piano/version/update";

	private static string lkConfigUrl=baseUpdateUrl+"/app/piano/textbook/update";
	private static string courseUpdateUrl=baseUpdateUrl+"/app/piano/song/get";




    public static string LogingURL
    {
		get{ return logingURL; }
    }
	public static string UserDataURL
	{
		get{ return userDataURL; }
	}
	public static string HomeworkURL
	{
		get{ return homeworkURL; }
	}
	public static string SignURL
	{
		get{ return signURL; }
	}
	public static string SignHistoryURL
	{
		get{ return signHistoryURL; }
	}
	public static string PracticeMusicURL
	{
		get{ return practiceMusicURL; }
	}
	public static string HomeworkUploadURL
	{
		get{ return homeworkUploadURL; }
	}
	public static string CheckVesionUrl
	{
		get{ return checkVesionUrl; }
	}
	public static string LKConfigUrl
	{
		get{ return lkConfigUrl; }
	}
	public static string CourseUpdateUrl
	{
		get{ return courseUpdateUrl; }
	}
}

public class ErrDefine
{
	public static int NONE    							=  0;// 成功

	public static int RESULT_NORMAL						= 1;//成功
	public static int HAVE_SAME_CLASSID					=	1000;// 已经存在相同房间号, 该房间号不能创建教室
	public static int CLASSS_NOT_FOUND					=	1001;// 指定的教室没有找到
	public static int TEACHER_ERROR						=	1002;// teacher参数错误
	public static int CHILD_NOT_FOUND					=	1003;// 这个孩子并不存在学校，禁止任何消息交互
	public static int TEACHER_UID_NOT_POWER				=	1004;// teacher的UID没有授权使用
	
};


public class ServerDefine
{
	public static byte SER_MANAGE_SERVER				= 1;
	public static byte SER_CLASSROOM_SERVER				= 2;
	public static byte SER_HEARTBEAT					= 3;			     // heartbeat -- GW;
	public static byte SER_TO_USER;						     // 发给User的命令
};

public class ScoreDatabase{
	/// <summary>
	/// Shared by all queries; ExecuteQuery replaces the command and reader each time, and
	/// CloseSqlConnection releases all three.
	/// </summary>
	private Mono.Data.Sqlite.SqliteConnection dbConnection;
	private Mono.Data.Sqlite.SqliteCommand dbCommand;
	private Mono.Data.Sqlite.SqliteDataReader reader;

	public ScoreDatabase(string filepath)
	{
		// filepath is used in a Mono SQLite connection string with the URI=file: prefix. Open
		// failures are logged, not thrown, so construction always completes.
		OpenDB("URI=file:" + filepath);
	}
	public void OpenDB(string connectionString)
	{
		try {
			dbConnection = new Mono.Data.Sqlite.SqliteConnection(connectionString);
			dbConnection.Open ();
			Debug.Log ("Connected to db");
		} catch(System.Exception e) {
			string temp = e.ToString();
			Debug.Log (temp);
		}
	}
	public void CloseSqlConnection()
	{
		// Each step checks for null first, so calling it again only logs.
		if (dbCommand != null) {
			dbCommand.Dispose ();
		}
		dbCommand = null;
		if (reader != null) {
			reader.Dispose ();
		}
		reader = null;
		if (dbConnection != null) {
			dbConnection.Close ();
		}
		dbConnection = null;
		Debug.Log ("Disconnected from db.");

	}
	public Mono.Data.Sqlite.SqliteDataReader ExecuteQuery(string sqlQuery) {
		// Only one reader is tracked; each Get method below closes its reader before returning, so
		// the next query starts clean.
		if (dbCommand != null) {
			dbCommand.Dispose ();
		}
		dbCommand = new Mono.Data.Sqlite.SqliteCommand(sqlQuery, dbConnection);
		reader = dbCommand.ExecuteReader();
		return reader;
	}
	/// <summary>
	/// 获取已存在表
	/// </summary>
	/// <param name="tableName"></param>
	/// <returns></returns>
	public Mono.Data.Sqlite.SqliteDataReader ReadFullTable(string tableName) {
		// Wraps the name in double quotes and doubles any quote inside it, so a name a"b becomes
		// "a""b"; null is read as an empty name.
		string query = "SELECT * FROM \"" + (tableName ?? string.Empty).Replace("\"", "\"\"") + "\"";
		return ExecuteQuery(query);
	}
	/// <summary>
	/// 获取时间表
	/// </summary>
	/// <returns></returns>
	public List<ScoreDbTimeline> GetTimeLineTable() {
		List<ScoreDbTimeline> dbTimeLine = new List<ScoreDbTimeline>();
		// Columns 1 to 6 map to the fields in order; column 0 is not read.
		Mono.Data.Sqlite.SqliteDataReader dbReader = ReadFullTable("TIMELINE");
		while(dbReader.Read())
		{
			ScoreDbTimeline temp = new ScoreDbTimeline();
			temp.tick = dbReader.GetInt32(1);
			temp.measure = dbReader.GetInt32(2);
			temp.note = dbReader.GetInt32(3);
			temp.staff = dbReader.GetInt32(4);
			temp.page = dbReader.GetInt32(5);
			temp.system = dbReader.GetInt32(6);

			dbTimeLine.Add(temp);
		}
		dbReader.Close();
		return dbTimeLine;
	}
	/// <summary>
	/// 获取小节表
	/// </summary>
	/// <returns></returns>
	public List<ScoreDbMeasure> GetMeasureTable(){
		List<ScoreDbMeasure> dbMeasure = new List<ScoreDbMeasure>();
		Mono.Data.Sqlite.SqliteDataReader dbReader = ReadFullTable("MEASURE");
		while(dbReader.Read())
		{
			ScoreDbMeasure temp = new ScoreDbMeasure();
			temp.number = dbReader.GetInt32(1);
			temp.left_x = dbReader.GetFloat(2);
			temp.top_y = dbReader.GetFloat(3);
			temp.width = dbReader.GetFloat(4);
			temp.height = dbReader.GetFloat(5);
			temp.staffDistance = dbReader.GetFloat(6);
			temp.page = dbReader.GetInt32(7);
			temp.system = dbReader.GetInt32(8);
			temp.startTick = dbReader.GetInt32(9);
			temp.duration = dbReader.GetInt32(10);
			temp.repeatString = dbReader.GetString(11);

			
			// Columns 12 to 14 are skipped, and column 18 is read before 15 to 17.
			temp.soundString = dbReader.GetString(18);
			string clefsNumString = dbReader.GetString(15);
			string clefsSignString = dbReader.GetString(16);
			string clefsLineString = dbReader.GetString(17);
			// Columns 15 to 17 hold parallel comma lists with one entry per clef. The count comes
			// from the number list, so the sign and line lists need at least as many entries. For
			// "1,2", "G,F" and "2,4" the result is two clefs, (1, G, 2) and (2, F, 4).
			string[] clefsNum = clefsNumString.Split(',');
			string[] clefsSign = clefsSignString.Split(',');
			string[] clefsLine = clefsLineString.Split(',');
			temp.clefs = new List<CLEF_ST>();
			for(int i = 0; i < clefsNum.Length; ++i)
			{
				CLEF_ST tempClef;
				tempClef = new CLEF_ST();
				tempClef.num = int.Parse(clefsNum[i]);
				tempClef.sign = clefsSign[i];
				tempClef.line = int.Parse(clefsLine[i]);
				temp.clefs.Add(tempClef);
			}

			dbMeasure.Add(temp);
		}
		dbReader.Close();
		return dbMeasure;

	}

	/// <summary>
	/// 获取音符表
	/// </summary>
	/// <returns></returns>
	public List<ScoreDbNote> GetNoteTable(){
		List<ScoreDbNote> dbNote = new List<ScoreDbNote>();
		Mono.Data.Sqlite.SqliteDataReader dbReader = ReadFullTable("NOTE");
		while(dbReader.Read())
		{
			ScoreDbNote temp = new ScoreDbNote();
			temp.number = dbReader.GetInt32(1);

			// Columns 2, 3 and 16 are not read.
			temp.numOfChord = dbReader.GetInt32(4);
			temp.measureNum = dbReader.GetInt32(5);
			temp.staffNum = dbReader.GetInt32(6);
			temp.voiceNum = dbReader.GetInt32(7);
			temp.tick = dbReader.GetInt32(8);
			temp.duration = dbReader.GetInt32(9);
			temp.tie = dbReader.GetString(10);
			temp.step = dbReader.GetString(11);
			temp.octave = dbReader.GetInt32(12);
			temp.stem = dbReader.GetString(13);
			temp.keyValue = dbReader.GetInt32(14);
			temp.keyAlert = dbReader.GetInt32(15);
			temp.type = dbReader.GetString(17);
		
			// These flag columns count as true only when exactly 1.
			if(dbReader.GetInt32(18) == 1)
			{
				temp.bRest = true;
			}
			else
			{
				temp.bRest = false;
			}
			if(dbReader.GetInt32(19) == 1)
			{
				temp.bChord = true;
			}
			else
			{
				temp.bChord = false;
			}
			
			if(dbReader.GetInt32(20) == 1)
			{
				temp.bNoPrint = true;
			}
			else
			{
				temp.bNoPrint = false;
			}
			temp.lyric = dbReader.GetString(21);
			temp.x = dbReader.GetFloat(22);
			temp.y = dbReader.GetFloat(23);
			dbNote.Add(temp);

			temp.octaveShift = dbReader.GetInt32(24);

			// Any exception from column 25, for example when the table has no such column, is
			// ignored and isStaccato keeps the value it had.
			try{
				temp.isStaccato = dbReader.GetInt32(25);
			}catch(System.Exception)
			{
				
			}
		}
		dbReader.Close();
		return dbNote;

	}
	/// <summary>
	/// 获取页码系统码
	/// </summary>
	/// <param name="dbMeasure"></param>
	/// <returns></returns>
	public ScoreDbScoreInfo GetScoreInfo(List<ScoreDbMeasure> dbMeasure) {
		Mono.Data.Sqlite.SqliteDataReader dbReader = ReadFullTable("SCORE");
		ScoreDbScoreInfo dbScoreInfo = new ScoreDbScoreInfo();
		while(dbReader.Read())
		{
			string name = dbReader.GetString(1);
			string value = dbReader.GetString(2);

			// SCORE holds name/value rows; unknown names are ignored. Page sizes parse with the
			// invariant culture, while the int values use the current culture.
			if(name.Equals("page-height"))
			{
				dbScoreInfo.pageHeight = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
			}
			else if(name.Equals("page-width"))
			{
				dbScoreInfo.pageWidth = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
			}
			else if(name.Equals("measureAmount"))
			{
				dbScoreInfo.measureAmount = int.Parse(value);
			}
			else if(name.Equals("staffAmount"))
			{
				dbScoreInfo.staffAmount = int.Parse(value);
			}
			else if(name.Equals("pageAmount"))
			{
				dbScoreInfo.pageAmount = int.Parse(value);
			}
			else if(name.Equals("systemAmount"))
			{
				dbScoreInfo.systemAmount = int.Parse(value);
			}
			else if(name.Equals("divisions"))
			{
				dbScoreInfo.divisions = int.Parse(value);
			}else if(name.Equals("dbVesion"))
			{
				dbScoreInfo.dbVesion = int.Parse(value);
			}
		}

		Debug.Log("xxxxxx "+dbScoreInfo.dbVesion);
		dbReader.Close();
		// GLOBALINFO rows mix pages, systems and the beat type.
		dbReader = ReadFullTable("GLOBALINFO");

		List<PageInfo> pages = new List<PageInfo>();
		while(dbReader.Read())
		{
			string name = dbReader.GetString(1);
			//将page的信息和system的信息分开分析
			if(name.Equals("newPage"))
			{
				PageInfo page = new PageInfo();
				page.systems = new List<SystemInfo>();
				page.firstMeasureNum = dbReader.GetInt32(3);
				page.number = int.Parse(dbReader.GetString(2));
				pages.Add(page);

			}else if(name.Equals("newSystem"))
			{
				SystemInfo system = new SystemInfo();
				system.firstMeasure = dbReader.GetInt32(3);
				system.numberInpage = dbReader.GetInt32(4);
				system.number = int.Parse(dbReader.GetString(2));
				system.page = dbReader.GetInt32(5);
	
				//加载小结数
				int cnt = dbMeasure.Count;
				int measureCount = 0;

				for(int i = 0; i < cnt; ++i)
				{
					if(dbMeasure[i].number == system.firstMeasure)
					{
						measureCount++;
					}
					else if(measureCount > 0 && dbMeasure[i].system == system.numberInpage && dbMeasure[i].page == system.page)
					{
						measureCount++;
					}
				}
				
				system.measureCnt = measureCount;
				// Pages are 1-based here, so the newPage row for this page must come earlier and
				// pages must be added in number order, or the lookup hits the wrong page or goes
				// out of range.
				pages[system.page - 1].systems.Add(system);
			}else if(name.Equals("beatType"))
			{
				dbScoreInfo.beatType = int.Parse(dbReader.GetString(2));
			}
		}
		dbReader.Close();
		dbScoreInfo.pages = pages;
		return dbScoreInfo;
	}
}

/// <summary>
/// One TIMELINE row as filled by GetTimeLineTable.
/// </summary>
public class ScoreDbTimeline
{
	public int tick;
	public int measure;
	public int note;
	public int staff;
	public int page;
	public int system;
}
