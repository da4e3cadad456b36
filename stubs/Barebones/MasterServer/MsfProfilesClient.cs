// Stand-in for Barebones.MasterServer.MsfProfilesClient (Barebones Master Server Framework): fetches
// the logged-in user's profile from the master and, from then on, applies the master's updates of it
// to that profile (the last one fetched), which raises its PropertyUpdated. Only ObservableString
// properties travel, the one kind the game uses.
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class MsfProfilesClient
    {
        private readonly IClientSocket connection;
        private ObservableProfile current;

        public MsfProfilesClient(IClientSocket connection)
        {
            this.connection = connection;
            connection.Connected += () => connection.Peer.MessageReceived += OnMessage;
        }

        public void GetProfileValues(ObservableProfile profile, SuccessCallback callback)
        {
            connection.SendMessage(MsfOpCodes.GetProfileValues, new ValuesPacket(), (status, response) =>
            {
                string error = MsfAuthClient.ErrorOf(status, response);
                if (error != null)
                {
                    callback(false, error);
                    return;
                }
                response.Deserialize(new ValuesPacket()).ApplyTo(profile);
                current = profile;
                callback(true, null);
            });
        }

        private void OnMessage(IIncommingMessage message)
        {
            if (message.OpCode == MsfOpCodes.ProfileUpdate && current != null)
            {
                message.Deserialize(new ValuesPacket()).ApplyTo(current);
            }
        }
    }
}
