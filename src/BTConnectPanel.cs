/*
 * Runs the Bluetooth device search screen. A search starts in CreateBleConnection, which asks the
 * Android activity or the iOS native driver to scan, or on any other player feeds a fixed
 * two-entry sample straight back. Results arrive as JSON in FinishSearchBLE, either directly or
 * through CommonInformation's BleSearchResultEvent, and each entry becomes one BlueToothItem row
 * under scrollContent. initUI clears the previous rows and resets the status texts, so every
 * refresh starts from an empty list. FinishSearchBLE or SearchFail re-enables the refresh button
 * when the search ends.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using LitJson;
using System.Runtime.InteropServices;

public class BTConnectPanel : MonoBehaviour {
	public GameObject panel;
	public GameObject itemPrefab;
	public GameObject scrollContent;
	public Button btnRefresh;
	public Button btnClose;
	public Text txtWaitForDiscover;
	public Text txtNodeviceFound;
	public btInfoList btDeviceList;
	#region ios
	[DllImport("__Internal", EntryPoint="InitBleDriver")]
	private static extern void InitBleDriver();
	#endregion

	public class btInfo{
		public string mac;
		public string name;
	}
	
	/// <summary>
	/// LitJson maps the search JSON onto this shape: an object holding a list of mac/name entries
	/// and a size. Only list is read here.
	/// </summary>
	public class btInfoList{
		public List<btInfo> list;
		public int size;
	}
	
	static BTConnectPanel instance;
	public static BTConnectPanel Instance
	{
		get
		{
			if(instance == null)
			{
				instance = GameObject.FindObjectOfType<BTConnectPanel>();
			}
			return instance;
		}
	}
	
	// Use this for initialization
	void Start () {
		initUI();
		btnClose.onClick.AddListener(()=>{
			panel.SetActive(false);
		});
		btnRefresh.onClick.AddListener(()=>{
			OnRefresh();
		});
		// The handler stays subscribed for the panel's lifetime and is removed in OnDestroy, so
		// the event does not call a destroyed panel.
		CommonInformation.Instance.BleSearchResultEvent += FinishSearchBLE;
	}
	void OnDestroy(){
		CommonInformation.Instance.BleSearchResultEvent -= FinishSearchBLE;
	}
	
	private void initUI(){
		btDeviceList = new btInfoList();
		txtNodeviceFound.gameObject.SetActive(false);
		txtWaitForDiscover.gameObject.SetActive(true);
		// Disabling the Button component blocks further refreshes until the current search reports
		// back.
		btnRefresh.enabled = false;
		// Rows from an earlier search are found by the tag that FinishSearchBLE gives them.
		GameObject[] allObj = GameObject.FindGameObjectsWithTag("BTITEM");
		foreach(GameObject item in allObj){
			Destroy(item);
		}
		RectTransform rt = scrollContent.GetComponent<RectTransform>();
		Vector2 size = new Vector2();
		size.x = 0f;
		size.y = 50;
		rt.sizeDelta = size;
		
	}
	
	public void OnRefresh(){
		initUI();
		CreateBleConnection();
	}
	
	/// <summary>
	/// The string "true" means nothing needs to be done; any other value starts a new search.
	/// </summary>
	public void GetBlueStatus(string msg){
		if(msg == "true"){
			return;
		}
		OnRefresh();
	}
	
	/// <summary>
	/// 创建蓝牙连接.every method that create connection to find midi device
	/// </summary>
	public void CreateBleConnection(){
		if (Application.platform == RuntimePlatform.Android){
			txtWaitForDiscover.gameObject.SetActive(true);
			txtNodeviceFound.gameObject.SetActive(false);
			// The list stays hidden until results arrive.
			scrollContent.SetActive(false);
			
			try{
				AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
				//调用java方法
				jo.Call("createbleConnection");
			}catch(Exception e){
				SearchFail(e.Message);
			}
		}
		#region ios
		else if(Application.platform == RuntimePlatform.IPhonePlayer){
			InitBleDriver();
		}
		#endregion
		else{
			String str = @"{""list"":[{""mac"":""11:11:11:11:11:11"",""name"":""MI 2S""},{""mac"":""11:11:11:11:11:11"",""name"":""MI 3S""}],""size"":2}";
			FinishSearchBLE(str);
		}
	}
	
	public void FinishSearchBLE(string msg){
		Debug.Log(msg);
		txtWaitForDiscover.gameObject.SetActive(false);
		
		btDeviceList = JsonMapper.ToObject<btInfoList>(msg);
		txtWaitForDiscover.gameObject.SetActive(false);
		if(btDeviceList.list.Count<=0){
			txtNodeviceFound.gameObject.SetActive(true);
		}else{
			float _y = -60f;
			RectTransform rt = scrollContent.GetComponent<RectTransform>();
			Vector2 size = new Vector2();
			size.x = 0f;
			// Rows start 60 below the top and sit 80 apart. Two devices are placed at -60 and
			// -140, and the content is 60 + 2*80 = 220 high.
			size.y = -_y + btDeviceList.list.Count * 80;
			rt.sizeDelta = size;
			scrollContent.SetActive(true);
			foreach(btInfo item in btDeviceList.list){
				GameObject newItem = GameObject.Instantiate(itemPrefab);
				newItem.transform.parent = scrollContent.transform;
				newItem.tag = "BTITEM";
				newItem.transform.localPosition = new Vector3(0f,_y,0f);
				newItem.transform.localScale = new Vector3(1f,1f,1f);
				_y-=80f;
				
				BlueToothItem btItem = newItem.GetComponent<BlueToothItem>();
				if(btItem != null){
					btItem.txtDeviceName.text = item.name;
					btItem.mac = item.mac;
				}
			}
		}
		btnRefresh.enabled = true;
	}
	
	public void BleCloseLitener(string msg){
		GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;
		ToastMessage.ShowMessage("蓝牙已断开", "Canvas");
	}
	public void SearchFail(string msg){
		txtWaitForDiscover.gameObject.SetActive(false);
		txtNodeviceFound.gameObject.SetActive(true);
		btnRefresh.enabled = true;
	}
	// Update is called once per frame
	void Update () {
		
	}
}
