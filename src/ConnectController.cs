/*
 * Keeps a button's image in step with the device connection state and, on click, shows a toast
 * saying whether a device is connected. Start subscribes to CommonInformation.ConnectStateChange
 * and sets the connected sprite if GlobalDataHandle.ConnectType is already not NONE. The listener
 * then swaps between the connected and disconnected sprites on each change, and OnDestroy
 * unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectController : MonoBehaviour {

	// Use this for initialization
	void Start () {
        gameObject.GetComponent<Button>().onClick.AddListener(() => { BtnClick(); });
        CommonInformation.Instance.ConnectStateChange += BleConnectListener;
	    if(GlobalDataHandle.ConnectType != CommonInformation.ConnectType.NONE)
	    {
            // GetComponent on the Button reaches the same GameObject, so this is the object's own
            // Image; the null check skips the swap when there is none.
            Image bg = gameObject.GetComponent<Button>().GetComponent<Image>();
            if (bg != null)
            {
                bg.sprite = Resources.Load<Sprite>("Texture/班级选择页/usb已连接@2x");
            }
	    }
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnDestroy()
    {
        CommonInformation.Instance.ConnectStateChange -= BleConnectListener;
    }

    void BtnClick()
    {
        if (GlobalDataHandle.ConnectType != CommonInformation.ConnectType.NONE)
        {
            ToastMessage.ShowMessage("已连接设备", "Canvas", 2000);
        }
        else
        {
            ToastMessage.ShowMessage("请确认USB连接状态", "Canvas", 2000);
        }
    }

    void BleConnectListener()
    {
        if (GlobalDataHandle.ConnectType != CommonInformation.ConnectType.NONE)
        {
            Image bg = gameObject.GetComponent<Button>().GetComponent<Image>();
            if (bg != null)
            {
                bg.sprite = Resources.Load<Sprite>("Texture/班级选择页/usb已连接@2x");
            }
        }
        else
        {
            Image bg = gameObject.GetComponent<Button>().GetComponent<Image>();
            if (bg != null)
            {
                bg.sprite = Resources.Load<Sprite>("Texture/班级选择页/USB断开@2x");
            }
        }
    }
}
