using UnityEngine;

public class DriftAnimations : MonoBehaviour
{
	public int RangeX = 20;
	public int RangeY = 20;
	public float speed = 1f;

	bool moveIng = false;
	Vector3 targetPoint;
	Vector3 myPoint;
    
	// Use this for initialization
	void Start ()
	{
   
	}
   
	// Update is called once per frame
	void Update ()
	{
		if (!moveIng) {
			getTargetPoint ();
			moveIng = true; 
			Invoke ("updatePosition",0.1f);
		}

	}
   
	void getTargetPoint()
	{
		int offsetX = UnityEngine.Random.Range (-RangeX, RangeX);
		int offsetY = UnityEngine.Random.Range (-RangeY, RangeY);
		targetPoint = myPoint;

		targetPoint.x += offsetX;
		targetPoint.y += offsetY;

	}
	void Awake()
	{
		myPoint = this.transform.localPosition;
	}

	void updatePosition()
	{
		Vector3 tmp = this.transform.localPosition;
		if (tmp.x > targetPoint.x) {
			tmp.x -= Mathf.Min (speed, tmp.x - targetPoint.x);
		} else if (tmp.x < targetPoint.x) {
			tmp.x += Mathf.Min (speed, targetPoint.x - tmp.x);
		}
		if (tmp.y > targetPoint.y) {
			tmp.y -= Mathf.Min (speed, tmp.y - targetPoint.y);
		} else if (tmp.y < targetPoint.y) {
			tmp.y += Mathf.Min (speed, targetPoint.y - tmp.y);
		}

		this.transform.localPosition = tmp;
		if (tmp.x == targetPoint.x && tmp.y == targetPoint.y) {
			moveIng = false;
		} else {
			Invoke ("updatePosition",0.1f);
		}
	}
}
