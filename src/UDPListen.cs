/*
 * Listens on a background thread for UDP packets on WholeDefine.BROADCAST_PORT. Each packet is
 * parsed to JSON describing a class and keyed by its "ip" field. AnalysisData stamps each packet
 * with a refreshTime string and adds or replaces entries in classMap. Update, on the main thread,
 * removes entries whose stamp is older than UPD_LEAVE_TIME ms and raises ClassListRefreshEvent
 * when the set changed. Both threads lock classMap. stop sets a flag and closes the client so the
 * blocking receive returns.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System;
using System.Collections.Generic;
using LitJson;

public class UDPListen : AutoBindSingleton<UDPListen> {

    public delegate void ClassListRefreshDelegate(Dictionary<string, JsonData> classMap);

    /// <summary>
    /// Set by stop; the receive loop checks it at the top of each pass.
    /// </summary>
    private bool stopTag = false;

    private UdpClient server;

    /// <summary>
    /// Receive overwrites this with each sender's endpoint; its loopback start value does not
    /// filter senders.
    /// </summary>
    private IPEndPoint recipend;

    /// <summary>
    /// Set under the lock when an entry is added, replaced or expired; Update clears it when it
    /// fires the event.
    /// </summary>
    private bool needRefresh = false;

    DateTime refreshTime = System.DateTime.Now;

    /// <summary>
    /// Keyed by the packet's ip string; each value is the parsed packet plus a "refreshTime"
    /// string.
    /// </summary>
    private Dictionary<string, JsonData> classMap = new Dictionary<string, JsonData>();

    public event ClassListRefreshDelegate ClassListRefreshEvent;

    void OnDestroy()
    {
        Debug.Log("UDPListen OnDestroy");
        this.stop();
    }

    void Update()
    {

        // Subscribers get classMap itself, not a copy, and the lock is still held while they run.
        lock (classMap)
        {
            DateTime  currentTime = System.DateTime.Now;
            TimeSpan span = currentTime - this.refreshTime;
            if (span.TotalMilliseconds > 1000)
            {
                int max = classMap.Keys.Count;
                string[] keys = new string[max];
                // Keys are copied first, because removing entries while enumerating Keys would
                // throw.
                classMap.Keys.CopyTo(keys,0);
                for (int i = 0; i < max; i++)
                {
                    // The stamp round-trips through DateTime.ToString and Convert.ToDateTime, both
                    // of which use the current culture.
                    DateTime temp = System.Convert.ToDateTime(classMap[keys[i]]["refreshTime"].ToString());
                    TimeSpan span1 = currentTime - temp;
                    if(span1.TotalMilliseconds > WholeDefine.UPD_LEAVE_TIME)
                    {
                        classMap.Remove(keys[i]);
                        needRefresh = true;
                        Debug.Log("server remove");
                    }
                }
            }

            if (this.needRefresh)
            {
                needRefresh = false;
                Debug.Log("refresh");
                if (ClassListRefreshEvent != null)
                {
                    ClassListRefreshEvent(classMap);
                }
            }
        }
    }

    public void stop()
    {
        // A packet arriving after stop still goes through one more parse before the flag check
        // ends the loop.
        stopTag = true;
        // Closing the port makes a Receive that is waiting for a packet throw and return.
        if (server != null)
        {
            server.Close();
        }
    }

    public void StartListen()
    {
        IPAddress mip = IPAddress.Parse("127.0.0.1");
        recipend = new IPEndPoint(mip, WholeDefine.BROADCAST_PORT);
        // Binds the given port on every local address.
        server = new UdpClient(WholeDefine.BROADCAST_PORT);
        Thread receiveThread = new Thread(new ThreadStart(ReceiveData));
        receiveThread.IsBackground = true;
        receiveThread.Start();
    }

    private void ReceiveData()
    {
        while (true)
        {
            if (this.stopTag)
            {
                this.server.Close();
                break;
            }
            try
            {
                // Blocks until a packet arrives. Bad JSON or a closed client throws, is logged,
                // and the loop goes on to the flag check.
                Byte[] message = server.Receive(ref recipend);
                JsonData jd = WholeDefine.getJsonData(message);
                Debug.Log(jd.ToJson());
                AnalysisData(jd);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
        }
    }

    private void AnalysisData(JsonData json)
    {
        lock (classMap)
        {
            json["refreshTime"] = DateTime.Now.ToString();

            string ip = json["ip"].ToString();
            // A known ip with the same className only has its stamp renewed, with no event. A new
            // className for that ip replaces the entry and triggers a refresh.
            if (classMap.ContainsKey(ip))
            {
                string className = json["className"].ToString();
                if (!className.Equals(classMap[ip]["className"].ToString()))
                {
                    needRefresh = true;
                    classMap[ip] = json;
                }
                else {
                    classMap[ip]["refreshTime"] = DateTime.Now.ToString();
                }
            }
            else
            {
                needRefresh = true;
                classMap.Add(ip,json);
            }
        }
    }


}
