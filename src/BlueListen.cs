/*
 * Receives a disconnect notice, clears the connection type and shows the notice as a toast.
 */
using UnityEngine;
using LitJson;

public class BlueListen : MonoBehaviour {


	public void didDisconnectPeripheral(string msg){
		Debug.Log ("已断开连接");
		GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;
		ToastMessage.ShowMessage(msg);
	}
}
