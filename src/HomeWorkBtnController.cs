/*
 * A navigation button that records the course list position and loads scencName directly, unless
 * that scene is already loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class HomeWorkBtnController : MonoBehaviour {

    public string scencName = "HomeworkScene";
	
	// Use this for initialization
	void Start () {
        
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(
            delegate ()
            {
                btnClick(gameObject);
            }
        );
    }

    void btnClick(GameObject button)
    {
        string levelName = Application.loadedLevelName;
        if (levelName != scencName)
        {
            // Recorded so CourseController restores the list position when the course scene loads
            // again.
            UnitySingleton<CourseController>.Instance.RecordPos();
            SceneManager.LoadScene(scencName);
        }
    }
}
