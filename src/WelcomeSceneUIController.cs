/*
 * Drives the login screen. Awake calls InitMidi, wires the login button, sends a version check and
 * a config request, and on Android quits on the double-click event. Start fills the name and
 * password fields from saved user info and turns on auto-login when the saved name is non-empty.
 * The version callback either opens the update panel or, when no update is offered and auto-login
 * is on, logs in. UserLogin checks the network and the inputs, disables the button and sends the
 * request. RequestCallBack loads CourseChoiceScene on state "1" and otherwise re-enables the
 * button.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using StartScene;

public class WelcomeSceneUIController : UIManager
{
    public GameObject LoginBtn;
    public InputField NameInput;
    public InputField PasswordInput;

    public GameObject CheckVesionPanl;
    public Text DescribeText;
    public Text ShowVesionText;
    public GameObject UpdateBtn;
    public GameObject CloseBtn;
    /// <summary>
    /// Set in Start and acted on only in CheckVesionRequestCallBack, so auto-login waits for the
    /// version reply.
    /// </summary>
    private bool autoLogin;

    /// <summary>
    /// Filled from the version reply's "url" field and opened by the update button.
    /// </summary>
    private string openUrl = string.Empty;

    void Awake()
    {
        CommonInformation.Instance.InitMidi();
        Input.multiTouchEnabled = false;
        LoginBtn.GetComponent<Button>().onClick.AddListener(() => {
            UserLogin(LoginBtn);
        });
        UnitySingleton<CheckVesionRequest>.Instance.Request(GlobalDataHandle.GetDevtype(), GlobalDataHandle.GetChannel(), GlobalDataHandle.GetVesion(), CheckVesionRequestCallBack);
        UnitySingleton<LKConfigRequest>.Instance.Request(null);

        if (Application.platform == RuntimePlatform.Android)
        {
            // Removed again in OnDestroy, so the singleton's event keeps no reference to a
            // destroyed controller.
            AndroidReturnEvent.Instance.DoubleClickEvent += this.AndroidDoubleClick;
        }
    }
    private void AndroidDoubleClick()
    {
        Application.Quit();
    }

    void OnDestroy()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidReturnEvent.Instance.DoubleClickEvent -= this.AndroidDoubleClick;
        }
    }

    void Start()
    {

        LoginInfo info = GlobalDataHandle.getUserPreferenceUtil.GetUserInfo();
        // A null name means nothing was saved. An empty name still fills the fields but leaves
        // auto-login off.
        if(info.username !=null)
        {
            this.NameInput.text = info.username;
            this.PasswordInput.text = info.password;
            if(info.username.Length >0)
            {
                this.autoLogin = true;
            }
        }
    }

    void UpdateBtnClick(GameObject go)
    {
        Application.OpenURL(openUrl);
    }

    void CloseBtnClick(GameObject go)
    {
        this.CheckVesionPanl.SetActive(false);
    }

    void UserLogin(GameObject go)
    {
        // Only carrier data or LAN count as online; anything else shows a toast and stops.
        if (!(Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork || Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork))
        {
            ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000);
            return;
        }
        if (this.NameInput.text.Length <= 0)
        {
            ToastMessage.ShowMessage("请输入账号", "Canvas", 2000);
            return;
        }
        if (this.PasswordInput.text.Length <= 0)
        {
            ToastMessage.ShowMessage("请输入密码", "Canvas", 2000);
            return;
        }
        // RequestCallBack re-enables the button on every outcome except state "1".
        LoginBtn.GetComponent<Button>().enabled = false;
        ToastMessage.ShowMessage("正在登陆中...", "Canvas", 2000);
        UnitySingleton<LoginRequest>.Instance.Request(this.NameInput.text, this.PasswordInput.text, RequestCallBack);
    }

    private void RequestCallBack(JsonData jd)
    {
        if (jd != null)
        {
            JsonData state = jd["state"];
            if (state.ToString() == "1")
            {
                Application.LoadLevel("CourseChoiceScene");
            }
            else if (state.ToString() == "0")
            {
                LoginBtn.GetComponent<Button>().enabled = true;
                ToastMessage.ShowMessage("服务器异常", "Canvas", 2000);
            }
            else if (state.ToString() == "2") {
                LoginBtn.GetComponent<Button>().enabled = true;
                ToastMessage.ShowMessage("账号或密码错误", "Canvas", 2000);
            }
            else
            {
                LoginBtn.GetComponent<Button>().enabled = true;
                ToastMessage.ShowMessage(jd.ToString(), "Canvas", 2000);
            }
        }
        else
        {
            // A null reply re-enables the button without any message.
            LoginBtn.GetComponent<Button>().enabled = true;
        }
    }


    private void CheckVesionRequestCallBack(JsonData jd)
    {
        bool needShow = false;
        // Enabled whatever the version reply holds.
        LoginBtn.GetComponent<Button>().enabled = true;
        try
        {
            // needShow is set before the field reads, so a missing key or a non-bool "force" that
            // throws below still blocks auto-login, leaving the panel partly filled.
            if (jd["vesion"] != null)
            {
                needShow = true;
                this.CheckVesionPanl.SetActive(true);
                bool force = (bool)jd["force"];
                string showVesion = jd["showVesion"].ToString();
                string describe = jd["describe"].ToString();
                openUrl = jd["url"].ToString();
                // A forced update hides the close button, so the panel cannot be dismissed.
                if (force)
                {
                    this.CloseBtn.SetActive(false);
                }
                this.ShowVesionText.text = showVesion;
                this.DescribeText.text = describe;
                // Listeners are added each time this callback runs with a version present.
                UpdateBtn.GetComponent<Button>().onClick.AddListener(() =>
                {
                    UpdateBtnClick(UpdateBtn);
                });

                CloseBtn.GetComponent<Button>().onClick.AddListener(() =>
                {
                    CloseBtnClick(CloseBtn);
                });
            }
        }
        catch (System.Exception)
        {
        }
        // Auto-login runs only when no update panel was opened.
        if (!needShow && autoLogin)
        {
            UserLogin(LoginBtn.gameObject);
        }
    }
}
