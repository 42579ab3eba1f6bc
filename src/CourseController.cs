/*
 * Controls the course list: it keeps the list's position across scene loads and refreshes
 * registered course items when configuration arrives. RecordPos writes localPosition into statics
 * that outlive this instance. The next Awake applies that position once and clears the flag. Each
 * CourseItemController registers itself here, and ConfigRequestCallBack calls RefreshState on each
 * of them. On Android, a double press of back quits the application.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using UnityEngine.SceneManagement;

public class CourseController : UnitySingleton<CourseController> {

    /// <summary>
    /// Static so it survives the scene change. It is only applied when needGotoMyPos is set.
    /// </summary>
    static Vector3 myPos;
    public static bool needGotoMyPos = false;

    private List<CourseItemController> courseItemList = new List<CourseItemController>();

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

	}

    void Awake()
    {
        if (needGotoMyPos)
        {
            this.gameObject.transform.localPosition = myPos;
            needGotoMyPos = false;
        }
        // The callback ignores the returned JSON and only asks the registered items to re-read the
        // global config.
        UnitySingleton<LKConfigRequest>.Instance.Request(ConfigRequestCallBack);

        if (Application.platform == RuntimePlatform.Android)
        {
            // 监听双击返回事件
            AndroidReturnEvent.Instance.DoubleClickEvent += this.AndroidDoubleClick;
        }
    }

    private void AndroidDoubleClick()
    {
        Application.Quit();
    }

    // 销毁时需要移除监听事件
    void OnDestroy()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidReturnEvent.Instance.DoubleClickEvent -= AndroidDoubleClick;
        }
    }


    public void RecordPos()
    {
        myPos = transform.localPosition;
        needGotoMyPos = true;
    }

    void ConfigRequestCallBack(JsonData data)
    {
        for (int i = 0; i < courseItemList.Count; i++)
        {
            courseItemList[i].RefreshState();
        }
    }

    public void AddCourseItemController(CourseItemController item)
    {
        courseItemList.Add(item);
    }
}
