// Stand-in for Barebones.MasterServer.MsfRoomsServer (Barebones Master Server Framework): a game
// server registers its room with the master (RoomsModule), which lists it until the connection ends.
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class MsfRoomsServer
    {
        private readonly IClientSocket connection;

        public MsfRoomsServer(IClientSocket connection)
        {
            this.connection = connection;
        }

        public void RegisterRoom(RoomOptions options, RoomCreationCallback callback)
        {
            connection.SendMessage(MsfOpCodes.RegisterRoom, options, (status, response) =>
            {
                string error = MsfAuthClient.ErrorOf(status, response);
                callback(error == null ? new RoomController(int.Parse(response.AsString()), options) : null, error);
            });
        }
    }
}
