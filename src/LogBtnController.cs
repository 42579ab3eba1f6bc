using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class LogBtnController : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    void Awake()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(
            delegate ()
            {
                btnClick(gameObject);
            }
        );
    }

    void btnClick(GameObject button)
    {
    }
}
