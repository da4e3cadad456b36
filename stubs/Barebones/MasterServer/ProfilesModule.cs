// Stand-in for Barebones.MasterServer.ProfilesModule (the game's modified Barebones Master Server
// Framework): the master's module that holds the loaded profiles by username (for the master's life)
// and makes a new one with ProfileFactory the first time a logged-in client asks for its profile.
// Each frame the properties that server code has set are sent to the client that owns the profile.
using System.Collections.Generic;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class ProfilesModule : ServerModuleBehaviour
    {
        private readonly Dictionary<string, ObservableServerProfile> profiles = new Dictionary<string, ObservableServerProfile>();
        private MasterServerBehaviour master;

        public Dictionary<string, ObservableServerProfile> Profiles
        {
            get { return profiles; }
        }

        public ProfileFactory ProfileFactory { get; set; }

        internal override void Initialize(MasterServerBehaviour master)
        {
            this.master = master;
            master.SetHandler(MsfOpCodes.GetProfileValues, HandleGetProfileValues);
        }

        private void HandleGetProfileValues(IIncommingMessage message)
        {
            string username = master.GetUsername(message.Peer);
            if (username == null)
            {
                message.Respond("You must be logged in", ResponseStatus.Failed);
                return;
            }
            ObservableServerProfile profile;
            if (!profiles.TryGetValue(username, out profile))
            {
                profile = ProfileFactory(username, message.Peer);
                profiles[username] = profile;
            }
            profile.ClientPeer = message.Peer;
            profile.DirtyProperties.Clear();
            message.Respond(ValuesPacket.FromProperties(profile), ResponseStatus.Success);
        }

        private void Update()
        {
            if (master == null)
            {
                return;
            }
            foreach (ObservableServerProfile profile in profiles.Values)
            {
                if (profile.DirtyProperties.Count == 0)
                {
                    continue;
                }
                ValuesPacket update = ValuesPacket.FromProperties(profile.DirtyProperties);
                profile.DirtyProperties.Clear();
                if (profile.ClientPeer != null && master.GetUsername(profile.ClientPeer) == profile.Username)
                {
                    profile.ClientPeer.SendMessage(MsfOpCodes.ProfileUpdate, update);
                }
            }
        }
    }
}
