// Stand-in for UnityEngine.Networking.NetworkClient (Unity UNet): one TCP connection to the server, opened in the
// background. NetworkManager's Update hands the connect, the messages and a lost connection over on the main thread.
// Connect and Update are the stand-in's own entry points for NetworkManager.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        private readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        private readonly ConcurrentQueue<NetworkEvent> events = new ConcurrentQueue<NetworkEvent>();
        private NetworkConnection m_Connection;
        private bool stopped;

        public NetworkConnection connection
        {
            get { return m_Connection; }
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        public void Connect(string serverIp, int serverPort)
        {
            // The connection always gets host 0 and connection id 1 here; in UNet these come from
            // NetworkTransport.
            NetworkConnection conn = new NetworkConnection(0, 1);
            m_Connection = conn;
            Task.Run(() =>
            {
                // The transport is TCP here, so every message is reliable and ordered; UNet's
                // NetworkTransport runs over UDP with per-channel delivery.
                TcpClient tcp = new TcpClient();
                try
                {
                    tcp.Connect(serverIp, serverPort);
                }
                catch (Exception)
                {
                    tcp.Dispose();
                    events.Enqueue(new NetworkEvent(NetworkEventType.Disconnect, conn, 0, null));
                    return;
                }
                events.Enqueue(new NetworkEvent(NetworkEventType.Connect, conn, 0, null));
                conn.Attach(tcp, events);
            });
        }

        public void Disconnect()
        {
            stopped = true;
            if (m_Connection != null)
            {
                m_Connection.Disconnect();
            }
        }

        internal void Update(NetworkManager manager)
        {
            NetworkEvent e;
            while (!stopped && events.TryDequeue(out e))
            {
                try
                {
                    Handle(manager, e);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        private void Handle(NetworkManager manager, NetworkEvent e)
        {
            switch (e.type)
            {
                case NetworkEventType.Connect:
                    manager.OnClientConnect(e.conn);
                    break;
                case NetworkEventType.Disconnect:
                    stopped = true;
                    manager.OnClientDisconnect(e.conn);
                    break;
                case NetworkEventType.Data:
                    if (e.msgType == InternalMsgType.ObjectSpawn)
                    {
                        ClientScene.Spawn(manager, new NetworkReader(e.payload));
                    }
                    else
                    {
                        NetworkConnection.Dispatch(e, handlers);
                    }
                    break;
            }
        }
    }
}
