// Stand-in for Barebones.MasterServer.MsfMatchmakerClient (Barebones Master Server Framework): lists
// the games, the rooms registered with the master (RoomsModule). On an error the list is empty.
using System.Collections.Generic;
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
            connection.SendMessage(MsfOpCodes.FindGames, new ValuesPacket(), (status, response) =>
            {
                List<GameInfoPacket> games = new List<GameInfoPacket>();
                if (status == ResponseStatus.Success)
                {
                    ValuesPacket list = response.Deserialize(new ValuesPacket());
                    for (int i = 0; i + 2 < list.Values.Count; i += 3)
                    {
                        games.Add(new GameInfoPacket { Id = int.Parse(list[i]), OnlinePlayers = int.Parse(list[i + 1]), MaxPlayers = int.Parse(list[i + 2]) });
                    }
                }
                callback(games);
            });
        }
    }
}
