// Stand-in for Barebones.MasterServer.MsfServer (Barebones Master Server Framework): the services of
// the master for game servers.
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class MsfServer
    {
        public MsfServer(IClientSocket connection)
        {
            Profiles = new MsfProfilesServer(connection);
            Rooms = new MsfRoomsServer(connection);
            Spawners = new MsfSpawnersServer(connection);
        }

        public MsfProfilesServer Profiles { get; private set; }
        public MsfRoomsServer Rooms { get; private set; }
        public MsfSpawnersServer Spawners { get; private set; }
    }
}
