using UnityEngine;
using UnityEngine.UI;

public class DUIRayIgnore : MonoBehaviour,ICanvasRaycastFilter
{
    // Use this for initialization
	void Start () 
    {
   
	}
   
	// Update is called once per frame
	void Update () 
    {
   
	}
   
    public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
    {
        return false;
    }
}
