using UnityEngine;

public class LogoController : MonoBehaviour {

	// Use this for initialization
	void Start () {
        Screen.sleepTimeout = -1;
        Invoke("EnterGame",2);
 	}
	
	// Update is called once per frame
	void Update () {
	
	}

    private void EnterGame()
    {
        LoadManager.OpenSceneOnly("ChoiceClassScene");
    }
}
