/*
 * Shows one short message as a banner that slides in, stays, and slides out. On first use,
 * ShowMessage creates the banner from the UIPrefab/ToastMessage resource under the named canvas.
 * Show then sets the text and duration and starts the slide, unless a banner is already showing,
 * which keeps its place. Each frame, Update steps through the
 * toastIn, toastShow and toastOut flags in that order and hides the panel at the end.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToastMessage : MonoBehaviour {

	public static Vector3 scale = new Vector3(1,1,1);
	
	public Image imgBackground;
	public GameObject panel;
	public Text txtMessage;
	private bool toastIn;
	private bool toastOut;
	private bool toastShow;
	private int showTimeStart;
	
	private bool onShow;

	private int showTime;
	private int speed = 200;
	private float deltaY;
	static ToastMessage instance;

	public static ToastMessage Instance
	{
		get
		{
			if(instance == null)
			{
				instance = GameObject.FindObjectOfType<ToastMessage>();
			}
			return instance;
		}
	}

	void Start () {
		Vector3 pos = imgBackground.rectTransform.localPosition;
		// While hidden, the banner rests one banner-height above its centre.
		deltaY = imgBackground.rectTransform.sizeDelta.y;
		pos.y = deltaY;
		imgBackground.rectTransform.localPosition = pos;
	}
	void Update(){
		if(toastIn){
			// MoveTowards lands exactly on its target, so the == 0 test below is reliable. At 200
			// units per second a 50-high banner takes 0.25 s to slide.
			imgBackground.transform.localPosition = Vector3.MoveTowards(imgBackground.transform.localPosition,new Vector3(0,0,0),speed * Time.deltaTime);
			if(imgBackground.transform.localPosition.y == 0){
				toastIn = false;
				toastShow = true;
				showTimeStart = (int)(Time.time*1000);
			}
		}else if(toastShow){
			// Times are in whole milliseconds, so the default 2000 keeps the banner still for
			// about two seconds.
			if((int)(Time.time*1000) - showTimeStart >= showTime){
				toastShow=false;
				toastOut = true;
			}
		}else if(toastOut){
			imgBackground.transform.localPosition = Vector3.MoveTowards(imgBackground.transform.localPosition,new Vector3(0,deltaY,0),speed * Time.deltaTime);
			if(imgBackground.transform.localPosition.y == deltaY){
				toastOut=false;
				onShow = false;
				panel.SetActive(false);
			}
		}
	}
	
	public static void ShowMessage(string msg,string canvasName = "Canvas",int millisecond=2000){
		if(instance == null)
		{
			GameObject obj = Resources.Load("UIPrefab/ToastMessage") as GameObject;
			obj = GameObject.Instantiate(obj);
			GameObject canvasObj = GameObject.Find(canvasName);
			// Without that canvas nothing is shown and instance stays null, so the next call tries
			// again.
			if(canvasObj == null){
				Debug.Log("未找到ToastMessage 需要显示的Canvas！！！ ");
				GameObject.Destroy(obj);
				return;
			}
			obj.transform.SetParent (canvasObj.transform);
			obj.transform.localScale = scale;
			obj.transform.localPosition = new Vector3(0,0,0);
			instance = GameObject.FindObjectOfType<ToastMessage>();
		}
		instance.Show(msg,millisecond);
	}
	
	public void Show(string msg,int millisecond){
		if(!onShow){
			toastIn = false;
			toastOut = false;
			toastShow = false;
			showTimeStart = 0;
			imgBackground.rectTransform.localPosition = new Vector3(0,-deltaY,0);
			onShow = true;
		}
		
		showTime = millisecond;
		txtMessage.text = msg;
		panel.SetActive(true);
		toastIn = true;
		
	}
}
