// Stand-in for Barebones.MasterServer.MsfSpawnersClient (Barebones Master Server Framework): asks the
// master to start a game server (SpawnersModule). The request's controller follows the status that
// the master sends when the spawn is finalized or aborted.
using System.Collections.Generic;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class MsfSpawnersClient
    {
        public delegate void FinalizationDataHandler(Dictionary<string, string> data, string error);

        private readonly IClientSocket connection;
        private readonly Dictionary<int, SpawnRequestController> requests = new Dictionary<int, SpawnRequestController>();

        public MsfSpawnersClient(IClientSocket connection)
        {
            this.connection = connection;
            connection.Connected += () => connection.Peer.MessageReceived += OnMessage;
        }

        /// <summary>
        /// The region argument is ignored in this stub; Barebones sends it with the options so that
        /// the master can pick a spawner of that region.
        /// </summary>
        public void RequestSpawn(Dictionary<string, string> options, string region, ClientSpawnRequestCallback callback)
        {
            connection.SendMessage(MsfOpCodes.RequestSpawn, ValuesPacket.FromDictionary(options), (status, response) =>
            {
                string error = MsfAuthClient.ErrorOf(status, response);
                if (error != null)
                {
                    callback(null, error);
                    return;
                }
                SpawnRequestController controller = new SpawnRequestController(int.Parse(response.AsString()), connection);
                requests[controller.SpawnId] = controller;
                callback(controller, null);
            });
        }

        private void OnMessage(IIncommingMessage message)
        {
            if (message.OpCode != MsfOpCodes.SpawnStatusChange)
            {
                return;
            }
            ValuesPacket change = message.Deserialize(new ValuesPacket());
            SpawnRequestController controller;
            if (requests.TryGetValue(int.Parse(change[0]), out controller))
            {
                controller.Status = (SpawnStatus)int.Parse(change[1]);
                if (controller.Status != SpawnStatus.Starting)
                {
                    requests.Remove(controller.SpawnId);
                }
            }
        }
    }
}
