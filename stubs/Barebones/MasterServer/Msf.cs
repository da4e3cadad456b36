// Stand-in for Barebones.MasterServer.Msf (Barebones Master Server Framework): the static entry to
// the connection to the master and to the client and server services that use it.
using Barebones.Networking;

namespace Barebones.MasterServer
{
    public class Msf
    {
        static Msf()
        {
            Connection = new ClientSocketUnet();
            Client = new MsfClient(Connection);
            Server = new MsfServer(Connection);
        }

        public static IClientSocket Connection { get; private set; }
        public static MsfClient Client { get; private set; }
        public static MsfServer Server { get; private set; }
    }
}
