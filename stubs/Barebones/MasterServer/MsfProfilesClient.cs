// Stand-in for Barebones.MasterServer.MsfProfilesClient (Barebones Master Server Framework): fetches
// the logged-in user's profile. A shell until the master stand-in exists.
using System;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class MsfProfilesClient
    {
        private readonly IClientSocket connection;

        public MsfProfilesClient(IClientSocket connection)
        {
            this.connection = connection;
        }

        public void GetProfileValues(ObservableProfile profile, SuccessCallback callback)
        {
            throw new NotImplementedException();
        }
    }
}
