/*
 * Base MonoBehaviour for screens: its helpers show or enable UI objects, hide or lock them, and
 * start a scene load, while TapButton is left empty for subclasses to override.
 */
using UnityEngine;

/// <summary>
/// Class to handle triggering UI Components and linking them to specific events.
/// </summary>
public class UIManager : MonoBehaviour 
{
	public void MakeUIValid(GameObject go)
	{
		go.SetActive(true);
		if (go.GetComponent<Collider>() != null)
		{
			go.GetComponent<Collider>().enabled = true;
		}
	}

	public void MakeUIInvalid(GameObject go,bool isHide)
	{
		if(isHide){
			go.SetActive(false);
		}else{
			// This branch needs a Collider on go; the object stays active with only its Collider
			// switched off.
			go.GetComponent<Collider>().enabled = false;
		}
	}
    public virtual void TapButton(GameObject go)
    {

	}

	protected void LoadToSpecificScene(GameObject btn ,string name)
    {
    	MakeUIInvalid(btn,false);
		LoadManager.LoadLoadingScene(name);
    }
	
	protected void OpenSpecificChildUI(GameObject uiObj)
	{
		MakeUIValid(uiObj);
	}
	
	protected void CloseSpecificChildUI(GameObject uiObj,bool isHide)
	{
		MakeUIInvalid(uiObj,isHide);
	}
}
