/*
 * One protocol message: server, head and cmd bytes, sender and target socket keys, and a JSON body
 * held as UTF-8 bytes, with its length in size.
 */
using UnityEngine;
using LitJson;
//根据通信协议使用的对象序列变换
public class CommandMessage {
	public byte server;
	public byte head;
	public byte cmd;
	public int size;
	public byte[] message;
	public int targetSocketKey;
	public int sendSocketKey;
	
	public CommandMessage(byte _server, byte _head, byte _cmd, int _targetSocketKey,int _sendSocketKey,int _size,  byte[] _message){
		server = _server;
		head = _head;
		cmd = _cmd;
		size = _size;
		message = _message;
		targetSocketKey = _targetSocketKey;
		sendSocketKey = _sendSocketKey;
	}
	/// <summary>
	/// This constructor leaves message null and size 0 until SetMessage or Reset is called.
	/// </summary>
	public CommandMessage(byte _server, byte _head, byte _cmd, int _targetSocketKey,int _sendSocketKey){
		server = _server;
		head = _head;
		cmd = _cmd;
		targetSocketKey = _targetSocketKey;
		sendSocketKey = _sendSocketKey;
	}
	public CommandMessage(byte _server, byte _head, byte _cmd, JsonData _message,int _targetSocketKey,int _sendSocketKey){
		server = _server;
		head = _head;
		cmd = _cmd;
		targetSocketKey = _targetSocketKey;
		sendSocketKey = _sendSocketKey;
		SetMessage(_message);
	}
	public void Reset(byte _server, byte _head, byte _cmd, int _targetSocketKey,int _sendSocketKey,JsonData json){
		
		server = _server;
		head = _head;
		cmd = _cmd;
		targetSocketKey = _targetSocketKey;
		sendSocketKey = _sendSocketKey;
		SetMessage(json);
	}
	//直接修改message
	public void SetMessage(JsonData json){
		//转换成二进制流
		string jsonText = json.ToJson();
		message = System.Text.Encoding.UTF8.GetBytes (jsonText);
		
		
		// size counts bytes, not characters. {"uid":"a"} gives 11, and most Chinese characters in
		// the text take 3 bytes each.
		size =  message.Length;
	}
	

}
