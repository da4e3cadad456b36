// Stand-in for Barebones.MasterServer.MsfSpawnersClient (Barebones Master Server Framework): asks the
// master to start a game server. A shell until the master stand-in exists.
using System;
using System.Collections.Generic;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class MsfSpawnersClient
    {
        public delegate void FinalizationDataHandler(Dictionary<string, string> data, string error);

        private readonly IClientSocket connection;

        public MsfSpawnersClient(IClientSocket connection)
        {
            this.connection = connection;
        }

        public void RequestSpawn(Dictionary<string, string> options, string region, ClientSpawnRequestCallback callback)
        {
            throw new NotImplementedException();
        }
    }
}
