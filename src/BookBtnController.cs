using UnityEngine;
using UnityEngine.UI;

public class BookBtnController : MonoBehaviour {
	public GameObject BookPanl;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void Awake(){
        gameObject.GetComponent<Button>().onClick.AddListener(() => { btnClick(gameObject); });
	}

    void btnClick(GameObject button)
    {
		BookPanl.SetActive(true);
    }
}
