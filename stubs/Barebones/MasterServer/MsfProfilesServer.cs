// Stand-in for Barebones.MasterServer.MsfProfilesServer (Barebones Master Server Framework): fills a
// game server's copy of a user's profile from the master (the connection must belong to a game
// server whose room is registered). From then on each property that the game server sets is sent
// back to the master, which keeps it and passes it on to the profile's owner.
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
            connection.SendMessage(MsfOpCodes.FillServerProfile, new ValuesPacket(profile.Username), (status, response) =>
            {
                string error = MsfAuthClient.ErrorOf(status, response);
                if (error != null)
                {
                    callback(false, error);
                    return;
                }
                response.Deserialize(new ValuesPacket()).ApplyTo(profile);
                profile.DirtyProperties.Clear();
                profile.PropertyUpdated += (key, property) => SendUpdate(profile);
                callback(true, null);
            });
        }

        private void SendUpdate(ObservableServerProfile profile)
        {
            ValuesPacket update = ValuesPacket.FromProperties(profile.DirtyProperties);
            profile.DirtyProperties.Clear();
            update.Values.Insert(0, profile.Username);
            connection.SendMessage(MsfOpCodes.ServerProfileUpdate, update);
        }
    }
}
