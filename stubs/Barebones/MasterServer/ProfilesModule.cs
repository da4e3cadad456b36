// Stand-in for Barebones.MasterServer.ProfilesModule (the game's modified Barebones Master Server
// Framework): the master's module that holds the loaded profiles by username and makes new ones
// with ProfileFactory.
using System.Collections.Generic;

namespace Barebones.MasterServer
{
    public class ProfilesModule : ServerModuleBehaviour
    {
        private readonly Dictionary<string, ObservableServerProfile> profiles = new Dictionary<string, ObservableServerProfile>();

        public Dictionary<string, ObservableServerProfile> Profiles
        {
            get { return profiles; }
        }

        public ProfileFactory ProfileFactory { get; set; }
    }
}
