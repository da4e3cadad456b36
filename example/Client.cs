using UnityEngine.SceneManagement;

namespace Example
{
    // `example client`: the launcher (index 0), whose PLAY loads the menu scene "Client" (index 1).
    public static class Client
    {
        public static int Run(Options options)
        {
            Scenes.MasterIp = options.Get("master", "127.0.0.1");
            Scenes.MasterPort = options.Get("master-port", 5000);
            Scenes.WwwPort = options.Get("www-port", 49199);
            Scenes.PublicIpUrl = options.Get("public-ip-url", string.Empty);
            Scenes.GameFolder = options.Get("game-folder", null);
            Scenes.UpdateUrl = options.Get("update-url", null);
            // The machine's device id (SystemInfo.deviceUniqueIdentifier), which admin chat commands carry.
            UnityEngine.SystemInfo.deviceUniqueIdentifier = options.Get("device-id", null);
            Scenes.Register();
            SceneManager.LoadScene(0);
            Terminal.Run(true);
            return 0;
        }
    }
}
