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

// A menu scene (Example.Scenes.Menu) and a master scene (Example.Scenes.Master) in one process, driven
// by the typed commands (Example.Commands); what the user sees is the screen's text
// (Example.ScreenText) and the master's console. The account and character-select tests use it.
public abstract class MenuSession : IDisposable
{
    readonly TextWriter console = Console.Out;
    readonly StringWriter masterConsole = new StringWriter();
    // The copy goes to standard output through a writer of its own: a pool thread that writes to the
    // console's own writer while the console is switched must not wait for this one's lock.
    static readonly TextWriter stdout = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
    protected GameObject master;

    public void Dispose()
    {
        Console.SetOut(console);
    }

    // The master and the menu, on free ports; the menu is left at its login window. The game runs
    // once a process, the tests many times in one: the handlers that an earlier test's menu left on
    // the process-wide Msf events go, and so do its log-in and connection.
    protected void Open()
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
        GameClient.CurrentClientData = null;
        GameClient.CurrentCharacter = null;
        GameNetworkManager.IsServer = false;
        Console.SetOut(new Tee(stdout, masterConsole));

        int port = MatchTests.FreePort();
        Scenes.MasterPort = port;
        Scenes.WwwPort = MatchTests.FreePort();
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

    // A typed command, which must reach its object (the command prints no error line).
    protected static void Do(string command)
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

    protected static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            EngineLoop.Frame(0.02f);
        }
    }

    protected static string Screen()
    {
        return string.Join("\n", ScreenText.Lines());
    }

    protected static void Until(Func<bool> done, string what)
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
    protected static void Sees(string line)
    {
        Until(() => ScreenText.Lines().Contains(line), "line \"" + line + "\"");
        Frames(30);
    }

    protected string Said()
    {
        lock (masterConsole)
        {
            return masterConsole.ToString();
        }
    }

    protected string MasterSaid(string pattern)
    {
        System.Text.RegularExpressions.Match m = null;
        Until(() => (m = Regex.Match(Said(), pattern)).Success, "master's line " + pattern);
        return m.Groups.Count > 1 ? m.Groups[1].Value : m.Value;
    }

    // After a log-out the connection to the master comes back at once (a user takes longer to type).
    protected static void Connected()
    {
        Until(() => Msf.Connection.IsConnected, "the connection to the master");
    }

    protected static void Register(string username, string email, string password, string confirm = null)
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

    protected static void LogIn(string username, string password)
    {
        Sees("title: Login!");
        Connected();
        Do("type username " + username);
        Do("type password " + password);
        Do("click buttonOK");
    }

    // Registers and confirms with the code from the master's console: the character-select screen.
    protected void RegisterAndConfirm(string username, string password)
    {
        Register(username, username + "@example.com", password);
        Sees("messageTitle: Verify!");
        Do("type messageInput " + MasterSaid("the confirmation code of " + username + " is (\\d+)"));
        Do("click messageOK");
        Sees("messageText: Your email address has been confirmed");
        Do("click messageOK");
        Sees("textBottom: Character Slot 1");
    }

    protected void ErrorIs(string text)
    {
        Sees("messageText: " + text);
        Assert.Contains("messageTitle: Ooops!", ScreenText.Lines());
        Do("click messageOK");
        Until(() => !ScreenText.Lines().Contains("messageText: " + text), "closed message");
        Frames(30);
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
