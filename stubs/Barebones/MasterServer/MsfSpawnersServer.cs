// Stand-in for Barebones.MasterServer.MsfSpawnersServer (Barebones Master Server Framework): a spawned
// game server tells the master (SpawnersModule) that it is ready, with the data that the requesting
// client gets (such as MsfDictKeys.RoomId).
using System.Collections.Generic;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class MsfSpawnersServer
    {
        private readonly IClientSocket connection;

        public MsfSpawnersServer(IClientSocket connection)
        {
            this.connection = connection;
        }

        public void FinalizeSpawnedProcess(int spawnId, Dictionary<string, string> finalizationData, SuccessCallback callback)
        {
            ValuesPacket packet = ValuesPacket.FromDictionary(finalizationData);
            packet.Values.Insert(0, spawnId.ToString());
            connection.SendMessage(MsfOpCodes.FinalizeSpawn, packet, (status, response) =>
            {
                string error = MsfAuthClient.ErrorOf(status, response);
                callback(error == null, error);
            });
        }
    }
}
