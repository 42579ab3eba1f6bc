/*
 * Runs the download or update dialog for one course. ShowPanl stores the server JSON and a
 * completion callback, then resets to the progress panel with the slider hidden. The button reads
 * "更新" when curVersion > 0 and "下载" otherwise. UpdateBtnClick starts downloading data["music"]
 * through CourseUpdateRequest, with ProListen reporting progress and DownLoadCallBack forwarding
 * completion to the stored callback. The close button steps through three states, and cancel stops
 * the download and hides the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

/// <summary>
/// 下载的进度条和完成后的回调函数
/// </summary>
public class CourseUpdateController : UnitySingleton<CourseUpdateController> {

    /// <summary>
    /// 关闭按钮
    /// </summary>
    public Button CloseBtn;

    public Button UpdateBtn;

    /// <summary>
    /// 进度条面板
    /// </summary>
    public GameObject Panel1;

    /// <summary>
    /// 关闭确认的面板
    /// </summary>
    public GameObject Panel2;

    /// <summary>
    /// 下载警告消息文本显示
    /// </summary>
    public Text ContentText;

    /// <summary>
    /// 进度条
    /// </summary>
    public Slider LoadSli;

    /// <summary>
    /// 加载的百分比
    /// </summary>
    public Text LoadTxt;

    /// <summary>
    /// 继续下载按钮
    /// </summary>
    public Button ContinueBtn;

    /// <summary>
    /// 取消下载按钮
    /// </summary>
    public Button CancelBtn;

    /// <summary>
    /// 按钮的文本
    /// </summary>
    public Text BtnTxt;

    /// <summary>
    /// 下载的回调地址
    /// </summary>
    public delegate void DownloadCallBackDelegate();


    /// <summary>
    /// 保存携带的数据
    /// </summary>
    JsonData data;

    /// <summary>
    /// Set from network reachability. When false, the update button only re-checks the network.
    /// </summary>
    bool canDownLoad = true;
    ///是否在下载中
    bool inDownLoad;
    ///是否在显示关闭界面
    bool showClosePanel;

    // Use this for initialization
    void Start () {
        
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    void Awake()
    {
        //关闭界面
        CloseBtn.onClick.AddListener(delegate()
        {
            this.CloseBtnClick(CloseBtn);
        });

        UpdateBtn.onClick.AddListener(delegate ()
        {
            this.UpdateBtnClick(UpdateBtn);
        });

        //关闭界面的继续按钮
        ContinueBtn.onClick.AddListener(delegate()
        {
            this.ContinueBtnBtnClick(ContinueBtn);
        });

        //关闭界面的强制退出按钮
        CancelBtn.onClick.AddListener(delegate ()
        {
            this.CancelBtnClick(CancelBtn);
        });

    }


    /// <summary>
    /// 该界面显示内容跳转
    /// </summary>
    private void RefreshView()
    {
        this.LoadSli.value = 0;
        this.LoadSli.gameObject.SetActive(false);
        this.UpdateBtn.gameObject.SetActive(true);

        this.Panel1.SetActive(true);
        this.Panel2.SetActive(false);
        // Reset before RefreshNetWorkState, which may set it back to false.
        canDownLoad = true;
        this.inDownLoad = false;
        this.showClosePanel = false;
        RefreshNetWorkState();
        
    }

    /// <summary>
    /// 刷新网络的状况
    /// </summary>
    private void RefreshNetWorkState()
    {
        // 刷新网络状态
        if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            ContentText.text = "当前处于数据流量环境下";
            canDownLoad = true;
        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            ContentText.text = "当前处于WIFI环境下";
            canDownLoad = true;
        }
        else
        {
            ContentText.text = "网络异常请检查网络";
            BtnTxt.text = "重新连接";
            canDownLoad = false;
        }
    }

    /// <summary>
    /// 强制退出界面的继续按钮
    /// </summary>
    /// <param name="go"></param>
    void ContinueBtnBtnClick(Button go)
    {
        this.Panel1.SetActive(true);
        this.Panel2.SetActive(false);
        this.showClosePanel = false;
    }

    /// <summary>
    /// 强制退出界面的取消按钮
    /// </summary>
    /// <param name="go"></param>
    void CancelBtnClick(Button go)
    {
        UnitySingleton<CourseUpdateRequest>.Instance.StopDownFile();
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// 关闭按钮
    /// </summary>
    /// <param name="go"></param>
    void CloseBtnClick(Button go)
    {
        // The confirm panel is checked before inDownLoad. A second close press while the confirm
        // panel is up therefore goes back to progress instead of reopening it.
        if (this.showClosePanel)
        {
            //如果显示关闭界面中，切换回下载中界面
            this.Panel1.SetActive(true);
            this.Panel2.SetActive(false);
            this.showClosePanel = false;
        }
        else if (this.inDownLoad)
        {
            //如果在下载中，显示关闭界面
            this.Panel1.SetActive(false);
            this.Panel2.SetActive(true);
            this.showClosePanel = true;
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    void UpdateBtnClick(Button go)
    {
        //判断网络状态
        if (canDownLoad == true)
        {
            this.UpdateBtn.gameObject.SetActive(false);
            string path = data["music"].ToString();
            if (!path.StartsWith("http"))
            {
                path = "http://" + path;
            }
            Debug.Log(path);
            UnitySingleton<CourseUpdateRequest>.Instance.DownFile(path, DownLoadCallBack, this.ProListen);
            // Only RefreshView clears this flag again.
            this.inDownLoad = true;
            this.LoadSli.gameObject.SetActive(true);
            this.LoadSli.value = 0;
        }
        else
        {

            RefreshNetWorkState();
        }
    }

    /// <summary>
    /// 下载的进度
    /// </summary>
    /// <param name="progress"></param>
    void ProListen(float progress)
    {
        // Progress is scaled and truncated to a percent: 0.437 gives 43. Only a full 1.0 reaches
        // 100 and switches the label to unzipping.
        int per = (int)(progress*100);
        this.LoadSli.value = per;
        if (per < 100)
        {
            this.LoadTxt.text = "下载中(" + per + "%)...";
        }
        else
        {
            this.LoadTxt.text = "解压中...";
        }
    }

    public void ShowPanl(JsonData _data,int curVersion, DownloadCallBackDelegate listen = null)
    {
        this.data = _data;
        // Assigning replaces any earlier listener, so each ShowPanl leaves one callback, or none
        // when listen is null.
        DownloadCallBackDel = listen;
        this.RefreshView();
        if (curVersion > 0)
        {
            BtnTxt.text = "更新";
        }
        else
        {
            BtnTxt.text = "下载";
        }
    }

    public event DownloadCallBackDelegate DownloadCallBackDel;

    private void DownLoadCallBack() {
        // Completion is forwarded only when a listener was supplied.
        if (DownloadCallBackDel != null) {
            DownloadCallBackDel();
        }
    }

}
