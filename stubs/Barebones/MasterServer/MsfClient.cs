// Stand-in for Barebones.MasterServer.MsfClient (Barebones Master Server Framework): the client
// services of the master.
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class MsfClient
    {
        public MsfClient(IClientSocket connection)
        {
            Connection = connection;
            Auth = new MsfAuthClient(connection);
            Matchmaker = new MsfMatchmakerClient(connection);
            Profiles = new MsfProfilesClient(connection);
            Rooms = new MsfRoomsClient(connection);
            Spawners = new MsfSpawnersClient(connection);
        }

        public IClientSocket Connection { get; private set; }
        public MsfAuthClient Auth { get; private set; }
        public MsfMatchmakerClient Matchmaker { get; private set; }
        public MsfProfilesClient Profiles { get; private set; }
        public MsfRoomsClient Rooms { get; private set; }
        public MsfSpawnersClient Spawners { get; private set; }
    }
}
