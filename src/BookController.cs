/*
 * Builds the book picker panel: on wake it wires the close button, lays out one cell per book
 * inside Content, and marks the cell that matches GlobalDataHandle.SelectedBook. Clicking a cell
 * stores that book, resets the course to 1 and clears ScrollBgController.initPos, then loads the
 * course choice scene. The close button only hides this panel's own object.
 */
using UnityEngine;
using UnityEngine.UI;

public class BookController : MonoBehaviour {

	public GameObject CloseBtn;
	public GameObject Content;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void Awake(){
		CloseBtn.GetComponent<Button> ().onClick.AddListener(() => {ClosePanle(CloseBtn);});
		InitBookCell ();
	}

	void InitBookCell(){
        int curBook = GlobalDataHandle.SelectedBook;
        int cellCount = 2;
		// 1080/6 is integer division, so each cell is 180 wide, and two cells give a content width
		// of 360.
		float cellWith = 1080/6;
		float contentWith = cellWith * cellCount;
		float startX = cellWith/2;
		if (cellCount == 1) {
			startX = 2 * cellWith;
		} else if (cellCount == 2) {
			// With two cells startX is 90 + 180 = 270, so the cells land at x 270 and 450. A count
			// of exactly 4 takes none of these branches and keeps startX at half a cell. Only
			// counts above 4 resize Content.
			startX = cellWith/2 + cellWith;
		} else if (cellCount == 3) {
			startX = cellWith;
		} else if (cellCount > 4) {
			startX = cellWith/2;
			RectTransform rect = Content.GetComponent<RectTransform> ();
			Content.GetComponent<RectTransform> ().sizeDelta = new Vector2 (contentWith, rect.rect.height);
		}
		for (int i = 1; i <= cellCount; i++) {
			GameObject gameobj = Resources.Load("Prefab/MainScene/BookCell") as GameObject;
			gameobj = GameObject.Instantiate(gameobj);
			gameobj.transform.SetParent (Content.transform);
			gameobj.transform.localScale = new Vector3(1f, 1f, 1f);
            // Every cell shares y = -120 and is placed one cell width to the right of the one
            // before.
            gameobj.transform.localPosition = new Vector3(startX + cellWith * (i-1), -120, 0);
            InitItem(gameobj, i, curBook);
		}
	}

	void InitItem(GameObject item,int index, int curSelect){
		GameObject go = item.transform.Find ("Button").gameObject;
		// index is a parameter of this call, so each listener captures its own book number.
		go.GetComponent<Button> ().onClick.AddListener(() => {BookClick(index);});
		GameObject text = item.transform.Find ("Text").gameObject;
		text.GetComponent<Text> ().text = getBookName(index);
        if (curSelect == index)
        {
            // Selecting the button shows the current book as highlighted, and only that cell's
            // label is turned white.
            go.GetComponent<Button>().Select();
            text.GetComponent<Text>().color = Color.white;
        }
	}
		
	/// <summary>
	/// Indices outside 1 to 4 return an empty string.
	/// </summary>
	string getBookName(int index){
        string key = string.Empty;
        switch (index)
        {
            case 1:
                key = "第一册";
                break;
            case 2:
                key = "第二册";          
                break;
            case 3:
                key = "第三册"; 
                break;
            case 4:
                key = "第四册"; 
                break;
        };
        return key;
	}

	void ClosePanle(GameObject button){
		gameObject.SetActive (false);
	}

	void BookClick(int index){
        GlobalDataHandle.SelectedBook = index;
        GlobalDataHandle.SelectedCourse = 1;
        ScrollBgController.initPos = false ;
		Application.LoadLevel ("CourseChoiceScene");
	}
}
