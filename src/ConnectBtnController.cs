/*
 * Keeps a connection button's sprite in step with the global connection type and, when the button
 * is clicked while nothing is connected, opens a way to connect a piano. refreshBtnStatus runs at
 * Start, on each CommonInformation.ConnectStateChange event, and from Update whenever
 * GlobalDataHandle.ConnectType differs from the cached conType. The sprite therefore follows a
 * change whether or not the event is raised. A click while connected only shows a toast naming the
 * link. With no link, iPhone starts the native BLE driver and other platforms show the Bluetooth
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Runtime.InteropServices;

public class ConnectBtnController : MonoBehaviour {

    public Toggle tgBT;
    public Toggle tgUsb;
    public GameObject panel;
    public Button btnClose;
    public GameObject btPanel;
    /// <summary>
    /// Connection type the sprite was last drawn for. Update compares against it to notice changes
    /// that arrive without the event.
    /// </summary>
    private CommonInformation.ConnectType conType;

    UserPreferenceUtil up;

    /// <summary>
    /// Resolved from code linked into the player itself ("__Internal"), as native plugins are on
    /// iOS builds.
    /// </summary>
    [DllImport ("__Internal")] static extern void InitBleDriver();
    [DllImport ("__Internal")] static extern int GetPeripheralState();

    private bool conState;

    // Use this for initialization
    void Start () {        
		up = GlobalDataHandle.getUserPreferenceUtil;
        gameObject.GetComponent<Button>().onClick.AddListener(
            delegate()
            {
                btnClick(gameObject);
            }
        );
        refreshBtnStatus();
        // Subscribed after the first refresh. OnDestroy removes it so the singleton stops calling
        // into a destroyed object.
        CommonInformation.Instance.ConnectStateChange += refreshBtnStatus;  
    }

    void OnDestroy() {
        CommonInformation.Instance.ConnectStateChange -= refreshBtnStatus;  
    }

    void Update() {
        // Polled every frame so a type change made without raising ConnectStateChange still
        // updates the sprite.
        if (GlobalDataHandle.ConnectType != conType) {
            refreshBtnStatus();
        }
    }

    private void refreshBtnStatus() {
        Image btnImage = gameObject.GetComponent<Button>().GetComponent<Image>();
        // Caching the type here stops Update from refreshing again until the type changes once
        // more.
        conType = GlobalDataHandle.ConnectType;
        // Any type other than NONE (BLUETOOTH, USB or MIDI) gets the connected sprite.
        if (GlobalDataHandle.ConnectType != CommonInformation.ConnectType.NONE) {
            if (btnImage != null) {
                btnImage.sprite = Resources.Load<Sprite>("Texture/CommonUI/BlueTooth/已连接");
            }
            
        } else {
            if (btnImage != null) {
                btnImage.sprite = Resources.Load<Sprite>("Texture/CommonUI/BlueTooth/未连接");
            }
        }    
    }

    void OnToggle () {
	    // USB is checked first, so it wins if both toggles are on. It is stored and connected only
	    // on Android, and only when nothing is connected yet. Bluetooth is stored on every
	    // platform and opens the Bluetooth panel. The panel closes in both cases.
	    if (tgUsb.isOn) {
            string typeStr = "usb";
            if (Application.platform == RuntimePlatform.Android) {
                up.SetPianoConnType(typeStr);
                if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.NONE) {
                    KbdReciver.Instance.connect(typeStr);
                }
            } 
        } else if (tgBT.isOn) {
            string typeStr = "bluetooth";
            up.SetPianoConnType(typeStr);
            if (btPanel != null) {
                btPanel.SetActive(true);
                btPanel.GetComponent<BTConnectPanel>().GetBlueStatus("false");
            }
        }
        OnClose();
    }

    void OnClose() {
        panel.SetActive(false);
        tgBT.onValueChanged.RemoveAllListeners();
        tgBT.onValueChanged.RemoveAllListeners();
    }

    void btnClick(GameObject button)
    {
        // Each connected type returns after a 2000 ms toast, so the code below runs only when
        // ConnectType is NONE.
        if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.BLUETOOTH) {
            ToastMessage.ShowMessage("已连接蓝牙设备", "Canvas", 2000);
            return;
        }
        if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.USB) {
            ToastMessage.ShowMessage("已连接USB设备", "Canvas", 2000);
            return;
        }
        if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.MIDI) {
            ToastMessage.ShowMessage("已连接Midi设备", "Canvas", 2000);
            return;
        }

        // IOS运行,只能打开连接界面
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            // Both toggles are hidden, so the panel offers no choice of link. The return skips the
            // non-iOS path below.
            if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.NONE) {
                InitBleDriver();
                btPanel.SetActive(true);
                tgBT.gameObject.SetActive(false);
                tgUsb.gameObject.SetActive(false);
                ToastMessage.ShowMessage("正在搜索钢琴...", "Canvas", 2000);
            }
            return;
        }

        // 显示蓝牙连接界面
        btPanel.SetActive(true);
        // The argument is the string "false"; what it means is up to BTConnectPanel.
        btPanel.GetComponent<BTConnectPanel>().GetBlueStatus("false");
    }

    // for ios 
    public void ConnectListener(string msg) {
        // Only the exact string "true" counts as success. Any other message, including null, shows
        // the failure toast.
        if (msg == "true") {
            ToastMessage.ShowMessage("钢琴连接成功", "Canvas", 2000);
        } else {
            ToastMessage.ShowMessage("钢琴连接失败", "Canvas", 2000);
        }
    }
}
