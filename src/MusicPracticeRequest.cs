/*
 * Posts the stored login token to the practice-music URL and hands the parsed JSON reply, or null
 * on a request error, to the listener given to Request. Nothing is sent when the network is
 * unreachable, and unlike the login and user-info requests there is no timeout or in-progress
 * guard.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class MusicPracticeRequest : UnitySingleton<MusicPracticeRequest>
{
    public delegate void RequestCallBackDelegate(JsonData data);
    public event RequestCallBackDelegate RequestCallBack;

    public void Request(RequestCallBackDelegate listen = null)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ToastMessage.ShowMessage("请检查网络连接", "Canvas", 2000);
            return;
        }

        // Replaces any earlier subscriber with this listener.
        RequestCallBack = listen;
        StartCoroutine(HttpGet());
    }

    private IEnumerator HttpGet()
    {
        WWWForm form = new WWWForm();
        form.AddField("token", GlobalDataHandle.Token);
        WWW wwwData = new WWW(GlobalInfomationUtilClass.PracticeMusicURL, form);


        yield return wwwData;
        JsonData jd = null;
        if (wwwData.isDone)
        {
            if (wwwData.error != null)
            {
                Debug.Log("数据请求错误 MusicPracticeRequest");
                jd = null;
            }
            else
            {
                jd = JsonMapper.ToObject(wwwData.text);
                JsonData stateData = jd["state"];
                // A state other than "1" is still passed to the callback unchanged.
                if (stateData.ToString() == "1")
                {
                    Debug.Log("Success MusicPracticeRequest");
                }
            }
        }
        if (RequestCallBack != null)
        {
            RequestCallBack(jd);
        }
    }
}
