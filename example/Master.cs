using System.Reflection;
using Barebones.MasterServer;
using UnityEngine;

namespace Example
{
    // `example master [--port PORT]`: the master scene (the master-server stand-in with ProfilesModule
    // and the game's GameServer, whose gateway listens on 49198), run until `quit` on standard input
    // or until killed. The master's lines (log-ins, the e-mails' codes) go to standard output.
    public static class Master
    {
        public static int Run(Options options)
        {
            int port = options.Get("port", 5000);
            EngineLoop.Build(() => Scenes.Master(port));
            Terminal.Run(false);
            return 0;
        }
    }

    public static partial class Scenes
    {
        public static void Master(int port)
        {
            GameObject master = new GameObject("MasterServer");
            master.AddComponent<MasterServerBehaviour>().Port = port;
            master.AddComponent<ProfilesModule>();
            master.AddComponent<RoomsModule>();
            master.AddComponent<SpawnersModule>();
            GameServer server = new GameObject("GameServer").AddComponent<GameServer>();
            typeof(GameServer).GetField("db", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(server, DatabaseAsset.Load());
        }
    }
}
