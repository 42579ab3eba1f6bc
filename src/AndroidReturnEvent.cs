/*
 * Turns the Android back key into events. A SingleClickEvent handler can consume the press by
 * returning true; otherwise two presses within 500 ms raise DoubleClickEvent. The static
 * constructor creates the object and keeps it across scenes.
 */
using UnityEngine;
using System;

public class AndroidReturnEvent : MonoBehaviour {
  	public static AndroidReturnEvent Instance;//初始化事件管理器

	public delegate bool SingleClickDelegate();
	public event SingleClickDelegate SingleClickEvent;
	
	//双击回调
	public delegate void DoubleClickDelegate();
	public event DoubleClickDelegate DoubleClickEvent;

	//设置判断双击间隔时间
	private System.TimeSpan mTimeSpan = new System.TimeSpan(0,0,0,0,500);	
	//记录 单击 第一次 和 第二次 时间 
	private System.DateTime t1;
	private System.DateTime t2;

	static AndroidReturnEvent(){ 
		GameObject obj = new GameObject("AndroidReturnEvent"); 
		DontDestroyOnLoad(obj);//保证这个类在场景切换的时候不被销毁和删除
		Instance = obj.AddComponent<AndroidReturnEvent>();		  
	}
	
	void Update()
	{
		//如果是ANDROID,获得返回键的点击
		if(Application.platform == RuntimePlatform.Android)
		{
			if(Input.GetKeyDown(KeyCode.Escape))
			{  	
				try{
					//如果弹出窗口，再点击返回，关闭整当前窗口, 
					if(SingleClickEvent!=null && SingleClickEvent()){
						return;
					}
					//判断2次返回键点击的的间隔时间，如果小于mTimeSpan , 这弹出退出提示，如果大于mTimeSpan ,视为单机 。
					t2 = DateTime.Now;
					// t1 starts at DateTime's default value, so the first press never counts as a
					// double. Presses 300 ms apart count as a double; presses 700 ms apart do not.
					if(t2.Subtract(t1) < mTimeSpan){
						t1 = t2;
						if(DoubleClickEvent!=null){
							DoubleClickEvent();//双击回调 ， 调用发布者的内部方法  
						}  
					}
					
					t1 = t2;  //重置点击事件 。
				}catch(Exception e){
					
				}
			}
		}
	}
	
}
