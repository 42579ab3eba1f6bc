/*
 * Turns a button into the entry for one music theory item, looked up by itemIndex from
 * CourseInfoController when the object wakes. The button shows the item's name and loads the
 * item's scene on click; if there is no item, the object hides itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class MusicQuaItemController : MonoBehaviour {

    public int itemIndex;

    private MusicTheoryItem _musicTheoryItem;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void Awake()
    {
        _musicTheoryItem = UnitySingleton<CourseInfoController>.Instance.getMusicTheoryItem(itemIndex);

        if (_musicTheoryItem == null)
        {
            gameObject.SetActive(false);
        }
        else
        {
            GameObject go = gameObject.transform.Find("Text").gameObject;
            Text text = go.GetComponent<Text>();
            text.text = _musicTheoryItem.name;

            gameObject.GetComponent<Button>().onClick.AddListener(() => btnClick(gameObject));
        }
    }

    void btnClick(GameObject go)
    {
        // An item whose sceneName is the literal text "sceneName" loads nothing.
        if (_musicTheoryItem.sceneName != "sceneName")
        {
            LoadManager.LoadLoadingScene(_musicTheoryItem.sceneName);
        }
    }

}
