/*
 * One entry in the course list, bound to the 1-based slot courseIndex of the selected book. Awake
 * registers the entry with CourseController so a later config load refreshes it. RefreshState
 * hides the entry when there is no config or no course name. Otherwise it binds the click, sets
 * the label, copies the local course version into the config and caches the CourseCell. A click
 * sends an update request. A result of 0 opens the course info scene; any other result shows the
 * update panel, which opens the scene when it finishes.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;
using LitJson;
using UnityEngine.SceneManagement;

public class CourseItemController : MonoBehaviour {

    public int courseIndex;
    private CourseCell _courseCell;

    public GameObject CourseUpdatePanl;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void Awake()
    {
        UnitySingleton<CourseController>.Instance.AddCourseItemController(this);
        // If MyConfig is not loaded yet, the item hides itself until ConfigRequestCallBack calls
        // RefreshState again.
        RefreshState();
    }

    public void RefreshState()
    {
        if (GlobalDataHandle.MyConfig != null)
        {

            if (courseIndex == 4)
            {
                Debug.Log("don't have courseData index = " + courseIndex);
            }
            string courseName = GlobalDataHandle.MyConfig.GetCourseName(GlobalDataHandle.SelectedBook, courseIndex);
            // GetCourseName returns an empty string when the book or course slot is out of range,
            // which hides the item.
            if (courseName.Length <= 0)
            {
                Debug.Log("don't have courseData index = " + courseIndex);
                this.gameObject.SetActive(false);

            }
            else {
                this.gameObject.SetActive(true);
                // Clearing first keeps repeated refreshes from stacking click handlers.
                this.gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
                this.gameObject.GetComponent<Button>().onClick.AddListener(delegate ()
                {
                    btnClick(gameObject);
                });
                GameObject txt = this.gameObject.transform.Find("Text").gameObject;
                txt.GetComponent<Text>().text = courseName;

                CourseData courseData = ConfigDataHandle.Instance.LoadCouseData(GlobalDataHandle.SelectedBook, courseIndex);
                if (courseData != null)
                {
                    // Copies the locally stored course version into the config cell, so the update
                    // request and the panel's download-or-update label use it.
                    GlobalDataHandle.MyConfig.setVersion(GlobalDataHandle.SelectedBook, courseIndex, courseData.version);
                }
                _courseCell = GlobalDataHandle.MyConfig.GetCourseCell(GlobalDataHandle.SelectedBook, courseIndex);
            }
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    private void btnClick(GameObject go)
    {
        //发起课程更新请求
        UnitySingleton<CourseUpdateRequest>.Instance.Request(_courseCell.id, _courseCell.version, CourseUpdateCallBack);
    }

    public void  OpenCourseInfoScene()
    {
        //保存当前位置
        UnitySingleton<CourseController>.Instance.RecordPos();

        //保存当前课程下标
        GlobalDataHandle.SelectedCourse = courseIndex;

        //课程内容界面
        SceneManager.LoadScene("CourseInfoScene");
    }

    private void CourseUpdateCallBack(JsonData data)
    {
        try
        {
            JsonData result = data["result"];
            Debug.Log(result.ToString());
            // The result is compared as an integer; 0 means no update is needed. A missing key or
            // a non-number ends in the catch and is only logged.
            if (int.Parse(result.ToString()) == 0)
            {
                //不需要更新,关闭进度条,据需要的配置
                OpenCourseInfoScene();
            }
            else {
                this.CourseUpdatePanl.SetActive(true);
                // OpenCourseInfoScene is passed as the completion callback, so the scene opens
                // once the download finishes.
                UnitySingleton<CourseUpdateController>.Instance.ShowPanl(data,_courseCell.version,OpenCourseInfoScene);
                // 更新，关闭进度条，下载所需要的资源，打开课程界面
            }

        } catch (Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    
}
