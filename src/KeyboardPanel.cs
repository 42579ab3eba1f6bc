/*
 * Numbers the on-screen key buttons from 1 in array order and recolours a button by that same
 * number.
 */
using UnityEngine;
using UnityEngine.UI;

public class KeyboardPanel : MonoBehaviour {

	public Button[] _keyObjList;

	void Awake(){

	}
	// Use this for initialization
	void Start () {
		for(int i = 0;i<_keyObjList.Length;i++){
			_keyObjList[i].enabled = true;
			KeyBoardKeyButton kbkey = _keyObjList[i].GetComponent<KeyBoardKeyButton>();
			kbkey.keyId = i+1;
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	#region Control the color of key

	public void SetKeyColor(int idx,Color color)
	{
		// Only ids 1 to 88 are used. Id 1 maps to _keyObjList[0], so the array must hold 88
		// buttons for id 88 to work.
		if (idx <= 0 || idx > 88)
		{  
			return;
		}
		Image im = _keyObjList[idx - 1].gameObject.GetComponent<Image>();
		if (im == null)
		{  
			return;
		}
		im.color = color;
	}

	#endregion



}
