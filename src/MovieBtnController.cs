/*
 * Plays the story movie for the selected book and course full screen when the attached button is
 * clicked, using a copy under the persistent data folder if one exists.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class MovieBtnController : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(() => btnClick(gameObject));
    }

    void btnClick(GameObject button)
    {
        string book = string.Format("{0:d2}", GlobalDataHandle.SelectedBook);
        string course = string.Format("{0:d2}", GlobalDataHandle.SelectedCourse);
        // The folder name uses two-digit numbers but the file name does not: book 1, course 2
        // gives /Config0102/story1-2.mp4.
        string path = "/Config" + book + course + "/";
        string movieName = "story" + GlobalDataHandle.SelectedBook + "-" + GlobalDataHandle.SelectedCourse + ".mp4";

        FileInfo videoFile = new FileInfo(Application.persistentDataPath + path + movieName);
		// Without a downloaded copy, only the bare file name is passed to the player.
		if (videoFile.Exists)
		{
            movieName = "file://" + Application.persistentDataPath + path + movieName;
		}

        Debug.Log(movieName);
        Handheld.PlayFullScreenMovie(movieName);

    }
}
