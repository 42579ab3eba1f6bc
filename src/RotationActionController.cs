/*
 * Rocks the object back and forth by nudging the z component of its local rotation quaternion. It
 * starts half a second after waking and repeats every 0.1 seconds through a self-scheduled Invoke.
 */
using UnityEngine;

public class RotationActionController : MonoBehaviour {

    public float maxRotation = 0.1f;

    private bool addRotaion = true;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void Awake()
    {
        Invoke("RotationGameObject", 0.5f);
    }

    void RotationGameObject()
    {
        Quaternion q = gameObject.transform.localRotation;

        // z climbs by 0.01 per tick until it reaches maxRotation, then falls back toward 0; each
        // turnaround spends one tick without moving.
        if (addRotaion)
        {
			if (q.z < maxRotation)
			{
                q.z += 0.01f;
                gameObject.transform.localRotation = q;
			} else {
                addRotaion = false;
			}
        }
		else
		{
			if (q.z > 0)
			{
                q.z -= 0.01f;
                gameObject.transform.localRotation = q;
			}
			else
			{
                addRotaion = true;
			}
        }

        Invoke("RotationGameObject", 0.1f);
    }
}
