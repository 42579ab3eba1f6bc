/*
 * Posts the stored token to the user-data URL and passes the parsed reply, or null on an error, to
 * one callback. Request refuses to start while inRequest is set, then runs HttpGet alongside a
 * 7-second TimeOut coroutine. Whichever ends first clears inRequest: HttpGet stops the timer, and
 * the timer stops HttpGet if no reply has come.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class UserInfoRequest : UnitySingleton<UserInfoRequest>
{
    private IEnumerator requestIenum;
    private IEnumerator timeoutlenum;
    private bool requestBack = false;
    private bool inRequest = false;
    
    public delegate void RequestCallBackDelegate(JsonData data);
    public event RequestCallBackDelegate RequestCallBack;

    public void Request(RequestCallBackDelegate listen = null)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000);
            return;
        }

        // inRequest is cleared by HttpGet on a reply or by TimeOut after 7 seconds, so a second
        // call within that window only shows a toast.
        if (inRequest)
        {
            ToastMessage.ShowMessage("正在请求数据,请勿重复点击!", "Canvas", 2000);
            return;
        }

        RequestCallBack = listen;
        requestBack = false;
        inRequest = true;
        requestIenum = HttpGet();
        StartCoroutine(requestIenum);
        timeoutlenum = TimeOut();
        StartCoroutine(timeoutlenum);
    }

    private IEnumerator TimeOut()
    {
        yield return new WaitForSeconds(7);
        if (!requestBack)
        {
            ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000);
            StopCoroutine(requestIenum);
        }
        inRequest = false;
    }
    

    private IEnumerator HttpGet()
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GlobalDataHandle.Token);
        WWW wwwData = new WWW(GlobalInfomationUtilClass.UserDataURL, form);


        yield return wwwData;
        JsonData jd = null;
        if (wwwData.isDone)
        {
            // Setting requestBack before the callback keeps TimeOut from showing the network toast
            // once the reply is in.
            requestBack = true;
            if (wwwData.error != null)
            {
                Debug.Log("数据请求错误 UserInfoRequest");
                jd = null;
            }
            else
            {
                jd = JsonMapper.ToObject(wwwData.text);
                JsonData stateData = jd["state"];
                if (stateData.ToString() == "1")
                {
                    Debug.Log("Success UserInfoRequest");
                }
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
