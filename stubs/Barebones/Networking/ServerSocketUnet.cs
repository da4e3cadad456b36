// Stand-in for Barebones.Networking.ServerSocketUnet (Barebones Master Server Framework): a TCP
// listener on the loopback address; Connected fires on the main thread with each new peer. A port
// that this process already listens on is taken over by the newer listener (a scene built again in
// the same process, as the tests do, listens again on its fixed port). Stop (not in the real
// library, for MasterServerBehaviour) closes the port.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Barebones.Networking
{
    public class ServerSocketUnet : IServerSocket
    {
        private static readonly Dictionary<int, TcpListener> listening = new Dictionary<int, TcpListener>();

        private TcpListener listener;
        private int port;

        public event PeerActionHandler Connected;

        public void Listen(int port)
        {
            this.port = port;
            lock (listening)
            {
                TcpListener earlier;
                if (listening.TryGetValue(port, out earlier))
                {
                    earlier.Stop();
                }
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listening[port] = listener;
            }
            TcpListener current = listener;
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient accepted;
                    try
                    {
                        accepted = await current.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    TcpPeer peer = new TcpPeer(accepted);
                    MsfDispatcher.Enqueue(() => OnAccepted(peer));
                }
            });
        }

        internal void Stop()
        {
            if (listener == null)
            {
                return;
            }
            lock (listening)
            {
                TcpListener registered;
                if (listening.TryGetValue(port, out registered) && registered == listener)
                {
                    listening.Remove(port);
                }
            }
            listener.Stop();
            listener = null;
        }

        private void OnAccepted(TcpPeer peer)
        {
            if (Connected != null)
            {
                Connected(peer);
            }
            peer.Start();
        }
    }
}
