/*
 * A logout button that opens a confirmation panel. TipCloseBtn and CloseBtn both just hide it.
 * Confirming clears the stored user info, resets the global data and goes through the loading
 * scene to LoginScene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class LoginOutController : MonoBehaviour {

    public GameObject LoginOutTipPanl;
    public Button TipCloseBtn;
    public Button CloseBtn;
    public Button LoginOutBtn;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(
           delegate ()
           {
               btnClick(gameObject);
           }
       );
        TipCloseBtn.onClick.AddListener(delegate()
        {
            TipCloseClick();
        });
        CloseBtn.onClick.AddListener(delegate
        {
            TipCloseClick();
        });
        LoginOutBtn.onClick.AddListener(delegate()
        {
            LoginOut();
        });
    }

    void btnClick(GameObject button)
    {
        LoginOutTipPanl.SetActive(true);
    }

    void TipCloseClick()
    {
        LoginOutTipPanl.SetActive(false);
    }

    void LoginOut()
    {
        // Stored user info is blanked with empty strings before the global reset and the scene
        // change.
        GlobalDataHandle.getUserPreferenceUtil.SetUserInfo(string.Empty, string.Empty);
        GlobalDataHandle.LoginOutReSetData();
        LoadManager.LoadLoadingScene("LoginScene");
    }
}
