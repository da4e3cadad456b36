using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Barebones.MasterServer;
using Example;
using UnityEngine;
using Xunit;

// Jobs B1-B8 (accounts): the menu scene (Example.Scenes.Menu) driven by the typed commands
// (Example.Commands) against a master scene (Example.Scenes.Master) in the same process; what the
// user sees is the screen's text (Example.ScreenText) and the master's console.
public class AccountTests : IDisposable
{
    readonly TextWriter console = Console.Out;
    readonly StringWriter masterConsole = new StringWriter();
    GameObject master;

    public void Dispose()
    {
        Console.SetOut(console);
    }

    // The master and the menu, on free ports; the menu is left at its login window. The game runs
    // once a process, the tests many times in one: the handlers that an earlier test's menu left on
    // the process-wide Msf events go, and so do its log-in and connection.
    void Open()
    {
        DropMenuHandlers(Msf.Connection, "Disconnected");
        DropMenuHandlers(Msf.Client.Auth, "LoggedIn");
        DropMenuHandlers(Msf.Client.Auth, "LoggedOut");
        Msf.Client.Auth.LogOut();
        Msf.Connection.Disconnect();
        // Each menu scene's GameWWW keeps a pool thread waiting for HTTP requests; the connections'
        // work must not queue behind them.
        ThreadPool.SetMinThreads(64, 64);
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "accounts-" + Guid.NewGuid().ToString("N") + ".json");
        UIOptionsWindow.OnCloseOptions = null;
        UIMessage.InputString = null;
        Console.SetOut(new Tee(console, masterConsole));

        int port = FreePort();
        Scenes.MasterPort = port;
        Scenes.WwwPort = FreePort();
        EngineLoop.Build(() =>
        {
            Scenes.Master(port);
            Scenes.Menu();
        });
        master = UnityEngine.Object.FindObjectOfType<MasterServerBehaviour>().gameObject;
        Sees("title: Login!");
        Connected();
    }

    static void DropMenuHandlers(object owner, string eventName)
    {
        FieldInfo field = owner.GetType().GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic);
        Delegate handlers = (Delegate)field.GetValue(owner);
        foreach (Delegate d in handlers == null ? new Delegate[0] : handlers.GetInvocationList())
        {
            Type declaring = d.Method.DeclaringType;
            if (declaring == typeof(GameMenu) || declaring.DeclaringType == typeof(GameMenu))
            {
                handlers = Delegate.Remove(handlers, d);
            }
        }
        field.SetValue(owner, handlers);
    }

    static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // A typed command, which must reach its object (the command prints no error line).
    static void Do(string command)
    {
        TextWriter output = Console.Out;
        StringWriter said = new StringWriter();
        Console.SetOut(said);
        try
        {
            Commands.Execute(command);
        }
        finally
        {
            Console.SetOut(output);
            output.Write(said.ToString());
        }
        Assert.False(said.ToString().Contains("error: "), command + ": " + said + "\nscreen:\n" + Screen());
        Frames(2);
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            EngineLoop.Frame(0.02f);
        }
    }

    static string Screen()
    {
        return string.Join("\n", ScreenText.Lines());
    }

    static void Until(Func<bool> done, string what)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < 15, "no " + what + "; the screen is:\n" + Screen());
            EngineLoop.Frame(0.02f);
            Thread.Sleep(1);
        }
    }

    // Waits until the screen shows the line (and the window has finished fading in).
    static void Sees(string line)
    {
        Until(() => ScreenText.Lines().Contains(line), "line \"" + line + "\"");
        Frames(30);
    }

    string Said()
    {
        lock (masterConsole)
        {
            return masterConsole.ToString();
        }
    }

    string MasterSaid(string pattern)
    {
        System.Text.RegularExpressions.Match m = null;
        Until(() => (m = Regex.Match(Said(), pattern)).Success, "master's line " + pattern);
        return m.Groups.Count > 1 ? m.Groups[1].Value : m.Value;
    }

    // After a log-out the connection to the master comes back at once (a user takes longer to type).
    static void Connected()
    {
        Until(() => Msf.Connection.IsConnected, "the connection to the master");
    }

    static void Register(string username, string email, string password, string confirm = null)
    {
        Sees("title: Login!");
        Connected();
        Do("link registerOrGuest 0");
        Sees("title: Register");
        Do("type username " + username);
        Do("type email " + email);
        Do("type password " + password);
        Do("type passwordConfirm " + (confirm ?? password));
        Do("click buttonOK");
    }

    static void LogIn(string username, string password)
    {
        Sees("title: Login!");
        Connected();
        Do("type username " + username);
        Do("type password " + password);
        Do("click buttonOK");
    }

    // Registers and confirms with the code from the master's console: the character-select screen.
    void RegisterAndConfirm(string username, string password)
    {
        Register(username, username + "@example.com", password);
        Sees("messageTitle: Verify!");
        Do("type messageInput " + MasterSaid("the confirmation code of " + username + " is (\\d+)"));
        Do("click messageOK");
        Sees("messageText: Your email address has been confirmed");
        Do("click messageOK");
        Sees("textBottom: Character Slot 1");
    }

    void ErrorIs(string text)
    {
        Sees("messageText: " + text);
        Assert.Contains("messageTitle: Ooops!", ScreenText.Lines());
        Do("click messageOK");
        Until(() => !ScreenText.Lines().Contains("messageText: " + text), "closed message");
        Frames(30);
    }

    [Fact]
    public void B1_RegisterMakesTheAccountAndLogsInToIt()
    {
        EngineLoop.Reset();
        Open();
        Register("alice", "alice@example.com", "secret123");

        Sees("messageTitle: Verify!");
        MasterSaid("Master: registered alice <alice@example\\.com>");
        MasterSaid("Master: alice logged in");
        Assert.True(Msf.Client.Auth.IsLoggedIn);
    }

    [Fact]
    public void B1_RegistrationChecksThePasswordsAndTheEmailBeforeAskingTheMaster()
    {
        EngineLoop.Reset();
        Open();
        Register("carol", "carol@example.com", "secret123", "secret124");
        ErrorIs("Passwords don't match!");
        Assert.Contains("password: []", ScreenText.Lines());

        Do("type password short");
        Do("type passwordConfirm short");
        Do("click buttonOK");
        ErrorIs("Passwords must be at least 8 characters long!");

        Do("type email carol-at-example");
        Do("type password secret123");
        Do("type passwordConfirm secret123");
        Do("click buttonOK");
        Until(() => ScreenText.Lines().Any(l => l.StartsWith("messageText: Not an email address!")), "the e-mail error");
        Assert.DoesNotContain("registered", Said());
    }

    [Fact]
    public void B2_LogInShowsCharacterSelectWithTheProfileTheMasterMade()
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
        Assert.True(GameMenu.instance.buttonFind.isDisabled);
        Assert.False(GameMenu.instance.buttonExit.isDisabled);

        Profile profile = GameClient.CurrentProfile;
        Assert.Equal("bob", profile.username);
        Assert.Equal(1, profile.slots);
        Assert.Equal(100f, profile.cash);
        Assert.Empty(profile.characters);
        Assert.Single(Regex.Matches(Said(), "Server: Creating profile for bob"));
    }

    [Fact]
    public void B3_AnUnverifiedAccountConfirmsWithTheCodeFromTheMastersConsole()
    {
        EngineLoop.Reset();
        Open();
        Register("dave", "dave@example.com", "secret123");
        Sees("messageTitle: Verify!");
        Do("click messageCancel");
        MasterSaid("Master: dave logged out");
        Sees("title: Register");
        Do("click buttonBack");

        LogIn("dave", "secret123");
        Sees("messageTitle: Verify!");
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
    public void B4_AGuestReachesTheMainMenu()
    {
        EngineLoop.Reset();
        Open();
        Do("link registerOrGuest 1");
        Sees("messageTitle: Welcome!");
        Do("click messageOK");

        Sees("buttonPlay: PLAY");
        Assert.Contains("buttonOptions: OPTIONS", ScreenText.Lines());
        Assert.Contains("buttonLogout: LOGOUT", ScreenText.Lines());
        Assert.DoesNotContain("textBottom: Character Slot 1", ScreenText.Lines());
        string guest = MasterSaid("Master: (Guest-\\d+) logged in as a guest");
        Assert.Equal(guest, GameClient.CurrentProfile.username);
    }

    [Fact]
    public void B5_TheResetCodeFromTheMastersConsoleSetsANewPassword()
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
        Sees("messageTitle: Verify!");
    }

    [Fact]
    public void B6_LogOutReturnsToTheLoginWindow()
    {
        EngineLoop.Reset();
        Open();
        RegisterAndConfirm("frank", "secret123");
        Do("click buttonLogout");

        Sees("title: Login!");
        Assert.Contains("username: []", ScreenText.Lines());
        Assert.DoesNotContain("buttonLogout: LOGOUT", ScreenText.Lines());
        Assert.False(Msf.Client.Auth.IsLoggedIn);
        Assert.Null(GameClient.CurrentProfile);
        MasterSaid("Master: frank logged out");
    }

    [Fact]
    public void B7_EnterPressesTheWindowsButtonAndEscapeStepsBackToQuit()
    {
        EngineLoop.Reset();
        Open();
        Do("type username nobody");
        Do("type password secret123");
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
    public void B7_ExitQuitsTheGame()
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
    public void B8_LosingTheMasterShowsTheLoggedOutMessageAndTheLoginWindow()
    {
        EngineLoop.Reset();
        Open();
        RegisterAndConfirm("grace", "secret123");
        UnityEngine.Object.Destroy(master);

        Sees("messageText: You have been logged out");
        Do("click messageOK");
        Sees("title: Login!");
        Assert.False(Msf.Client.Auth.IsLoggedIn);
    }

    [Fact]
    public void TheMastersErrorsAreShown()
    {
        EngineLoop.Reset();
        Open();
        Register("heidi", "heidi@example.com", "secret123");
        Sees("messageTitle: Verify!");
        Do("type messageInput 000000");
        Do("click messageOK");
        ErrorIs("Wrong confirmation code");
        Sees("messageTitle: Verify!");
        Do("click messageCancel");
        Sees("title: Register");
        Connected();
        Do("click buttonOK");
        ErrorIs("That username is already taken");
        Do("click buttonBack");

        LogIn("heidi", "wrongpass1");
        ErrorIs("Wrong password");
        LogIn("ivan", "secret123");
        ErrorIs("There is no account with that username");

        Do("link registerOrGuest 2");
        Sees("messageTitle: Forgot Something?");
        Do("type messageInput nobody@example.com");
        Do("click messageOK");
        ErrorIs("There is no account with that e-mail address");

        Do("link registerOrGuest 2");
        Sees("messageTitle: Forgot Something?");
        Do("type messageInput heidi@example.com");
        Do("click messageOK");
        Sees("messageTitle: Got the code?");
        Do("type messageInput 000000");
        Do("click messageOK");
        Sees("messageTitle: New Password!");
        Do("type messageInput newsecret1");
        Do("click messageOK");
        Sees("messageTitle: Confirm Password!");
        Do("type messageInput newsecret1");
        Do("click messageOK");
        ErrorIs("Wrong password reset code");
    }

    // Writes to the console and keeps a copy (the master's lines are read from it).
    class Tee : TextWriter
    {
        readonly TextWriter first, second;

        public Tee(TextWriter first, TextWriter second)
        {
            this.first = first;
            this.second = second;
        }

        public override System.Text.Encoding Encoding
        {
            get { return first.Encoding; }
        }

        public override void Write(char value)
        {
            lock (second)
            {
                first.Write(value);
                second.Write(value);
            }
        }

        public override void Write(string value)
        {
            lock (second)
            {
                first.Write(value);
                second.Write(value);
            }
        }
    }
}
