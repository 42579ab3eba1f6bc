/*
 * Lists the children of the selected class who are not online and lets one be picked to enter the
 * classroom. Start subscribes to InteractionController's class-data and enter-result events, then
 * calls GetClassData, which raises the class-data event at once with the stored data so the list
 * is drawn immediately. Later class-data updates redraw the list. Picking a child sends an enter
 * request with that child's uid, and a normal result loads the wait scene. OnDestroy removes both
 * subscriptions because InteractionController lives on across scenes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class ChoiceChildController : MonoBehaviour {

    public GameObject Content;
    public Button BackBtn;

    private List<GameObject> childObjList = new List<GameObject>();

	// Use this for initialization
	void Start () {
        BackBtn.onClick.AddListener(() => { BackBtnClick(); });
        InteractionController.instance.ClassDataEvent += RefreshChildList;
        InteractionController.instance.EnterClassBackEvent += EnterClassBack;
        InteractionController.instance.GetClassData();
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void OnDestroy()
    {
        InteractionController.instance.ClassDataEvent -= RefreshChildList;
        InteractionController.instance.EnterClassBackEvent -= EnterClassBack;
    }

    private void BackBtnClick()
    {
        LoadManager.OpenSceneOnly("ChoiceClassScene");
    }

    private void RefreshChildList(JsonData classData)
    {
        List<JsonData> childList = getNotOnlineChile(classData["childList"]);
        ResetContent(childList.Count);
        for (int i = 0; i < childList.Count; i++)
        {
            // Two items per row: index 3 gives row 1, col 1, so the item sits at x 500, y -500.
            int row = i / 2;
            int col = i % 2;
            GameObject go = Resources.Load("Prefab/ChildItem") as GameObject;
            go = GameObject.Instantiate(go);
            go.transform.SetParent(Content.transform);
            go.transform.localPosition = new Vector3(-500 + col * 1000, 0 - 500 * row, 0);
            go.transform.localScale = new Vector3(1f, 1f, 1f);
            JsonData childData = childList[i];
            // childData is declared inside the loop, so each listener captures its own entry.
            go.GetComponent<Button>().onClick.AddListener(() => { ChoiceChild(childData); });
            GameObject textObj = go.transform.Find("Text").gameObject;
            textObj.GetComponent<Text>().text = childList[i]["name"].ToString();
            childObjList.Add(go);
        }

    }
    private void ResetContent(int count)
    {
        for (int i = 0; i < childObjList.Count; i++)
        {
            GameObject.Destroy(childObjList[i]);
        }
        childObjList.Clear();
        // This uses integer division: 3 children give (1 + 1) * 500 = 1000 height, and 4 children
        // give 1500, one row more than they fill.
        float contentHeight = (count / 2 + 1)  * 500;

        RectTransform rect = Content.GetComponent<RectTransform>();
        Content.GetComponent<RectTransform>().sizeDelta = new Vector2(rect.rect.width, contentHeight);
    }

    private void ChoiceChild(JsonData childData)
    {
        InteractionController.instance.EnterClassRoom(childData["uid"].ToString());
    }

    private void EnterClassBack(int result)
    {
        if(result == ErrDefine.RESULT_NORMAL)
        {
            LoadManager.OpenSceneOnly("WaitScene");
        }
    }

    private List<JsonData> getNotOnlineChile(JsonData data)
    {
        List<JsonData> resultlist = new List<JsonData>();
        for (int i = 0; i < data.Count;i++ )
        {
            JsonData child = data[i] ;
            // onLine must hold text that bool.Parse accepts, such as True or false; any other text
            // throws.
            bool isOnline = bool.Parse(child["onLine"].ToString());
            if(!isOnline)
            {
                resultlist.Add(child);
            }
        }
        return resultlist;
    }
}
