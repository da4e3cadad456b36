// Stand-in for Barebones.MasterServer.MsfDictKeys (Barebones Master Server Framework): the keys of
// spawn options, finalization data and room properties.
namespace Barebones.MasterServer
{
    public class MsfDictKeys
    {
        public const string MaxPlayers = "maxPlayers";
        public const string RoomName = "roomName";
        public const string MapName = "map";
        public const string SceneName = "sceneName";
        public const string RoomId = "roomId";
    }
}
