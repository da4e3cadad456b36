// Stand-in for Barebones.Networking.ClientSocketUnet (Barebones Master Server Framework): a TCP
// client. Connect returns at once; Connected fires on the main thread once Peer is set, and
// Disconnected when the connection of a connected socket ends. A failed attempt is logged once until
// the socket connects again.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Barebones.Networking
{
    public class ClientSocketUnet : BaseClientSocket, IClientSocket
    {
        private TcpClient client;
        private bool failing;

        public event Action Connected;
        public event Action Disconnected;

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Unlike the library's socket, which connects through Unity's UNET transport layer, this
        /// one opens a plain TcpClient on a worker task.
        /// </summary>
        public IClientSocket Connect(string ip, int port)
        {
            Disconnect();
            TcpClient attempt = new TcpClient();
            client = attempt;
            Task.Run(async () =>
            {
                try
                {
                    await attempt.ConnectAsync(ip, port);
                }
                catch (Exception e)
                {
                    attempt.Close();
                    MsfDispatcher.Enqueue(() => ReportFailure(ip, port, e));
                    return;
                }
                TcpPeer peer = new TcpPeer(attempt);
                MsfDispatcher.Enqueue(() => OnConnected(attempt, peer));
            });
            return this;
        }

        private void ReportFailure(string ip, int port, Exception e)
        {
            if (!failing)
            {
                failing = true;
                UnityEngine.Debug.Log("Barebones: cannot connect to " + ip + ":" + port + ": " + e.Message);
            }
        }

        private void OnConnected(TcpClient attempt, TcpPeer peer)
        {
            if (client != attempt)
            {
                attempt.Close();
                return;
            }
            peer.Closed += OnPeerClosed;
            failing = false;
            Peer = peer;
            IsConnected = true;
            peer.Start();
            if (Connected != null)
            {
                Connected();
            }
        }

        private void OnPeerClosed(TcpPeer peer)
        {
            if (Peer != peer)
            {
                return;
            }
            IsConnected = false;
            if (Disconnected != null)
            {
                Disconnected();
            }
        }

        public void Disconnect()
        {
            TcpClient current = client;
            client = null;
            IsConnected = false;
            if (Peer != null)
            {
                Peer.Dispose();
            }
            else if (current != null)
            {
                current.Close();
            }
        }
    }
}
