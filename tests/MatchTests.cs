/*
 * Runs whole matches inside the test process. Each test first clears the shared static tables with
 * Fresh. StartMaster brings up a master, and StartGameServer adds the level as a game server on
 * top of it. A JoiningClient then connects, and Run steps the engine until the expected state
 * appears or the time runs out. Every listener gets its own loopback port from FreePort. The
 * master keeps each profile as a JSON string, and MasterProfile reads it back with the same
 * type-tagged settings used to write it, so tests can check what the server saved.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Barebones.MasterServer;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

// The match. The game's singletons allow one match scene per process:
// the server-side tests build the master and the level as a game server in this process and join with a
// UNet client like the game client's; the client-side test builds the master and the menu here and lets the
// master's spawner start `example game-server` as a child process.
public class MatchTests
{
    /// <summary>
    /// TypeNameHandling.All embeds type names in the JSON and reads them back. The
    /// registered-player test writes a profile with these settings and MasterProfile reads profiles
    /// with them, so both sides agree on the types.
    /// </summary>
    static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

    // The client half of a UNet connection: asks for a player with the extra message, as GameNetworkManager
    // does, and spawns a bare copy of the player.
    internal class JoiningClient : NetworkManager
    {
        /// <summary>
        /// The request is read only in OnClientConnect, which fires on a later engine frame. A test
        /// can therefore still change isGuest or index after Join has returned.
        /// </summary>
        public CustomMessage.CharacterRequestClient request;

        public override void OnClientConnect(NetworkConnection conn)
        {
            // Player controller id 0 is added with the request as the extra message; the server
            // uses it to pick the username, slot and guest handling.
            ClientScene.AddPlayer(conn, 0, request);
        }
    }

    internal static bool Run(Func<bool> done, int seconds = 15)
    {
        // The engine steps in 0.02 s frames, 50 per second. The default 15 seconds allows at most
        // 750 frames before RunUntil gives up, and callers assert on the result.
        return EngineLoop.RunUntil(done, 0.02f, seconds * 50, true);
    }

    internal static int FreePort()
    {
        // Port 0 lets the OS choose any free loopback port. The listener is stopped at once, so
        // the component that binds the returned number can take it.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    internal static void Fresh()
    {
        // The tables below are static, so they outlive a test. Without clearing them, checks such
        // as PlayersByCUID.Count == 1 would also count players from earlier tests.
        EngineLoop.Reset();
        GameNetworkManager.IsServer = false;
        // Casting to the non-generic IDictionary lets one loop clear tables with different key and
        // value types.
        foreach (System.Collections.IDictionary d in new System.Collections.IDictionary[]
        {
            GameNetworkManager.ConnectionsByNetID, GameNetworkManager.CharactersByNetID, GameNetworkManager.CharactersByGUID,
            GameNetworkManager.ProfilesByGUID, GameNetworkManager.PlayersByNetID, GameNetworkManager.GUIDsByID,
            GameNetworkManager.NetIDByConnID, GameController.PlayersByCUID, GameController.HumansByCUID, GameController.ItemsByUID,
            GameClient.LiveControllers
        })
        {
            d.Clear();
        }
        UnitHuman.LocalPlayer = null;
        // ClearProfileData is called only when a GameClient object exists.
        if (GameClient.instance)
        {
            GameClient.ClearProfileData();
        }
        // Drops any master connection left open by an earlier test.
        Msf.Connection.Disconnect();
    }

    // The master scene with the match modules, kept across scene loads; returns its port.
    internal static int StartMaster()
    {
        // The port is picked before Build so the build closure can capture it and the method can
        // return it.
        int port = FreePort();
        EngineLoop.Build(() =>
        {
            GameObject master = new GameObject("MasterServer");
            master.AddComponent<MasterServerBehaviour>().Port = port;
            master.AddComponent<ProfilesModule>();
            master.AddComponent<RoomsModule>();
            SpawnersModule spawners = master.AddComponent<SpawnersModule>();
            // Spawned game servers run the assembly that holds Example.Match.
            spawners.ExecutablePath = typeof(Example.Match).Assembly.Location;
            // The spawner gets a free port of its own as the first port it hands out.
            spawners.FirstPort = FreePort();
            GameServer server = new GameObject("GameServer").AddComponent<GameServer>();
            // The private db field is filled through reflection with the loaded database asset.
            typeof(GameServer).GetField("db", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(server, DatabaseAsset.Load());
            // Both objects survive scene loads, which the client test needs when it moves from the
            // menu to Level0 and back.
            UnityEngine.Object.DontDestroyOnLoad(master);
            UnityEngine.Object.DontDestroyOnLoad(server.gameObject);
        });
        return port;
    }

    // The master and the level as a game server on a free port, its room registered.
    internal static int StartGameServer()
    {
        int masterPort = StartMaster();
        int port = FreePort();
        // The master port and server mode are set before the level is built, so the build sees
        // them.
        Example.Scenes.MasterPort = masterPort;
        Example.Match.IsServer = true;
        EngineLoop.Build(Example.Match.Level0);
        // Port and spawn id go to the spawner manager instance that the build created.
        GameSpawnerManager.instance.port = port;
        GameSpawnerManager.instance.spawnId = -1;
        // Waits until the room is registered, so a following Join has a server to reach.
        Assert.True(Run(() => GameSpawnerManager.Room != null));
        return port;
    }

    internal static JoiningClient Join(int port, string username)
    {
        JoiningClient client = new GameObject("JoiningClient").AddComponent<JoiningClient>();
        // A bare prefab carrying only a NetworkIdentity is enough for UNet to spawn the player on
        // this side.
        client.playerPrefab = EngineLoop.NewPrefab("BarePlayer");
        client.playerPrefab.AddComponent<NetworkIdentity>();
        // A new GUID is made for every join, so two joins never share one.
        client.request = new CustomMessage.CharacterRequestClient { username = username, index = 0, guid = Guid.NewGuid().ToString(), isGuest = true };
        client.networkAddress = "127.0.0.1";
        client.networkPort = port;
        client.StartClient();
        return client;
    }

    internal static Profile MasterProfile(string username)
    {
        // Profiles are keyed by username. The method returns null until the server has pushed a
        // profile, which is why Run conditions check for null first.
        ProfilesModule profiles = UnityEngine.Object.FindObjectOfType<ProfilesModule>();
        ObservableServerProfile profile;
        if (!profiles.Profiles.TryGetValue(username, out profile))
        {
            return null;
        }
        // Property 0 holds the whole profile as a JSON string.
        return JsonConvert.DeserializeObject<Profile>(profile.GetProperty<ObservableString>(0).Value, Settings);
    }

    [Fact]
    public void AJoiningGuestGetsACharacterACUIDAndTheAverageLevel()
    {
        Fresh();
        int port = StartGameServer();
        Join(port, "Guest-11111");
        Assert.True(Run(() => GameController.PlayersByCUID.Count == 1));

        UnitPlayer player = new List<UnitPlayer>(GameController.PlayersByCUID.Values)[0];
        // The first player's CUID must lie between 100 and 998 inclusive.
        Assert.InRange(player.CUID, 100, 998);
        Assert.Same(player, GameController.HumansByCUID[player.CUID]);
        Assert.Same(player, GameNetworkManager.PlayersByNetID[player.netID]);
        Assert.Equal("Guest-11111", player.charLive.name);
        Assert.Same(player, player.charLive.cont);
        Assert.True(player.isReady);
        Assert.Contains(player.charLive, GameController.Teams[0].list);
        // With one player in the match, the average level is that player's own level.
        Assert.Equal(player.charLive.lvl, GameController.AveragePlayerLevel);
        Assert.Equal(player.charLive.liveStats.MaxHealth, player.charLive.liveStats.CurrentHealth);
        // The guest's new character with its starting package went back to the master.
        Assert.True(Run(() => MasterProfile("Guest-11111") != null && MasterProfile("Guest-11111").characters.Count == 1));
        // The starting package must contain an item with hash id 4301.
        Assert.Contains(MasterProfile("Guest-11111").characters[0].inventory, item => item.hashID == 4301);
    }

    [Fact]
    public void ARegisteredPlayerJoinsWithTheCharacterOfTheChosenSlot()
    {
        Fresh();
        int port = StartGameServer();
        Profile profile = new Profile("bob");
        GameController.DB.createNewCharacterInProfile(profile, 0, "First");
        GameController.DB.createNewCharacterInProfile(profile, 1, "Second");
        ObservableServerProfile stored = new ObservableServerProfile("bob");
        stored.Add(new ObservableString(0, JsonConvert.SerializeObject(profile, Settings)));
        UnityEngine.Object.FindObjectOfType<ProfilesModule>().Profiles["bob"] = stored;

        JoiningClient client = Join(port, "bob");
        // These fields are changed after Join but before the connection comes up, so the server
        // receives a registered request for slot 1.
        client.request.isGuest = false;
        client.request.index = 1;
        Assert.True(Run(() => GameController.PlayersByCUID.Count == 1));

        UnitPlayer player = new List<UnitPlayer>(GameController.PlayersByCUID.Values)[0];
        Assert.Equal("Second", player.charLive.name);
        // dbID 1 matches the slot index 1 that was asked for.
        Assert.Equal(1, player.charLive.dbID);
        // Joining does not add or drop a character: the stored profile still holds both.
        Assert.Equal(2, MasterProfile("bob").characters.Count);
    }

    [Fact]
    public void TwoPlayersGetTheirOwnCUIDsAndTheAverageOfTheirLevels()
    {
        Fresh();
        int port = StartGameServer();
        Join(port, "Guest-55555");
        Assert.True(Run(() => GameController.PlayersByCUID.Count == 1));
        UnitPlayer first = new List<UnitPlayer>(GameController.PlayersByCUID.Values)[0];
        // The first level is raised to 4 before the second join, so the average computed at that
        // join uses it.
        first.charLive.lvl = 4;

        Join(port, "Guest-66666");
        Assert.True(Run(() => GameController.PlayersByCUID.Count == 2));

        List<UnitPlayer> players = new List<UnitPlayer>(GameController.PlayersByCUID.Values);
        Assert.NotEqual(players[0].CUID, players[1].CUID);
        Assert.Equal(2, GameNetworkManager.ConnectionsByNetID.Count);
        // The average is an integer division: levels 4 and 1 give 2, levels 4 and 3 give 3.
        UnitPlayer second = players[0] == first ? players[1] : players[0];
        Assert.Equal((4 + second.charLive.lvl) / 2, GameController.AveragePlayerLevel);
    }

    [Fact]
    public void CashChangedInPlayIsSavedToTheMaster()
    {
        Fresh();
        int port = StartGameServer();
        Join(port, "Guest-22222");
        Assert.True(Run(() => GameController.PlayersByCUID.Count == 1));
        string netID = new List<string>(GameNetworkManager.PlayersByNetID.Keys)[0];
        // The starting cash is read before the change, so the expected saved value is cash + 75.
        float cash = GameNetworkManager.GetCash(netID);

        // AdjustCash reports success with true for a known net id.
        Assert.True(GameNetworkManager.AdjustCash(netID, 75f));

        Assert.True(Run(() => MasterProfile("Guest-22222") != null && MasterProfile("Guest-22222").cash == cash + 75f));
    }

    [Fact]
    public void WhenTheLastPlayerLeavesTheServerSavesAndEnds()
    {
        Fresh();
        int port = StartGameServer();
        JoiningClient client = Join(port, "Guest-33333");
        Assert.True(Run(() => GameController.PlayersByCUID.Count == 1));
        UnitPlayer player = new List<UnitPlayer>(GameController.PlayersByCUID.Values)[0];

        // Stopping the only client leaves the server with no players.
        client.StopClient();

        // The server asks to quit once the last player has gone, and its tables are empty by the
        // time it does.
        Assert.True(Run(() => Application.quitRequested));
        Assert.Empty(GameController.PlayersByCUID);
        Assert.DoesNotContain(player.CUID, GameController.HumansByCUID.Keys);
        Assert.Empty(GameNetworkManager.ConnectionsByNetID);
        Assert.Empty(GameNetworkManager.ProfilesByGUID);
        Assert.DoesNotContain(player.charLive, GameController.Teams[0].list);
        // The quit flag is reset so later tests don't start with it already raised.
        Application.quitRequested = false;
        // A destroyed Unity object compares as false, so this waits until the player object is
        // destroyed.
        Assert.True(Run(() => !player));
    }

    [Fact]
    public void TheServerStreamsAJoiningPlayersPositionInChunks()
    {
        Fresh();
        int port = StartGameServer();
        JoiningClient client = Join(port, "Guest-44444");
        Assert.True(Run(() => GameController.PlayersByCUID.Count == 1));
        UnitPlayer player = new List<UnitPlayer>(GameController.PlayersByCUID.Values)[0];
        string chunk = null;
        // Keeps the value of the last StringMessage received with message id 99 on the client
        // connection.
        client.client.RegisterHandler(99, msg => chunk = msg.ReadMessage<UnityEngine.Networking.NetworkSystem.StringMessage>().value);

        // The player moves on the server: its new position goes out in the next character chunk.
        player.agent.Warp(new Vector3(3f, 0f, 4f));
        // The NavMesh agent is warped and the transform is set to the same point, so both agree on
        // the new position.
        player.transform.position = new Vector3(3f, 0f, 4f);

        Assert.True(Run(() => chunk != null && chunk.Contains(SerializedIDs.Char + ";" + player.CUID + ":")));
        // The chunk must have exactly two '~'-separated parts. The first must parse as an integer,
        // because int.Parse throws and fails the test otherwise.
        string[] parts = chunk.Split('~');
        Assert.Equal(2, parts.Length);
        int.Parse(parts[0]);
        // The second part carries the position 3,0,4 followed by '^'.
        Assert.Contains(SerializedIDs.CharPositionRotationAndTime + ";3,0,4^", parts[1]);
    }

    [Fact]
    public void PlayStartsAMatchServerAndTheClientEntersLevel0WithItsCharacter()
    {
        Fresh();
        int masterPort = StartMaster();
        Example.Scenes.MasterPort = masterPort;
        Example.Scenes.WwwPort = FreePort();
        Example.Match.IsServer = false;
        // Registering scene indices and names lets the menu and the match load each other by name.
        SceneManager.RegisterScene(1, "Client", Example.Scenes.Menu);
        SceneManager.RegisterScene(2, "Level0", Example.Match.Level0);
        EngineLoop.Build(Example.Scenes.Menu);
        Assert.True(Run(() => Msf.Connection.IsConnected));
        // loginAsGuest is private, so it is invoked through reflection on the menu instance.
        typeof(GameMenu).GetMethod("loginAsGuest", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(GameMenu.instance, null);
        Assert.True(Run(() => GameClient.instance.currentProfile != null && GameClient.CurrentProfile.username != null));

        GameMenu.instance._startGame();

        // Allows 30 seconds, because the spawner has to start the game server as a child process
        // first.
        Assert.True(Run(() => SceneManager.GetActiveScene().name == "Level0", 30));
        // A CUID of -1 means the server has not assigned one yet.
        Assert.True(Run(() => UnitHuman.LocalPlayer != null && UnitHuman.LocalPlayer.CUID != -1, 20));
        UnitPlayer local = UnitHuman.LocalPlayer;
        Assert.True(local.isLocalPlayer);
        Assert.Same(local, GameController.HumansByCUID[local.CUID]);
        // The set-up asked for the inventory and got it back; the camera follows the player.
        Assert.True(Run(() => UIInventory.Inventory.Count > 0));
        Assert.Contains(UIInventory.Inventory, item => item.hashID == 4301);
        Assert.Same(local.transform, CameraFollow.Target);
        Assert.Single(GameClient.CurrentProfile.characters);
        // Logging out leaves the match for the menu.
        GameMenuLevel.Quit();
        Assert.True(Run(() => SceneManager.GetActiveScene().name == "Client"));
        // Leaving the match drops every live controller on the client.
        Assert.Empty(GameClient.LiveControllers);
    }

    [Fact]
    public void TheServerBrowserOnlyGoesBackToTheMenu()
    {
        Fresh();
        // No master is built, so nothing listens on this port.
        Example.Scenes.MasterPort = FreePort();
        Example.Scenes.WwwPort = FreePort();
        EngineLoop.Build(Example.Scenes.Menu);
        MenuStep(20);
        UIJoin.Show();
        MenuStep(50);
        Assert.True(UIJoin.instance.isVisible);
        // RunFunction is private, so the Refresh and Hide buttons are pressed through reflection.
        typeof(UIJoin).GetMethod("RunFunction", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(UIJoin.instance, new object[] { "Refresh" });
        typeof(UIJoin).GetMethod("RunFunction", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(UIJoin.instance, new object[] { "Hide" });
        MenuStep(100);
        Assert.False(UIJoin.instance.isVisible);
    }

    static void MenuStep(int frames)
    {
        // Unlike Run, this steps a fixed number of 0.02 s frames with no condition to stop early.
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.Frame(0.02f);
        }
    }
}
