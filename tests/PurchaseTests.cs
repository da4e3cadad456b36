/*
 * Each test opens the menu and master scenes with a fresh loopback port for the master's web
 * listener, usually registers an account, then walks the purchase window by its screen text. Buy
 * checks the window and returns the completion id taken from the payment URL the client opened;
 * MarkPaid followed by Notify completes the payment, and the tests wait for the profile to change.
 * Without MarkPaid a notification is expected to change nothing, and a completion id is expected
 * to count only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Barebones.MasterServer;
using Barebones.Networking;
using Example;
using UnityEngine;
using Xunit;

// Purchases and the rename that a bought credit allows: the menu
// scene driven by typed commands against the master scene in one process (MenuSession). The PayPal
// stand-in answers unpaid; a test marks its own transaction paid (PayPal.MarkPaid) and posts the
// notification to the master's GameWWW listener as PayPal would.
public class PurchaseTests : MenuSession
{
    static readonly HttpClient http = new HttpClient();
    int wwwPort;

    // A registered, confirmed account at character select; with a name, also its first character.
    void Account(string username, string character = null)
    {
        EngineLoop.Reset();
        GameClient.CurrentClientData = null;
        GameWWW.PublicIP = null;
        // Binding port 0 lets the system pick a free port; the listener is stopped at once and its
        // number handed to the master scene before Open starts the listener there.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        Scenes.MasterWwwPort = wwwPort = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        Open();
        Until(() => GameClient.Client.IsConnected, "the gateway connection");
        // A null username stops at the gateway connection with no account, as the guest and
        // game-server tests need.
        if (username == null)
        {
            return;
        }
        RegisterAndConfirm(username, "secret123");
        if (character != null)
        {
            Do("click buttonCreate");
            Sees("characterName: []");
            Do("type characterName " + character);
            Do("click buttonCreate");
            Sees("textBottom: " + character);
        }
    }

    // The purchase window shows the item and its price; BUY! opens the payment page the master
    // answered with. Its completion id.
    static string Buy(string item, string price)
    {
        Sees("messageTitle: Purchase!");
        Assert.Contains("purchaseItem: " + item, ScreenText.Lines());
        Assert.Contains("purchaseCost: " + price, ScreenText.Lines());
        Do("click messageOK");
        // Single fails if more than one page was opened, so each purchase must open exactly one.
        Until(() => Application.openedURLs.Count > 0, "opened payment page");
        string url = Application.openedURLs.Single();
        Assert.StartsWith("https://www.sandbox.paypal.com/cgi-bin/webscr?", url);
        // The completion id is the run of word characters after custom=, e.g.
        // "...&custom=ab12cd&..." gives "ab12cd".
        return Regex.Match(url, "custom=(\\w+)").Groups[1].Value;
    }

    void Notify(string completionID)
    {
        // The body carries a completed status and the id as form fields; the 20 frames after the
        // post give the master time to act on it.
        StringContent body = new StringContent("payment_status=Completed&custom=" + completionID);
        HttpResponseMessage answer = http.PostAsync("http://127.0.0.1:" + wwwPort + "/", body).Result;
        Assert.True(answer.IsSuccessStatusCode);
        Frames(20);
    }

    static Profile Profile
    {
        get { return GameClient.CurrentProfile; }
    }

    [Fact]
    public void UnlockOnALockedSlotBuysASlotThatThePaymentAdds()
    {
        Account("ann", "Annie");
        Do("click buttonNext");
        Sees("textBottom: Character Slot 2");
        Do("click buttonUnlock");
        string id = Buy("Extra Character Slot", "$1.99");

        PayPal.MarkPaid(id);
        Notify(id);
        Sees("messageTitle: Success!");
        Assert.Contains("Extra Character Slot", ScreenText.Lines().Single(l => l.StartsWith("messageText: ")));
        // Slots go from 1 to 2; the wait is needed because the profile change can arrive frames
        // after the success message.
        Until(() => Profile.slots == 2, "second slot");
        Do("click messageOK");
        Sees("textBottom: Annie");
        Do("click buttonNext");
        Sees("textBottom: Character Slot 2");
        Assert.Contains("buttonCreate: CREATE", ScreenText.Lines());
    }

    [Fact]
    public void UnlockOnALockedSkinBuysThatSkin()
    {
        Account("ben");
        Do("click buttonCreate");
        Sees("textTop: Survivor");
        Do("click buttonNext");
        Sees("textTop: Medic");
        Do("click buttonUnlock");
        string id = Buy("Character Skin", "$0.99");
        // Opening the payment page alone leaves the skin locked.
        Assert.False(Profile.hasUnlockedSkin(1));

        PayPal.MarkPaid(id);
        Notify(id);
        Sees("messageTitle: Success!");
        Until(() => Profile.hasUnlockedSkin(1), "skin 1 unlocked");
    }

    [Fact]
    public void RenameWithoutACreditAsksToBuyOne_APaidOneAllowsTheRename()
    {
        Account("cid", "Cidney");
        Do("click buttonRename");
        string id = Buy("Character Rename", "$0.49");

        PayPal.MarkPaid(id);
        Notify(id);
        Sees("messageTitle: Success!");
        Until(() => Profile.isRenameAllowed(), "rename credit");
        Do("click messageOK");
        Until(() => !UIMessage.isVisible, "closed message");
        Do("click buttonRename");
        Sees("messageTitle: Character Rename!");
        Do("type messageInput Dallas");
        Do("click messageOK");
        Sees("textBottom: Dallas");
        Assert.Equal("Dallas", Profile.characters.Single().name);
        // The rename uses up the bought credit.
        Assert.False(Profile.isRenameAllowed());
    }

    [Fact]
    public void AGuestIsRefused()
    {
        Account(null);
        Do("link registerOrGuest 1");
        Sees("messageTitle: Welcome!");
        Do("click messageOK");
        Sees("buttonPlay: PLAY");
        // What Play sets for the match, whose HUD's "BuyCredits" asks GameClient to buy.
        GameClient.CurrentClientData = new CustomMessage.CharacterRequestClient { username = Profile.username, isGuest = true };
        new GameObject("GameUI").AddComponent<GameUI>().RunFunction("BuyCredits");

        Until(() => ScreenText.Lines().Any(l => l.StartsWith("messageText: You are playing with a guest account.")), "the refusal");
        Assert.DoesNotContain("messageTitle: Purchase!", ScreenText.Lines());
    }

    [Fact]
    public void TheMasterRefusesABlacklistedAddress()
    {
        Account("dee", "Deedee");
        // Set after Account, which clears it, so the master sees this address for the request; no
        // payment page may open.
        GameWWW.PublicIP = "203.0.113.7";
        Do("click buttonRename");
        Sees("messageTitle: Purchase!");
        Do("click messageOK");

        Sees("messageText: Sorry but we are unable to accept your payment at this time.");
        Assert.Empty(Application.openedURLs);
    }

    [Fact]
    public void AnUnpaidNotificationChangesNothing()
    {
        Account("eve", "Evie");
        Do("click buttonNext");
        Sees("textBottom: Character Slot 2");
        Do("click buttonUnlock");
        string id = Buy("Extra Character Slot", "$1.99");
        Until(() => !UIMessage.isVisible, "closed message");

        // Sent without MarkPaid, so the payment is unpaid though the body says Completed; slots
        // stay at 1 and no message appears.
        Notify(id);
        Frames(50);
        Assert.False(UIMessage.isVisible);
        Assert.Equal(1, Profile.slots);

        // A request without a body is answered at once, and a message's text arrives whole.
        Assert.True(http.GetAsync("http://127.0.0.1:" + wwwPort + "/", new CancellationTokenSource(5000).Token).Result.IsSuccessStatusCode);
        string heard = null;
        // The handler is swapped for this one message and restored afterwards; the non-ASCII text
        // checks that it arrives neither cut nor altered.
        GameWWW.MessageRecieved notified = GameWWW.MsgRecieved;
        GameWWW.MsgRecieved = (msg, context) => { heard = msg; context.Response.Close(); };
        GameWWW.MsgSend("Grüße, 世界", "127.0.0.1", wwwPort);
        Until(() => heard != null, "the message");
        GameWWW.MsgRecieved = notified;
        Assert.Equal("Grüße, 世界", heard);
    }

    [Fact]
    public void PaidCreditsInTheMenuAddCashOnce()
    {
        Account("fay");
        // What the match's "BuyCredits" asks for.
        GameClient.SendIAPRequest(PayProvider.Paypal, "2WubJF3y");
        // The same item ID the game-server test requests; its window shows 1000 credits for $0.99.
        string id = Buy("1000 Survival Credits", "$0.99");

        PayPal.MarkPaid(id);
        Notify(id);
        Sees("messageTitle: Success!");
        Until(() => Profile.cash == 1100f, "credits");
        // The same completion id sent again with the currency opcode; 50 frames later cash is
        // still 1100, so the credits count once.
        GameClient.Client.Peer.SendMessage(OpCodes.BuyCurrency, new StringPairPacket { A = id, B = string.Empty });
        Frames(50);
        Assert.Equal(1100f, Profile.cash);
    }

    [Fact]
    public void TheGameServerVerifiesPaidCreditsOnceWithTheirAmount()
    {
        // No account in the menu: both connections below go straight to the gateway.
        Account(null);
        // A buyer's gateway connection, which leaves the confirmation to the game server.
        string url = null;
        ClientSocketUnet buyer = Gateway();
        // With an empty completion id the reply's string is the payment page URL, from which the
        // id is taken as in Buy.
        buyer.SendMessage(OpCodes.IAPRequest, new CustomMessage.IAP { completionID = "", ID = "2WubJF3y", username = "gus", address = "", data = new List<string>() },
            (s, r) => url = r.AsString());
        Until(() => url != null, "payment page");
        string id = Regex.Match(url, "custom=(\\w+)").Groups[1].Value;
        ClientSocketUnet gameServer = Gateway();
        // Verification answers Failed while unpaid, 1000 once paid, then Failed again, so an id is
        // good for one claim.
        Assert.Equal("Failed", Verify(gameServer, id));

        PayPal.MarkPaid(id);
        Notify(id);
        Assert.Equal("1000", Verify(gameServer, id));
        Assert.Equal("Failed", Verify(gameServer, id));
    }

    static ClientSocketUnet Gateway()
    {
        ClientSocketUnet socket = new ClientSocketUnet();
        // A fixed port on the local machine; Until waits for the connection before the socket is
        // used.
        socket.Connect("127.0.0.1", 49198);
        Until(() => socket.IsConnected, "gateway connection");
        return socket;
    }

    static string Verify(ClientSocketUnet gameServer, string id)
    {
        string answer = null;
        gameServer.SendMessage(OpCodes.IAPVerify, new StringPairPacket { A = id }, (s, r) =>
        {
            // On success the amount comes back in the packet's B; any other status is returned by
            // its enum name, such as Failed.
            answer = s == ResponseStatus.Success ? r.Deserialize(new StringPairPacket()).B : s.ToString();
        });
        Until(() => answer != null, "answer to 602");
        return answer;
    }
}
