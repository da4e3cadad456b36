// Stand-in for UnityEngine.Networking.NetworkConnection (Unity UNet): one TCP connection. A message goes out as a frame
// (int32 length, int16 message id, payload); a reader thread queues what arrives, and the owner (NetworkServer or
// NetworkClient) hands it to the handlers on the main thread.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public class NetworkConnection : IDisposable
    {
        public int hostId = -1;
        public int connectionId = -1;

        /// <summary>
        /// This is a plain list of player objects that NetworkServer.AddPlayerForConnection fills;
        /// UNet keeps PlayerController entries in playerControllers instead.
        /// </summary>
        internal readonly List<GameObject> playerObjects = new List<GameObject>();

        private TcpClient tcp;
        private NetworkStream stream;
        private volatile bool closedLocally;
        private readonly object sendLock = new object();

        internal NetworkConnection(int hostId, int connectionId)
        {
            this.hostId = hostId;
            this.connectionId = connectionId;
        }

        internal void Attach(TcpClient client, ConcurrentQueue<NetworkEvent> events)
        {
            client.NoDelay = true;
            tcp = client;
            stream = client.GetStream();
            Thread thread = new Thread(() => ReceiveLoop(events));
            thread.IsBackground = true;
            thread.Name = "UNet connection " + connectionId;
            thread.Start();
        }

        public bool Send(short msgType, MessageBase msg)
        {
            return SendByChannel(msgType, msg, Channels.DefaultReliable);
        }

        /// <summary>
        /// channelId is ignored and every message goes down the one TCP stream, whereas UNet sends
        /// on the given channel with that channel's quality of service.
        /// </summary>
        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            NetworkWriter writer = new NetworkWriter();
            msg.Serialize(writer);
            return SendBytes(msgType, writer.ToArray());
        }

        internal bool SendBytes(short msgType, byte[] payload)
        {
            if (stream == null || closedLocally)
            {
                return false;
            }
            byte[] frame = new byte[6 + payload.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, 2 + payload.Length);
            BinaryPrimitives.WriteInt16LittleEndian(frame.AsSpan(4), msgType);
            payload.CopyTo(frame, 6);
            try
            {
                lock (sendLock)
                {
                    stream.Write(frame, 0, frame.Length);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ReceiveLoop(ConcurrentQueue<NetworkEvent> events)
        {
            byte[] header = new byte[4];
            try
            {
                while (true)
                {
                    stream.ReadExactly(header, 0, 4);
                    byte[] body = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
                    stream.ReadExactly(body, 0, body.Length);
                    short msgType = BinaryPrimitives.ReadInt16LittleEndian(body);
                    events.Enqueue(new NetworkEvent(NetworkEventType.Data, this, msgType, body[2..]));
                }
            }
            catch (Exception)
            {
            }
            if (!closedLocally)
            {
                events.Enqueue(new NetworkEvent(NetworkEventType.Disconnect, this, 0, null));
            }
        }

        public void Disconnect()
        {
            closedLocally = true;
            if (tcp != null)
            {
                tcp.Close();
            }
        }

        public void Dispose()
        {
            Disconnect();
        }

        public override string ToString()
        {
            return "hostId: " + hostId + " connectionId: " + connectionId;
        }

        internal static void Dispatch(NetworkEvent e, Dictionary<short, NetworkMessageDelegate> handlers)
        {
            NetworkMessageDelegate handler;
            if (!handlers.TryGetValue(e.msgType, out handler))
            {
                Debug.LogError("Unknown message ID " + e.msgType + " connId:" + e.conn.connectionId);
                return;
            }
            NetworkMessage msg = new NetworkMessage();
            msg.msgType = e.msgType;
            msg.conn = e.conn;
            msg.reader = new NetworkReader(e.payload);
            handler(msg);
        }
    }

    internal enum NetworkEventType
    {
        Connect,
        Data,
        Disconnect
    }

    internal sealed class NetworkEvent
    {
        public readonly NetworkEventType type;
        public readonly NetworkConnection conn;
        public readonly short msgType;
        public readonly byte[] payload;

        public NetworkEvent(NetworkEventType type, NetworkConnection conn, short msgType, byte[] payload)
        {
            this.type = type;
            this.conn = conn;
            this.msgType = msgType;
            this.payload = payload;
        }
    }

    internal static class InternalMsgType
    {
        public const short ObjectSpawn = 3;
        public const short AddPlayer = 37;
    }
}
