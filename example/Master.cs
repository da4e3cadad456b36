using System.Reflection;
using Barebones.MasterServer;
using UnityEngine;

namespace Example
{
    // `example master [--port PORT] [--www-port PORT] [--public-ip-url URL]`: the master scene (the
    // master-server stand-in with ProfilesModule, the game's GameServer, whose gateway listens on
    // 49198, and GameWWW, whose listener takes the payment notifications for PaymentCore), run until
    // `quit` on standard input or until killed. The master's lines (log-ins, the e-mails' codes) go
    // to standard output.
    public static class Master
    {
        public static int Run(Options options)
        {
            int port = options.Get("port", 5000);
            Scenes.MasterWwwPort = options.Get("www-port", 49200);
            Scenes.PublicIpUrl = options.Get("public-ip-url", string.Empty);
            EngineLoop.Build(() => Scenes.Master(port));
            Terminal.Run(false);
            return 0;
        }
    }

    public static partial class Scenes
    {
        public static int MasterWwwPort = 49200;

        public static void Master(int port)
        {
            GameObject master = new GameObject("MasterServer");
            master.AddComponent<MasterServerBehaviour>().Port = port;
            master.AddComponent<ProfilesModule>();
            master.AddComponent<RoomsModule>();
            master.AddComponent<SpawnersModule>();
            GameServer server = new GameObject("GameServer").AddComponent<GameServer>();
            typeof(GameServer).GetField("db", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(server, DatabaseAsset.Load());
            GameWWW www = server.gameObject.AddComponent<GameWWW>();
            www.port = MasterWwwPort;
            www.publicIPAddress = PublicIpUrl;
            server.gameObject.AddComponent<PaymentCore>();
        }
    }
}
