/*
 * Holds static connection settings (server host and port, timing values, a broadcast port) and a
 * helper that turns a UTF-8 byte message into LitJson data.
 */
using UnityEngine;
using LitJson;
using System.Text;

public class WholeDefine
{
    public static string SERVER_HOST = "203.0.113.10";

    public static int SERVER_PORT = 20000;

    public static int HEARTBEAT_LEAVE_TIME = 5000;

    public static int UPD_LEAVE_TIME = 30000;
    public static int CONNECT_LISTEN_TIME = 5000;
    public static int BROADCAST_PORT = 35643;

    public WholeDefine()
	{
		
	}
	
	public static JsonData getJsonData(byte[] message)
	{
        // Null or zero-length input returns null instead of being parsed.
        if (message != null && message.Length > 0)
        {
            string tem = System.Text.Encoding.UTF8.GetString(message);
            return JsonMapper.ToObject(tem);
        }
		return null;
	}
}
