// Stand-in for Barebones.MasterServer.ProfilesModule (the game's modified Barebones Master Server
// Framework): the master's module that holds the loaded profiles by username (for the master's life)
// and makes a new one with ProfileFactory the first time a logged-in client asks for its profile.
// Each frame the properties that server code has set are sent to the client that owns the profile.
// A game server whose room is registered (RoomsModule) may fill a server profile by username and
// set its properties (Msf.Server.Profiles); they are kept here and reach the owner the same way.
using System.Collections.Generic;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class ProfilesModule : ServerModuleBehaviour
    {
        private readonly Dictionary<string, ObservableServerProfile> profiles = new Dictionary<string, ObservableServerProfile>();
        private MasterServerBehaviour master;
        private RoomsModule rooms;

        public Dictionary<string, ObservableServerProfile> Profiles
        {
            get { return profiles; }
        }

        public ProfileFactory ProfileFactory { get; set; }

        internal override void Initialize(MasterServerBehaviour master)
        {
            this.master = master;
            master.SetHandler(MsfOpCodes.GetProfileValues, HandleGetProfileValues);
            master.SetHandler(MsfOpCodes.FillServerProfile, HandleFillServerProfile);
            master.SetHandler(MsfOpCodes.ServerProfileUpdate, HandleServerProfileUpdate);
            rooms = FindObjectOfType<RoomsModule>();
        }

        private void HandleFillServerProfile(IIncommingMessage message)
        {
            string username = message.Deserialize(new ValuesPacket())[0];
            if (rooms == null || !rooms.IsRoomPeer(message.Peer) || string.IsNullOrEmpty(username))
            {
                message.Respond("Only a game server with a room may load profiles", ResponseStatus.Failed);
                return;
            }
            ObservableServerProfile profile;
            if (!profiles.TryGetValue(username, out profile))
            {
                profile = ProfileFactory(username, null);
                profiles[username] = profile;
            }
            message.Respond(ValuesPacket.FromProperties(profile), ResponseStatus.Success);
        }

        private void HandleServerProfileUpdate(IIncommingMessage message)
        {
            ValuesPacket update = message.Deserialize(new ValuesPacket());
            ObservableServerProfile profile;
            if (rooms == null || !rooms.IsRoomPeer(message.Peer) || update[0] == null || !profiles.TryGetValue(update[0], out profile))
            {
                return;
            }
            update.Values.RemoveAt(0);
            update.ApplyTo(profile);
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
