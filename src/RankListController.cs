/*
 * When it wakes, fills its own RectTransform with listCount rank rows made from a prefab, after
 * sizing the panel to fit them.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankListController : MonoBehaviour {

    public int listCount;

    public GameObject pan;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public int defaultItemHeight = 80;

    public int scrollHeight = 275;

    void Awake()
    {
        LoadRankList();
    }

    public void LoadRankList()
    {
        SetPanHeight();

        for (int i = 0; i < listCount; i++)
        {
            GameObject go = Resources.Load("Prefab/MainScene/rankItem") as GameObject;
            go = GameObject.Instantiate(go);
            go.transform.SetParent(gameObject.transform);
            go.transform.localScale = new Vector3(1, 1, 1);
            // Rows step down by 80 from a start of 40: row 0 sits at y -40 and row 1 at -120.
            go.transform.localPosition = new Vector3(0, 40 + -80 * (i + 1), 0);
        }
    }

    void SetPanHeight()
    {
        // The height is defaultItemHeight per row but at least scrollHeight: with the defaults, 3
        // rows give 240, which is raised to 275, and 5 rows give 400.
        int height = defaultItemHeight * listCount;

        if (height < scrollHeight)
        {
            height = scrollHeight;
        }

        RectTransform rect = gameObject.GetComponent<RectTransform>();
        Vector2 v = rect.sizeDelta;
        v.y = height;
        rect.sizeDelta = v;
    }

}
