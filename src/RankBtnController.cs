/*
 * A navigation button that opens scencName through the loading scene, unless that scene is already
 * loaded. It does not record the course list position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class RankBtnController : MonoBehaviour {

    public string scencName = "RankScene";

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
        // Pressing the button inside its own scene does nothing.
        if (levelName != scencName)
        {
            LoadManager.LoadLoadingScene(scencName);
        }
    }
}
