// Stand-in for UnityEngine.Networking.NetworkServer (Unity UNet): a TCP listener; each accepted socket becomes a
// NetworkConnection. NetworkManager's Update hands the queued connects, messages and disconnects over on the main thread.
// Listen, Shutdown and Update are the stand-in's own entry points for NetworkManager.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        private static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        private static readonly List<NetworkConnection> connections = new List<NetworkConnection>();
        private static ConcurrentQueue<NetworkEvent> events = new ConcurrentQueue<NetworkEvent>();
        private static TcpListener listener;
        private static int lastConnectionId;
        private static uint lastNetId;

        public static bool Listen(string ipAddress, int serverPort)
        {
            IPAddress address;
            if (!IPAddress.TryParse(ipAddress, out address))
            {
                address = IPAddress.Loopback;
            }
            try
            {
                listener = new TcpListener(address, serverPort);
                listener.Start();
            }
            catch (SocketException e)
            {
                Debug.LogError("NetworkServer: cannot listen on " + address + ":" + serverPort + ": " + e.Message);
                listener = null;
                return false;
            }
            TcpListener current = listener;
            ConcurrentQueue<NetworkEvent> queue = events;
            Thread thread = new Thread(() => AcceptLoop(current, queue));
            thread.IsBackground = true;
            thread.Name = "UNet server accept";
            thread.Start();
            return true;
        }

        private static void AcceptLoop(TcpListener current, ConcurrentQueue<NetworkEvent> queue)
        {
            try
            {
                while (true)
                {
                    TcpClient client = current.AcceptTcpClient();
                    NetworkConnection conn = new NetworkConnection(0, Interlocked.Increment(ref lastConnectionId));
                    queue.Enqueue(new NetworkEvent(NetworkEventType.Connect, conn, 0, null));
                    conn.Attach(client, queue);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
        {
            handlers[msgType] = handler;
        }

        public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            // A missing NetworkIdentity is added here; UNet's AddPlayerForConnection instead
            // refuses a player without one and returns false.
            if (identity == null)
            {
                identity = player.AddComponent<NetworkIdentity>();
            }
            identity.SetUp(new NetworkInstanceId(++lastNetId), conn, true, false, false);
            conn.playerObjects.Add(player);
            foreach (NetworkBehaviour behaviour in player.GetComponents<NetworkBehaviour>())
            {
                behaviour.OnStartServer();
            }
            NetworkWriter writer = new NetworkWriter();
            writer.Write((int)identity.netId.Value);
            writer.Write(player.transform.position);
            // The spawn goes to the owning connection only, so other clients never see this
            // player; UNet sends it to every client observing the object.
            return conn.SendBytes(InternalMsgType.ObjectSpawn, writer.ToArray());
        }

        internal static void DestroyPlayersForConnection(NetworkConnection conn)
        {
            foreach (GameObject player in conn.playerObjects)
            {
                if (player)
                {
                    Object.Destroy(player);
                }
            }
            conn.playerObjects.Clear();
        }

        internal static void Update(NetworkManager manager)
        {
            NetworkEvent e;
            while (events.TryDequeue(out e))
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

        private static void Handle(NetworkManager manager, NetworkEvent e)
        {
            switch (e.type)
            {
                case NetworkEventType.Connect:
                    // No OnServerConnect hook is called here, unlike UNet's NetworkManager.
                    connections.Add(e.conn);
                    break;
                case NetworkEventType.Disconnect:
                    if (connections.Remove(e.conn))
                    {
                        manager.OnServerDisconnect(e.conn);
                    }
                    break;
                case NetworkEventType.Data:
                    if (!connections.Contains(e.conn))
                    {
                        break;
                    }
                    if (e.msgType == InternalMsgType.AddPlayer)
                    {
                        NetworkReader reader = new NetworkReader(e.payload);
                        short playerControllerId = reader.ReadInt16();
                        byte[] extra = reader.ReadBytesAndSize();
                        manager.OnServerAddPlayer(e.conn, playerControllerId, new NetworkReader(extra));
                    }
                    else
                    {
                        NetworkConnection.Dispatch(e, handlers);
                    }
                    break;
            }
        }

        public static void Shutdown()
        {
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
            foreach (NetworkConnection conn in connections)
            {
                conn.Disconnect();
            }
            connections.Clear();
            handlers.Clear();
            events = new ConcurrentQueue<NetworkEvent>();
        }
    }
}
