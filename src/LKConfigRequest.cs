/*
 * Loads the book and course configuration. HttpGet posts the token, and on success UpdateConfig
 * turns the reply into an LKConfig stored in GlobalDataHandle.MyConfig before the listener sees
 * the raw JSON. Request applies the network check, in-flight guard and 7-second TimeOut used by
 * the sibling request classes. UpdateConfig maps each outer list entry to a BookConfig and each
 * inner entry to a CourseCell, taking the course version from locally loaded course data.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class LKConfigRequest : UnitySingleton<LKConfigRequest>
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
        var form = new WWWForm();
        form.AddField("token", GlobalDataHandle.Token);
        var wwwData = new WWW(GlobalInfomationUtilClass.LKConfigUrl, form);
        yield return wwwData;
        JsonData jd = null;
        if (wwwData.isDone)
        {
            requestBack = true;
            Debug.Log(wwwData.text);
            if (wwwData.error != null)
            {
                Debug.Log("数据请求错误 LKConfigRequest");
                jd = null;
            }
            else
            {
                jd = JsonMapper.ToObject(wwwData.text);
                // The global config is replaced before the callback runs, so listeners can already
                // read the new GlobalDataHandle.MyConfig.
                UpdateConfig(jd);
                Debug.Log("Success LKConfigRequest");
            }
        }

        if (RequestCallBack != null)
        {
            RequestCallBack(jd);
        }

        inRequest = false;
        StopCoroutine(timeoutlenum);
    }

    private void UpdateConfig(JsonData data)
    {
        // A fresh object is built on each call, so courses missing from the reply disappear from
        // the global config.
        var config = new LKConfig();
        config.bookConfigList = new List<BookConfig>();

        var list = data["list"];
        if (list != null)
        {
            for (var i = 0; i < list.Count; i++)
            {
                var bookConfig = new BookConfig();
                bookConfig.courseList = new List<CourseCell>();

                var innerList = list[i]["list"];
                if (innerList != null)
                {
                    for (var j = 0; j < innerList.Count; j++)
                    {
                        var json = innerList[j];
                        var cell = new CourseCell();
                        var id = 0;
                        var name = string.Empty;
                        try
                        {
                            // The cell id comes from the first entry of the course's own list, not
                            // from the course entry itself.
                            id = int.Parse(json["list"][0]["id"].ToString());
                            name = json["name"].ToString();
                        }
                        catch (System.Exception exeception)
                        {
                            Debug.Log(exeception.Message);
                        }
                        cell.id = id;
                        cell.name = name;
                        // Book and course indices are passed 1-based, so the third course of the
                        // second book loads data for (2, 3). Without saved data the cell's version
                        // is left unset.
                        var courseData = ConfigDataHandle.Instance.LoadCouseData(i + 1, j + 1);
                        if (courseData != null)
                        {
                            cell.version = courseData.version;
                        }

                        bookConfig.courseList.Add(cell);
                    }
                }
                config.bookConfigList.Add(bookConfig);
            }
        }

        GlobalDataHandle.MyConfig = config;
    }
}
