// Stand-in for Barebones.Networking.IClientSocket (Barebones Master Server Framework): a connection
// to a server; Connect returns at once and Connected fires when the connection is up.
using System;

namespace Barebones.Networking
{
    public interface IClientSocket : IMsgDispatcher
    {
        bool IsConnected { get; }
        event Action Connected;
        event Action Disconnected;
        IClientSocket Connect(string ip, int port);
        void Disconnect();
    }
}
