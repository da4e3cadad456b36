// Stand-in for Barebones.Networking.PeerActionHandler (Barebones Master Server Framework).
namespace Barebones.Networking
{
    public delegate void PeerActionHandler(IPeer peer);
}
