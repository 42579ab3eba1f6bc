using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;

public class SignController : MonoBehaviour {

    public Button LeftBtn;
    public Button RightBtn;
    public Button SignBtn;
    public Button CloseBtn;

    public Text DateTxt;
    public Text MonTxt;

    public List<GameObject> DayPanlList = new List<GameObject>();

    //开始Txt的 index
    private int beginIndex;

    private int dayCount;

    private int curYear;
    private int curMon;

    static Dictionary<string, int> bu;

    // Use this for initialization
    void Start()
    {
        curYear = System.DateTime.Now.Year;
        curMon = System.DateTime.Now.Month;

        CreateMonSign();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void Awake()
    {
        LeftBtn.onClick.AddListener(() => LeftBtnClick(LeftBtn));
        RightBtn.onClick.AddListener(() => RightBtnClick(RightBtn));
        SignBtn.onClick.AddListener(() => SignBtnClick(SignBtn));
        CloseBtn.onClick.AddListener(() => CloseBtnClick(CloseBtn));
    }

    void LeftBtnClick(Button btn)
    {
        curMon--;

        if (curMon == 0)
        {
            curYear--;
            curMon = 12;
        }

        CreateMonSign();
    }

    void RightBtnClick(Button btn)
    {
        curMon++;

        if (curMon == 13)
        {
            curYear++;
            curMon = 1;
        }

        CreateMonSign();
    }

    void SignBtnClick(Button btn)
    {
        UnitySingleton<DailySignRequest>.Instance.Request(SignCallBack);
    }

    void CloseBtnClick(Button btn)
    {
        Application.LoadLevel("CourseChoiceScene");
    }

    void SignCallBack(JsonData data)
    {
        RefreshSignHistory();
    }

    void RefreshSignHistory()
    {
        UnitySingleton<DailySignHistoryRequest>.Instance.Request(curYear, curMon, SignHistoryCallBack);
    }

    void SignHistoryCallBack(JsonData data)
    {
        if (data == null)
        {
            return;
        }
        JsonData list = data["list"];

        if (list != null)
        {
            for (int i = 0;i < list.Count;i++)
            {
                JsonData item = list[i];

                string date = item["date"].ToString();

                string[] arr = date.Split(new char[]{'-'});

                int index = int.Parse(arr[2]);

                int sourseIndex = beginIndex + index - 1;

                GameObject go = DayPanlList[sourseIndex];

                GameObject signPanl = go.transform.Find("SignPanl").gameObject;

                signPanl.SetActive(true);
            }
        }
    }

    void CreateMonSign()
    {
        beginIndex = getWeekIndex(curYear, curMon, 1);
        dayCount = getMonDayCount(curYear, curMon);

        DateTxt.text = curYear.ToString() + "年" + curMon.ToString() + "月/";
        MonTxt.text = getMonName(curMon);

        CreateSignPanl();

        RefreshSignHistory();
    }

    void CreateSignPanl()
    {
        int dayIndex = 1;

        for (int i = 0;i < DayPanlList.Count;i++)
        {
            GameObject item = DayPanlList[i];

            if (dayIndex <= dayCount && beginIndex <= i)
            {
                GameObject dayTxt = item.transform.Find("NumTxt").gameObject;
                dayTxt.GetComponent<Text>().text = dayIndex.ToString();
                dayIndex++;

                item.SetActive(true);

                GameObject signPanl = item.transform.Find("SignPanl").gameObject;
                signPanl.SetActive(false);
            }
            else
            {
                item.SetActive(false);
            }
        }
    }

    int getWeekIndex(int year, int mon, int day)
    {
        System.DateTime dt = new System.DateTime(year, mon, day, 12, 0 ,0 , System.DateTimeKind.Local);

        string str = dt.DayOfWeek.ToString();

        int dIndex = 0;

        switch (str)
        {
        case "Sunday":
            dIndex = 0;
            break;
        case "Monday":
            dIndex = 1;
            break;
        case "Tuesday":
            dIndex = 2;
            break;
        case "Wednesday":
            dIndex = 3;
            break;
        case "Thursday":
            dIndex = 4;
            break;
        case "Friday":
            dIndex = 5;
            break;
        case "Saturday":
            dIndex = 6;
            break;
        }

        return dIndex;
    }

    int getMonDayCount(int year, int mon)
    {
        int count = 30;

        switch (mon)
        {
        case 1:
            count = 31;
            break;
        case 2:
            if (isLeapYear(year))
            {
                count = 29;
            }
            else
            {
                count = 28;
            }
            break;
        case 3:
            count = 31;
            break;
        case 4:
            count = 30;
            break;
        case 5:
            count = 31;
            break;
        case 6:
            count = 30;
            break;
        case 7:
            count = 31;
            break;
        case 8:
            count = 31;
            break;
        case 9:
            count = 30;
            break;
        case 10:
            count = 31;
            break;
        case 11:
            count = 30;
            break;
        case 12:
            count = 31;
            break;
        }

        return count;
    }

    bool isLeapYear(int year)
    {
        if ( year % 4 == 0 && year % 100 != 0 || year %400 == 0)
        {
            return true;
        }

        return false;
    }

    string getMonName(int mon)
    {
        string str = string.Empty;

        switch (mon)
        {
        case 1:
            str = "January";
            break;
        case 2:
            str = "February";
            break;
        case 3:
            str = "March";
            break;
        case 4:
            str = "April";
            break;
        case 5:
            str = "May";
            break;
        case 6:
            str = "June";
            break;
        case 7:
            str = "July";
            break;
        case 8:
            str = "August";
            break;
        case 9:
            str = "September";
            break;
        case 10:
            str = "October";
            break;
        case 11:
            str = "November";
            break;
        case 12:
            str = "December";
            break;
        }

        return str;
    }

}
