/*
 * Fetches homework data by posting only the stored token to HomeworkURL and passes the parsed
 * JSON, or null on a request error, to one listener. Request refuses to start without a network or
 * while a call is in flight, then runs HttpGet and a 7-second TimeOut together. Whichever finishes
 * first stops the other and clears inRequest.
 */
using System.Collections;
using LitJson;
using UnityEngine;

public class HomeworkUpdateRequest : UnitySingleton<HomeworkUpdateRequest>
{
    public delegate void RequestCallBackDelegate(JsonData data);

    public event RequestCallBackDelegate RequestCallBack;

    private IEnumerator requestIenum;

    private IEnumerator timeoutlenum;

    private bool requestBack;

    private bool inRequest = false;

    public void Request(RequestCallBackDelegate listen = null)
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
        }
        else
        {
            ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000);
            return;
        }
        if (inRequest)
        {
            ToastMessage.ShowMessage("正在请求数据,请勿重复点击!", "Canvas", 2000);
            return;
        }
        RequestCallBack = listen;
        requestBack = false;
        // Set before the coroutines start, so a second Request in the same frame is turned away.
        inRequest = true;
        requestIenum = HttpGet();
        StartCoroutine(requestIenum);

        timeoutlenum = TimeOut();
        StartCoroutine(timeoutlenum);
    }

    private IEnumerator TimeOut()
    {
        yield return new WaitForSeconds(7);
        // HttpGet sets requestBack as soon as a reply arrives, so a reply that comes after 7
        // seconds is dropped together with its callback.
        if (!requestBack)
        {
            ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000);
            StopCoroutine(requestIenum);
        }
        inRequest = false;
    }

    private IEnumerator HttpGet()
    {
        var form = new WWWForm();
        form.AddField("token", GlobalDataHandle.Token);
        var wwwData = new WWW(GlobalInfomationUtilClass.HomeworkURL, form);
        yield return wwwData;
        JsonData jd = null;
        if (wwwData.isDone)
        {
            requestBack = true;
            if (wwwData.error != null)
            {
                Debug.Log("数据请求错误 HomeUpdateRequest");
                jd = null;
            }
            else
            {
                jd = JsonMapper.ToObject(wwwData.text);
                JsonData state = jd["state"];
                // A state other than "1" is not treated as an error here; the listener must
                // inspect state.
                if (state.ToString() == "1")
                {
                    Debug.Log("Success HomeUpdateRequest");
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
