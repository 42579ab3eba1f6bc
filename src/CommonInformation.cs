/*
 * Connects the app to a keyboard over Bluetooth, USB or MIDI and reports connection changes.
 * Outgoing requests branch on the runtime platform. On Android they call methods on the current
 * activity through AndroidJavaClass, on iOS they call functions linked into the app, and on other
 * platforms they do nothing. Incoming status strings arrive at the public single-string handlers,
 * which update the shared GlobalDataHandle.ConnectType and then raise C# events for subscribers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class CommonInformation : MonoBehaviour
{
	/// <summary>
	/// Stored in GlobalDataHandle.ConnectType; each handler below resets it to NONE only while it
	/// still holds that handler's own kind.
	/// </summary>
	public enum ConnectType
	{
		NONE = 0,
		BLUETOOTH = 1,									// bluetooth
		USB = 2,										// UsbPiano
		MIDI = 3										// midi
	}
	public delegate void EnterForegroundDelegate ();

	/// <summary>
	/// 单列模式
	/// </summary>
	public static CommonInformation Instance;

	/// <summary>
	/// Runs once before the class is first used, creating a GameObject that survives scene loads;
	/// the component added to it becomes Instance.
	/// </summary>
	static CommonInformation ()
	{
		GameObject commonInformation = new GameObject ("CommonInformation");
		GameObject.DontDestroyOnLoad (commonInformation);
		CommonInformation.Instance = commonInformation.AddComponent<CommonInformation> ();
	}

	public event EnterForegroundDelegate EnterForegroundEvent;

	public void EnterForeground ()
	{
		if (EnterForegroundEvent != null) {
			EnterForegroundEvent ();
		}
	}

	///蓝牙连接函数
	public void BeginScanBluetooth(){
		if (Application.platform == RuntimePlatform.Android) {
			AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");  
			AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
			jo.Call ("createbleConnection");
		} else if(Application.platform == RuntimePlatform.IPhonePlayer) {
			CommonInformation.InitBleDriver();
		}

	}

	string blueTag;

	/// <summary>
	/// The text goes unchanged to Android's connected method or to the native ConnectBTDevice,
	/// which takes it as a device name.
	/// </summary>
	public void ConnectBlue(string text)
	{
		blueTag = text;
		if (Application.platform == RuntimePlatform.Android) {
			AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");  
			AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
			jo.Call ("connected", text);
		}else if(Application.platform == RuntimePlatform.IPhonePlayer){
			CommonInformation.ConnectBTDevice(text);
		}
	}

	public delegate void GetBlueStatusDelegate (bool status);
	public event GetBlueStatusDelegate GetBlueStatusEvent;
	/// <summary>
	/// Only the exact string "true" gives true; any other text, including null, gives false.
	/// </summary>
	public void  GetBlueStatus(string msg)
	{
		bool status = false;
		if(msg == "true")
		{
			status = true;
		}
		if (GetBlueStatusEvent != null) {
			GetBlueStatusEvent (status);
		}
	}



	// 蓝牙断开连接
	public delegate void ConnectStateChangeDelegate ();
	public event ConnectStateChangeDelegate ConnectStateChange;

	/// <summary>
	/// Clearing only a BLUETOOTH state means a late Bluetooth close notice leaves a USB or MIDI
	/// connection in place; ConnectStateChange is raised either way.
	/// </summary>
	public void BleCloseLitener(string msg)
	{
		Debug.Log (msg);
		ToastMessage.ShowMessage (msg, "Canvas", 2000);
		if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.BLUETOOTH) {
			GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;
		}

		if (ConnectStateChange != null) {
			ConnectStateChange ();
		}
	}


	// 蓝牙搜索失败
	public delegate void BleSearchFailDelegate ();
	public event BleSearchFailDelegate BleSearchFailEvent;

	public void BleSearchFail(string msg)
	{
		if (BleSearchFailEvent != null) {
			BleSearchFailEvent ();
		}
	}

	// 蓝牙搜索结果
	public delegate void BleSearchResultDelegate (string msg);
	public event BleSearchResultDelegate BleSearchResultEvent;

	public class BlueInfo{
		public string mac;
		public string name;
	}

	public class BlueInfoList{
		public List<BlueInfo> list;
		public int size;
	}

	public void BleSearchResult(string msg)
	{
		Debug.Log ("BleSearchResult " + msg);
		if (BleSearchResultEvent != null) {
			BleSearchResultEvent (msg);
		}

	}



	/// <summary>
	/// On "true" the state becomes BLUETOOTH whatever it was before; any other text clears it only
	/// if it was BLUETOOTH.
	/// </summary>
	public void BleConnectListener(string msg)
	{
		if (msg == "true") {
			
			ToastMessage.ShowMessage ("蓝牙设备连接成功", "Canvas", 2000);


			GlobalDataHandle.ConnectType = CommonInformation.ConnectType.BLUETOOTH;
		} else {
			if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.BLUETOOTH) {
				GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;
			}
		}
		if (ConnectStateChange != null) {
			ConnectStateChange ();
		}
	}

	/// <summary>
	/// 蓝牙主动断开连接
	/// </summary>
	public void CloseBleConnect(){
		if (Application.platform == RuntimePlatform.Android) 
		{

			AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");  
			AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
			jo.Call ("CloseConnect");
		} else if(Application.platform == RuntimePlatform.IPhonePlayer) {
			
			CommonInformation.cancleConnection();
		}
	}

	public void ConnectUsb() {
		if (Application.platform == RuntimePlatform.Android) {
			AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");  
			AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
			jo.Call ("createusbConnection");
		}
	}

	/// <summary>
	/// Does nothing when USB or MIDI is already set. ConnectType is not changed here;
	/// UsbConnectListener sets it when the platform reports the result.
	/// </summary>
	public void UsbJoin()
	{
		if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.NONE) {
			ConnectUsb ();
		} else if(GlobalDataHandle.ConnectType == CommonInformation.ConnectType.BLUETOOTH) {
			//蓝牙校准模式，USB插入弹出提示，蓝牙自动断开，USB连接成功
			CloseBleConnect ();
			ConnectUsb ();
		}
	}

	public void UsbConnectListener(string msg)
	{
		if (msg == "true") {
			ToastMessage.ShowMessage ("USB设备连接成功", "Canvas", 2000);
			GlobalDataHandle.ConnectType = CommonInformation.ConnectType.USB;
		} else {
			if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.USB) {
				GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;
			}
		}
		if(ConnectStateChange != null)
		{
			ConnectStateChange ();
		}
	}

	public void UsbConnectClose(string msg)
	{
		Debug.Log (msg);
		ToastMessage.ShowMessage (msg,"Canvas", 2000);
		if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.USB) {
			GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;
		}
		if (ConnectStateChange != null) {
			ConnectStateChange ();
		}
	}

	public delegate void GetKeyboardMessageDelegate (string keyids);
	public event GetKeyboardMessageDelegate GetKeyboardMessageEvent;


	public void GetKeyboardMessage(string msg)
	{

		Debug.Log (msg);

		// Key data arriving while nothing is recorded as connected is taken as a Bluetooth
		// connection: BleConnectListener("true") sets BLUETOOTH, shows its toast and raises
		// ConnectStateChange before the keys are forwarded.
		if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.NONE) 
		{//初始化连接相关
			BleConnectListener ("true");
		}
		if (DebugPanel.Instance) {
			DebugPanel.Instance.Output (msg);
		}

		if (GetKeyboardMessageEvent != null) {
			GetKeyboardMessageEvent (msg);
		}
	}

	/// <summary>
	/// 开始读midi信息
	/// </summary>
	public void InitMidi()
	{
		// On non-iOS platforms this goes through ConnectUsb, which acts only on Android.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Debug.Log ("InitMidiDriver");
			CommonInformation.InitMidiDriver ();

		} else {
			ConnectUsb ();
		}
	}



	//midi连接成功
	public void MidiConnnectListen(string msg)
	{
		// A MIDI connection replaces an active Bluetooth one: the Bluetooth link is closed before
		// the state becomes MIDI, and if BleCloseLitener runs afterwards it leaves MIDI alone
		// because it clears only BLUETOOTH.
		if (msg == "true") {
			ToastMessage.ShowMessage ("midi设备连接成功", "Canvas", 2000);
			if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.BLUETOOTH) {
				CloseBleConnect ();
			}
			GlobalDataHandle.ConnectType = CommonInformation.ConnectType.MIDI;
		} else {
			ToastMessage.ShowMessage ("断开midi连接", "Canvas", 2000);
			if (GlobalDataHandle.ConnectType == CommonInformation.ConnectType.MIDI) {
				GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;
			}
		}
		if (ConnectStateChange != null) {
			ConnectStateChange ();
		}
	}


	/// <summary>
	/// "__Internal" resolves these from the app binary itself, as on iOS; callers reach them only
	/// when the platform is IPhonePlayer.
	/// </summary>
	[DllImport ("__Internal")]
	private static extern void InitBleDriver();

	[DllImport ("__Internal")]
	private static extern int GetPeripheralState();

	[DllImport ("__Internal")]
	private static extern void ConnectBTDevice(string name);

	[DllImport ("__Internal")]
	private static extern void InitMidiDriver();

	[DllImport ("__Internal")]
	private static extern void cancleConnection();
}
