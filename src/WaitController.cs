using UnityEngine;

public class WaitController : MonoBehaviour
{
	// Use this for initialization
    void Awake()
    {
        ToastMessage.scale = new Vector3(3, 3, 1);
    }
}
