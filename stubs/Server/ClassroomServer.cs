// Stand-in for the teacher's classroom server: it announces itself by UDP every second, speaks the
// client's TCP frames (server, head and cmd bytes; int32 send key, target key and body size as
// BitConverter writes them; a UTF-8 JSON body), answers hello, heartbeats, the class list and entering
// the classroom, records interaction-complete messages, and carries out the teacher's actions.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Server
{
    public class ClassChild
    {
        public int uid;
        public string name;
        public bool onLine;
    }

    public class ClassroomServer
    {
        // The client's ServerDefine, CMDdefine, ErrDefine and WholeDefine values.
        const byte SER_TO_USER = 0, SER_CLASSROOM_SERVER = 2, SER_HEARTBEAT = 3;
        const byte CMD_HELLOW = 0, STC_HELLOW = 1, CMD_CLASSROOM = 1;
        const byte STC_CLOSE_CLASSROOM = 3, CTS_ENTER_CLASSROOM = 4, STC_ENTER_CLASSROOM = 5;
        const byte CTS_INTERACTION_COMPLETE_CLASSROOM = 12, STC_KICK_USER = 15, STC_CLASSROOM_STATE = 17;
        const byte CTS_CLASS_LIST = 18, STC_CLASS_LIST = 18;
        const int RESULT_NORMAL = 1, CHILD_NOT_FOUND = 1003;
        const int BROADCAST_PORT = 35643;
        // The key the client targets its messages at, and the send key of the server's messages.
        const int SERVER_KEY = 1;

        class Conn
        {
            public Socket socket;
            public int key;
        }

        public List<string> InteractionCompletes = new List<string>();
        public bool AnswerHeartbeats = true;
        public int AnnouncePort = BROADCAST_PORT;

        private string className;
        private List<ClassChild> children;
        private List<Conn> conns = new List<Conn>();
        private int lastKey = SERVER_KEY;
        private TcpListener listener;
        private UdpClient udp;
        private Timer announcer;

        public ClassroomServer(string className, int tcpPort, List<ClassChild> children)
        {
            this.className = className;
            this.Port = tcpPort;
            this.children = children;
        }

        public int Port { get; private set; }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread acceptThread = new Thread(Accept);
            acceptThread.IsBackground = true;
            acceptThread.Start();
            udp = new UdpClient();
            announcer = new Timer(Announce, null, 0, 1000);
        }

        public void Stop()
        {
            if (announcer != null) announcer.Dispose();
            if (udp != null) udp.Close();
            if (listener != null) listener.Stop();
            lock (conns)
            {
                foreach (Conn conn in conns) conn.socket.Close();
            }
        }

        public void HandleTeacherLine(string line)
        {
            string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int[] v = new int[4];
            if (words.Length == 5 && words[0] == "state" && int.TryParse(words[1], out v[0]) && int.TryParse(words[2], out v[1])
                && int.TryParse(words[3], out v[2]) && int.TryParse(words[4], out v[3]))
            {
                SendClassState(v[0], v[1], v[2], v[3]);
            }
            else if (words.Length == 1 && words[0] == "kick")
            {
                Kick();
            }
            else if (words.Length == 1 && words[0] == "close")
            {
                CloseClassroom();
            }
            else if (words.Length == 2 && words[0] == "heartbeat" && (words[1] == "on" || words[1] == "off"))
            {
                AnswerHeartbeats = words[1] == "on";
            }
            else
            {
                Console.WriteLine("classroom: state TYPE COURSE BOOK MUSIC | kick | close | heartbeat on|off");
            }
        }

        public void SendClassState(int type, int courseID, int bookIndex, int musicIndex)
        {
            JsonObject state = new JsonObject();
            state["type"] = type;
            state["courseID"] = courseID;
            state["bookIndex"] = bookIndex;
            state["musicIndex"] = musicIndex;
            state["childList"] = ChildList();
            SendAll(STC_CLASSROOM_STATE, state.ToJsonString());
        }

        public void Kick()
        {
            SendAll(STC_KICK_USER, null);
        }

        public void CloseClassroom()
        {
            SendAll(STC_CLOSE_CLASSROOM, null);
        }

        private JsonArray ChildList()
        {
            JsonArray list = new JsonArray();
            foreach (ClassChild child in children)
            {
                JsonObject item = new JsonObject();
                item["uid"] = child.uid;
                item["name"] = child.name;
                item["onLine"] = child.onLine;
                list.Add(item);
            }
            return list;
        }

        private void Announce(object state)
        {
            JsonObject json = new JsonObject();
            json["ip"] = "127.0.0.1";
            json["port"] = Port;
            json["className"] = className;
            byte[] data = Encoding.UTF8.GetBytes(json.ToJsonString());
            try
            {
                udp.Send(data, data.Length, "127.0.0.1", AnnouncePort);
            }
            catch (Exception)
            {
                // stopped
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Socket socket = listener.AcceptSocket();
                    Thread thread = new Thread(() => Serve(socket));
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        private void Serve(Socket socket)
        {
            Conn conn = new Conn();
            conn.socket = socket;
            conn.key = Interlocked.Increment(ref lastKey);
            try
            {
                if (Encoding.ASCII.GetString(ReadExact(socket, 5)) != "enter")
                {
                    return;
                }
                lock (conns) conns.Add(conn);
                Console.WriteLine("classroom: client " + conn.key + " connected");
                Send(conn, SER_TO_USER, CMD_HELLOW, STC_HELLOW, null);
                while (true)
                {
                    byte[] header = ReadExact(socket, 15);
                    int size = BitConverter.ToInt32(header, 11);
                    string body = Encoding.UTF8.GetString(ReadExact(socket, size));
                    Handle(conn, header[0], header[1], header[2], body);
                }
            }
            catch (Exception)
            {
                // the client or Stop closed the connection
            }
            finally
            {
                lock (conns) conns.Remove(conn);
                socket.Close();
            }
        }

        private void Handle(Conn conn, byte server, byte head, byte cmd, string body)
        {
            if (server == SER_HEARTBEAT)
            {
                if (AnswerHeartbeats)
                {
                    Send(conn, SER_HEARTBEAT, 0, 0, null);
                }
                return;
            }
            if (server != SER_CLASSROOM_SERVER || head != CMD_CLASSROOM)
            {
                return;
            }
            if (cmd == CTS_CLASS_LIST)
            {
                JsonObject room = new JsonObject();
                room["classID"] = 1;
                room["className"] = className;
                room["childList"] = ChildList();
                JsonObject answer = new JsonObject();
                answer["list"] = new JsonArray(room);
                Send(conn, SER_TO_USER, CMD_CLASSROOM, STC_CLASS_LIST, answer.ToJsonString());
            }
            else if (cmd == CTS_ENTER_CLASSROOM)
            {
                string uid;
                using (JsonDocument doc = JsonDocument.Parse(body))
                {
                    uid = doc.RootElement.GetProperty("uid").ToString();
                }
                ClassChild child = children.Find(c => c.uid.ToString() == uid);
                if (child != null)
                {
                    child.onLine = true;
                }
                JsonObject answer = new JsonObject();
                answer["result"] = child != null ? RESULT_NORMAL : CHILD_NOT_FOUND;
                answer["uid"] = uid;
                Console.WriteLine("classroom: enter " + uid + (child != null ? " accepted" : " not found"));
                Send(conn, SER_TO_USER, CMD_CLASSROOM, STC_ENTER_CLASSROOM, answer.ToJsonString());
            }
            else if (cmd == CTS_INTERACTION_COMPLETE_CLASSROOM)
            {
                Console.WriteLine("classroom: interaction complete " + body);
                lock (InteractionCompletes) InteractionCompletes.Add(body);
            }
        }

        private void SendAll(byte cmd, string body)
        {
            List<Conn> targets;
            lock (conns) targets = new List<Conn>(conns);
            foreach (Conn conn in targets)
            {
                Send(conn, SER_TO_USER, CMD_CLASSROOM, cmd, body);
            }
        }

        private void Send(Conn conn, byte server, byte head, byte cmd, string body)
        {
            byte[] data = body == null ? new byte[0] : Encoding.UTF8.GetBytes(body);
            byte[] frame = new byte[15 + data.Length];
            frame[0] = server;
            frame[1] = head;
            frame[2] = cmd;
            BitConverter.GetBytes(SERVER_KEY).CopyTo(frame, 3);
            BitConverter.GetBytes(conn.key).CopyTo(frame, 7);
            BitConverter.GetBytes(data.Length).CopyTo(frame, 11);
            data.CopyTo(frame, 15);
            lock (conn)
            {
                try
                {
                    conn.socket.Send(frame);
                }
                catch (Exception)
                {
                    // the reading thread drops a closed connection
                }
            }
        }

        private static byte[] ReadExact(Socket socket, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = socket.Receive(buffer, offset, count - offset, SocketFlags.None);
                if (read <= 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
                offset += read;
            }
            return buffer;
        }
    }
}
