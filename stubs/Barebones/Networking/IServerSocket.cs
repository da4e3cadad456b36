// Stand-in for Barebones.Networking.IServerSocket (Barebones Master Server Framework): listens on a
// port and reports each new peer.
namespace Barebones.Networking
{
    public interface IServerSocket
    {
        event PeerActionHandler Connected;
        void Listen(int port);
    }
}
