/*
 * Starts normal practice of the piece at index within the currently selected book and course. The
 * click stores that index and a NORMAL MusicNotice in GlobalDataHandle before loading the practice
 * scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class PracticeBtnController : MonoBehaviour {

    public int index;

	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() => btnClick(gameObject));
    }

    void btnClick(GameObject button)
    {
        GlobalDataHandle.SelectedMusicIndex = index;
        GlobalDataHandle.SelectedMusicNotice = new MusicNotice()
        {
            type = PRATICE_TYPE.NORMAL,
            book = GlobalDataHandle.SelectedBook,
            course = GlobalDataHandle.SelectedCourse,
            index = index
        };
        LoadManager.LoadLoadingScene("NormalPratice");
    }

}
