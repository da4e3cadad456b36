// Stand-in for Barebones.MasterServer.MsfProfilesServer (Barebones Master Server Framework): fills a
// game server's copy of a user's profile from the master. A shell until the master stand-in exists.
using System;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class MsfProfilesServer
    {
        private readonly IClientSocket connection;

        public MsfProfilesServer(IClientSocket connection)
        {
            this.connection = connection;
        }

        public void FillProfileValues(ObservableServerProfile profile, SuccessCallback callback)
        {
            throw new NotImplementedException();
        }
    }
}
