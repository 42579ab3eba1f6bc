/*
 * Keeps three background images cycling as an endless strip. Each frame it watches the image in
 * view; once that image's world x passes -512 or 512, it moves the image on the far side to the
 * opposite end and makes the neighbour current. Positions and the current index are kept in static
 * fields, so when the scene loads again Awake restores the strip where it was. For that restore to
 * see the latest layout, setImgPosToStatic runs after every move.
 */
using UnityEngine;

public class ScrollBgController : UnitySingleton<ScrollBgController> {

	/// <summary>
	/// 1, 2 or 3 for img1, img2 or img3; saved together with the static positions.
	/// </summary>
	public static int curIndex = 1;

    public GameObject img1;
    public GameObject img2;
    public GameObject img3;

    static Vector3 pos1;
    static Vector3 pos2;
    static Vector3 pos3;

    public static bool initPos = false;

    private GameObject curInSceneImg;

    public int maxWidth;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
        updateImg();
	}

    void updateImg()
    {
        int direction = 0;

		// A world x below -512 means the strip moved left (direction 1); above 512 means it moved
		// right (direction 2).
		if (curInSceneImg.transform.position.x < -512)
		{
            direction = 1;
		}
        else if (curInSceneImg.transform.position.x > 512)
		{
            direction = 2;
		}

		if (direction > 0)
		{
            GameObject other = null;
			GameObject next = null;
			// The order is img1, img2, img3 and wraps around: next follows the current image and
			// other comes before it.
			if (curInSceneImg == this.img1)
			{
                other = img3;
                next = img2;
			}
            else if (curInSceneImg == this.img2)
			{
                other = img1;
                next = img3;
			}
            else if (curInSceneImg == this.img3)
			{
                other = img2;
                next = img1;
			}

			// With img1 current and the strip moving left, img3 goes to img2's x plus 2048 and
			// img2 becomes current. Moving right instead puts img2 at img3's x minus 2048 and
			// makes img3 current.
			if (direction == 1)
			{
                Vector3 p = next.transform.localPosition;
                p.x += 2048;
                other.transform.localPosition = p;
                curInSceneImg = next;
                setImgPosToStatic();
			}
            else if (direction == 2)
			{
                Vector3 p = other.transform.localPosition;
                p.x -= 2048;
                next.transform.localPosition = p;
                curInSceneImg = other;
                setImgPosToStatic();
			}
        }
    }

    void Awake()
    {
        // The first load takes the scene layout as it is; once initPos is set, later loads restore
        // the saved positions and current image.
        if (!initPos)
        {
            curInSceneImg = img1;
            setImgPosToStatic();

            initPos = true;
        }
        else
        {
            img1.transform.localPosition = pos1;
            img2.transform.localPosition = pos2;
            img3.transform.localPosition = pos3;
			switch (curIndex)
			{
			    case 1:
			    curInSceneImg = img1;
			    break;
			    case 2:
			    curInSceneImg = img2;
			    break;
			    case 3:
			    curInSceneImg = img3;
                break;
			}
        }
    }

    void setImgPosToStatic()
    {
		pos1 = img1.transform.localPosition;
		pos2 = img2.transform.localPosition;
		pos3 = img3.transform.localPosition;

        if (curInSceneImg == img1)
        {
            curIndex = 1;
        }
		else if (curInSceneImg == img2)
        {
            curIndex = 2;
        }
        else if (curInSceneImg == img3)
        {
            curIndex = 3;
        }

        Debug.Log(Screen.width);
    }

    bool checkAllInScene(GameObject img)
    {
		// True only when the world x lies between 0 and Screen.width, inclusive.
		if (img.transform.position.x >= 0)
		{
            if (img.transform.position.x <= Screen.width)
			{
                return true;
			}
		}

        return false;
    }

    void printPos()
    {
        Debug.Log("curIndex = " + curIndex + " pos = " + curInSceneImg.transform.position);
        Debug.Log(" img1 = " + img1.transform.position);
        Debug.Log(" img2 = " + img2.transform.position);
        Debug.Log(" img3 = " + img3.transform.position);
    }
}
