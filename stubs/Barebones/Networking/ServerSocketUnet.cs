// Stand-in for Barebones.Networking.ServerSocketUnet (Barebones Master Server Framework): a TCP
// listener on the loopback address; Connected fires on the main thread with each new peer.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Barebones.Networking
{
    public class ServerSocketUnet : IServerSocket
    {
        private TcpListener listener;

        public event PeerActionHandler Connected;

        public void Listen(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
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
