/*
 * Drives the course detail screen for the book and course selected in GlobalDataHandle. Awake
 * loads CourseData, shows its title, wires the practice, close and enter buttons, and fills the
 * score panels. showPractice shows one panel per tune in musicInfo and hides any extra panels.
 * Methods that read _courseData reload it first if it is null. Closing returns to
 * CourseChoiceScene, and on Android a single back press does the same.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;
using System;
using UnityEngine.SceneManagement;

/// <summary>
/// 课程详情界面的控制脚本 
/// </summary>
public class CourseInfoController : UnitySingleton<CourseInfoController>  {
    /// <summary>
    /// 课时配置
    /// </summary>
    private CourseData _courseData;
    public GameObject TitleText;
    public GameObject musicPracticeBtn;
    public GameObject closeBtn;
    public GameObject PracticeBtn;
    public GameObject PracticePanl;

    public List<GameObject> ScorePanlList = new List<GameObject>();
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void Awake()
    {
        // Must run before the title line, which reads _courseData straight away.
        this.LoadData();
        TitleText.GetComponent<Text>().text = _courseData.getcourseTitle();
        musicPracticeBtn.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            MusicPracticeBtnClick(musicPracticeBtn);
        });

        closeBtn.GetComponent<Button>().onClick.AddListener(delegate ()
        {           
            CloseBtnClick(closeBtn);
        });

        PracticeBtn.GetComponent<Button>().onClick.AddListener(delegate()
        {
            EnterMusicPractice(PracticeBtn);
        });
        showPractice();
        if (Application.platform == RuntimePlatform.Android)
        {
            // 监听单机返回事件
            AndroidReturnEvent.Instance.SingleClickEvent += AndroidSingleClick;
        }
    }

    private bool AndroidSingleClick()
    {
        //单机后不做任何处理，返回界面
        CloseBtnClick(closeBtn);
        return true;
    }

    // 销毁时需要移除监听事件
    void OnDestroy()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidReturnEvent.Instance.SingleClickEvent -= AndroidSingleClick;
        }
    }

    private void LoadData()
    {
        // Reads the current selection on every call, so a later reload picks up a changed book or
        // course.
        int courseID = GlobalDataHandle.SelectedCourse;
        //读取配置数据
        _courseData = ConfigDataHandle.Instance.LoadCouseData(GlobalDataHandle.SelectedBook, courseID);        
    }

    /// <summary>
    /// Returns null when index is at or past the end of musicTheoryList, as
    /// CourseData.getMusicTheoryItem does.
    /// </summary>
    public MusicTheoryItem getMusicTheoryItem(int index)
    {
        if(_courseData == null)
        {
            LoadData();
        }

        return _courseData.getMusicTheoryItem(index);
    }
    //切换乐曲练习和难度练习
    void MusicPracticeBtnClick(GameObject go)
    {
        showPractice();
    }

    //关闭
    void CloseBtnClick(GameObject go)
    {
        Application.LoadLevel("CourseChoiceScene");
    }
    void EnterDifficultyPractice(GameObject go)
    {
        // Uses the first ToggleGroup found in the scene. Each active toggle's name, minus
        // "tgDifficult", is parsed as the ID; for example "tgDifficult3" gives SelectedDiffcultID
        // 3. int.Parse throws if anything non-numeric remains.
        ToggleGroup toggleGroup = FindObjectOfType<ToggleGroup>();
        IEnumerable<Toggle> itor = toggleGroup.ActiveToggles();
        int index = 0;
        foreach (Toggle toggle in itor)
        {
            if (toggle.isOn)
            {
                //切换场景
                string str = toggle.name;
                str = str.Replace("tgDifficult", string.Empty);
                GlobalDataHandle.SelectedDiffcultID = int.Parse(str);
                LoadManager.LoadLoadingScene("DificultPratice");
            }
        }
    }

    //进入音乐练习
    void EnterMusicPractice(GameObject go)
    {
        if (_courseData == null)
        {
            LoadData();
        }
        int courseID = GlobalDataHandle.SelectedCourse;

        // The course is already held in GlobalDataHandle, so only the scene name is passed to the
        // loading scene.
        LoadManager.LoadLoadingScene("NormalPratice");
    }

    void showPractice()
    {
        if (_courseData == null)
        {
            LoadData();
        }

        //处理作品面板显示
        for (int i = 0; i < ScorePanlList.Count; i++)
        {
            GameObject panl = ScorePanlList[i];
            // Example: with 5 panels and 2 tunes, panels 0 and 1 get titles and panels 2 to 4 are
            // hidden. Each shown panel needs a child named txtScoreTitle with a Text component.
            if (i < _courseData.musicInfo.Count)
            {
                panl.SetActive(true);
                GameObject go = panl.transform.Find("txtScoreTitle").gameObject;
                go.GetComponent<Text>().text = _courseData.musicInfo[i].name;
            }
            else
            {
                panl.SetActive(false);
            }


        }
    }

}
