/*
 * These tests run NPC dialogue and missions on a game server in this process, with a UNet client
 * that sends 411 replies and stores the 410 dialogues and 420 mission messages it receives in
 * static fields. Start resets the match, joins the client and registers those handlers. Npc, Say,
 * Click and Count all depend on the player and client that Start sets. Say and Click clear shown
 * before they send, so waiting for shown != null waits for the new reply and not an earlier one.
 * The last test loads the databases directly and points Application.dataPath at a temp folder to
 * check what is written there.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Dialogue and missions in the match, and their databases: the level runs as a game server in this process
// with its trader (charID 1) and guard (charID 3), a guest joins over UNet and answers with 411 as the client does.
public class DialogueTests
{
    /// <summary>
    /// These are static and Start overwrites them in each match test, so the tests in this class
    /// share this state.
    /// </summary>
    static UnitPlayer player;
    static MatchTests.JoiningClient client;
    /// <summary>
    /// Only the 410 handler writes this field. It is cleared before each request so the next wait
    /// sees only the reply to that request.
    /// </summary>
    static CustomMessage.Dialogue shown;
    /// <summary>
    /// Only Start resets this field, so it keeps the last mission message of the test.
    /// </summary>
    static CustomMessage.MissionClient added;

    static void Start(string username)
    {
        MatchTests.Fresh();
        int port = MatchTests.StartGameServer();
        client = MatchTests.Join(port, username);
        // The wait requires exactly one player, so element 0 on the next line is the guest that
        // just joined.
        Assert.True(MatchTests.Run(() => GameController.PlayersByCUID.Count == 1));
        player = new List<UnitPlayer>(GameController.PlayersByCUID.Values)[0];
        shown = null;
        added = null;
        // The handlers are registered after the join, on the joining client's own connection.
        client.client.RegisterHandler(410, m => shown = m.ReadMessage<CustomMessage.Dialogue>());
        client.client.RegisterHandler(420, m => added = m.ReadMessage<CustomMessage.MissionClient>());
    }

    static UnitHuman Npc(int charID)
    {
        NPCPlacement p = GameController.getNPC(charID);
        // The NPC spawns over later frames, so the loop runs until its placement has an npc with a
        // live cont.
        Assert.True(MatchTests.Run(() => p.npc != null && p.npc.cont));
        return p.npc.cont;
    }

    // The answer as the client sends it: empty (talk), a dialogue's id or a function; returns the next dialogue.
    static CustomMessage.Dialogue Say(UnitHuman npc, string tx)
    {
        shown = null;
        // The reply names the player by netID and the NPC by CUID. An empty tx opens the NPC's
        // starting dialogue.
        client.client.connection.Send(411, new CustomMessage.DialogueReply { netID = player.netID, CUID = npc.CUID, tx = tx });
        Assert.True(MatchTests.Run(() => shown != null));
        return shown;
    }

    static string Text(int lID)
    {
        // Text returns the first entry of dialogue lID, so comparing it with a reply's dialog
        // shows which dialogue the server chose.
        return GameController.DB.GetDialogue(lID).entries[0];
    }

    static List<string> Refs(CustomMessage.Dialogue d)
    {
        // An answer with a mission id shows as that id, and any other answer as its ref, which
        // gives lists such as "10", "15", "RESET", "END".
        return d.answers.ConvertAll(a => a.answerMID != -1 ? a.answerMID.ToString() : a.answerRef);
    }

    static int Count(int hashID)
    {
        int n = 0;
        // The amounts of every stack with the hash are added, so stacks of 1 and 3 count as 4.
        foreach (Item item in player.charLive.getAllItems(hashID))
        {
            n += item.amount;
        }
        return n;
    }

    // A click on the row of the dialogue window whose text holds text, as the local player.
    static CustomMessage.Dialogue Click(string text)
    {
        // The window builds its rows from the last dialogue received, so a row to click exists
        // only after Show.
        UIDialogueWindow.Show(shown);
        UIAnswer row = new List<UIAnswer>(UIDialogueWindow.instance.parentAnswers.GetComponentsInChildren<UIAnswer>()).Find(a => a.tx.text.Contains(text));
        shown = null;
        // LocalPlayer is set only for the duration of the click, so the row's reply goes out as
        // this player. It is then cleared so later code sees no local player.
        UnitHuman.LocalPlayer = player;
        row.OnPointerClick(null);
        UnitHuman.LocalPlayer = null;
        Assert.True(MatchTests.Run(() => shown != null));
        return shown;
    }

    [Fact]
    public void ClickingTheTraderWalksThePlayerThereAndOpensItsDialogue()
    {
        EngineLoop.Reset();
        Start("Guest-71001");
        UnitHuman trader = Npc(1);

        // A Fire input that targets the trader's CUID makes the player walk to it, and the
        // dialogue opens once the player is within 2.5 units.
        player.recieveInputData(new CustomMessage.ClientInputData { netID = player.netID, type = UnitPlayer.InputType.Fire, position = trader.position, targetCUID = trader.CUID });

        Assert.True(MatchTests.Run(() => shown != null));
        Assert.True(Vector3.Distance(player.position, trader.position) < 2.5f);
        Assert.Equal("Trader", shown.name);
        Assert.Equal(trader.CUID, shown.CUID);
        Assert.Equal(Text(1), shown.dialog);
        Assert.Equal(new List<string> { "MISSIONS", "SHOP", "END" }, Refs(shown));
        Assert.Equal("1. <indent=5%>What work do you have?</indent>", shown.answers[0].answerText);
    }

    [Fact]
    public void TheGuardRefusesWhoLacksItsMissionOrItsItemAndAnAnswerShowsOnlyWithWhatItNeeds()
    {
        EngineLoop.Reset();
        Start("Guest-71002");
        UnitHuman guard = Npc(3);
        // Dialogue 12 is the refusal. Dialogue 11 appears once mission 1 is completed.
        Assert.Equal(Text(12), Say(guard, "").dialog);

        player.charLive.completedMissions.Add(1);
        Assert.Equal(Text(11), Say(guard, "").dialog);

        // When the guard's placement requires item 2658, the guard refuses again until the player
        // holds one.
        guard.charLive.placement.requireItem = 2658;
        Assert.Equal(Text(12), Say(guard, "").dialog);
        player.charLive.addItem(GameController.DB.getItemByHash(2658), 1);
        Assert.Equal(Text(11), Say(guard, "").dialog);

        // Answer 90 is added to the answer table and linked to dialogue 11. Because it requires
        // mission 2, it is hidden until mission 2 is completed.
        Answer onlyAfterTwo = new Answer { aID = 90, function = "MISSIONS", requireMission = 2 };
        onlyAfterTwo.entries.Add("The yard is clear.");
        GameController.DB.LocalisationDB.Dialog[0].answers.Add(onlyAfterTwo);
        GameController.DB.GetDialogue(11).answers.Add(90);
        Assert.Equal(new List<string> { "END" }, Refs(Say(guard, "")));
        player.charLive.completedMissions.Add(2);
        Assert.Equal(new List<string> { "MISSIONS", "END" }, Refs(Say(guard, "")));
    }

    [Fact]
    public void ThePlayerTakesTheTradersMissionSpeaksToTheGuardAndIsPaid()
    {
        EngineLoop.Reset();
        Start("Guest-71003");
        UnitHuman trader = Npc(1);
        UnitHuman guard = Npc(3);
        // The UI click sends through GameNetworkManager's client, so it must be this test's
        // connection.
        GameNetworkManager.instance.client = client.client;
        Say(trader, "");

        // The trader's missions: the first and the third (the second needs the first).
        CustomMessage.Dialogue missions = Click("What work do you have?");
        Assert.Equal(Text(2), missions.dialog);
        Assert.Equal(new List<string> { "10", "15", "RESET", "END" }, Refs(missions));

        CustomMessage.Dialogue offer = Click("Do you need a message carried?");
        Assert.Equal(Text(10), offer.dialog);
        Assert.Equal(new List<string> { "ACCEPT", "RESET", "END" }, Refs(offer));
        // The two rewards match the two item kinds paid at the hand-in: 2 of 2210 and 30 of 4267.
        Assert.Equal(2, offer.rewards.Count);

        Assert.Equal(Text(1), Click("I will do it.").dialog);
        MissionBase mission = player.charLive.liveMissions.Find(m => m.mID == 1);
        // npcID records the giver, the trader with charID 1.
        Assert.Equal(1, mission.npcID);
        Assert.True(MatchTests.Run(() => added != null));
        Assert.Equal("A Word for the Guard", added.name);
        UIMissionWindow.AddMission(added);
        Assert.Equal("Speak to the guard", UIMissionWindow.Objectives[added.mUID][0].tx.text);
        // The window that the level's next load makes shows the mission anew.
        UIMissionWindow old = UIMissionWindow.instance;
        // Destroy takes effect after a frame, so the frame runs before the new window is built.
        // The new window reuses the old window's prefabs.
        Object.Destroy(old.gameObject);
        EngineLoop.Frame(0.02f);
        UIMissionWindow window = new GameObject("UIMissionWindow").AddComponent<UIMissionWindow>();
        window.prefabMission = old.prefabMission;
        window.prefabObjective = old.prefabObjective;
        window.parentMission = new GameObject("parentMission").transform;
        UIMissionWindow.AddMission(added);
        // The row must be a live object. A row kept from the destroyed window would test false.
        Assert.True(UIMissionWindow.Objectives[added.mUID][0]);
        // A taken mission is not offered again, and it opens the one that needs it.
        Assert.Equal(new List<string> { "14", "15", "RESET", "END" }, Refs(Say(trader, "MISSIONS")));

        CustomMessage.Dialogue handIn = Say(guard, "");
        Assert.Equal(Text(13), handIn.dialog);
        Assert.Equal(2, handIn.rewards.Count);
        // The counts are taken before the hand-in so the asserts check only what the reward added.
        int bandages = Count(2210);
        int rounds = Count(4267);
        Assert.Equal(Text(11), Click("Give him the trader's message.").dialog);
        Assert.Equal(bandages + 2, Count(2210));
        Assert.Equal(rounds + 30, Count(4267));
        Assert.Empty(player.charLive.liveMissions);
        Assert.Contains(1, player.charLive.completedMissions);
        Assert.Equal(new List<string> { "14", "15", "RESET", "END" }, Refs(Say(trader, "MISSIONS")));

        // With no offer shown since, ACCEPT takes no mission.
        Say(trader, "RESET");
        // RESET clears the pending offer, so the ACCEPT that follows has no mission to take.
        Say(trader, "ACCEPT");
        Assert.Empty(player.charLive.liveMissions);
    }

    [Fact]
    public void AMissionWithNoObjectivesReachesThePlayer_AndOneWithNoRewardsIsCompleted()
    {
        EngineLoop.Reset();
        Start("Guest-71006");
        UnitHuman guard = Npc(3);
        // Mission 51 is added to the first mission list with no objectives and no rewards set.
        GameController.DB.MissionDB.List[0].Missions.Add(new MissionBase { mID = 51, name = "Wait" });

        GameMissions.AddMission(player.netID, 51);
        Assert.True(MatchTests.Run(() => added != null));
        Assert.Equal("Wait", added.name);
        Assert.Empty(added.objectives);

        GameMissions.AddMission(player.netID, 1, 1);
        // The rewards are cleared on the player's live copy, so this hand-in pays nothing but must
        // still complete the mission.
        player.charLive.liveMissions.Find(m => m.mID == 1).rewards.Clear();
        Assert.Equal(Text(13), Say(guard, "").dialog);
        Assert.Equal(Text(11), Say(guard, "REWARD").dialog);
        Assert.Contains(1, player.charLive.completedMissions);
        // Mission 51 has no objectives and was never handed in, so it stays live.
        Assert.Equal(51, Assert.Single(player.charLive.liveMissions).mID);
    }

    [Fact]
    public void CollectingAndKillingCompleteObjectivesAndAFullPackOrAFailureWithholdsThePay()
    {
        EngineLoop.Reset();
        Start("Guest-71004");
        UnitHuman trader = Npc(1);
        string netID = player.netID;

        GameMissions.AddMission(netID, 3, 1);
        ObjectiveCollect collect = (ObjectiveCollect)player.charLive.liveMissions[0].objectives[0];
        Assert.Equal(4, collect.liveItems.Count);
        GameMissions.ObjectiveItemCollected(netID, 2658, 5);
        GameMissions.ObjectiveItemCollected(netID, 2658, 0);
        GameMissions.ObjectiveItemCollected(netID, 2658, 0);
        Assert.Equal(ObjectiveBase.State.Completed, collect.state);
        // The database template still has curQuantity 0, which means the progress is kept on the
        // player's own copy of the mission.
        Assert.Equal(0, ((ObjectiveCollect)GameController.DB.GetMission(3).objectives[0]).curQuantity);
        Assert.True(GameMissions.IsMissionSubject(netID, trader.charLive));

        // Handed in with a full pack, the mission stays; with room, the tins go and the pay comes.
        List<Item> kept = new List<Item>(player.charLive.inventory);
        // Item 4439 is added until the inventory holds inventorySlots entries, so the reward
        // cannot fit.
        while (player.charLive.inventory.Count < player.charLive.inventorySlots)
        {
            player.charLive.addItem(GameController.DB.getItemByHash(4439), 1);
        }
        // Dialogue 5 is the hand-in. With a full pack, REWARD answers with dialogue 4 and the
        // mission stays live.
        Assert.Equal(Text(5), Say(trader, "").dialog);
        Assert.Equal(Text(4), Say(trader, "REWARD").dialog);
        Assert.Single(player.charLive.liveMissions);
        // Only the filler items are removed. The items held before the filling remain.
        player.charLive.inventory.FindAll(i => !kept.Contains(i)).ForEach(i => player.charLive.removeItem(i));
        player.charLive.addItem(GameController.DB.getItemByHash(2658), 2);
        int bandages = Count(2210);
        Say(trader, "");
        Say(trader, "REWARD");
        // After the hand-in no item 2658 is left, and the bandages (2210) went up by 3.
        Assert.Equal(0, Count(2658));
        Assert.Equal(bandages + 3, Count(2210));
        Assert.Empty(collect.liveItems);
        Assert.Contains(3, player.charLive.completedMissions);

        GameMissions.AddMission(netID, 2, 1);
        ObjectiveKill kill = (ObjectiveKill)player.charLive.liveMissions[0].objectives[0];
        GameMissions.NPCKilled(netID, 1, 0);
        GameMissions.NPCKilled(netID, 0, 7);
        GameMissions.NPCKilled(netID, 0, 0);
        GameMissions.NPCKilled(netID, 0, 0);
        Assert.Equal(2, kill.curQuantity);
        // Setting the timer to 2 makes the objective fail within the 5-unit wait below.
        kill.timer = 2;
        Assert.True(MatchTests.Run(() => kill.state == ObjectiveBase.State.Failed, 5));
        // Dialogue 6 is for the failed mission. REWARD then drops the mission with no pay and
        // without marking it completed.
        Assert.Equal(Text(6), Say(trader, "").dialog);
        int rounds = Count(4267);
        Say(trader, "REWARD");
        Assert.Empty(player.charLive.liveMissions);
        Assert.Equal(rounds, Count(4267));
        Assert.DoesNotContain(2, player.charLive.completedMissions);
    }

    [Fact]
    public void ABossToKillMarksItsCharacter()
    {
        EngineLoop.Reset();
        Start("Guest-71005");
        UnitHuman guard = Npc(3);
        // The guard's charID is set to 77 so it matches the boss objective.
        guard.charLive.charID = 77;
        MissionBase hunt = new MissionBase { mID = 50, name = "Hunt" };
        hunt.objectives.Add(new ObjectiveKillBoss { name = "Kill him", charID = 77 });
        GameController.DB.MissionDB.List[0].Missions.Add(hunt);
        Assert.False(GameMissions.IsMissionSubject(player.netID, guard.charLive));

        GameMissions.AddMission(player.netID, 50);

        Assert.True(GameMissions.IsMissionSubject(player.netID, guard.charLive));
    }

    [Fact]
    public void TheMissionAndDialogueDatabasesLoadFromTheirFilesAndAreWrittenWhenMissing()
    {
        EngineLoop.Reset();
        // This database comes from the shipped asset, and its missions load from the shipped
        // mission file.
        Database shipped = DatabaseAsset.Load();
        shipped.LoadMissionDB();
        Assert.IsType<ObjectiveSpeakTo>(shipped.GetMission(1).objectives[0]);
        Assert.Equal(3, ((ObjectiveSpeakTo)shipped.GetMission(1).objectives[0]).charID);
        Assert.IsType<ObjectiveKill>(shipped.GetMission(2).objectives[0]);
        Assert.IsType<ObjectiveCollect>(shipped.GetMission(3).objectives[0]);

        string dataPath = Application.dataPath;
        // A unique temp folder with the Assets/Database layout the loaders expect.
        string folder = Path.Combine(Path.GetTempPath(), "dialogue-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "Assets", "Database"));
        try
        {
            // Loading with dataPath pointed here writes any missing database files into the temp
            // folder. The finally block restores dataPath.
            Application.dataPath = Path.Combine(folder, "Assets");
            shipped.LoadLocalisationDB();
            shipped.LoadMissionDB();
            Assert.True(File.Exists(Path.Combine(folder, "Assets", "Database", "LocalisationDB.json")));

            // A fresh Database can only get its missions and dialogues from the files just
            // written.
            Database copy = new Database();
            copy.LoadMissionDB();
            copy.LoadLocalisationDB();
            Assert.IsType<ObjectiveCollect>(copy.GetMission(3).objectives[0]);
            Assert.Equal(1, copy.GetDialogue(10).linked_mID);
            Assert.Equal("REWARD", copy.GetAnswer(3).function);

            // Answer 3 is changed and saved, then reloaded into the shipped database. Seeing END
            // there shows the load reads from the file.
            copy.GetAnswer(3).function = "END";
            copy.SaveLocalisationDB();
            shipped.LoadLocalisationDB();
            Assert.Equal("END", shipped.GetAnswer(3).function);
        }
        finally
        {
            Application.dataPath = dataPath;
            // The delete is recursive, which removes the written JSON files along with the folder.
            Directory.Delete(folder, true);
        }
    }
}
