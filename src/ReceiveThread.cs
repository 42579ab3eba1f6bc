/*
 * Polls the socket every 100 ms on a background thread and, when bytes are waiting, reads one
 * framed message. The frame holds three tag bytes, then the sender key, target key and body size
 * as 4-byte BitConverter ints, then the body. The frame is wrapped in a CommandMessage and handed
 * to CommandController.instance.ReceiveMessage on this same thread. A socket failure or a negative
 * size closes the connection through SocketConnect and ends the loop. Errors thrown by the handler
 * are only logged.
 */
using UnityEngine;
using System.Net.Sockets;
using System.Threading;
using StartScene;
using System;
using System.IO;

public class ReceiveThread
{

    private Socket socket;

    /// <summary>
    /// Header buffers are reused for every message; ReceiveFull overwrites each one in full before
    /// it is read.
    /// </summary>
    byte[] cmd = new byte[3];
    byte[] send = new byte[4];
    byte[] target = new byte[4];
    byte[] size = new byte[4];

    public void StartReceive(Socket _socket)
    {
        socket = _socket;
        Thread _receiveThread = new Thread(new ThreadStart(ReceiveSorket));
        _receiveThread.IsBackground = true;
        _receiveThread.Start();
    }

    private void ReceiveSorket()
    {
        while (true)
        {
            if (socket == null || !socket.Connected)
            {
                Debug.Log("Failed to ReceiveSorket");
                SocketConnect.instance.CloseSocket();
                break;
            }
            try
            {
                // Only one message is read per pass, so a backlog of queued messages drains at one
                // per 100 ms sleep.
                int availableByteNum = socket.Available;
                if (availableByteNum > 0)
                {
                    ReadMessage();
                }
            }
            catch (Exception e)
            {
                Debug.Log("Failed to ReceiveSorket error " + e.Message);
                SocketConnect.instance.CloseSocket();
                break;
            }
            Thread.Sleep(100);
        }
    }

    /// <summary>
    /// Loops because Receive may return fewer bytes than asked. A return of 0 means the peer
    /// closed, and it is turned into a SocketException that ReceiveSorket catches.
    /// </summary>
    private void ReceiveFull(byte[] buffer)
    {
        int offset = 0;
        while (offset < buffer.Length)
        {
            int read = socket.Receive(buffer, offset, buffer.Length - offset, SocketFlags.None);
            if (read <= 0)
            {
                throw new SocketException((int)SocketError.ConnectionReset);
            }
            offset += read;
        }
    }

    /// <summary>
    /// Reads exactly length bytes. For 10000 the reads are at most 4096, 4096 and 1808. A length of
    /// 0 skips the loop and returns an empty array.
    /// </summary>
    private byte[] ReceiveBody(int length)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            byte[] chunk = new byte[Math.Min(length, 4096)];
            int remaining = length;
            while (remaining > 0)
            {
                int read = socket.Receive(chunk, 0, Math.Min(chunk.Length, remaining), SocketFlags.None);
                if (read <= 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
                stream.Write(chunk, 0, read);
                remaining -= read;
            }
            return stream.ToArray();
        }
    }

    private void ReadMessage()
    {
        ReceiveFull(cmd);

        ReceiveFull(send);

        ReceiveFull(target);

        ReceiveFull(size);

        // BitConverter uses the machine's byte order, the same way SocketConnect.SendMessage
        // writes these fields.
        int msgSize = BitConverter.ToInt32(size, 0);
        int sendSocketKey = BitConverter.ToInt32(send, 0);
        int targetSocketKey = BitConverter.ToInt32(target, 0);

        // The throw reaches ReceiveSorket's catch, so a bad size closes the connection.
        if (msgSize < 0)
        {
            throw new InvalidDataException("message size " + msgSize);
        }

        byte[] message = ReceiveBody(msgSize);

        CommandMessage cmdMessage = new CommandMessage(cmd[0], cmd[1], cmd[2], targetSocketKey, sendSocketKey, msgSize, message);

        if (cmd[0] != ServerDefine.SER_HEARTBEAT)
        {
            Debug.Log("server = " + cmd[0] + " head = " + cmd[1] + " cmd = " + cmd[2] + " sendSocketKey = " + sendSocketKey + " target = " + targetSocketKey + " size = " + msgSize);
        }

        // Handler failures are caught here, so one bad message does not drop the connection the
        // way a socket error does.
        try
        {
            CommandController.instance.ReceiveMessage(cmdMessage);
        }
        catch (Exception e)
        {
            Debug.Log("ReceiveMessage error " + e.Message);
        }
    }

}
