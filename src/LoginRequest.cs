/*
 * Posts a username and password to the login URL and passes the parsed reply to one callback.
 * Request starts two coroutines. HttpGet sends the form, stores the user info and token when state
 * is "1", calls the callback and stops the timeout. TimeOut, after 7 seconds, shows a toast and
 * stops HttpGet if no reply has come. The callback receives null when the request fails.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class LoginRequest : UnitySingleton<LoginRequest>
{
    private IEnumerator requestIenum;
    private IEnumerator timeoutlenum;
    private bool requestBack = false;
    private bool inRequest = false;
    
    public delegate void RequestCallBackDelegate(JsonData data);
    public event RequestCallBackDelegate RequestCallBack;

    public void Request(string name, string password, RequestCallBackDelegate listen = null)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000);
            return;
        }

        // Assigning replaces any earlier subscriber, so only the latest listener is kept, and a
        // null listener means no callback.
        RequestCallBack = listen;
        requestBack = false;
        inRequest = true;
        requestIenum = HttpGet(name, password);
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

    private IEnumerator HttpGet(string name, string password)
    {
        WWWForm form = new WWWForm();
        Debug.Log("name = " + name);
        form.AddField("username", name);
        form.AddField("password", password);
        WWW wwwData = new WWW(GlobalInfomationUtilClass.LogingURL , form);

        yield return wwwData;
        JsonData jd = null;
        // requestBack is set once the response is done, which keeps TimeOut from aborting; on an
        // error jd stays null.
        if (wwwData.isDone)
        {
            requestBack = true;
            if(wwwData.error != null)
            {
                Debug.Log("数据请求错误");
            }
            else
            {
                jd = JsonMapper.ToObject(wwwData.text);
                JsonData stateData = jd["state"];
                // States "0" and "2" are only logged, and the parsed reply still reaches the
                // callback.
                if (stateData.ToString() == "1")
                {
                    Debug.Log("Success");
                    GlobalDataHandle.getUserPreferenceUtil.SetUserInfo(name, password);
                    string token = jd["token"].ToString();
                    GlobalDataHandle.Token = token;
                  
                }
                else if (stateData.ToString() == "0")
                {
                    Debug.Log("Faild");
                }
                else if (stateData.ToString() == "2")
                {
                    Debug.Log("用户名或密码错误");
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
