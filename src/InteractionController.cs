/*
 * Holds classroom session state in one persistent object and passes replies from the classroom
 * command layer on through Update. The static constructor creates a DontDestroyOnLoad GameObject
 * and stores its component in instance, so the first use of the class creates it. Reply handlers
 * mostly store data and raise a flag. Each frame Update clears each raised flag, then fires
 * ClassListEvent, ClassDataEvent or EnterClassBackEvent, or loads a scene. A change in the room's
 * type switches to the wait scene (0) or the music practice scene (2).
 */
using System;
using UnityEngine;
using LitJson;

public class InteractionController : MonoBehaviour {

	public static InteractionController instance ;
	private int curClassID = 0;
	private int curType = 0;
	private bool classListBack = false;
	private JsonData classList ;
	private bool classDataBack = false;
	private JsonData curClassData ;
	private bool enterClassBack = false;
	private int enterClassResult;
	private bool leaveClassBack = false;
	private bool kickUp = false;
	public DateTime musicPlayStartTime;
	static InteractionController()
	{
		GameObject go = new GameObject("InteractionController");
		GameObject.DontDestroyOnLoad(go);
        instance = go.AddComponent<InteractionController>();
	}

    private string franchiseeUID = "abc";
    private string childUid = string.Empty;
    private int curCourseID = 8;

    // Update is called once per frame
    void Update()
    {
        // A kick is handled before the other flags in the same frame: it resets curType, closes
        // the socket without reconnecting and loads the class choice scene.
        if (kickUp)
        {
            kickUp = false;
            curType = 0;
            SocketConnect.needConnect = false;
            SocketConnect.instance.CloseSocket();
            LoadManager.OpenSceneOnly("ChoiceClassScene");
        }

        if (classListBack)
        {
            classListBack = false;
            if (ClassListEvent != null)
            {
                ClassListEvent(classList);
            }
        }
        if(classDataBack)
        {
            classDataBack = false;
            if(ClassDataEvent != null)
            {
                ClassDataEvent(curClassData);
            }
            // This runs after the listeners and compares the new type with curType to decide
            // whether to change scene.
            ClassRoomRefresh();
        }
        if(enterClassBack)
        {
            enterClassBack = false;
            if(EnterClassBackEvent != null)
            {
                EnterClassBackEvent(enterClassResult);
            }
        }

        if(leaveClassBack)
        {
            leaveClassBack = false ;
            LoadManager.OpenSceneOnly("ChoiceClassScene");
        }
    }

	public int GetCourseID(){
		return this.curCourseID;
	}

    public void InitInteraction()
    {
        CommandController.instance.Init();
        CMD_ClassRoomController.instance.Init();
    }

    #region OnClassList
    public delegate void ClassListDelegate(JsonData data);
    public event ClassListDelegate ClassListEvent;
    public void RequestClassList()
    {
        CMD_ClassRoomController.instance.RequestClassList(franchiseeUID);
    }

    public void RequestClassListBack(JsonData data)
    {
        classListBack = true;
        classList = data;
    }
    #endregion

    #region GetClassData
    public void SeletClass(int classID,JsonData classData)
    {
        this.curClassID = classID;
        this.curClassData = classData;
    }

    public void GetClassData()
    {
        // Raises ClassDataEvent synchronously with whatever class data SeletClass or a refresh
        // last stored, which is null if neither has run.
        if(ClassDataEvent != null)
        {
            ClassDataEvent(curClassData);
        }
    }
    #endregion

    #region EnterClassRoom
    public void EnterClassRoom(string uid)
    {
        CMD_ClassRoomController.instance.RequestEnterClassRoom(curClassID, uid);
    }
    public delegate void EnterClassBackDelegate(int result);
    public event EnterClassBackDelegate EnterClassBackEvent;
    public void EnterClassRoomBack(int result,string uid)
    {
        // childUid is stored only on a normal result, but the result reaches listeners either way.
        if(result == ErrDefine.RESULT_NORMAL)
        {
            this.childUid = uid;
        }
        enterClassBack = true;
        enterClassResult = result;

    }
    #endregion

	public void RequestInteractionComplete()
	{
        CMD_ClassRoomController.instance.CompleteInteraction(0, string.Empty, 0, 0);
	}

    #region reFresh
    public delegate void ClassDataDelegate(JsonData data);
    public event ClassDataDelegate ClassDataEvent;
    public void RefreshClassRoomState(JsonData data)
    {
        Debug.Log(data.ToJson());
        this.curClassData = data ;
        classDataBack = true ;
        // curType is not updated here; this only stamps musicPlayStartTime when the type newly
        // becomes 2. ClassRoomRefresh, called from Update, makes the scene change.
        int state = int.Parse(curClassData["type"].ToString());
        if(state != curType)
        {
            if(state == 2)
            {
                musicPlayStartTime = DateTime.Now;
            }
        }
    }

    public void LeaveClassRoom()
    {
        this.curClassID = 0;
        this.childUid = string.Empty;
        // Clearing curType to 0 means a later room state of type 0 does not count as a change.
        this.curCourseID = 0;
        this.curType = 0;
        leaveClassBack = true ;
    }
    #endregion

    private void ClassRoomRefresh()
    {
        // Going from 0 to 2 sets curType to 2, reads courseID and runs EnterMusicScene. A repeated
        // 2 does nothing, and types other than 0 and 2 only update curType.
        int type = int.Parse(curClassData["type"].ToString());
        if(type != curType)
        {
            curType = type;
            switch(type)
            {
                case 0:
                    {
                        EnterWaitScene();
                        break;
                    }
                case 2:
                    {

						curCourseID = int.Parse(curClassData["courseID"].ToString());
                        EnterMusicScene();
                        break;
                    }
            }
        }
    }

    private void EnterGameScene()
    {
        LoadManager.OpenSceneOnly("GardenScene");
    }
    public void EnterMusicScene()
	{
		// courseID, bookIndex and musicIndex must be present and numeric or int.Parse throws. They
		// go into GlobalDataHandle and into a MusicNotice of type INTERACTION before the practice
		// scene opens through the loading scene.
		int roomCourseID = int.Parse(curClassData["courseID"].ToString());
        int roomBookIndex = int.Parse(curClassData["bookIndex"].ToString());
        int roomMusicIndex = int.Parse(curClassData["musicIndex"].ToString());

        GlobalDataHandle.SelectedBook = roomBookIndex;
        GlobalDataHandle.SelectedCourse = roomCourseID;
        GlobalDataHandle.SelectedMusicIndex = roomMusicIndex;

        GlobalDataHandle.SelectedMusicNotice = new MusicNotice()
        {
            book = roomBookIndex,
            course = roomCourseID,
            index = roomMusicIndex,
            type = PRATICE_TYPE.INTERACTION
        };

        LoadManager.LoadLoadingScene("HomeworkPratice");
    }

    public void EnterWaitScene()
    {
        // Resetting curType lets a later type-2 refresh open the music scene again.
        curType = 0;
        LoadManager.OpenSceneOnly("WaitScene");
    }

    public void Kickup()
    {
        kickUp = true;
    }
}
