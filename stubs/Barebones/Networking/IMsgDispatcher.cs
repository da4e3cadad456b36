// Stand-in for Barebones.Networking.IMsgDispatcher (Barebones Master Server Framework): something that
// sends messages, with or without a callback for the response.
namespace Barebones.Networking
{
    public interface IMsgDispatcher
    {
        IPeer Peer { get; }
        void SendMessage(short opCode, ISerializablePacket packet);
        void SendMessage(short opCode, ISerializablePacket packet, ResponseCallback responseCallback);
    }
}
