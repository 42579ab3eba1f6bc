/*
 * Fetches the sign-in history for one year and month. Request checks the network and the in-flight
 * flag, then runs HttpGet alongside a 7-second TimeOut coroutine, and each of them stops the
 * other. HttpGet posts the token, year and month and passes the parsed JSON, or null on a request
 * error, to the single listener.
 */
using UnityEngine;
using System.Collections;
using LitJson;

public class DailySignHistoryRequest : UnitySingleton<DailySignHistoryRequest>
{
	public delegate void RequestCallBackDelegate(JsonData data);	

    public event RequestCallBackDelegate RequestCallBack;

    IEnumerator requestIenum;

    IEnumerator timeoutlenum;

    bool requestBack;

    private bool inRequest = false;

    public void Request(int year,int mon,RequestCallBackDelegate listen = null)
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

        RequestCallBack = listen;
        // The coroutine object is kept so that TimeOut can stop this exact instance.
        requestIenum = HttpGet(year,mon);
        requestBack = false;

        inRequest = true;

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
            StopCoroutine(requestIenum);
        }
        inRequest = false;
    }

    IEnumerator HttpGet(int year,int mon)
    {
        WWWForm form = new WWWForm();  
        form.AddField("token",GlobalDataHandle.Token);
        form.AddField("year",year);
        form.AddField("month",mon);
        WWW wwwData = new WWW(GlobalInfomationUtilClass.SignHistoryURL,form);
        yield return wwwData;
        JsonData jd = null;
        if (wwwData.isDone)
        {
            requestBack = true;
			if(wwwData.error != null)
			{
				Debug.Log("数据请求错误 DailySignHistoryRequest");
				jd = null;
			}
			else
			{
				jd = JsonMapper.ToObject(wwwData.text);
				// A state of "1" only adds a success log; the listener receives the parsed object
				// whatever the state is, so it must check state itself.
				JsonData state	 = jd["state"];
				if(state.ToString() == "1")
				{
					Debug.Log("Success DailySignHistoryRequest");
				}
			}
           
        }
		
		if (RequestCallBack != null)	
		{
			RequestCallBack(jd);
		}

        // Stopping the timeout keeps it from firing later against a request started after this
        // one.
        inRequest = false;
        StopCoroutine(timeoutlenum);

    }
}
