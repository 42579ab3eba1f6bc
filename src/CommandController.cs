/*
 * First stop for every received message: it routes by the server byte. Heartbeat packets refresh
 * the heartbeat time, and user-bound messages are passed on by their head byte. Messages for the
 * classroom server and the manage server are accepted and ignored.
 */
using UnityEngine;
using LitJson;

public class CommandController : MonoBehaviour {
	public static CommandController instance;
	
	static CommandController(){ 
		GameObject obj = new GameObject("CommandController"); 
		DontDestroyOnLoad(obj);
		instance = obj.AddComponent<CommandController>();	
	}
	
	public void Init(){
		
	}
	 
	
	public void ReceiveMessage(CommandMessage cmdMessage){
		//根据指令的大头写分发
		byte server = cmdMessage.server;
		//自有服务器处理的指令
		if(server == ServerDefine.SER_TO_USER){//1  转发到用户的（Client）
			SwitchUserCommandHandle(cmdMessage);
		}else if(server == ServerDefine.SER_CLASSROOM_SERVER){//2 课堂逻辑服务器
		}else if(server == ServerDefine.SER_HEARTBEAT){//7  心跳包
			SocketConnect.instance.RefreshHeartBeatTime();
		}else if(server == ServerDefine.SER_MANAGE_SERVER){//7  管理服务器
		}
	}
	
	///收到用户指令的转换
	private void SwitchUserCommandHandle(CommandMessage cmdMessage){
		byte head = cmdMessage.head;
		
		if(head == CMDdefine.CMD_CLASSROOM){//1 课堂服务器客户端
			CMD_ClassRoomController.instance.SwitchHandle(cmdMessage);
		}else if(head == CMDdefine.CMD_HELLOW){//0 链接设置本机ID
			// A hello message carries this client's own socket key in targetSocketKey.
			SocketConnect.instance.SetMySocketID(cmdMessage.targetSocketKey);
		}
	}
	
}
