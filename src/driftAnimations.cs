/*
 * Makes an object wander around the local position it had at Awake. Each target lies within RangeX
 * and RangeY of that point, and updatePosition steps toward it every 0.1 s until it is reached;
 * then Update picks the next target.
 */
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
		Vector3 pos = this.transform.localPosition;
		if (pos.x > targetPoint.x) {
			// Mathf.Min stops each step at the target. With speed 1, x moving from 0 to 2.5 goes
			// 1, 1, then 0.5, so the equality check below can end the move.
			pos.x -= Mathf.Min (speed, pos.x - targetPoint.x);
		} else if (pos.x < targetPoint.x) {
			pos.x += Mathf.Min (speed, targetPoint.x - pos.x);
		}
		if (pos.y > targetPoint.y) {
			pos.y -= Mathf.Min (speed, pos.y - targetPoint.y);
		} else if (pos.y < targetPoint.y) {
			pos.y += Mathf.Min (speed, targetPoint.y - pos.y);
		}

		this.transform.localPosition = pos;
		if (pos.x == targetPoint.x && pos.y == targetPoint.y) {
			moveIng = false;
		} else {
			Invoke ("updatePosition",0.1f);
		}
	}
}
