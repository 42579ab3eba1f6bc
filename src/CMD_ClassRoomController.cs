/*
 * Handles the classroom part of the socket protocol in both directions. CommandController passes
 * incoming messages to SwitchHandle, which decodes the JSON body and calls the
 * InteractionController method that matches the cmd code. The Request and Complete methods build a
 * JSON body and send it to the classroom server through SocketConnect. The single instance lives
 * on its own GameObject, which survives scene loads.
 */
using UnityEngine;
using LitJson;

public class CMD_ClassRoomController : MonoBehaviour {
	public static CMD_ClassRoomController instance;
	/// <summary>
	/// This target key goes on every outgoing message; the sender key is always 0.
	/// </summary>
	private int serverTargetSocketKey = 1;
	
	/// <summary>
	/// Runs once, the first time the type is used, so reading instance or calling Init is enough to
	/// create the object.
	/// </summary>
	static CMD_ClassRoomController(){ 
		GameObject obj = new GameObject("CMD_ClassRoomController"); 
		DontDestroyOnLoad(obj);
		instance = obj.AddComponent<CMD_ClassRoomController>();	
	}
	public void Init(){
		
	}
	public void SwitchHandle(CommandMessage cmdMessage){
		byte cmd = cmdMessage.cmd;
		//根据通信协议message结构
		JsonData json = WholeDefine.getJsonData(cmdMessage.message);

		if(cmd == CMDdefine.STC_CLOSE_CLASSROOM){
			InteractionController.instance.LeaveClassRoom();
		}else if(cmd == CMDdefine.STC_ENTER_CLASSROOM){
			// An enter reply carries a numeric result, parsed from its text form, and the uid it
			// applies to.
			InteractionController.instance.EnterClassRoomBack(int.Parse(json["result"].ToString()),json["uid"].ToString());	
		}else if(cmd == CMDdefine.STC_LEAVE_CLASSROOM){
			InteractionController.instance.LeaveClassRoom();
		}else if(cmd == CMDdefine.STC_INTERACTION_CLASSROOM){
			InteractionController.instance.RefreshClassRoomState(json);					
		}else if(cmd == CMDdefine.STC_WAITSCENE_CLASSROOM){
			InteractionController.instance.EnterWaitScene();
		}else if(cmd == CMDdefine.STC_CLASS_LIST){
			InteractionController.instance.RequestClassListBack(json);
		}else if(cmd == CMDdefine.STC_CLASSROOM_STATE){
			InteractionController.instance.RefreshClassRoomState(json);
		}else if(cmd == CMDdefine.STC_KICK_USER){
			InteractionController.instance.Kickup();
		}
	}
	
	public void RequestClassList(string franchiseeUID){
		CommandMessage cmdMessage; 
		JsonData json = new JsonData();
		json["franchiseeID"]= franchiseeUID;
		// The five-argument constructor leaves the body empty. SetMessage must run before
		// SendMessage to fill in the bytes and size.
		cmdMessage = new CommandMessage(ServerDefine.SER_CLASSROOM_SERVER,CMDdefine.CMD_CLASSROOM,CMDdefine.CTS_CLASS_LIST,serverTargetSocketKey,0);
		//把json对象转换成字节流
		cmdMessage.SetMessage(json);
		SocketConnect.instance.SendMessage(cmdMessage);
		
	}
	
	public void RequestEnterClassRoom(int classID,string uid){
		CommandMessage cmdMessage;
		JsonData json = new JsonData();
		json["classID"]= classID;
		json["uid"]= uid;
		
		//type(int)设备类型 0=pad
		json["type"]= 0;
		//由逻辑服务器传回roomid
		cmdMessage = new CommandMessage(ServerDefine.SER_CLASSROOM_SERVER,CMDdefine.CMD_CLASSROOM,CMDdefine.CTS_ENTER_CLASSROOM,serverTargetSocketKey,0);
		//把json对象转换成字节流
		cmdMessage.SetMessage(json);
		SocketConnect.instance.SendMessage(cmdMessage);
	}
	
	public void CompleteInteraction(int classID,string uid,int courseID,int type){
		CommandMessage cmdMessage; 
		JsonData json = new JsonData();
		json["classID"]= classID;
		json["uid"]= uid;
		json["type"] = type;
		json["courseID"] = courseID;
		cmdMessage = new CommandMessage(ServerDefine.SER_CLASSROOM_SERVER,CMDdefine.CMD_CLASSROOM,CMDdefine.CTS_INTERACTION_COMPLETE_CLASSROOM,serverTargetSocketKey,0);
		//把json对象转换成字节流
		cmdMessage.SetMessage(json);
		SocketConnect.instance.SendMessage(cmdMessage);
	}
}
