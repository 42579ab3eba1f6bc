/*
 * Loads the scene named by the static SceneName asynchronously and shows its progress on a slider;
 * SceneName must be set before this scene's Start runs.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LoadingSceneController : MonoBehaviour {

    public Slider ProgressBar;
    public Text ProgressBarText;
    private AsyncOperation asyc;
    private static string _sceneName;
    public static string SceneName
    {
        set {
            _sceneName = value;
        }
    }
    void Start()
    {
        StartCoroutine(LoadSceneCor());
    }

    /// <summary>
    /// 异步场景过渡
    /// </summary>
    IEnumerator LoadSceneCor()
    {
        int displayProgress = 0;
        int toProgress = 0;
        asyc = Application.LoadLevelAsync(_sceneName);
        asyc.allowSceneActivation = false;
        // While activation is held back, Unity reports progress up to 0.9, so this loop fills the
        // bar to 90 percent.
        while (asyc.progress < 0.9f)
        {
            SetPercentage(asyc.progress * 100f);
            yield return new WaitForEndOfFrame();
        }
        this.asyc.allowSceneActivation = true;
        toProgress = 100;
        displayProgress = 90;
        // Once activation is allowed, the bar steps from 90 to 100, one point per frame.
        while (displayProgress < toProgress)
        {
            displayProgress++;
            Debug.Log(displayProgress);
            SetPercentage(displayProgress);
            yield return new WaitForEndOfFrame();
        }
    }
    private void SetPercentage(float progress)
    {
        ProgressBar.value = progress / 100f;
    }
}
