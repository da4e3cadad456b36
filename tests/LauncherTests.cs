using System;
using System.IO;
using System.Threading;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The client's start (example/Scenes): the launcher's PLAY reaches the login window, QUIT ends
// the program. Buttons are clicked as the typed command `click NAME` does.
public class LauncherTests
{
    static void StartLauncher()
    {
        // GameWWW's HTTP listener keeps a pool thread for good; others' background work must not wait for it.
        ThreadPool.SetMinThreads(16, 16);
        EngineLoop.Reset();
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N") + ".json");
        string game = Directory.CreateTempSubdirectory("launcher-").FullName;
        File.WriteAllText(Path.Combine(game, "version"), "1.0");
        Scenes.GameFolder = game;
        UIUpdater.MGError = null;
        Scenes.Register();
        SceneManager.LoadScene(0);
        EngineLoop.RunUntil(() => ScreenText.Lines().Contains("buttonPlay: PLAY"), 0.02f, 500);
        Assert.Contains("textUpdate: Version: 1.0", ScreenText.Lines());
    }

    [Fact]
    public void PlayFadesAndLoadsTheMenuWithItsLoginWindow()
    {
        StartLauncher();
        Commands.Execute("click buttonPlay");
        Assert.True(EngineLoop.RunUntil(() => ScreenText.Lines().Contains("title: Login!"), 0.02f, 1000));
        Assert.Equal("Client", SceneManager.GetActiveScene().name);
        Assert.True(UILogin.instance.isVisible);
        Assert.Contains("username: []", ScreenText.Lines());
    }

    [Fact]
    public void QuitFadesOutAndEndsTheProgram()
    {
        StartLauncher();
        Commands.Execute("click buttonQuit");
        EngineLoop.RunUntil(() => false, 0.02f, 20);
        Assert.False(Application.quitRequested);
        Assert.True(EngineLoop.RunUntil(() => Application.quitRequested, 0.02f, 500));
        Assert.Equal(new[] { "(faded out)" }, ScreenText.Lines());
    }
}
