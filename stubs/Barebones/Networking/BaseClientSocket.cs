// Stand-in for Barebones.Networking.BaseClientSocket (Barebones Master Server Framework): sends
// through the socket's current peer; while there is none, a request is answered NotConnected.
using System.Text;

namespace Barebones.Networking
{
    public abstract class BaseClientSocket
    {
        public IPeer Peer { get; protected set; }

        public void SendMessage(short opCode, ISerializablePacket packet)
        {
            if (Peer != null)
            {
                Peer.SendMessage(opCode, packet);
            }
        }

        public void SendMessage(short opCode, ISerializablePacket packet, ResponseCallback responseCallback)
        {
            if (Peer != null)
            {
                Peer.SendMessage(opCode, packet, responseCallback);
                return;
            }
            if (responseCallback != null)
            {
                MsfDispatcher.Enqueue(() => responseCallback(ResponseStatus.NotConnected,
                    new IncommingMessage(opCode, null, 0, Encoding.UTF8.GetBytes("Not connected"))));
            }
        }
    }
}
