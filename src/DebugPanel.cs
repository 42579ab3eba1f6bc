/*
 * Gives access to a DebugPanel found in the scene and prepends text to the Text component on the
 * same GameObject, so the newest output comes first.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugPanel : MonoBehaviour
{
	public static DebugPanel Instance
	{
		get
		{
			if (instance == null)
				instance = GameObject.FindObjectOfType<DebugPanel>();
			return instance;
		}
	}
	private static DebugPanel instance;
    
	// Use this for initialization
	void Start ()
	{
   
	}
   
	// Update is called once per frame
	void Update ()
	{
   
	}
   
	public void Output(string info)
	{
		Text content = this.gameObject.GetComponent<Text>();
		if (content)
		{
			content.text = info + content.text;
		}
	}
}
