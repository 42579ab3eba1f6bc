/*
 * Runs a background loop that sends a heartbeat frame through SocketConnect.instance about once a
 * second. It closes the connection when the socket is gone or disconnected, or when no refresh has
 * come within WholeDefine.HEARTBEAT_LEAVE_TIME milliseconds. SocketConnect.RefreshHeartBeatTime
 * forwards to RefreshHeartBeatTime, which stamps the time the loop compares against.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Threading;
using StartScene;
using System;

public class HeartBeatThread
{

    private Socket socket;

    /// <summary>
    /// Starts at construction, so the first liveness check measures from when this object was
    /// created.
    /// </summary>
    private DateTime heartBeatRefreshTime = DateTime.Now;

    /// <summary>
    /// Starting at 10 makes the first pass send at once. After that the counter climbs 0 to 10 with
    /// a 100 ms sleep each pass, so sends come about every 1.1 s.
    /// </summary>
    private int heartBeatTime = 10;

    /// <summary>
    /// Each call starts a new background thread, which does not keep the process alive on exit.
    /// </summary>
    public void StartSendHeartBeat(Socket _socket)
    {
        socket = _socket;
        Thread _heartBeatThread = new Thread(new ThreadStart(SendHeartBeat));
        _heartBeatThread.IsBackground = true;
        _heartBeatThread.Start();
    }


    public void RefreshHeartBeatTime()
    {
        heartBeatRefreshTime = DateTime.Now;
    }


    /// <summary>
    /// The loop ends only through a break, after asking SocketConnect to close the connection.
    /// </summary>
    private void SendHeartBeat()
    {
        while (true)
        {
            if (socket == null || !socket.Connected)
            {
                Debug.Log("Failed to clientSocket SendHeartBeat. ");
                SocketConnect.instance.CloseSocket();
                break;
            }
            else
            {
                if (heartBeatTime >= 10)
                {
                    // The stamp is checked only when a send is due, so a lapse is noticed up to
                    // about 1.1 s late.
                    if (!CheckServerOnLine())
                    {
                        Debug.Log("Failed to CheckServerOnLine SendHeartBeat. timeout ");
                        SocketConnect.instance.CloseSocket();
                        break;
                    }
                    SocketConnect.instance.SendMessage(ServerDefine.SER_HEARTBEAT, 0, 0, 0, null);
                    heartBeatTime = 0;
                }
                else
                {
                    heartBeatTime++;
                }
            }
            Thread.Sleep(100);
        }
    }

    private bool CheckServerOnLine()
    {
        DateTime currentTime = DateTime.Now;
        TimeSpan span = currentTime - heartBeatRefreshTime;
        if (span.TotalMilliseconds > WholeDefine.HEARTBEAT_LEAVE_TIME)
        {
            return false;
        }
        return true;
    }
}
