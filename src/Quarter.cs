/*
 * Controls one note graphic. Clicking it tints the note and its flag red through one shared
 * material, and ToLow and ToHigh set the note upright or upside down.
 */
using UnityEngine;
using UnityEngine.UI;

public class Quarter : MonoBehaviour {

	private Transform Note;
	private Transform Bar;
	private Material mat;

    public Quarter()
    {
    }

	void Awake()
	{
		Note = transform.GetChild(0);			//音符
		// The flag must sit three levels under the first child, or GetChild throws here.
		Bar = transform.GetChild(0).GetChild(0).GetChild (0);	//旗子
	}

	void Start () {
		Button but = gameObject.GetComponent<Button> ();
		but.onClick.AddListener (() => ClickBtn ());
	}

	void Update () {
	
	}

	void ClickBtn()
	{
		// The material is created once, from the note's current shader, and reused on later
		// clicks.
		if (mat == null)
			mat = new Material (Note.GetComponent<Image> ().material.shader);
		mat.SetColor ("_Color", Color.red);
		Note.GetComponent<Image> ().material = mat;
		Bar.GetComponent<Image> ().material = mat;
		Debug.Log ("aaaaaaaa");
	}

	public void ToLow()
	{
		transform.localEulerAngles = new Vector3 (0, 0, 0);
	}

	public void ToHigh()
	{
		transform.localEulerAngles = new Vector3 (0, 0, 180);

	}
}
