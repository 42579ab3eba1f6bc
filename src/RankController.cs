using UnityEngine;
using UnityEngine.UI;

public class RankController : MonoBehaviour {

    public GameObject closeBtn;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void Awake()
    {
        closeBtn.GetComponent<Button>().onClick.AddListener(() => CloseBtnClick(closeBtn));
    }

    void CloseBtnClick(GameObject go)
    {
        LoadManager.LoadLoadingScene("CourseChoiceScene");
    }
}
