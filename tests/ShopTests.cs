/*
 * Each test starts a fresh game server in this process through MatchTests, joins it with a UNet
 * client under a new guest name and keeps the joined player's netID. Start registers handlers that
 * keep the latest shop list and inventory set and record the arrival of a few other message ids,
 * then asks for the inventory, so every test begins with one in hand. Tests send the numbered
 * messages the UI would send, clear the stored reply first, and run frames until a new reply or
 * server-side state shows the result.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using Xunit;

// The shop, inventory, equipment, drops and cash: the level runs as a game
// server in this process and a UNet client sends the messages that the game's UI sends.
public class ShopTests
{
    /// <summary>
    /// Item hash IDs looked up in GameController.DB, and the CUID given to the test's trader.
    /// </summary>
    const int Pistol = 4301, Machete = 4439, Shotgun = 5120, Rounds = 4267, Food = 2658, PipeBomb = 1315, TraderCUID = 999;

    MatchTests.JoiningClient client;
    UnitPlayer player;
    string netID;
    CustomMessage.Shop shop;
    CustomMessage.InventorySet inventory;
    /// <summary>
    /// Ids of messages 342, 362, 363 and 606 in arrival order; tests wait on their presence, not
    /// their content.
    /// </summary>
    readonly List<short> received = new List<short>();

    void Start(string username)
    {
        MatchTests.Fresh();
        int port = MatchTests.StartGameServer();
        client = MatchTests.Join(port, username);
        // The server must have registered the player and the client's connection must be up before
        // Send can be used.
        Assert.True(Run(() => GameController.PlayersByCUID.Count == 1 && client.client.connection != null));
        player = new List<UnitPlayer>(GameController.PlayersByCUID.Values)[0];
        netID = player.netID;
        client.client.RegisterHandler(510, m => shop = m.ReadMessage<CustomMessage.Shop>());
        client.client.RegisterHandler(301, m => inventory = m.ReadMessage<CustomMessage.InventorySet>());
        foreach (short id in new short[] { 342, 362, 363, 606 })
        {
            // Each foreach iteration has its own id, so every handler records the id it was
            // registered for.
            client.client.RegisterHandler(id, m => received.Add(id));
        }
        // Message 300 is answered with an InventorySet through handler 301, the test's first
        // snapshot.
        Send(300, new StringMessage(netID));
        Assert.True(Run(() => inventory != null));
    }

    static bool Run(System.Func<bool> done)
    {
        return MatchTests.Run(done);
    }

    void Send(short id, MessageBase msg)
    {
        client.client.connection.Send(id, msg);
    }

    // A trader standing in the level with its sale list, as an NPC placement sets it up.
    void OpenShop(params int[] saleItems)
    {
        NPCPlacement placement = new GameObject("TraderPlacement").AddComponent<NPCPlacement>();
        placement.saleItems = new List<int>(saleItems);
        UnitHuman trader = new GameObject("Trader").AddComponent<UnitHuman>();
        // The sale list is reached through the trader's CharacterLive placement; the empty
        // inventory and cont complete the live character.
        trader.charLive = new CharacterLive { name = "Trader", placement = placement, cont = trader, inventory = new List<Item>() };
        trader.setCUID(TraderCUID);
        shop = null;
        GameNetworkManager.SendShopList(netID, TraderCUID);
        Assert.True(Run(() => shop != null));
    }

    float Cash => GameNetworkManager.GetCash(netID);

    void SetCash(float cash)
    {
        // AdjustCash takes a difference: from 100 to 400 it adds 300; the assert fails if the
        // adjustment is refused.
        Assert.True(GameNetworkManager.AdjustCash(netID, cash - Cash));
    }

    static ItemIcon Lying(Item item)
    {
        foreach (ItemIcon icon in GameController.ItemsByUID.Values)
        {
            // Matched by reference to the server item; null when nothing lying in the world holds
            // it.
            if (icon.server_item == item)
            {
                return icon;
            }
        }
        return null;
    }

    /// <summary>
    /// IndexOf gives the slot holding the first item of this hash, or -1 if its UID sits in no
    /// slot.
    /// </summary>
    int SlotOf(int hashID) => player.charLive.inventoryHashs.IndexOf(player.charLive.getFirstItem(hashID).UID);

    [Fact]
    public void TheShopListsTheTradersItemsWithCashOwnedWeaponsAndTheirFittedUpgrades()
    {
        EngineLoop.Reset();
        Start("Guest-70001");
        ((WeaponLive)player.charLive.getFirstItem(Pistol)).attachments[1].fitted = true;

        OpenShop(Food, Pistol, Shotgun);

        Assert.Equal(TraderCUID, shop.CUID);
        Assert.Equal(new List<int> { Food, Pistol, Shotgun }, shop.items);
        Assert.Equal(100f, shop.dollars);
        CustomMessage.Shop.Weapon pistol = shop.getSerializedWeapon(Pistol), shotgun = shop.getSerializedWeapon(Shotgun);
        Assert.True(pistol.owned);
        Assert.Equal(new List<int> { 1 }, pistol.attachments);
        Assert.Equal(player.charLive.getSkillLevel(SkillType.Firearms), pistol.skillLevel);
        Assert.False(shotgun.owned);
        Assert.Empty(shotgun.attachments);
    }

    [Fact]
    public void BuyingAnItemPaysItsCostAddsItAndSavesTheCash_WithoutEnoughCashItIsRefused()
    {
        EngineLoop.Reset();
        Start("Guest-70002");
        OpenShop(Food, Shotgun);
        shop = null;

        // 511 is a buy: index1 is the item hash, index2 the trader; food takes cash from 100 to
        // 80, and 80 shows locally, in the new shop list and in the master's saved profile.
        Send(511, new CustomMessage.StringTwoIntsAndAFloat { ID = netID, index1 = Food, index2 = TraderCUID });

        Assert.True(Run(() => shop != null));
        Assert.Equal(80f, Cash);
        Assert.Equal(80f, shop.dollars);
        Assert.NotNull(player.charLive.getFirstItem(Food));
        Assert.True(Run(() => MatchTests.MasterProfile("Guest-70002").cash == 80f));

        // Rounds, which the trader does not sell, are not sold either.
        int count = player.charLive.inventory.Count, rounds = player.charLive.getFirstItem(Rounds).amount;
        // Both buys are expected to be refused, leaving cash, item count, the missing shotgun and
        // the rounds' amount as they were.
        Send(511, new CustomMessage.StringTwoIntsAndAFloat { ID = netID, index1 = Shotgun, index2 = TraderCUID });
        Send(511, new CustomMessage.StringTwoIntsAndAFloat { ID = netID, index1 = Rounds, index2 = TraderCUID });
        // The inventory answer gives the test something to wait for before checking that nothing
        // changed.
        Send(300, new StringMessage(netID));
        inventory = null;
        Assert.True(Run(() => inventory != null));
        Assert.Equal(80f, Cash);
        Assert.Equal(count, player.charLive.inventory.Count);
        Assert.Null(player.charLive.getFirstItem(Shotgun));
        Assert.Equal(rounds, player.charLive.getFirstItem(Rounds).amount);
    }

    [Fact]
    public void UpgradesAreFittedAndOnlyTheNewOnesArePaidFor_AndRefusedWithoutTheCash()
    {
        EngineLoop.Reset();
        Start("Guest-70003");
        OpenShop(Pistol);
        WeaponLive pistol = (WeaponLive)player.charLive.getFirstItem(Pistol);
        SetCash(400f);

        // The client sends every fitted attachment: first the magazine, then the magazine and the sight.
        shop = null;
        // Message 512 lists every fitted attachment: 400 to 300 for the magazine, then 300 to 150
        // when the sight is added, so the magazine is not charged twice.
        Send(512, new CustomMessage.Weapon { netID = netID, CUID = TraderCUID, hashID = Pistol, attachments = new List<int> { 0 } });
        Assert.True(Run(() => shop != null));
        Assert.Equal(300f, Cash);
        shop = null;
        Send(512, new CustomMessage.Weapon { netID = netID, CUID = TraderCUID, hashID = Pistol, attachments = new List<int> { 0, 1 } });
        Assert.True(Run(() => shop != null));

        Assert.Equal(150f, Cash);
        Assert.True(pistol.attachments[0].fitted && pistol.attachments[1].fitted);
        Assert.Equal(new List<int> { 0, 1 }, shop.getSerializedWeapon(Pistol).attachments);

        // The template in the database stays unfitted; a shotgun choke for 200 is refused with 150.
        Assert.False(((Weapon)GameController.DB.getItemByHash(Pistol)).attachments[0].fitted);
        GameController.AddItem(player.charLive, Shotgun);
        shop = null;
        Send(512, new CustomMessage.Weapon { netID = netID, CUID = TraderCUID, hashID = Shotgun, attachments = new List<int> { 0 } });
        Send(300, new StringMessage(netID));
        inventory = null;
        Assert.True(Run(() => inventory != null));
        Assert.Equal(150f, Cash);
        Assert.False(((WeaponLive)player.charLive.getFirstItem(Shotgun)).attachments[0].fitted);
    }

    [Fact]
    public void ItemsMoveBetweenSlotsGoOnAndOffTheQuickBarAndAreUsed()
    {
        EngineLoop.Reset();
        Start("Guest-70004");
        CharacterLive cl = player.charLive;
        int machete = cl.getFirstItem(Machete).UID, from = SlotOf(Machete);

        inventory = null;
        Send(302, new CustomMessage.InventoryMove { netID = netID, fromIndex = from, toIndex = 5 });
        Assert.True(Run(() => inventory != null));
        Assert.Equal(machete, cl.inventoryHashs[5]);
        // The source slot is left empty, marked -1.
        Assert.Equal(-1, cl.inventoryHashs[from]);
        Assert.Equal(Machete, inventory.inventory[5].hashID);

        inventory = null;
        Send(310, new CustomMessage.InventoryMove { netID = netID, fromIndex = 5, toIndex = 7 });
        // 310 puts the item in slot 5 onto quick-bar slot 7; 311 takes it off, leaving -1.
        Assert.True(Run(() => inventory != null && inventory.quickBar[7].hashID == Machete));
        Send(311, new CustomMessage.InventoryMove { netID = netID, fromIndex = 7 });
        Assert.True(Run(() => cl.quickBarHashs[7] == -1));

        // Onto an occupied slot the two items change places.
        int pistol = cl.getFirstItem(Pistol).UID, pistolSlot = SlotOf(Pistol);
        inventory = null;
        Send(302, new CustomMessage.InventoryMove { netID = netID, fromIndex = pistolSlot, toIndex = 5 });
        Assert.True(Run(() => inventory != null));
        Assert.Equal(pistol, cl.inventoryHashs[5]);
        // The pistol lands in slot 5 and the machete goes to the pistol's old slot.
        Assert.Equal(machete, cl.inventoryHashs[pistolSlot]);

        // Use: the machete becomes the weapon, the pipe bomb the grenade, and food heals and is eaten.
        Send(330, new CustomMessage.StringTwoIntsAndAFloat { ID = netID, index1 = machete });
        Assert.True(Run(() => player.currentWeapon != null && player.currentWeapon.hashID == Machete));
        Assert.Equal(Machete, cl.equippedWeaponHashID);
        Send(330, new CustomMessage.StringTwoIntsAndAFloat { ID = netID, index1 = PipeBomb });
        Assert.True(Run(() => player.currentGrenade != null && player.currentGrenade.hashID == PipeBomb));
        GameController.AddItem(cl, Food, 2);
        cl.liveStats.CurrentHealth = 10f;
        // Health starts at 10 so the heal shows; eating leaves the first food item at amount 1.
        Send(330, new CustomMessage.StringTwoIntsAndAFloat { ID = netID, index1 = cl.getFirstItem(Food).UID });
        Assert.True(Run(() => cl.getFirstItem(Food).amount == 1));
        Assert.True(cl.liveStats.CurrentHealth > 10f);
    }

    [Fact]
    public void ADroppedWeaponIsUnequippedLiesInTheWorldAndIsPickedUpWithItsUpgrades()
    {
        EngineLoop.Reset();
        Start("Guest-70005");
        CharacterLive cl = player.charLive;
        WeaponLive pistol = (WeaponLive)cl.getFirstItem(Pistol);
        pistol.attachments[0].fitted = true;
        player.equipWeapon(pistol);

        // The pistol is dropped at x = 20; later the player is moved to x = 20.5 to collect it.
        Send(309, new CustomMessage.DropInventoryItem { netID = netID, itemUID = pistol.UID, position = new Vector3(20f, 0f, 0f) });

        Assert.True(Run(() => received.Contains(342)));
        Assert.Null(cl.getFirstItem(Pistol));
        Assert.Null(player.currentWeapon);
        ItemIcon icon = Lying(pistol);
        Assert.NotNull(icon);
        EngineLoop.Frame(0.02f);
        Assert.NotNull(Lying(pistol));

        // The player walks onto it and takes it back.
        player.agent.Warp(new Vector3(20.5f, 0f, 0f));
        player.position = new Vector3(20.5f, 0f, 0f);

        Assert.True(Run(() => received.Contains(362)));
        Assert.Null(Lying(pistol));
        WeaponLive back = (WeaponLive)cl.getFirstItem(Pistol);
        // The attachment fitted before the drop is still fitted after the pickup.
        Assert.True(back.attachments[0].fitted);
        Assert.Contains(back.UID, cl.inventoryHashs);

        // With the pack full, four tins still go into two stacks of three (five a stack).
        GameController.AddItem(cl, Food, 6);
        cl.getAllItems(Food).ForEach(tin => tin.amount = 3);
        // Machetes fill every free slot, so the spawned food can only join the existing stacks: 3
        // + 3 + 4 = 10.
        while (cl.inventory.Count < cl.inventorySlots)
        {
            GameController.AddItem(cl, Machete);
        }
        GameController.SpawnItem(Food, player.position).server_amount = 4;
        Assert.True(Run(() => cl.getAllItems(Food).Sum(tin => tin.amount) == 10));
    }

    [Fact]
    public void G13h_AnItemForOnePlayerWaitsForThemAndExpiresWhenItsTimeRunsOut()
    {
        EngineLoop.Reset();
        Start("Guest-70006");
        // Food spawned for another username, plus an item whose pickup raises cash; the test waits
        // for both 362 and 363.
        ItemIcon other = GameController.SpawnItem(Food, player.position, 0.5f, 1, -1, "someone-else");
        float cash = Cash;
        ItemIcon cashItem = GameController.SpawnItem(3105, player.position + Vector3.right);

        Assert.True(Run(() => received.Contains(362) && received.Contains(363)));
        Assert.True(Cash > cash);
        Assert.Null(player.charLive.getFirstItem(Food));
        // Neither item stays in the world, and the other player's food did not reach this
        // inventory.
        Assert.False(GameController.ItemsByUID.ContainsValue(other) || GameController.ItemsByUID.ContainsValue(cashItem));
    }

    [Fact]
    public void G13f_AnExtraInventorySlotCostsFiftyPerSlotAboveFive_AndIsRefusedWithoutTheCash()
    {
        EngineLoop.Reset();
        Start("Guest-70007");
        // A new guest starts with 6 slots and 100 cash; the first extra slot costs (6 - 5) * 50 =
        // 50.
        Assert.Equal(6, player.charLive.inventorySlots);

        inventory = null;
        Send(605, new StringMessage(netID));
        Assert.True(Run(() => inventory != null && inventory.inventory.Count == 7));
        Assert.Equal(50f, Cash);

        // The next one costs (7 - 5) * 50 = 100.
        Send(605, new StringMessage(netID));
        // The refusal arrives as message 606; slots stay 7 and cash stays 50.
        Assert.True(Run(() => received.Contains(606)));
        Assert.Equal(7, player.charLive.inventorySlots);
        Assert.Equal(50f, Cash);
    }
}
