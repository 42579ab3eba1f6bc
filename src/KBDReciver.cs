/*
 * Tracks the pressed or released state of 88 piano keys and starts USB or BLE keyboard connections
 * through the current Unity Android activity. GetKeyboardMessage splits a comma-separated message
 * into press/key pairs and passes each pair to kbdListener. kbdListener updates the shared static
 * key map and recolours keys on the KeyboardPanel that Start finds. CheckMapByKeyID and
 * CheckAllRelease read that map. Awake must run InitMap before any message arrives, because the
 * map is null until then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KbdReciver : MonoBehaviour {
	private KeyboardPanel _kbdPanel;
	UserPreferenceUtil up;
	private static KbdReciver instance;
	public static KbdReciver Instance
	{
		get
		{
			if( instance == null )
			{
				// FindObjectOfType returns null when no active KbdReciver exists, so callers can
				// get null here.
				instance = (KbdReciver)UnityEngine.Object.FindObjectOfType( typeof( KbdReciver ) );
			}
			return instance;
		}
	}

	/// <summary>
	/// Static, so every instance shares it; key number n is stored at index n - 1.
	/// </summary>
	private static List<KeyboardMapItem> _maps;
	public void InitMap( )
	{
		// Guard keeps a second Awake from replacing the map and losing key state.
		if( _maps != null )
		{
			return;
		}

		_maps = new List<KeyboardMapItem>( );
		for( int index = 0; index < 88; ++index )
		{
			KeyboardMapItem map = new KeyboardMapItem( );
			map.keyID = index + 1;

			_maps.Add( map );
		}
	}

	/// <summary>
	/// 蓝牙钢琴按键监听
	/// </summary>
	/// <param name="id">编号</param>
	/// <param name="isPressed">是否按下</param>
	/// <param name="time">时间</param>
	private void kbdListener( string id, bool isPressed, float time )
	{

		// A non-numeric id throws here; the try in GetKeyboardMessage catches it.
		int k_id = int.Parse( id );
		if( k_id > 88 || k_id <= 0 )
		{
			return;
		}

		KeyboardMapItem map = _maps[ k_id - 1 ];
		map.status = isPressed;

		if( isPressed )
		{
			map.downTime = time;
			if( _kbdPanel != null )
			{
				_kbdPanel.SetKeyColor( k_id, Color.blue );
			}
		}
		else
		{
			map.upTime = time;
			// Example: down at 1.2 s and up at 1.5 s gives a pressedTime of 0.3 s.
			map.pressedTime = time - map.downTime;
			if( _kbdPanel != null )
			{
				_kbdPanel.SetKeyColor( k_id, Color.white );
			}
		}

	}

	public bool CheckMapByKeyID( int id )
	{
		// Key numbers outside 1..88 are reported as not pressed.
		if( id > 88 || id <= 0 )
		{
			return false;
		}

		return _maps[ id - 1 ].status;
	}

	/// <summary>
	/// 是否全部按键释放
	/// </summary>
	/// <returns></returns>
	public bool CheckAllRelease( )
	{
		foreach( KeyboardMapItem map in _maps )
		{
			if( map.status )
			{
				return false;
			}
		}

		return true;
	}

	void Awake( )
	{
		up = GlobalDataHandle.getUserPreferenceUtil;
		this.InitMap( );
	}

	// Use this for initialization
	public void Start( ) {
        _kbdPanel = UnityEngine.Object.FindObjectOfType<KeyboardPanel>();
	}

    public void connect(string type) {
        if (Application.platform == RuntimePlatform.Android)
        {
            try
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                if (type == "usb")
                {
                    jo.Call("createusbConnection");
                }
                else {
                    jo.Call("getblestatus");
                }
            }
            catch (Exception exp)
            {

            }
        }
    }
	public void GetBlueStatus(string msg){
		// Any message other than exactly "true" starts a BLE connection attempt.
		if (msg == "true") {
			return;
		} 
		CreateBleConnection ();
	}

	public void CreateBleConnection()
	{
		try
		{
			AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
			jo.Call("createbleConnection");
		}
		catch (Exception exp)
		{

		}
	}

	/// <summary>
	/// 监听连接状态
	/// </summary>
	/// <param name="msg">状态</param>
	public void ConnectListener(string msg) {

		GameObject t_go = GameObject.Find( "ConnectBtn" );
		Button t_ConnectBtn = null;
		if( t_go != null )
		{
			t_ConnectBtn = t_go.GetComponent<Button>( );
		}
		Image t_ConnectBtnImage = null;
		if( t_ConnectBtn != null )
		{
			t_ConnectBtnImage = t_ConnectBtn.GetComponent<Image>( );
		}

		// Only the exact string "true" counts as connected; any other value shows a toast and
		// resets ConnectType to NONE.
		if( msg == "true" ) {

			GlobalDataHandle.ConnectType = CommonInformation.ConnectType.BLUETOOTH;
			if( t_ConnectBtnImage != null )
			{
				t_ConnectBtnImage.sprite = Resources.Load<Sprite>( "Texture/CommonUI/BlueTooth/已连接" );
			}
		}else{
			ToastMessage.ShowMessage( "未找到可用钢琴", "Canvas", 2000 );

			GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;
			if( t_ConnectBtnImage != null )
			{
				t_ConnectBtnImage.sprite = Resources.Load<Sprite>( "Texture/CommonUI/BlueTooth/未连接" );
			}
		}
    }

	// <summary>
	// 蓝牙钢琴按键监听的方法,在Android app 的MainActivity 里调用
	// </summary>
	// <param name="msg">Message. 以逗号分隔，每两项为一组：是否按下（1为按下，0为松开）、键号。
	// 如：1,44,0,44, 表示第44个键按下后松开</param>
	public void GetKeyboardMessage( string msg ) {

		// 1,44,0,44,
		string[ ] t_splitArray = msg.Split( ',' );
		// One timestamp is used for every pair in the message, so a press and release sent
		// together give a pressedTime of 0.
		float t = Time.time;
		// Example: "1,44,0,44," splits into five items, the last one empty; 5 / 2 = 2 pairs, so
		// key 44 is pressed and then released.
		for( int i = 0; i < t_splitArray.Length / 2; i++ )
		{
			bool t_isPressed = false;

			if( t_splitArray[ i * 2 ] == "1" )
			{
				t_isPressed = true;
			}

			GameObject t_DebugOutputGo = GameObject.Find( "DebugOutput" );
			if( t_DebugOutputGo != null )
			{
				Text t_DebugOutputsText = t_DebugOutputGo.GetComponent<Text>( );
				t_DebugOutputsText.text = "rcv: " + msg;
			}

            Debug.Log("reciever:" + msg);

            // Each pair has its own try, so one bad pair does not stop the pairs after it.
            try
			{
                this.kbdListener( t_splitArray[ i * 2 + 1 ], t_isPressed, t );
			}
			catch( Exception e )
			{
			}
		}

	}

    void Update() {
    }
}
