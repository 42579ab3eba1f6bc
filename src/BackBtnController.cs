/*
 * Makes the Button on the same object load CourseInfoScene when clicked. The listener is added in
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class BackBtnController : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
	
	void Update () {
	
	}
	void Awake()
	{
		gameObject.GetComponent<Button>().onClick.AddListener(() => btnClick(this.gameObject));
	}
	
	private void btnClick(GameObject button)
	{
		Application.LoadLevel ("CourseInfoScene");
	}
}
