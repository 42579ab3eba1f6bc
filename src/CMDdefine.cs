/*
 * Byte codes of the socket protocol: the head byte groups commands, and cmd values only have
 * meaning inside their group. They are static fields rather than constants, so they cannot be case
 * labels, which is why handlers compare them in if chains.
 */
using UnityEngine;

public class CMDdefine  {
	//CMD_HELLOW
	public static byte CMD_HELLOW = 0;
	public static byte STC_HELLOW = 1;
	public static byte CTS_HELLOW = 0;
	
	
	/// <summary>
	/// Requests take even numbers and each reply takes the next odd one, except the class list,
	/// where both are 18.
	/// </summary>
	public static byte CMD_CLASSROOM = 1;//课堂模式
	public static byte CTS_CREATE_CLASSROOM = 0;
	public static byte STS_CREATE_CLASSROOM = 0;
	public static byte STC_CREATE_CLASSROOM = 1;
	public static byte CTS_CLOSE_CLASSROOM = 2;
	public static byte STC_CLOSE_CLASSROOM = 3;
	public static byte CTS_ENTER_CLASSROOM = 4;
	public static byte STC_ENTER_CLASSROOM = 5;
	public static byte CTS_LEAVE_CLASSROOM = 6;
	public static byte STC_LEAVE_CLASSROOM = 7;
	public static byte CTS_INTERACTION_CLASSROOM = 8;
	public static byte STC_INTERACTION_CLASSROOM = 9;
	public static byte CTS_WAITSCENE_CLASSROOM = 10;
	public static byte STC_WAITSCENE_CLASSROOM = 11;
	public static byte CTS_INTERACTION_COMPLETE_CLASSROOM = 12;
	public static byte STC_INTERACTION_COMPLETE_CLASSROOM = 13;
	public static byte CTS_KICK_USER = 14;
	public static byte STC_KICK_USER = 15;
	public static byte CTS_CLASSROOM_STATE = 16;
	public static byte STC_CLASSROOM_STATE = 17;
	public static byte CTS_CLASS_LIST = 18;
	public static byte STC_CLASS_LIST = 18;
	
	
	
	public static byte CMD_SERVER_INFORMATION = 2;//服务器信息
	public static byte STS_CLOSE_SOCKET = 1;//关闭连接
	public static byte STS_CLOSE_SOCKET_INFORMATION = 2;//关闭连接信息
}
