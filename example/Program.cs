using System;

namespace Example
{
    // The start program: `example MODE [--option value ...]`. Each mode is a class of its own.
    public static class Program
    {
        public static int Main(string[] args)
        {
            Options options = new Options(args);
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "client":
                    return Client.Run(options);
                case "master":
                    return Master.Run(options);
                case "game-server":
                    return Match.Run(options);
                case "car":
                    CarScene.Run(args);
                    return 0;
                default:
                    Console.Error.WriteLine("usage: example client [--master IP] [--master-port PORT] [--www-port PORT] [--game-folder DIR] [--update-url URL] [--public-ip-url URL] [--device-id ID]\n       example master [--port PORT] [--www-port PORT] [--public-ip-url URL]\n       example game-server --port P [--master IP] [--master-port N] [--spawn-id ID] [--room-ip IP] [--room-name NAME] [--max-players N] [--map MAP] [--scene Level0]\n       example car");
                    return 2;
            }
        }
    }
}
