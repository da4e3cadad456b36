using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Chat, admin commands, the HUD, the in-level menu and the client's own input. The
// server-side tests run the level as a game server here with UNet clients whose stream goes to the
// level's own receiver; the client-side tests play from the menu here against a match server that the
// master's spawner starts.
public class HudTests
{
    static UnitPlayer EnterMatch()
    {
        MatchTests.Fresh();
        Example.Scenes.MasterPort = MatchTests.StartMaster();
        Example.Scenes.WwwPort = MatchTests.FreePort();
        Example.Match.IsServer = false;
        SceneManager.RegisterScene(1, "Client", Example.Scenes.Menu);
        SceneManager.RegisterScene(2, "Level0", Example.Match.Level0);
        EngineLoop.Build(Example.Scenes.Menu);
        Assert.True(MatchTests.Run(() => Msf.Connection.IsConnected));
        typeof(GameMenu).GetMethod("loginAsGuest", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(GameMenu.instance, null);
        Assert.True(MatchTests.Run(() => GameClient.instance.currentProfile != null && GameClient.CurrentProfile.username != null));
        GameMenu.instance._startGame();
        Assert.True(MatchTests.Run(() => UnitHuman.LocalPlayer != null && UnitHuman.LocalPlayer.CUID != -1, 40));
        return UnitHuman.LocalPlayer;
    }

    // A joined UNet client whose stream chunks reach the level's receiver, and its player's netID.
    static string JoinWatching(int port, string username, out MatchTests.JoiningClient client)
    {
        client = MatchTests.Join(port, username);
        Assert.True(MatchTests.Run(() => GameNetworkManager.PlayersByNetID.Values.Any(p => p.charLive != null && p.charLive.name == username)));
        client.client.RegisterHandler(99, GameNetworkStreamer.RecieveChunk);
        return GameNetworkManager.PlayersByNetID.First(p => p.Value.charLive.name == username).Key;
    }

    // The level in this process shows its HUD as a joined client's would.
    static void ShowHud()
    {
        foreach (GameObject ui in GameController.instance.allClientUI)
        {
            ui.SetActive(true);
        }
    }

    static string Screen()
    {
        return string.Join("\n", Example.ScreenText.Lines());
    }

    static List<string> Rows()
    {
        return GameMessageBox.instance.GetComponentsInChildren<GameMessageRow>().Select(r => r.tm.text).ToList();
    }

    static void Say(string text)
    {
        GameMessageBox.instance.inputField.text = text;
        GameMessageBox.instance.repeat(text);
    }

    [Fact]
    public void AChatLineReachesTheOtherPlayerCleanedOfForbiddenWordsAndStreamCharacters()
    {
        EngineLoop.Reset();
        MatchTests.Fresh();
        int port = MatchTests.StartGameServer();
        MatchTests.JoiningClient a;
        MatchTests.JoiningClient b;
        string netA = JoinWatching(port, "Guest-70001", out a);
        JoinWatching(port, "Guest-70002", out b);
        ShowHud();
        // Only B's stream reaches this level's box.
        a.client.RegisterHandler(99, m => { });

        a.client.connection.Send(600, new CustomMessage.Message { netID = netA, text = "hi: you CRAP|head", type = 1 });

        Assert.True(MatchTests.Run(() => Rows().Any(r => r.Contains("[Guest-70001]"))));
        string row = Rows().Single(r => r.Contains("[Guest-70001]"));
        Assert.Contains("hi you ****head", row);
        Assert.DoesNotContain("CRAP", row);
        // The bubble over the speaker shows the start of the cleaned line.
        Assert.True(MatchTests.Run(() => Screen().Contains("\"hi you ***\"")));
    }

    [Fact]
    public void TheJoinedPlayersHudShowsItsTileAmmoAndMinimapBlip()
    {
        EngineLoop.Reset();
        UnitPlayer local = EnterMatch();
        string name = GameClient.CurrentProfile.username;
        Assert.True(MatchTests.Run(() => Screen().Contains("textName: " + name) && local.currentWeapon != null));

        // A joined player is at full health, e.g. "102/102" (the counter runs up to it).
        Assert.True(MatchTests.Run(() => System.Text.RegularExpressions.Regex.IsMatch(Screen(), "textHealth: (\\d+)/\\1\n")));
        Assert.Matches("bar: \\[barHealth\\](\n|$)", Screen());
        Assert.Contains("tx: " + local.currentWeapon.magazine + " | " + GameUI.AmmoQuantity, Screen());
        Assert.Contains("blipPlayer: [blipPlayer]", Screen());
        // A mission giver's head indicator is the giver's, as its minimap blip is.
        Assert.True(MatchTests.Run(() => GameController.HumansByCUID.Values.Any(h => h.minimapIcon && h.minimapIcon.type == UIBlip.Type.QuestGiver)));
        UnitHuman giver = GameController.HumansByCUID.Values.First(h => h.minimapIcon && h.minimapIcon.type == UIBlip.Type.QuestGiver);
        Assert.Equal(IndicatorIcon.QuestGiver, giver.currentIndicatorIcon.type);
        Assert.Contains("indicatorQuestGiver: [indicatorQuestGiver]", Screen());
    }

    [Fact]
    public void ThePauseMenuOpensTheOptionsComesBackAndLogsOut()
    {
        EngineLoop.Reset();
        EnterMatch();
        Example.Commands.Execute("key Escape");
        Assert.True(MatchTests.Run(() => Screen().Contains("levelLogout: LOGOUT") && GameMenuLevel.instance.canvasMenu.alpha == 1f));
        Assert.True(GameMenuLevel.isVisible);

        Example.Commands.Execute("click levelOptions");
        Assert.True(MatchTests.Run(() => UIOptionsWindow.instance.isVisible && !Screen().Contains("levelLogout")));
        Example.Commands.Execute("key Escape");
        Assert.True(MatchTests.Run(() => !UIOptionsWindow.instance.isVisible && GameMenuLevel.instance.menu_cg.alpha == 1f));
        Assert.Contains("levelLogout: LOGOUT", Screen());

        Example.Commands.Execute("click levelLogout");
        Assert.True(MatchTests.Run(() => SceneManager.GetActiveScene().name == "Client"));
        Assert.False(Msf.Client.Auth.IsLoggedIn);
        Assert.Empty(GameClient.LiveControllers);
    }

    [Fact]
    public void AGroundClickAfterHoveringAUnitTurns_AHeldQuickBarKeyUsesOnce_AndTwoMovesInAFrameKeepATurn()
    {
        EngineLoop.Reset();
        UnitPlayer local = EnterMatch();
        Assert.True(MatchTests.Run(() => GameUI.instance.equipmentSlots[1].icon != null));
        UnitHuman trader = null;
        Assert.True(MatchTests.Run(() => (trader = GameController.HumansByCUID.Values.FirstOrDefault(h => h.position.isNear(new Vector3(-8f, 0f, 6f), 0.5f))) != null));

        // The pipe bomb on the second quick-bar slot, its key held for a second: one use, one equip back.
        int equips = 0;
        GameNetworkManager.instance.client.RegisterHandler(335, m => { equips++; GameNetworkManager.instance.Client_EquipGrenade(m); });
        Input.SetKey(KeyCode.Alpha2, true);
        MatchTests.Run(() => false, 1);
        Input.SetKey(KeyCode.Alpha2, false);
        MatchTests.Run(() => false, 1);
        Assert.Equal(1, equips);

        // The mouse on the trader, then a click on the ground away from it: the player turns there and
        // does not go to the trader.
        Vector3 start = local.position;
        Vector3 v = Camera.main.WorldToViewportPoint(trader.position);
        Input.mousePosition = new Vector3(v.x * UnityEngine.Screen.width, v.y * UnityEngine.Screen.height, 0f);
        MatchTests.Run(() => false, 1);
        Example.Commands.Execute("clickat 8 -6");
        Assert.False(MatchTests.Run(() => !local.position.isNear(start, 1f), 3));

        // Two moves of a unit in one frame leave it a whole rotation.
        float turn = trader.rotation.eulerAngles.y;
        trader.recieveMovement(trader.position, turn + 5f, State.Idle, 0);
        trader.recieveMovement(trader.position, turn + 10f, State.Idle, 0);
        MatchTests.Run(() => false, 1);
        Assert.False(float.IsNaN(trader.rotation.w));
    }

    [Fact]
    public void AnAdminCommandActsOnlyFromAnAllowedDevice()
    {
        EngineLoop.Reset();
        UnitPlayer local = EnterMatch();
        string name = GameClient.CurrentProfile.username;
        float cash = GameClient.CurrentProfile.cash;
        Assert.True(MatchTests.Run(() => Screen().Contains("textDollar: " + cash.ToString("C0", UIShop.Culture))));
        string command = "ADMIN CHAR " + local.CUID + " CASH 50";
        try
        {
            // NetworkSettings allows only this fixed device id.
            SystemInfo.deviceUniqueIdentifier = "YOUR_ADMIN_DEVICE_ID";
            Say(command);
            Assert.True(MatchTests.Run(() => Rows().Any(r => r.Contains("[LOCAL]") && r.Contains("Command accepted"))));
            Assert.True(MatchTests.Run(() => Screen().Contains("textDollar: " + (cash + 50).ToString("C0", UIShop.Culture))));

            SystemInfo.deviceUniqueIdentifier = "another-device";
            Say(command);
            Assert.True(MatchTests.Run(() => Rows().Any(r => r.Contains("[" + name + "]") && r.Contains(command))));
            MatchTests.Run(() => false, 1);
            Assert.Contains("textDollar: " + (cash + 50).ToString("C0", UIShop.Culture), Screen());
            Assert.Single(Rows(), r => r.Contains("Command accepted"));
        }
        finally
        {
            SystemInfo.deviceUniqueIdentifier = null;
        }
    }

    [Fact]
    public void TheHudFollowsTheHealthAndXPThatTheServerStreams()
    {
        EngineLoop.Reset();
        MatchTests.Fresh();
        int port = MatchTests.StartGameServer();
        MatchTests.JoiningClient client;
        string netID = JoinWatching(port, "Guest-70003", out client);
        UnitPlayer player = GameNetworkManager.PlayersByNetID[netID];
        ShowHud();
        GameUI.Init();
        float xpInterval = GameNetworkStreamer.Settings.ServerBarXPQueueProcess;
        GameNetworkStreamer.Settings.ServerBarXPQueueProcess = 0.2f;
        try
        {
            CharacterStatsLive stats = player.charLive.liveStats;
            // A hit of half the health: the damage bar over the player and the tile's health follow it.
            player.takeDamage(stats.MaxHealth / 2f, null);
            Assert.True(MatchTests.Run(() => Screen().Contains("bar: [damageBar] 50%")));
            Assert.True(MatchTests.Run(() => Screen().Contains("textHealth: " + stats.CurrentHealth + "/" + stats.MaxHealth)));
            Assert.Contains("bar: [barHealth] 50%", Screen());

            // 50 to 150 XP crosses from level 1 (0 XP) to 2 (100 XP): the bar fills up, shows the new level,
            // then shows 150 of the 300 that level 3 needs.
            GameNetworkStreamer.SendXPMainBar(netID, (int)SkillType.Melee, 50f, 150f);
            Assert.True(MatchTests.Run(() => Screen().Contains("Melee LEVEL 1") && Screen().Contains("[experienceBar] 5")));
            Assert.True(MatchTests.Run(() => Screen().Contains("Melee LEVEL 2") && GameUI.instance.experienceBar.bar.fillAmount == 1f));
            Assert.True(MatchTests.Run(() => GameUI.instance.experienceBar.bar.fillAmount == 0.5f && GameUI.instance.experienceBar.cg.alpha == 1f));
            Assert.Contains("Melee LEVEL 2", Screen());
            Assert.True(MatchTests.Run(() => GameUI.instance.experienceBar.cg.alpha == 0f));
        }
        finally
        {
            GameNetworkStreamer.Settings.ServerBarXPQueueProcess = xpInterval;
        }
    }
}
