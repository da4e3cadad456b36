// Stand-in for Barebones.MasterServer.MsfRoomsClient (Barebones Master Server Framework): asks the
// master (RoomsModule) for the access to a room: its address, port and properties.
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class MsfRoomsClient
    {
        private readonly IClientSocket connection;

        public MsfRoomsClient(IClientSocket connection)
        {
            this.connection = connection;
        }

        public void GetAccess(int roomId, RoomAccessCallback callback)
        {
            connection.SendMessage(MsfOpCodes.GetRoomAccess, new ValuesPacket(roomId.ToString()), (status, response) =>
            {
                string error = MsfAuthClient.ErrorOf(status, response);
                callback(error == null ? response.Deserialize(new RoomAccessPacket()) : null, error);
            });
        }
    }
}
