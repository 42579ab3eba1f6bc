/*
 * Two independent flows share this singleton. Request posts a course id and version with the token
 * and passes the parsed JSON, or null on a request error, to one listener, under the same 7-second
 * timeout and in-flight guard as the sibling request classes. DownFile fetches a URL and reports
 * progress each frame. It writes the bytes to temp.zip under the persistent data path, passes that
 * file to a native unzip on iOS or Android, then fires the download callback. The download flow
 * has no in-flight guard and no timeout.
 */
using LitJson;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

public class CourseUpdateRequest : UnitySingleton<CourseUpdateRequest>
{
	public delegate void RequestCallBackDelegate(JsonData data);	
    public event RequestCallBackDelegate RequestCallBack;
	
    IEnumerator requestIenum;
    IEnumerator timeoutlenum;
    bool requestBack;
    private bool inRequest = false;

	/// <summary>
	/// Native functions linked into the iOS build; they are called only when running as
	/// RuntimePlatform.IPhonePlayer.
	/// </summary>
	[DllImport ("__Internal")] private static extern void xxxtest();
	[DllImport ("__Internal")] private static extern void UnzipFile(string zip,string outPath);
	
	#region 下载文件
	public delegate void DownLoadCallBackDelegate();	
    public event DownLoadCallBackDelegate DownLoadCallBack;
	
	public delegate void ProgressCallBackDelegate(float progress);	
    public event ProgressCallBackDelegate ProgressCallBack;
	
	public void Request(int id,int version,RequestCallBackDelegate listen = null)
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
        requestBack = false;
        inRequest = true;
        requestIenum = HttpGet(id,version);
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

    IEnumerator HttpGet(int id,int version)
    {
        WWWForm form = new WWWForm();  
        form.AddField("token",GlobalDataHandle.Token);
        form.AddField("id",id);
        form.AddField("version",version);
        WWW wwwData = new WWW(GlobalInfomationUtilClass.CourseUpdateUrl,form);
        yield return wwwData;
        JsonData jd = null;
        if (wwwData.isDone)
        {
            requestBack = true;
			if(wwwData.error != null)
			{
				Debug.Log("数据请求错误 CourseUpdateRequest");
				jd = null;
			}
			else
			{
				jd = JsonMapper.ToObject(wwwData.text);
				Debug.Log("Success CourseUpdateRequest");
			}
        }
		
		if (RequestCallBack != null)	
		{
			RequestCallBack(jd);
		}

        inRequest = false;
        StopCoroutine(timeoutlenum);
    }

	public void DownFile(string url,DownLoadCallBackDelegate listen = null,ProgressCallBackDelegate proListen = null)
	{
		Debug.Log("DownFile url = " + url);
		if (Application.internetReachability != NetworkReachability.NotReachable)
        {

        }
        else
        {
            ToastMessage.ShowMessage("请检查网络连接","Canvas", 2000);
            return;
        }
		// Both listeners are replaced, not added to, so a second DownFile call retargets the
		// callbacks of any download still running.
		DownLoadCallBack = listen;
		ProgressCallBack = proListen;
		// Started by method name so that StopDownFile can stop it with StopCoroutine(string),
		// which only affects coroutines started by name.
		StartCoroutine("DownLoadFile", url);
	}

	public void StopDownFile()
    {
        // Clears the completion listener and stops every coroutine started under the name
        // DownLoadFile; the progress listener stays assigned.
        DownLoadCallBack = null;
        StopCoroutine("DownLoadFile");
    }

	IEnumerator DownLoadFile(string url)
	{
		WWW www = new WWW(url);
		while(!www.isDone)
		{
			if (ProgressCallBack != null)	
			{
				ProgressCallBack(www.progress);
			}
			yield return new WaitForEndOfFrame();
		}

		if(www.isDone)
		{
			Debug.Log("xxxxx www.error" + www.error);
			Debug.Log("xxxxx www.size" + www.size);
			// On an error the coroutine ends before reaching the completion callback, so the
			// listener is not told about failed downloads.
			if (www.error != null)
			{
				ToastMessage.ShowMessage("请检查网络连接","Canvas", 2000);
				www.Dispose();
				yield break;
			}
			byte[] bytes = www.bytes;//储存下载下来的数据
			www.Dispose();

            int current_len = bytes.Length;

			CreateFile(Application.persistentDataPath ,"xxx",bytes,current_len);
			
			FileInfo tf = new FileInfo(Application.persistentDataPath + "/temp.zip");
			if (tf.Exists)
			{
				Debug.Log("xxxxx length" + tf.Length);
				Debug.Log("xxxxx unzip");
				// On platforms other than iOS and Android nothing is unzipped, but the completion
				// callback still fires.
				if(Application.platform == RuntimePlatform.IPhonePlayer)
				{
					xxxtest();

					UnzipFile(Application.persistentDataPath + "/temp.zip",Application.persistentDataPath);

				}
				else if (Application.platform == RuntimePlatform.Android)
				{
					AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                	AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                	// Calls an UnzipFile method on the current Android activity through JNI; here
                	// the output path ends with a slash, unlike in the iOS call.
                	jo.Call("UnzipFile",Application.persistentDataPath + "/temp.zip",Application.persistentDataPath + "/");
				}

			}
		}

		if (DownLoadCallBack != null)	
		{
			DownLoadCallBack ();
		}
	}


    /// <summary>
    /// Writes the first length bytes of info to path/temp.zip, deleting any existing file first so
    /// no tail is left over from a longer earlier download.
    /// </summary>
    private void CreateFile(string path, string name, byte[] info, int length)  
    {
		Debug.Log("CreateFile path : " + path +" length = " + length);

		FileInfo t = new FileInfo(path + "/temp.zip");
	    System.IO.Stream sw;
		if (!t.Exists)  
        {  
             sw = t.Create();  
        }  
        else  
        {  
            t.Delete();  
            sw = t.Create();  
        }

        sw.Write(info,0,length);
        sw.Close();  
        sw.Dispose();  
    }  
	#endregion
}
