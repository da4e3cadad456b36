/*
 * Tests the server side of character commands without the menu. StartMaster builds a master scene
 * on a free port, registers and logs a client in, loads its profile into an observable property
 * and opens a second socket to the game server on port 49198. Tests send add, rename and delete
 * messages over that socket, wait until the profile reports an update and then read it back from
 * property 0's JSON. A last test checks that a filled CharacterLive survives a JSON round trip.
 */
using System.Collections.Generic;
using System.Reflection;
using Barebones.MasterServer;
using Barebones.Networking;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

// Characters on the master side: a master scene (MasterServerBehaviour, ProfilesModule,
// GameServer with the Database from Assets/Database/Database.json), a logged-in client with its
// profile, and a gateway connection to GameServer like GameClient's, sending what GameMenu sends.
public class CharacterTests
{
    /// <summary>
    /// TypeNameHandling.All records each object's type, so subclasses such as WeaponLive come back
    /// as themselves, as the inventory assertions require.
    /// </summary>
    static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

    class Master
    {
        public ObservableProfile profile;
        public IClientSocket gateway;
        public string username;
        /// <summary>
        /// Counts PropertyUpdated events; the commands wait for it to rise before reading the
        /// profile.
        /// </summary>
        public int updates;

        public Profile Current
        {
            // Deserialises property 0 on every read, so each call reflects the latest update.
            get { return JsonConvert.DeserializeObject<Profile>(((ObservableString)profile.GetProperty(0)).Value, Settings); }
        }
    }

    /// <summary>
    /// Steps the engine loop until done holds and returns whether it did, which every caller
    /// asserts.
    /// </summary>
    static bool Run(System.Func<bool> done)
    {
        return EngineLoop.RunUntil(done, 0.01f, 1000, true);
    }

    static Master StartMaster(string username)
    {
        int port = MatchTests.FreePort();
        EngineLoop.Build(() =>
        {
            GameObject master = new GameObject("MasterServer");
            master.AddComponent<MasterServerBehaviour>().Port = port;
            master.AddComponent<ProfilesModule>();
            GameServer server = new GameObject("GameServer").AddComponent<GameServer>();
            // GameServer's db field is private, so reflection fills it with the database loaded
            // from the asset.
            typeof(GameServer).GetField("db", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(server, DatabaseAsset.Load());
        });
        Master m = new Master { username = username };

        // Connecting, registering and logging in are each awaited and asserted before the next
        // step.
        Msf.Connection.Connect("127.0.0.1", port);
        Assert.True(Run(() => Msf.Connection.IsConnected));
        bool? ok = null;
        Msf.Client.Auth.Register(new Dictionary<string, string> { { "username", username }, { "password", "password1" }, { "email", username + "@example.com" } },
            (success, error) => ok = success);
        Assert.True(Run(() => ok.HasValue) && ok.Value);
        ok = null;
        Msf.Client.Auth.LogIn(username, "password1", (info, error) => ok = error == null);
        Assert.True(Run(() => ok.HasValue) && ok.Value);

        m.profile = new ObservableProfile();
        // Property code 0 holds the profile JSON, empty until GetProfileValues fills it.
        m.profile.Add(new ObservableString(0, string.Empty));
        ok = null;
        Msf.Client.Profiles.GetProfileValues(m.profile, (success, error) => ok = success);
        Assert.True(Run(() => ok.HasValue) && ok.Value);
        // Hooked after the first fill, so updates counts only later changes.
        m.profile.PropertyUpdated += (code, property) => m.updates++;

        m.gateway = new ClientSocketUnet();
        m.gateway.Connect("127.0.0.1", 49198);
        Assert.True(Run(() => m.gateway.IsConnected));
        return m;
    }

    /// <summary>
    /// Sends AddCharacter with opcode 0 and the skin in charID, then waits for a profile update or
    /// any reply; a reply ends the wait and fails the test.
    /// </summary>
    static void Add(Master m, string name, int skin)
    {
        int before = m.updates;
        string refused = null;
        m.gateway.Peer.SendMessage(0, new CustomMessage.AddCharacter { username = m.username, charname = name, charID = skin },
            (status, response) => refused = status + ": " + response.AsString());
        Assert.True(Run(() => m.updates > before || refused != null));
        Assert.Null(refused);
    }

    [Fact]
    public void AddCharacterPutsItWithItsStarterKitInTheProfile()
    {
        EngineLoop.Reset();
        Master m = StartMaster("adder");
        Assert.Empty(m.Current.characters);
        Assert.Equal(1, m.Current.slots);
        Assert.Equal(100f, m.Current.cash);

        Add(m, "Ripley", 1);

        Profile p = m.Current;
        CharacterLive c = Assert.Single(p.characters);
        Assert.Equal("Ripley", c.name);
        // Read from the character, as the server sets it.
        Assert.Equal(1, c.dbID);
        Assert.Equal(1, c.appearanceIndex);
        Assert.Equal(0, c.teamID);
        Assert.Equal(110, c.liveStats.CurrentHealth);
        Assert.Equal(3, c.liveSkills.Count);
        Assert.Equal(2, c.liveElements.Count);
        Assert.Equal(new[] { "Pistol", "Machete", "9mm Rounds", "Pipe Bomb" }, c.inventory.ConvertAll(i => i.name));
        Assert.IsType<WeaponLive>(c.inventory[0]);
        Assert.IsType<AmmoLive>(c.inventory[2]);
        Assert.Equal(25, c.inventory[2].amount);
        Assert.IsType<GrenadeLive>(c.inventory[3]);
        Assert.Equal(5, c.inventory[3].amount);
        Assert.Equal(4301, c.equippedWeaponHashID);
        Assert.Equal(1315, c.equippedSubItemHashID);
        // The first three quick bar entries are the pistol, the sub item and one more hash.
        Assert.Equal(new[] { 4301, 1315, 4439 }, c.quickBarHashs.GetRange(0, 3));

        Add(m, "Hicks", 0);
        Assert.Equal(new[] { "Ripley", "Hicks" }, m.Current.characters.ConvertAll(ch => ch.name));
    }

    [Fact]
    public void RenameSetsTheNewNameAndUsesUpTheRename()
    {
        EngineLoop.Reset();
        Master m = StartMaster("renamer");
        Add(m, "Dallas", 0);
        Add(m, "Kane", 2);

        int before = m.updates;
        // Opcode 1 renames the character at index 1, the second one.
        m.gateway.Peer.SendMessage(1, new CustomMessage.RenameCharacter { username = m.username, charname = "Parker", index = 1 });
        Assert.True(Run(() => m.updates > before));

        Profile p = m.Current;
        Assert.Equal(new[] { "Dallas", "Parker" }, p.characters.ConvertAll(c => c.name));
        // The one rename allowance is used up.
        Assert.False(p.isRenameAllowed());
    }

    [Fact]
    public void DeleteRemovesTheCharacterFromTheProfile()
    {
        EngineLoop.Reset();
        Master m = StartMaster("deleter");
        Add(m, "Lambert", 0);
        Add(m, "Brett", 3);

        int before = m.updates;
        // Opcode 2 deletes index 0, leaving the second character.
        m.gateway.Peer.SendMessage(2, new CustomMessage.DeleteCharacter { username = m.username, index = 0 });
        Assert.True(Run(() => m.updates > before));

        Assert.Equal("Brett", Assert.Single(m.Current.characters).name);
    }

    [Fact]
    public void CharacterLiveGoesThroughTheProfileJsonAndBackWhole()
    {
        EngineLoop.Reset();
        // No master is needed: the database and profile are built directly.
        Database db = DatabaseAsset.Load();
        Profile profile = new Profile("roundtrip");
        CharacterLive c = db.createNewCharacterInProfile(profile, 3, "Vasquez");
        c.addItem(db.getItemByHash(4301), 1, false);
        c.addItem(db.getItemByHash(4267), 25, false);
        c.addItem(db.getItemByHash(1315), 5, false);
        c.addItem(db.getItemByHash(2210), 2, false);
        ((WeaponLive)c.inventory[0]).attachments[1].fitted = true;
        c.addSkillExperience(SkillType.Firearms, 250);
        c.position = new Vector3(1, 2, 3);
        c.rotation = Quaternion.Euler(0, 90, 0);
        c.completedMissions.Add(7);

        string json = JsonConvert.SerializeObject(profile, Settings);
        Profile back = JsonConvert.DeserializeObject<Profile>(json, Settings);

        // Serialising the result again gives the same JSON, so nothing was lost or changed.
        Assert.Equal(json, JsonConvert.SerializeObject(back, Settings));
        CharacterLive b = Assert.Single(back.characters);
        Assert.Equal("Vasquez", b.name);
        Assert.Equal(CharacterType.Female, b.type);
        Assert.Equal(c.liveStats.MaxHealth, b.liveStats.MaxHealth);
        Assert.Equal(c.getSkillLevel(SkillType.Firearms), b.getSkillLevel(SkillType.Firearms));
        // Each item keeps its class through the recorded type names; the last one is a plain
        // ItemLive.
        Assert.Equal(new[] { typeof(WeaponLive), typeof(AmmoLive), typeof(GrenadeLive), typeof(ItemLive) }, b.inventory.ConvertAll(i => i.GetType()));
        Assert.True(((WeaponLive)b.inventory[0]).attachments[1].fitted);
        Assert.Equal(new Vector3(1, 2, 3), b.position);
        Assert.Equal("Metal", b.liveElements[1].name);
    }
}
