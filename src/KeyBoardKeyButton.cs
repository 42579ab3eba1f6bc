/*
 * Turns touches on one on-screen key into text messages for KbdReciver: "1,<keyId>" on press and
 * "0,<keyId>" on release.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class KeyBoardKeyButton : MonoBehaviour,IPointerDownHandler,IPointerUpHandler{

	/// <summary>
	/// This number is 1-based and stays 0 until KeyboardPanel.Start assigns it.
	/// </summary>
	public int keyId;

	// Use this for initialization
	void Start () {

	}	
	#region IPointerDownHandler implementation

	public void OnPointerDown (PointerEventData eventDate)
	{
		KbdReciver.Instance.GetKeyboardMessage( "1,"+keyId);
	}
	#endregion

	#region IPointerUpHandler implementation

	public void OnPointerUp (PointerEventData eventDate)
	{
		KbdReciver.Instance.GetKeyboardMessage( "0,"+keyId);
	}
	#endregion

	// Update is called once per frame
	void Update () {

	}
	
}
