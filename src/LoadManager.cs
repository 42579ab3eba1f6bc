/*
 * Static scene helpers. OpenSceneOnly replaces all loaded scenes with the named one, and
 * LoadLoadingScene opens the loading scene and records the target it will then load
 * asynchronously.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadManager : MonoBehaviour {
    public LoadManager()
    {

    }
	// Use this for initialization
	void Start () {
	
	}

    public static void LoadLoadingScene(string sceneName)
    {
        Application.LoadLevel("LoadingScene");
        LoadingSceneController.SceneName = sceneName;
    }

    public static void OpenSceneOnly(string sceneName)
    {
        SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
    }
}
