/*
 * Posts a version check to the server as a form holding the stored token, device type, channel and
 * version, then hands the parsed JSON to one listener. Request first turns the call away when
 * there is no network or when a call is already running. It then starts two coroutines side by
 * side: HttpGet does the post and TimeOut waits 7 seconds. Whichever finishes first stops the
 * other, and both clear inRequest so the next Request can go through.
 */
using UnityEngine;
using System.Collections;
using LitJson;

public class CheckVesionRequest : UnitySingleton<CheckVesionRequest>
{
	public delegate void RequestCallBackDelegate(JsonData data);	
    public event RequestCallBackDelegate RequestCallBack;
    IEnumerator requestIenum;
    IEnumerator timeoutlenum;
    bool requestBack;
    private bool inRequest = false;

    public void Request(string devtype,string channel,int version,RequestCallBackDelegate listen = null)
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {

        }
        else
        {
            ToastMessage.ShowMessage("请检查网络连接","Canvas", 2000);
            return;
        }
        if (inRequest)
        {
            ToastMessage.ShowMessage("正在请求数据,请勿重复点击!","Canvas", 2000);
            return;
        }
        // Plain assignment replaces any earlier listener, so only the latest caller is notified; a
        // null listen means no callback.
        RequestCallBack = listen;
        requestBack = false;
        inRequest = true;
        requestIenum = HttpGet(devtype,channel,version);
        StartCoroutine(requestIenum);
        timeoutlenum = TimeOut();
        StartCoroutine(timeoutlenum);
    }

    IEnumerator TimeOut()
    {
        yield return new WaitForSeconds(7);
        if (!requestBack)
        {
            ToastMessage.ShowMessage("请检查网络连接","Canvas", 2000);
            // On timeout HttpGet is stopped before it reaches the callback, so the listener gets
            // nothing rather than null.
            StopCoroutine(requestIenum);
        }
        inRequest = false;
    }

    IEnumerator HttpGet(string devtype,string channel,int version)
    {
        WWWForm form = new WWWForm();  
        form.AddField("token",GlobalDataHandle.Token);
        form.AddField("devtype",devtype);
        form.AddField("channel",channel);
        form.AddField("version",version);
        WWW wwwData = new WWW(GlobalInfomationUtilClass.CheckVesionUrl,form);
        yield return wwwData;
        JsonData jd = null;
        if (wwwData.isDone)
        {
            requestBack = true;
			if(wwwData.error != null)
			{
				Debug.Log("数据请求错误 CheckVesionRequest");
				jd = null;
			}
			else
			{
				jd = JsonMapper.ToObject(wwwData.text);
				Debug.Log("Success CheckVesionRequest");
			}
        }
		
		if (RequestCallBack != null)	
		{
			RequestCallBack(jd);
		}

        inRequest = false;
        StopCoroutine(timeoutlenum);
    }
}
