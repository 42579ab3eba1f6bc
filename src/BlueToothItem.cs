/*
 * One row of the Bluetooth device list: clicking its button hides the scan panel, shows a
 * connecting toast and asks the platform layer to connect. BTConnectPanel fills in txtDeviceName
 * and mac when it creates the row.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
public class BlueToothItem : MonoBehaviour {
	public Button btnConnect;
	public Text txtDeviceName;
	public string mac;
	public BTConnectPanel panel;
	#region ios
	[DllImport("__Internal", EntryPoint="ConnectBTDevice")]
	private static extern void ConnectBTDevice(string s);
	#endregion

	// Use this for initialization
	void Start(){
		btnConnect.onClick.AddListener(()=>{
			// The inspector value of panel is replaced by whatever panel is found at click time.
			panel = FindObjectOfType<BTConnectPanel>();
			if(panel != null){
				panel.gameObject.SetActive(false);
			}
			ToastMessage.ShowMessage("正在连接钢琴", "Canvas");
			if (Application.platform == RuntimePlatform.Android){
				AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
				//向Android中传递带参数的方法
				jo.Call("connected",mac);
			}
			#region ios
			else if(Application.platform == RuntimePlatform.IPhonePlayer){
				// iOS connects by the shown device name, not by mac.
				ConnectBTDevice(txtDeviceName.text);
			}
			#endregion
		});
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
