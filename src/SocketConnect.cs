/*
 * Owns the TCP link to the server as a single MonoBehaviour, which the static constructor creates
 * on a DontDestroyOnLoad object. Init stores the address and runs CreateSocket on a background
 * thread. On success, ConnectSuccess sends "enter" and starts the heartbeat and receive threads.
 * Results from background threads reach Update through the success and needCallBackResult fields,
 * and Update raises ConnectResuleEvent on Unity's main thread; ShowMessage hands toast text over
 * the same way through curMsg. Update also retries a dropped link every CONNECT_LISTEN_TIME ms, up
 * to five times, before calling Kickup. The SendMessage overloads build the frame that
 * ReceiveThread parses.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System;
using System.Text;
using StartScene;

public class SocketConnect : MonoBehaviour {


    public delegate void ConnectResultDelegate(bool success);

    Socket socket;

    /// <summary>
    /// Set by the static constructor, which runs before the first access to any static member of
    /// this class.
    /// </summary>
    public static SocketConnect instance;
    /// <summary>
    /// True while CreateSocket runs; Update skips retries and CloseSocket returns without closing
    /// during that time.
    /// </summary>
    private bool waitResult = false;


    private HeartBeatThread heartThread;

    private ReceiveThread receiveThread;

    private int mySocketID;

    /// <summary>
    /// Set true in ConnectSuccess; Update retries a dropped link only while it is true.
    /// </summary>
    public static bool needConnect = false;

    DateTime refreshTime = System.DateTime.Now;

    /// <summary>
    /// Written by ShowMessage from any thread; Update shows it as a toast and clears it.
    /// </summary>
    string curMsg = string.Empty;

    string serverIP;

    int serverPort;

    public event ConnectResultDelegate ConnectResuleEvent;

    /// <summary>
    /// Volatile because the connect thread writes it and Update reads it. success is written first,
    /// so Update sees the final value.
    /// </summary>
    volatile bool needCallBackResult = false;

    bool success = false;

    /// <summary>
    /// Retries since the last successful connect; ConnectSuccess resets it to 0.
    /// </summary>
    int reconnectTime = 0;

    static SocketConnect()
    {
        GameObject go = new GameObject("SocketConnect");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<SocketConnect>();
    }

    /// <summary>
    /// Returns at once; the outcome arrives later through ConnectResuleEvent.
    /// </summary>
    public void Init(string ip,int port)
    {
        this.socket = null;
        this.serverIP = ip;
        this.serverPort = port;
        StartSocketConnect();
    }

    void OnDestroy()
    {
        this.CloseSocket();
    }

    void Update()
    {
        if (needCallBackResult)
        {
            needCallBackResult = false;
            if(ConnectResuleEvent !=null)
            {
                ConnectResuleEvent(success);
            }

        }

        DateTime newTime = System.DateTime.Now;
        TimeSpan span = newTime - this.refreshTime;
        if (span.TotalMilliseconds > WholeDefine.CONNECT_LISTEN_TIME)
        {
            refreshTime = newTime;
            if(!waitResult && needConnect)
            {
                if (this.socket == null || !this.socket.Connected)
                {
                    // Five failed retries raise the count to 5. Every later check then calls
                    // Kickup, while needConnect stays true and nothing resets the count.
                    if (reconnectTime < 5)
                    {
                        Debug.Log("SocketConnect close reconnect");
                        reconnectTime++;
                        StartSocketConnect();
                    }
                    else
                    {
                        InteractionController.instance.Kickup();
                    }
                }
                else
                {
                    Debug.Log("SocketConnect normal");
                }
            }
        }
        if(curMsg.Length >0)
        {
            ToastMessage.ShowMessage(curMsg, "Canvas", 2000);
            curMsg = string.Empty;
        }
    }

    void StartSocketConnect()
    {
        Thread _connectThread = new Thread(new ThreadStart(CreateSocket));
        _connectThread.IsBackground = true;
        _connectThread.Start();
    }

    /// <summary>
    /// BeginConnect hands completion to ConnectCallback, which only logs, so the success or failure
    /// decision is made here.
    /// </summary>
    void CreateSocket()
    {
        waitResult = true;
        try
        {
            this.socket = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);

            IPAddress ip = IPAddress.Parse(serverIP);

            IPEndPoint endPoint = new IPEndPoint(ip, this.serverPort);
            IAsyncResult result = this.socket.BeginConnect(endPoint, new AsyncCallback(ConnectCallback), socket);
            // The return value of WaitOne is ignored; a 5 s timeout simply shows up as an
            // unconnected socket below.
            result.AsyncWaitHandle.WaitOne(5000, true);

            if (this.socket == null || !this.socket.Connected)
            {
                this.socket.Close();
                this.socket = null;
                Debug.Log("CreateSocket fail ");
                success = false;
                needCallBackResult = true;
            }
            else
            {
                Debug.Log("CreateSocket success ");
                ConnectSuccess();
                success = true;
                needCallBackResult = true;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            success = false;
            needCallBackResult = true;
        }
        // Cleared last, so retries and CloseSocket resume only after the result has been posted.
        waitResult = false;
    }

    /// <summary>
    /// "enter" goes out as raw UTF-8 with no frame header, before the receive and heartbeat threads
    /// start.
    /// </summary>
    void ConnectSuccess()
    {
        socket.Send(Encoding.UTF8.GetBytes("enter"));
        reconnectTime = 0;
        needConnect = true;
        heartThread = new HeartBeatThread();
        heartThread.StartSendHeartBeat(socket);
        receiveThread = new ReceiveThread();
        receiveThread.StartReceive(socket);
    }

    private void ConnectCallback(IAsyncResult asyncConnect)
    {
        // A failed connect throws here; the thread pool must not see it (it ends the process outside Unity).
        try { socket.EndConnect(asyncConnect); } catch (Exception e) { Debug.Log(e.Message); }

        if (this.socket == null || !this.socket.Connected)
        {
            Debug.Log("ConnectCallback socket fail ");
        }
        else
        {
            Debug.Log("ConnectCallback socket success ");
        }
    }

    /// <summary>
    /// Stamps mySocketID as the sender. A null or empty message sends a frame with size 0 and no
    /// body.
    /// </summary>
    public void SendMessage(byte serverTag, byte headTag, byte cmdTag, int targetID, String message)
    {
        CommandMessage cmdMessage = new CommandMessage(serverTag, headTag, cmdTag, targetID, this.mySocketID);

        SendMessage(cmdMessage, message);
    }

    /// <summary>
    /// The size is the UTF-8 byte count, not the character count; three Chinese characters make a
    /// size of 9.
    /// </summary>
    public void SendMessage(CommandMessage cmdMessage, String message)
    {
        int messageSize = 0;
        Byte[] bmessage = null;
        if (message != null && message.Length > 0)
        {
            messageSize = Encoding.UTF8.GetByteCount(message);
            bmessage = Encoding.UTF8.GetBytes(message);
        }

        cmdMessage.size = messageSize;
        cmdMessage.message = bmessage;
        SendMessage(cmdMessage);
    }

    /// <summary>
    /// The frame is 3 tag bytes plus three 4-byte ints (sender, target, size), 15 bytes in all,
    /// followed by the body. A 9-byte body gives 24 bytes.
    /// </summary>
    public void SendMessage(CommandMessage cmdMessage)
    {
        if (this.socket == null || !this.socket.Connected)
        {
            // If there is no live socket, the message is dropped and the connection state is
            // cleared.
            CloseSocket();
            return;
        }

        try
        {
            byte[] cmd = new byte[3];
            cmd[0] = cmdMessage.server;
            cmd[1] = cmdMessage.head;
            cmd[2] = cmdMessage.cmd;
            // The header's sender field comes from mySocketID, not from cmdMessage.sendSocketKey.
            byte[] send = BitConverter.GetBytes(this.mySocketID);
            byte[] target = BitConverter.GetBytes(cmdMessage.targetSocketKey);
            byte[] size = BitConverter.GetBytes(cmdMessage.size);
            int count = cmd.Length + send.Length + target.Length + size.Length + cmdMessage.size;
            byte[] temp = new byte[count];
            System.Buffer.BlockCopy(cmd, 0, temp, 0, cmd.Length);
            System.Buffer.BlockCopy(send, 0, temp, cmd.Length, send.Length);
            System.Buffer.BlockCopy(target, 0, temp, cmd.Length + send.Length, target.Length);
            System.Buffer.BlockCopy(size, 0, temp, cmd.Length + send.Length + target.Length, size.Length);
            if (cmdMessage.size > 0)
            {
                System.Buffer.BlockCopy(cmdMessage.message, 0, temp, cmd.Length + send.Length + target.Length + size.Length, cmdMessage.message.Length);
            }
            socket.Send(temp);
            if (cmdMessage.server != ServerDefine.SER_HEARTBEAT)
            {
                Debug.Log("send server = " + cmdMessage.server + " head = " + cmdMessage.head + " cmd = " + cmdMessage.cmd + " sendSocketKey = " + cmdMessage.sendSocketKey + " target = " + cmdMessage.targetSocketKey + " size = " + cmdMessage.size);
            }
        }
        catch
        {
            Debug.Log("send message error");
        }

    }

    /// <summary>
    /// Dropping heartThread and receiveThread does not stop their threads. They hold their own
    /// socket reference and end once their loop finds it unusable.
    /// </summary>
    public void CloseSocket()
    {
        if (waitResult)
        {
            return;
        }
        if (this.socket != null)
        {
            this.socket.Close();
        }
        this.socket = null;
        heartThread = null;
        receiveThread = null;
    }

    /// <summary>
    /// Does nothing before the first successful connect creates heartThread.
    /// </summary>
    public void RefreshHeartBeatTime()
    {
        if (heartThread != null)
        {
            heartThread.RefreshHeartBeatTime();
        }
    }

    /// <summary>
    /// Sets the sender key used in the header of every later frame.
    /// </summary>
    public void SetMySocketID(int socketID)
    {
        this.mySocketID = socketID;
        Debug.Log("mySocketID " + this.mySocketID);
    }

    public void ShowMessage(string msg)
    {
        this.curMsg = msg;
    }
}
