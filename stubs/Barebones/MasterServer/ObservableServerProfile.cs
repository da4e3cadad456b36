// Stand-in for Barebones.MasterServer.ObservableServerProfile (the game's modified Barebones Master
// Server Framework): a profile held by a server, with the user it belongs to and, on the master,
// the peer of that user's client.
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class ObservableServerProfile : ObservableProfile
    {
        public ObservableServerProfile(string username)
        {
            Username = username;
        }

        public ObservableServerProfile(string username, IPeer peer)
        {
            Username = username;
            ClientPeer = peer;
        }

        public string Username { get; private set; }

        public IPeer ClientPeer { get; set; }
    }
}
