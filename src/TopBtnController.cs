/*
 * Fills the top bar with the user's name, class and selected book. Reload requests user info from
 * the server and sets the book label. Start also shows the name and class cached in
 * GlobalDataHandle at once; the reply later overwrites both labels and updates the cache.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class TopBtnController : UnitySingleton<TopBtnController> {

    public Text NameText;     // 姓名
    public Text BookText;                // 册数
    public Text ClassText;    // 班级

    // Use this for initialization
    void Start () {
        Reload();
	    if (GlobalDataHandle.CurLoginUser.Length > 0)
        {
            NameText.text = "姓名：" + GlobalDataHandle.CurLoginUser;
            ClassText.text = GlobalDataHandle.CurLoginUserClass;
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// 刷新第几册
    /// </summary>
    public void ReSetBook()
    {
        int book = GlobalDataHandle.SelectedBook;
        string bookT = string.Empty;

        // Only books 1 and 2 have labels; any other number clears the text.
        switch(book)
        {
            case 1:
                bookT = "第一册";
            break;
            case 2:
                bookT = "第二册";
            break;
        }

        BookText.text = bookT;
    }

    public void Reload()
    {
        UnitySingleton<UserInfoRequest>.Instance.Request(UserInfoCallBack);
        ReSetBook();
    }


    void UserInfoCallBack(JsonData jd)
    {
        if (jd == null)
        {
            return;
        }
        JsonData name = jd["name"];
        JsonData classroom = jd["classroom"];

        JsonData className = classroom["name"];

        NameText.text = "姓名：" + name.ToString();
        ClassText.text = className.ToString();

        // Caching the reply lets a later Start show the name and class before its own request
        // returns.
        GlobalDataHandle.CurLoginUser = name.ToString();
        GlobalDataHandle.CurLoginUserClass = className.ToString();
    }
}
