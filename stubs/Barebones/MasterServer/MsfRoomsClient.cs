// Stand-in for Barebones.MasterServer.MsfRoomsClient (Barebones Master Server Framework): asks for
// access to a room. A shell until the master stand-in exists.
using System;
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
            throw new NotImplementedException();
        }
    }
}
