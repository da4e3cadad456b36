/*
 * Each test drives account flows end to end: it calls EngineLoop.Reset, opens the menu, issues
 * typed commands and waits for screen text or master console lines before checking client state
 * such as Msf.Client.Auth and GameClient.CurrentProfile. MasterSaid matches a regular expression
 * against the master's console and returns the captured group, which is how codes and guest names
 * come back. Tests that take the master away destroy its object and expect the client to fall back
 * to the logged-out message or the login window.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Barebones.MasterServer;
using Example;
using UnityEngine;
using Xunit;

// Accounts: the menu scene (Example.Scenes.Menu) driven by the typed commands
// (Example.Commands) against a master scene (Example.Scenes.Master) in the same process; what the
// user sees is the screen's text (Example.ScreenText) and the master's console.
public class AccountTests : MenuSession
{
    [Fact]
    public void RegisterMakesTheAccountAndLogsInToIt()
    {
        EngineLoop.Reset();
        Open();
        Register("alice", "alice@example.com", "secret123");

        // The Verify box appears while the master has already logged the new account in, as the
        // next console lines show.
        Sees("messageTitle: Verify!");
        // The pattern is a regular expression, hence the escaped dot in the address.
        MasterSaid("Master: registered alice <alice@example\\.com>");
        MasterSaid("Master: alice logged in");
        Assert.True(Msf.Client.Auth.IsLoggedIn);
    }

    [Fact]
    public void RegistrationChecksThePasswordsAndTheEmailBeforeAskingTheMaster()
    {
        EngineLoop.Reset();
        Open();
        // The fourth argument differs from the password, so the client refuses before anything
        // reaches the master, and the password field comes back empty.
        Register("carol", "carol@example.com", "secret123", "secret124");
        ErrorIs("Passwords don't match!");
        Assert.Contains("password: []", ScreenText.Lines());

        // Both fields now match but "short" has five characters, under the eight the error names.
        Do("type password short");
        Do("type passwordConfirm short");
        Do("click buttonOK");
        ErrorIs("Passwords must be at least 8 characters long!");

        Do("type email carol-at-example");
        Do("type password secret123");
        Do("type passwordConfirm secret123");
        Do("click buttonOK");
        // With the passwords valid only the e-mail format is left to fail; the message line is
        // matched by its start.
        Until(() => ScreenText.Lines().Any(l => l.StartsWith("messageText: Not an email address!")), "the e-mail error");
        // The master's console must not mention a registration, so the bad address was refused on
        // the client.
        Assert.DoesNotContain("registered", Said());
    }

    [Fact]
    public void LogInShowsCharacterSelectWithTheProfileTheMasterMade()
    {
        EngineLoop.Reset();
        Open();
        RegisterAndConfirm("bob", "secret123");
        Do("click buttonLogout");
        Sees("title: Login!");

        LogIn("bob", "secret123");
        Sees("textBottom: Character Slot 1");
        Assert.Contains("buttonLogout: LOGOUT", ScreenText.Lines());
        Assert.Contains("buttonCreate: CREATE", ScreenText.Lines());
        Assert.DoesNotContain("title: Login!", ScreenText.Lines());
        // Find stays disabled on the character select screen while Exit is usable.
        Assert.True(GameMenu.instance.buttonFind.isDisabled);
        Assert.False(GameMenu.instance.buttonExit.isDisabled);

        Profile profile = GameClient.CurrentProfile;
        Assert.Equal("bob", profile.username);
        Assert.Equal(1, profile.slots);
        Assert.Equal(100f, profile.cash);
        Assert.Empty(profile.characters);
        // Exactly one creation line shows that the profile was made once across registering and
        // logging in.
        Assert.Single(Regex.Matches(Said(), "Server: Creating profile for bob"));
    }

    [Fact]
    public void AnUnverifiedAccountConfirmsWithTheCodeFromTheMastersConsole()
    {
        EngineLoop.Reset();
        Open();
        Register("dave", "dave@example.com", "secret123");
        Sees("messageTitle: Verify!");
        // Cancelling the Verify box logs the unconfirmed account out and returns to the Register
        // window.
        Do("click messageCancel");
        MasterSaid("Master: dave logged out");
        Sees("title: Register");
        Do("click buttonBack");

        LogIn("dave", "secret123");
        Sees("messageTitle: Verify!");
        // The master prints the code on its console; Last takes the newest match so an earlier
        // code for the same account is not used.
        string code = Regex.Matches(Said(), "the confirmation code of dave is (\\d+)").Last().Groups[1].Value;
        Do("type messageInput " + code);
        Do("click messageOK");
        Sees("messageText: Your email address has been confirmed");
        MasterSaid("Master: dave confirmed dave@example\\.com");
        Do("click messageOK");
        Sees("textBottom: Character Slot 1");
        Assert.Equal("dave", GameClient.CurrentProfile.username);
    }

    [Fact]
    public void AGuestReachesTheMainMenu()
    {
        EngineLoop.Reset();
        Open();
        // The link number picks a link in the registerOrGuest text: 1 leads to the guest welcome,
        // 2 to the forgotten password box.
        Do("link registerOrGuest 1");
        Sees("messageTitle: Welcome!");
        Do("click messageOK");

        Sees("buttonPlay: PLAY");
        Assert.Contains("buttonOptions: OPTIONS", ScreenText.Lines());
        Assert.Contains("buttonLogout: LOGOUT", ScreenText.Lines());
        Assert.DoesNotContain("textBottom: Character Slot 1", ScreenText.Lines());
        // The captured guest name must be the one the client's profile carries.
        string guest = MasterSaid("Master: (Guest-\\d+) logged in as a guest");
        Assert.Equal(guest, GameClient.CurrentProfile.username);
    }

    [Fact]
    public void TheResetCodeFromTheMastersConsoleSetsANewPassword()
    {
        EngineLoop.Reset();
        Open();
        Register("erin", "erin@example.com", "secret123");
        Sees("messageTitle: Verify!");
        Do("click messageCancel");
        Sees("title: Register");
        Do("click buttonBack");

        Sees("title: Login!");
        Connected();
        Do("link registerOrGuest 2");
        Sees("messageTitle: Forgot Something?");
        Do("type messageInput erin@example.com");
        Do("click messageOK");
        Sees("messageTitle: Got the code?");
        // The reset code is read from the master's console, as a user would read it from an
        // e-mail.
        string code = MasterSaid("your username is erin; your password reset code is (\\d+)");
        Do("type messageInput " + code);
        Do("click messageOK");
        Sees("messageTitle: New Password!");
        Do("type messageInput newsecret1");
        Do("click messageOK");
        Sees("messageTitle: Confirm Password!");
        Do("type messageInput newsecret1");
        Do("click messageOK");
        Sees("messageText: Your password has been updated");
        MasterSaid("Master: erin changed the password");
        Do("click messageOK");

        LogIn("erin", "newsecret1");
        // The new password works, and Verify appears again because erin's address was never
        // confirmed.
        Sees("messageTitle: Verify!");
    }

    [Fact]
    public void LogOutReturnsToTheLoginWindow()
    {
        EngineLoop.Reset();
        Open();
        RegisterAndConfirm("frank", "secret123");
        Do("click buttonLogout");

        Sees("title: Login!");
        // Logging out leaves the username field empty.
        Assert.Contains("username: []", ScreenText.Lines());
        Assert.DoesNotContain("buttonLogout: LOGOUT", ScreenText.Lines());
        Assert.False(Msf.Client.Auth.IsLoggedIn);
        Assert.Null(GameClient.CurrentProfile);
        MasterSaid("Master: frank logged out");
    }

    [Fact]
    public void EnterPressesTheWindowsButtonAndEscapeStepsBackToQuit()
    {
        EngineLoop.Reset();
        Open();
        Do("type username nobody");
        Do("type password secret123");
        // Return presses the visible window's button: first Login, then OK on the error box.
        Do("key Return");
        Sees("messageText: There is no account with that username");
        Do("key Return");
        Until(() => !UIMessage.isVisible, "closed message");

        Do("link registerOrGuest 1");
        Sees("messageTitle: Welcome!");
        Do("key Return");
        Sees("buttonPlay: PLAY");
        Do("click buttonOptions");
        Sees("soundMaster: 1");
        // Escape steps back one window at a time: options closes, then the guest session logs out,
        // and only on the login window does it ask to quit.
        Do("key Escape");
        Sees("buttonPlay: PLAY");
        Assert.DoesNotContain("soundMaster: 1", ScreenText.Lines());
        Do("key Escape");
        Sees("messageText: You have been logged out");
        Do("key Return");
        Sees("title: Login!");
        Assert.DoesNotContain("buttonPlay: PLAY", ScreenText.Lines());
        Assert.False(Application.quitRequested);
        Do("key Escape");
        Until(() => Application.quitRequested, "quit");
    }

    [Fact]
    public void ExitQuitsTheGame()
    {
        EngineLoop.Reset();
        Open();
        Do("link registerOrGuest 1");
        Sees("messageTitle: Welcome!");
        Do("click messageOK");
        Sees("buttonExit: EXIT");
        Do("click buttonExit");
        Until(() => Application.quitRequested, "quit");
    }

    [Fact]
    public void LosingTheMasterShowsTheLoggedOutMessageAndTheLoginWindow()
    {
        EngineLoop.Reset();
        Open();
        RegisterAndConfirm("grace", "secret123");
        // Destroying the master object drops the connection while the client is logged in.
        UnityEngine.Object.Destroy(master);

        Sees("messageText: You have been logged out");
        Do("click messageOK");
        Sees("title: Login!");
        Assert.False(Msf.Client.Auth.IsLoggedIn);
    }

    [Fact]
    public void AGuestsLogInThatFailsShowsTheErrorAndTheLoadingScreenGoes()
    {
        EngineLoop.Reset();
        Open();
        Do("link registerOrGuest 1");
        Sees("messageTitle: Welcome!");
        UnityEngine.Object.Destroy(master);
        // Waiting for the disconnect ensures the guest login below is tried without a connection.
        Until(() => !Msf.Connection.IsConnected, "the master gone");

        Do("click messageOK");
        Sees("messageText: Not connected");
        // The loading screen opened for the failed login must be hidden again.
        Assert.False(UILoading.isVisible);
    }

    [Fact]
    public void AWrongConfirmationCodeShowsTheMastersErrorAndAsksAgain()
    {
        EngineLoop.Reset();
        Open();
        Register("heidi", "heidi@example.com", "secret123");
        Sees("messageTitle: Verify!");
        // A wrong code leaves the account logged in with the Verify box offered again.
        Do("type messageInput 000000");
        Do("click messageOK");
        ErrorIs("Wrong confirmation code");
        Sees("messageTitle: Verify!");
        Assert.True(Msf.Client.Auth.IsLoggedIn);
    }
}
