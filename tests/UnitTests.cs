/*
 * Each test starts a fresh game server with one joining guest. It then stores, in static fields
 * shared by the helpers, the unit that guest became and the NPC spawned by the placement named
 * "NPCPlacement". Tests feed input records straight to that unit, step the frame loop with
 * MatchTests.Run until a condition holds, and assert on state, position, health, inventory and the
 * controller's registries. Start must run before Input, Pistol or Count, since those all read
 * player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// Units in the match: the level runs as a game server in this process, a guest
// joins over UNet and its input reaches UnitPlayer.recieveInputData as the 666 message would deliver it.
public class UnitTests
{
    /// <summary>
    /// player and zombie are replaced by every Start call, so each test sees only its own match's
    /// units.
    /// </summary>
    static UnitPlayer player;
    static UnitAI zombie;

    /// <summary>
    /// Waiting for exactly one registered player makes the first entry of PlayersByCUID this
    /// guest's unit. It then waits for the placement's npc to exist before casting its controller
    /// to UnitAI. The client is returned so a test can join more guests on the same port.
    /// </summary>
    static MatchTests.JoiningClient Start(string username)
    {
        MatchTests.Fresh();
        int port = MatchTests.StartGameServer();
        MatchTests.JoiningClient client = MatchTests.Join(port, username);
        Assert.True(MatchTests.Run(() => GameController.PlayersByCUID.Count == 1));
        player = new List<UnitPlayer>(GameController.PlayersByCUID.Values)[0];
        NPCPlacement placement = System.Array.Find(Object.FindObjectsOfType<NPCPlacement>(), p => p.name == "NPCPlacement");
        Assert.True(MatchTests.Run(() => placement.npc != null));
        zombie = (UnitAI)placement.npc.cont;
        return client;
    }

    /// <summary>
    /// The record carries the player's own netID, so every call acts as the joined guest would;
    /// targetCUID defaults to -1 and crouched to false, as the move and turn calls here use them.
    /// </summary>
    static void Input(UnitPlayer.InputType type, Vector3 position, int targetCUID = -1, bool crouched = false)
    {
        player.recieveInputData(new CustomMessage.ClientInputData { netID = player.netID, type = type, position = position, targetCUID = targetCUID, isCrouched = crouched });
    }

    /// <summary>
    /// Equips the first inventory item with hash 4301; the cast needs that item to be a WeaponLive,
    /// and the tests below expect its full magazine to be 12.
    /// </summary>
    static WeaponLive Pistol()
    {
        WeaponLive pistol = (WeaponLive)player.charLive.getFirstItem(4301);
        player.equipWeapon(pistol);
        return pistol;
    }

    /// <summary>
    /// Sums amount over every stack with the hash, so split stacks give one total, and none gives
    /// 0.
    /// </summary>
    static int Count(int hashID)
    {
        int n = 0;
        foreach (Item item in player.charLive.getAllItems(hashID))
        {
            n += item.amount;
        }
        return n;
    }

    [Fact]
    public void APlayerWalksToTheClickedPointButNotWhileCrouched()
    {
        Start("Guest-90001");
        Input(UnitPlayer.InputType.Move, new Vector3(6f, 0f, 8f), -1, true);
        // A condition that never holds with a bound of 1 only lets time pass, after which the
        // crouched move must have left the player at the origin.
        MatchTests.Run(() => false, 1);
        Assert.True(player.position.isNear(Vector3.zero, 0.1f));

        Input(UnitPlayer.InputType.Move, new Vector3(6f, 0f, 8f));
        // Waiting for Walking and then Idle checks that the walk both starts and ends before
        // arrival is checked within 0.5.
        Assert.True(MatchTests.Run(() => player.state == State.Walking));
        Assert.True(MatchTests.Run(() => player.state == State.Idle));
        Assert.True(player.position.isNear(new Vector3(6f, 0f, 8f), 0.5f));

        // A turn faces the point without moving.
        Input(UnitPlayer.InputType.Turn, new Vector3(20f, 0f, 8f));
        // From (6,0,8) the point (20,0,8) lies along +x, which is a yaw of 90 degrees; the range
        // allows 5 either way.
        Assert.InRange(player.rot.eulerAngles.y, 85f, 95f);
        Assert.True(player.position.isNear(new Vector3(6f, 0f, 8f), 0.5f));
    }

    [Fact]
    public void APlayerShootsAnNPCUntilItDiesAndItDropsLootAndPaysXP()
    {
        Start("Guest-90002");
        // With chanceOfNothing at 0 every loot roll yields something, so the kill adds exactly one
        // entry to ItemsByUID.
        GameLootHandler.instance.chanceOfNothing = 0f;
        WeaponLive pistol = Pistol();
        float xp = player.charLive.getSkillExperience(SkillType.Firearms);
        int items = GameController.ItemsByUID.Count;

        Input(UnitPlayer.InputType.Fire, Vector3.zero, zombie.CUID);

        Assert.True(MatchTests.Run(() => zombie.state == State.Dead));
        // Below 12 shows at least one round left the full magazine.
        Assert.True(pistol.magazine < 12);
        Assert.True(player.charLive.getSkillExperience(SkillType.Firearms) > xp);
        Assert.DoesNotContain(zombie.charLive, GameController.Teams[0].enemies);
        // Each NPC a player kills rolls for loot, which with no chance of nothing is never empty.
        Assert.Equal(items + 1, GameController.ItemsByUID.Count);
        // A hundred rolls at the NPC's level check that GetLoot never returns null while
        // chanceOfNothing is 0.
        for (int i = 0; i < 100; i++)
        {
            Assert.NotNull(GameLootHandler.GetLoot(player.charLive, zombie.charLive.lvl));
        }
        // The body goes after a while.
        Assert.True(MatchTests.Run(() => !GameController.HumansByCUID.ContainsKey(zombie.CUID)));
    }

    [Fact]
    public void AnEmptyMagazineReloadsFromTheAmmoInTheInventoryAndNotWithoutAmmo()
    {
        Start("Guest-90003");
        WeaponLive pistol = Pistol();
        pistol.magazine = 0;
        // Taken before the reload, so the drop of exactly 12 shows the empty magazine was filled
        // from these rounds.
        int rounds = Count(4267);

        Input(UnitPlayer.InputType.Reload, Vector3.zero);
        Assert.True(MatchTests.Run(() => pistol.magazine == 12));
        Assert.Equal(rounds - 12, Count(4267));

        // With its ammo gone a shot at an empty magazine does nothing.
        foreach (Item item in player.charLive.getAllItems(4267))
        {
            // Removing every 4267 stack leaves a reload nothing to draw on.
            player.charLive.removeItem(item);
        }
        pistol.magazine = 0;
        Input(UnitPlayer.InputType.Fire, Vector3.zero, zombie.CUID);
        // Time passes for the fire order; the magazine staying 0 and the NPC's full health show no
        // shot and no reload happened.
        MatchTests.Run(() => false, 2);
        Assert.Equal(0, pistol.magazine);
        Assert.Equal(zombie.charLive.liveStats.MaxHealth, zombie.charLive.liveStats.CurrentHealth);
    }

    [Fact]
    public void AGrenadeHurtsTheUnitsInItsReachOnly()
    {
        Start("Guest-90004");
        // The equipped grenade is built fresh from the database entry, yet the throw must still
        // take one 1315 item from the inventory.
        player.equipGrenade(new GrenadeLive((Grenade)GameController.DB.getItemByHash(1315)));
        int grenades = Count(1315);

        Input(UnitPlayer.InputType.Grenade, zombie.position);

        Assert.Equal(grenades - 1, Count(1315));
        Assert.True(MatchTests.Run(() => zombie.charLive.liveStats.CurrentHealth < zombie.charLive.liveStats.MaxHealth));
        // The thrower's health staying full shows the blast reached only the NPC.
        Assert.Equal(player.charLive.liveStats.MaxHealth, player.charLive.liveStats.CurrentHealth);
    }

    [Fact]
    public void ADeadPlayerRespawnsAtTheStartWithFullHealth()
    {
        Start("Guest-90005");
        // Moved away first so a respawn at START can be told apart from staying put.
        player.setPosition(new Vector3(-30f, 0f, -30f));

        // Death is immediate: the state is Dead and the unit is off team 0's list without running
        // the loop.
        player.takeDamage(1000f, zombie.charLive);

        Assert.Equal(State.Dead, player.state);
        Assert.DoesNotContain(player.charLive, GameController.Teams[0].list);
        // A move order while dead must not keep it from respawning; the wait is bounded at 15.
        Input(UnitPlayer.InputType.Move, new Vector3(-40f, 0f, -40f));
        Assert.True(MatchTests.Run(() => player.state == State.Idle, 15));
        Assert.True(player.position.isNear(GameController.instance.START.position, 0.5f));
        Assert.Equal(player.charLive.liveStats.MaxHealth, player.charLive.liveStats.CurrentHealth);
        Assert.Contains(player.charLive, GameController.Teams[0].list);
    }

    [Fact]
    public void AnNPCNoticesAPlayerInSightFollowsAndHitsIt()
    {
        Start("Guest-90006");
        // The NPC stays Paused until a player is in sight; placing the player at (10,0,10) brings
        // it into view.
        Assert.Equal(State.Paused, zombie.state);
        player.setPosition(new Vector3(10f, 0f, 10f));

        Assert.True(MatchTests.Run(() => zombie.state == State.AttackMove));
        // Walking to (4,0,4) closes the gap, and the hit shows as health below full with the NPC
        // within melee range plus 0.5.
        Input(UnitPlayer.InputType.Move, new Vector3(4f, 0f, 4f));
        Assert.True(MatchTests.Run(() => player.charLive.healthPerc < 1f));
        Assert.True(zombie.position.isNear(player.position, GameController.MeleeRange + 0.5f));

        // Knocked down, it lies on the ground as a ragdoll, gets up where the ragdoll lies and goes for the
        // player again.
        zombie.doRagdoll(Vector3.up * 5f, 0);
        Assert.True(MatchTests.Run(() => zombie.state == State.Grounded));
        Assert.False(zombie.real_collider.enabled);
        Transform root = Object.FindObjectOfType<MLSpace.RagdollManager>().rootTransform;
        // Moving the ragdoll root 2 along x before the NPC gets up checks that it rises at the
        // ragdoll's XZ, within 0.3, and not where it fell.
        root.position = zombie.position + new Vector3(2f, 0f, 0f);
        Vector3 lying = root.position.OnlyXZ();
        // The collider stays off while Grounded and comes back on when it gets up, within a bound
        // of 20.
        Assert.True(MatchTests.Run(() => zombie.real_collider.enabled, 20));
        Assert.True(zombie.position.isNear(lying, 0.3f));
        Assert.True(MatchTests.Run(() => zombie.state == State.Attack || zombie.state == State.AttackMove, 20));
        Assert.True(zombie.real_collider.enabled);

        // The zombies of the level's sub-area are there, counted.
        GameArea area = GameController.GameAreas[0];
        // The sub-area's total and the area's NPC list both count the level's two zombies.
        Assert.Equal(2, area.subGameAreas[0].totalCount);
        Assert.Equal(2, area.NPC.Count);
    }

    [Fact]
    public void ASoundFromOneClientReachesTheOtherOnly()
    {
        MatchTests.JoiningClient first = Start("Guest-90007");
        // The second guest joins on the first one's port, so both are in the same match.
        MatchTests.JoiningClient second = MatchTests.Join(first.networkPort, "Guest-90008");
        Assert.True(MatchTests.Run(() => GameController.PlayersByCUID.Count == 2));
        CustomMessage.SFX heardBySecond = null;
        CustomMessage.SFX heardByFirst = null;
        // Both clients register for 500, so a copy sent back to the sender would be recorded too.
        second.client.RegisterHandler(500, m => heardBySecond = m.ReadMessage<CustomMessage.SFX>());
        first.client.RegisterHandler(500, m => heardByFirst = m.ReadMessage<CustomMessage.SFX>());

        // player is the first guest's unit, because Start picked it when it was the only one.
        first.client.connection.Send(500, new CustomMessage.SFX { netID = player.netID, typeID = (int)GameSFX.Type.ImpactRico, fxID = -1, position = new Vector3(1f, 0f, 2f), volume = 1f, distance = 200f });

        Assert.True(MatchTests.Run(() => heardBySecond != null));
        Assert.Equal((int)GameSFX.Type.ImpactRico, heardBySecond.typeID);
        Assert.Equal(new Vector3(1f, 0f, 2f), heardBySecond.position);
        // The server relays the sound to other clients but not back to its sender.
        Assert.Null(heardByFirst);
    }
}
