/*
 * Uploads a homework recording. HttpGet posts the homework id, message and score with the token,
 * plus the whole mp3 file read into memory as the "music" part. When the server answers with state
 * "1", the returned progress and time are stored on GlobalDataHandle.SelectedMusicNotice before
 * the listener is called. Request applies the usual network check, in-flight guard and 7-second
 * TimeOut, and HttpGet and TimeOut stop each other.
 */
using System.Collections;
using System.IO;
using LitJson;
using UnityEngine;

public class HomeworeUploadRequest : UnitySingleton<HomeworeUploadRequest>
{
    public delegate void RequestCallBackDelegate(JsonData data);

    public event RequestCallBackDelegate RequestCallBack;

    private IEnumerator requestIenum;

    private IEnumerator timeoutlenum;

    private bool requestBack;

    private bool inRequest = false;

    public void Request(int homeworkID, string msg, int score, string mp3, RequestCallBackDelegate listen = null)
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
        inRequest = true;
        requestIenum = HttpGet(homeworkID, msg, score, mp3);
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

    private IEnumerator HttpGet(int homeworkID, string msg, int score, string mp3)
    {
		Debug.Log("HttpGet mp3 = " + mp3);
		// On iOS the mp3 argument is ignored and the fixed temp.mp3 under the persistent data path
		// is sent instead.
		if(Application.platform == RuntimePlatform.IPhonePlayer)
		{
			mp3 = Application.persistentDataPath + "/temp.mp3";
		}
        var form = new WWWForm();
        form.AddField("token", GlobalDataHandle.Token);
        form.AddField("id", homeworkID);
        form.AddField("msg", msg);
        form.AddField("score", score);

        // This file read runs synchronously before the first yield, inside the StartCoroutine call
        // made by Request.
        var stream = new FileStream(mp3, FileMode.Open);
        var mp3Byte = new byte[stream.Length];
        stream.Read(mp3Byte, 0, mp3Byte.Length);
        // The upload always names the part test.mp3, whatever the local file is called.
        form.AddBinaryData("music", mp3Byte, "test.mp3");
        Debug.Log("HomeworeUploadRequest get " + stream.Length);
        stream.Close();

        var wwwData = new WWW(GlobalInfomationUtilClass.HomeworkUploadURL, form);
        yield return wwwData;
        JsonData jd = null;
        if (wwwData.isDone)
        {
            requestBack = true;
            Debug.Log("HomeworeUploadRequest back " + wwwData.text);
            if (wwwData.error != null)
            {
                Debug.Log("数据请求错误 HomeworeUploadRequest");
                jd = null;
            }
            else
            {
                jd = JsonMapper.ToObject(wwwData.text);
                JsonData state = jd["state"];
                if (state.ToString() == "1")
                {
                    Debug.Log("Success HomeworeUploadRequest");
                    // Both fields must hold integer text, since int.Parse is applied to their
                    // string form.
                    var progress = int.Parse(jd["progress"].ToString());
                    var time = int.Parse(jd["time"].ToString());
                    // These writes happen before the callback, so the listener already sees the
                    // updated notice.
                    GlobalDataHandle.SelectedMusicNotice.progress = progress;
                    GlobalDataHandle.SelectedMusicNotice.times = time;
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
