/*
 * Sends a daily sign-in by posting only the stored token, then passes the parsed JSON, or null
 * when the request reports an error, to the single listener. Unlike the sibling request classes it
 * has no in-flight guard and no timeout. Repeated calls therefore start overlapping posts, each
 * reporting to whichever listener was assigned last.
 */
using System.Collections;
using LitJson;
using UnityEngine;

public class DailySignRequest : UnitySingleton<DailySignRequest>
{
    public delegate void RequestCallBackDelegate(JsonData data);

    public event RequestCallBackDelegate RequestCallBack;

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

        RequestCallBack = listen;
        StartCoroutine(HttpGet());
    }

    private IEnumerator HttpGet()
    {
        var form = new WWWForm();
        form.AddField("token", GlobalDataHandle.Token);
        var wwwData = new WWW(GlobalInfomationUtilClass.SignURL, form);
        yield return wwwData;
        JsonData jd = null;
        if (wwwData.isDone)
        {
            if (wwwData.error != null)
            {
                Debug.Log("数据请求错误 DailySignRequest");
                jd = null;
            }
            else
            {
                jd = JsonMapper.ToObject(wwwData.text);
                JsonData state = jd["state"];
                // A state of "1" only logs success; the listener still gets the object for any
                // state.
                if (state.ToString() == "1")
                {
                    Debug.Log("Success DailySignRequest");
                }
            }
        }

        if (RequestCallBack != null)
        {
            RequestCallBack(jd);
        }
    }
}
