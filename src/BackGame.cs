/*
 * Whenever the app gains or loses focus, or is paused or resumed, any connection type other than
 * MIDI is reset to NONE. Only a MIDI connection survives leaving the app; the four handlers differ
 * only in their log text.
 */
using UnityEngine;

public class BackGame : MonoBehaviour {

	void OnApplicationFocus(bool isFocus){
		if (isFocus) {
			Debug.Log ("返回到游戏 刷新用户数据2");
			if(GlobalDataHandle.ConnectType != CommonInformation.ConnectType.MIDI){
				GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;	
			}
			
		} else {
			Debug.Log ("离开游戏 激活推送2");
			if(GlobalDataHandle.ConnectType != CommonInformation.ConnectType.MIDI){
				GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;	
			}
		}

	}

	void OnApplicationPause(bool isPause){
		if (isPause) {
			Debug.Log ("游戏暂停 一切停止2");
			if(GlobalDataHandle.ConnectType != CommonInformation.ConnectType.MIDI){
				GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;	
			}
		} else {
			Debug.Log ("游戏开始  万物生机2");
			if(GlobalDataHandle.ConnectType != CommonInformation.ConnectType.MIDI){
				GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;	
			}
		}
	}
}
