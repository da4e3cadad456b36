// Stand-in for Barebones.MasterServer.SpawnRequestController (Barebones Master Server Framework): a
// client's running spawn request; once it is Finalized the master hands out the data that the game
// server finalized it with.
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class SpawnRequestController
    {
        private readonly IClientSocket connection;

        internal SpawnRequestController(int spawnId, IClientSocket connection)
        {
            SpawnId = spawnId;
            this.connection = connection;
            Status = SpawnStatus.Starting;
        }

        public int SpawnId { get; private set; }

        public SpawnStatus Status { get; internal set; }

        public void GetFinalizationData(MsfSpawnersClient.FinalizationDataHandler handler)
        {
            connection.SendMessage(MsfOpCodes.GetFinalizationData, new ValuesPacket(SpawnId.ToString()), (status, response) =>
            {
                string error = MsfAuthClient.ErrorOf(status, response);
                if (error != null)
                {
                    handler(null, error);
                    return;
                }
                handler(response.Deserialize(new ValuesPacket()).ToDictionary(), null);
            });
        }
    }
}
