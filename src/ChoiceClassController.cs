/*
 * Shows classrooms found over UDP as a horizontal row of buttons and connects a socket to the one
 * the user picks. Start starts the UDP listener and closes any current socket with reconnect
 * turned off. It runs the MIDI and interaction setup once, guarded by the static init flag, then
 * subscribes to the class-list and connect-result events. A class may list several addresses
 * joined by '|': ChoiceClass tries the first, ConnectResult moves to the next on each failure, and
 * success loads the wait scene. waitConnect blocks new attempts while one is in progress.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
public class ChoiceClassController : MonoBehaviour
{
    /// <summary>
    /// The flag is static, so it survives scene reloads and the setup below runs once per process.
    /// </summary>
    private static bool init = false;
    public GameObject Content;
    public Button RefreshBtn;
    public Text ErrorText;

    private List<GameObject> classObjList = new List<GameObject>();
    private bool waitConnect = false;
    private string[] ipList;
    private int ipIndex;
    private int port;

    void Start()
    {
        ToastMessage.scale = new Vector3(3, 3, 1);
        AutoBindSingleton<UDPListen>.Instance.StartListen();
        SocketConnect.needConnect = false ;
        SocketConnect.instance.CloseSocket();
        if (!init)
        {
            CommonInformation.Instance.InitMidi();
            InteractionController.instance.InitInteraction();
            init = true;
        }
        AutoBindSingleton<UDPListen>.Instance.ClassListRefreshEvent += ClassListBack;
        SocketConnect.instance.ConnectResuleEvent += ConnectResult;
    }

    void OnDestroy()
    {
        SocketConnect.instance.ConnectResuleEvent -= ConnectResult;
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void ConnectResult(bool success)
    {
        if(success)
        {
            LoadManager.OpenSceneOnly("WaitScene");
        }
        else
        {
            // With addresses "a|b", a failure on a retries b. A failure on b shows the toast and
            // clears waitConnect so another class can be chosen.
            if(ipIndex + 1 < ipList.Length)
            {
                ipIndex++;
                SocketConnect.instance.Init(ipList[ipIndex], port);
            }
            else
            {
                ToastMessage.ShowMessage("连接失败", "Canvas", 2000);
                waitConnect = false;
            }

        }
    }

    private void ClassListBack(Dictionary<string,JsonData> classMap)
    {
        ResetContent(classMap.Count);
        int count = classMap.Keys.Count;
        string[] keys = new string[count];
        // Keys are copied into an array so that position i can set each item's x.
        classMap.Keys.CopyTo(keys, 0);
        Debug.Log("class count = " + classMap.Count);
        for (int i = 0; i < count; i++)
        {
            if(classMap.ContainsKey(keys[i]))
            {
                JsonData data = classMap[keys[i]];
                Debug.Log("show class");
                GameObject go = Resources.Load("Prefab/ClassItem") as GameObject;
                go = GameObject.Instantiate(go);
                go.transform.SetParent(Content.transform);
                // Items sit 850 apart starting at x 50, so the third item is at 1750.
                go.transform.localPosition = new Vector3(50 + i * 850, 0, 0);
                go.transform.localScale = new Vector3(1f, 1f, 1f);
                go.GetComponent<Button>().onClick.AddListener(() => { ChoiceClass(data); });
                GameObject textObj = go.transform.Find("Text").gameObject;
                textObj.GetComponent<Text>().text = data["className"].ToString();
                classObjList.Add(go);
            }
        }

    }
    //根据班级数动态更改ContentSize
    private void ResetContent(int count)
    {
        for (int i = 0; i < classObjList.Count; i++)
        {
            GameObject.Destroy(classObjList[i]);
        }
        classObjList.Clear();
        // This width matches the item spacing: three classes give 50 + 2550 = 2600.
        float contentWidth = 50 + 850 * (count);

        RectTransform rect = Content.GetComponent<RectTransform>();
        Content.GetComponent<RectTransform>().sizeDelta = new Vector2(contentWidth, rect.rect.height);
    }

    private void ChoiceClass(JsonData classData)
    {
        if(!waitConnect)
        {
            ToastMessage.ShowMessage("正在连接中...", "Canvas", 2000);

            string ip = classData["ip"].ToString();

            // ipList, ipIndex and port are kept in fields so that ConnectResult can carry on
            // through the list.
            ipList = ip.Split('|');
            if(ipList.Length >0)
            {
                port = int.Parse(classData["port"].ToString());
                ipIndex = 0;
                SocketConnect.instance.Init(ipList[ipIndex], port);
                waitConnect = true;
            }
            else
            {
                ToastMessage.ShowMessage("连接失败", "Canvas", 2000);
            }
        }
    }
}
