// Stand-in for the callback delegates of Barebones.MasterServer (Barebones Master Server Framework).
// In each, an error that is null or empty means success.
using System.Collections.Generic;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public delegate void SuccessCallback(bool isSuccessful, string error);

    public delegate void FindGamesCallback(List<GameInfoPacket> games);

    public delegate void ClientSpawnRequestCallback(SpawnRequestController controller, string error);

    public delegate void RoomAccessCallback(RoomAccessPacket access, string error);

    public delegate void RoomCreationCallback(RoomController controller, string error);

    public delegate ObservableServerProfile ProfileFactory(string username, IPeer clientPeer);
}
