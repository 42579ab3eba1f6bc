/*
 * Shows the current user's homework list. A request on start, and again on the refresh button,
 * returns JSON that HomeworkUpdateRequestCallBack turns into MusicNotice entries in homeworkList.
 * RefreshHomeworkItem then rebuilds one prefab row per entry under Content. Clicking a row stores
 * the chosen book, course and piece in GlobalDataHandle and asks the server whether that course
 * needs an update; the reply either opens the practice scene or shows the update panel with
 * OpenHomework as the continuation. The inRequest flag links the row click and the reply so only
 * one update check runs at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;

public class HomeworkController : MonoBehaviour {

    public GameObject Content;

    //关闭
    public Button CloseBtn;

    //刷新
    public Button UpdataBtn;

    /* 课程更新控制器 */
    public GameObject CourseUpdatePanl;

    /// <summary>
    /// Row pitch in Content's local units, used both for row positions and for the content height.
    /// </summary>
    public float itemHeight = 80f;
    public float defaultHeight = 240f;

    //防止频繁请求
    private bool inRequest;

    //当前课程cell数据
    private CourseCell courseCell;

    /// <summary>
    /// Row objects now under Content; destroyed and cleared before each rebuild.
    /// </summary>
    List<GameObject> itemList = new List<GameObject>();

    /// <summary>
    /// Parsed entries in server order; row i shows entry i.
    /// </summary>
    List<MusicNotice> homeworkList = new List<MusicNotice>();

    // Use this for initialization
    void Start()
    {
        UnitySingleton<HomeworkUpdateRequest>.Instance.Request(HomeworkUpdateRequestCallBack);
    }

    // Update is called once per frame
    void Update()
    {

    }



    void Awake()
    {
        CloseBtn.onClick.AddListener(() => CloseBtnClick(CloseBtn));
        UpdataBtn.onClick.AddListener(() => UpdateBtnClick(UpdataBtn));
        Debug.Log("HomeworkController begin");
        if (Application.platform == RuntimePlatform.Android)
        {
            // Subscribed only on Android and removed again in OnDestroy, so the shared event does
            // not call into a destroyed controller.
            AndroidReturnEvent.Instance.SingleClickEvent += AndroidSingleClick;
        }
    }

    /// <summary>
    /// The Android back press does the same as the close button.
    /// </summary>
    bool AndroidSingleClick()
    {
        CloseBtnClick(CloseBtn);
        return true;
    }

    void OnDestroy()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidReturnEvent.Instance.SingleClickEvent -= AndroidSingleClick;
        }
    }


    void CloseBtnClick(Button btn)
    {

        Application.LoadLevel("CourseChoiceScene");
    }

    void UpdateBtnClick(Button btn)
    {
        UnitySingleton<HomeworkUpdateRequest>.Instance.Request(HomeworkUpdateRequestCallBack);
    }

    //根据元素的个数来刷新，content的高度
    float UpdateContentHeight(int itemCount)
    {
        // The height grows with the rows but never drops below defaultHeight: with itemHeight 80
        // and defaultHeight 240, two rows give 240 and five rows give 400.
        float height = defaultHeight;

		if (height < itemCount * itemHeight)
		{
            height = itemCount * itemHeight;
		}

        Rect rect = Content.GetComponent<RectTransform>().rect;
        // Only the height changes; the width is kept from the current rect.
        Content.GetComponent<RectTransform>().sizeDelta = new Vector2(rect.width, height);
        return height;
    }

    void HomeworkUpdateRequestCallBack(JsonData data)
    {
        if (data == null)
        {
            // A null reply leaves the previous list and rows on screen.
            return;
        }
        homeworkList.Clear();

        JsonData list = data["list"];

        if (list != null)
        {
            for (int i = 0;i < list.Count;i++)
            {
                JsonData itemData = list[i];

                MusicNotice notice = new MusicNotice();
                notice.progress = int.Parse(itemData["progress"].ToString());
                notice.times = int.Parse(itemData["times"].ToString());
                notice.homeworkID = int.Parse(itemData["id"].ToString());
                notice.name = itemData["name"].ToString();
                notice.beginTime = itemData["beginTime"].ToString();
                notice.endTime = itemData["endTime"].ToString();
                notice.type = PRATICE_TYPE.HOMEWORK;

                // fid packs three numbers into fixed digit positions: one digit for book, two for
                // course and two for piece index, so "10203" gives book 1, course 2, index 3. It
                // needs at least five characters or Substring throws.
                string fid = itemData["fid"].ToString();

                notice.book = int.Parse(fid.Substring(0,1));
                notice.course = int.Parse(fid.Substring(1,2));
                notice.index = int.Parse(fid.Substring(3,2));

                homeworkList.Add(notice);

            }
        }

        // Rows are rebuilt even when list is missing, which removes the old rows.
        RefreshHomeworkItem();
    }

    void RefreshHomeworkItem()
    {
        for (int i = 0;i < itemList.Count;i++)
        {
            GameObject item = itemList[i];
            Object.Destroy(item);
        }
        itemList.Clear();

        float height = UpdateContentHeight(homeworkList.Count);

        for (int i = 0;i < homeworkList.Count;i++)
        {
            GameObject go = Resources.Load("Prefab/MainScene/HomeworkItem") as GameObject;
            go = Object.Instantiate(go);

            go.transform.SetParent(Content.transform);
            go.transform.localScale = new Vector3(1,1,1);

            // Each row is placed half a pitch below its slot's top: with itemHeight 80, row 0 sits
            // at y -40, row 1 at -120 and row 2 at -200.
            float _y = 0 - (itemHeight / 2) - (itemHeight * i);

            float _x = 0f;
			// Lists of three or fewer rows are shifted 12 units left; longer lists stay at x 0.
			if (homeworkList.Count <= 3)
			{
                _x = -12f;
			}

            go.transform.localPosition = new Vector3(_x, _y, 0f);

            CreateItem(go, i);

            itemList.Add(go);
        }
    }

    //创建clone
    void CreateItem(GameObject item, int index)
    {
        MusicNotice data = homeworkList[index];

        // Only the first row has its bg child hidden.
        if (index == 0)
        {
            //背景
            GameObject bg = item.transform.Find("bg").gameObject;
            bg.SetActive(false);
        }

        //名称
        GameObject name = item.transform.Find("NameText").gameObject;
        name.GetComponent<Text>().text = data.name;

        //开始时间
        GameObject begin = item.transform.Find("BeginText").gameObject;
        begin.GetComponent<Text>().text = data.beginTime;

        //结束时间
        GameObject end = item.transform.Find("EndText").gameObject;
        end.GetComponent<Text>().text = data.endTime;

        //数量
        GameObject proText = item.transform.Find("ProText").gameObject;
        proText.GetComponent<Text>().text = data.progress.ToString() + "/" + data.times.ToString();

        //按钮
        GameObject btnGo = item.transform.Find("Btn").gameObject;
        // The lambda captures this row's notice, so each button opens its own entry.
        btnGo.GetComponent<Button>().onClick.AddListener(() => btnClick(data));

        //gou
        GameObject gou = item.transform.Find("bgGou").gameObject;


		// The check mark shows once progress reaches the required count, as with 3/3 or 4/3, and
		// stays hidden for 2/3.
		if (data.progress >= data.times)
		{
            gou.SetActive(true);
		}
		else
		{
            gou.SetActive(false);
		}

    }

    void btnClick(MusicNotice data)
    {
		// Further clicks are ignored until CourseUpdateCallBack clears the flag.
		if (!inRequest)
		{
            inRequest = true;
            /* 跳转到对应的界面 */
            GlobalDataHandle.SelectedMusicIndex = data.index - 1;                        // 设置 选择的乐曲 
            GlobalDataHandle.SelectedBook = data.book;
            GlobalDataHandle.SelectedCourse = data.course;
            GlobalDataHandle.SelectedMusicNotice = data;

            // courseCell is kept in a field because the update reply needs its version later.
            courseCell = GlobalDataHandle.MyConfig.GetCourseCell(data.book, data.course);
            UnitySingleton<CourseUpdateRequest>.Instance.Request(courseCell.id, courseCell.version, CourseUpdateCallBack);
		}
    }

    /* 课程更新 版本 回调数据*/
    void CourseUpdateCallBack(JsonData data)
    {
        // Cleared before parsing, so a malformed reply still lets the user click again.
        inRequest = false;

        try {
            JsonData result = data["result"];
			// A result of 0 opens the practice at once. Any other value shows the update panel,
			// which is given the reply, the local version and OpenHomework to call afterwards.
			if ( int.Parse(result.ToString()) == 0)
			{
                OpenHomework();
			}
			else
			{
                CourseUpdatePanl.SetActive(true);
                UnitySingleton<CourseUpdateController>.Instance.ShowPanl(data, courseCell.version, OpenHomework);
			}
        }
        catch(System.Exception e){
            // Missing keys or a non-numeric result end here; the error is only logged and no scene
            // opens.
            Debug.Log(e.Message);
        }
    }

    void OpenHomework()
    {
        LoadManager.LoadLoadingScene("NormalPratice");
    }
}
