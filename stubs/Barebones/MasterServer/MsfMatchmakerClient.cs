// Stand-in for Barebones.MasterServer.MsfMatchmakerClient (Barebones Master Server Framework): lists
// the games. A shell until the master stand-in exists.
using System;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class MsfMatchmakerClient
    {
        private readonly IClientSocket connection;

        public MsfMatchmakerClient(IClientSocket connection)
        {
            this.connection = connection;
        }

        public void FindGames(FindGamesCallback callback)
        {
            throw new NotImplementedException();
        }
    }
}
