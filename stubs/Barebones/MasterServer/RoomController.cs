// Stand-in for Barebones.MasterServer.RoomController (Barebones Master Server Framework): a game
// server's handle on the room it registered with the master. The room lasts as long as the game
// server's connection to the master.
namespace Barebones.MasterServer
{
    public class RoomController
    {
        internal RoomController(int roomId, RoomOptions options)
        {
            RoomId = roomId;
            Options = options;
        }

        public int RoomId { get; private set; }
        public RoomOptions Options { get; private set; }
    }
}
