// Stand-in for Barebones.MasterServer.SpawnRequestController (Barebones Master Server Framework): a
// client's running spawn request. A shell until the master stand-in exists.
using System;

namespace Barebones.MasterServer
{
    public class SpawnRequestController
    {
        public SpawnStatus Status { get; private set; }

        public void GetFinalizationData(MsfSpawnersClient.FinalizationDataHandler handler)
        {
            throw new NotImplementedException();
        }
    }
}
