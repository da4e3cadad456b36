/*
 * Drives the launcher scene, built through EngineLoop, against a game folder and a server folder
 * under a per-test temporary root. Each test writes the version file, versions.txt and patch zip
 * it needs, builds the scene, then runs frames until the patcher writes the new version or reports
 * through the static UIUpdater.MGError. Process starts are captured rather than run, so a restart
 * shows only as a filled ProcessStartInfo and a quit request.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using MGPatcherClient.ClientLanguages;
using MGPatcherClient.Core;
using TMPro;
using UnityEngine;
using Xunit;

// The launcher's version, the patcher's update from a folder and its faults, the restart.
public class PatcherTests : IDisposable
{
    /// <summary>
    /// A new GUID per test instance keeps runs from sharing folders; Dispose deletes the whole
    /// tree.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "patcher-test-" + Guid.NewGuid().ToString("N"));
    readonly string game;
    readonly string server;
    UIUpdater launcher;
    RestartApp restarter;
    ProcessStartInfo started;

    public PatcherTests()
    {
        game = Directory.CreateDirectory(Path.Combine(root, "game")).FullName;
        server = Directory.CreateDirectory(Path.Combine(root, "server")).FullName;
        // Static state (engine loop, prefs path, patch instance, error) is reset per test, because
        // xUnit builds a new instance for each test while statics persist.
        EngineLoop.Reset();
        PlayerPrefs.path = Path.Combine(root, "prefs.json");
        MGProgressPatch.instance = new MGProgressPatch();
        UIUpdater.MGError = null;
        // Returning null records the request without starting anything, so started stays null
        // unless a restart was attempted; Dispose puts Process.Start back.
        RestartApp.startProcess = info =>
        {
            started = info;
            return null;
        };
    }

    public void Dispose()
    {
        RestartApp.startProcess = Process.Start;
        EngineLoop.Reset();
        UIUpdater.MGError = null;
        Directory.Delete(root, true);
    }

    // The launcher scene's objects: the UIUpdater window with its text, and the patcher beside it.
    void BuildLauncher()
    {
        EngineLoop.Build(() =>
        {
            GameObject patcher = new GameObject("Patcher");
            patcher.AddComponent<MGPatcherControllVersion>().gameFolder = game;
            patcher.AddComponent<MGPatcherUpdater>().serverUrl = new Uri(server).AbsoluteUri;
            restarter = patcher.AddComponent<RestartApp>();
            GameObject window = new GameObject("UIUpdater", typeof(RectTransform));
            window.AddComponent<CanvasGroup>();
            launcher = window.AddComponent<UIUpdater>();
            launcher.textUpdate = new GameObject("textUpdate", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            launcher.restarter = restarter;
            new GameObject("UIFade", typeof(CanvasGroup), typeof(UIFade));
        });
        // One frame lets the components start, which is enough for the tests that check the
        // version text right after building.
        EngineLoop.Frame(0.02f);
    }

    static byte[] Zip(params (string name, string text)[] entries)
    {
        MemoryStream memory = new MemoryStream();
        // leaveOpen is true, so disposing the archive, which finishes writing the zip, leaves the
        // memory stream open for ToArray after the block.
        using (ZipArchive zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
        {
            foreach ((string name, string text) in entries)
            {
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
                {
                    writer.Write(text);
                }
            }
        }
        return memory.ToArray();
    }

    void Serve(byte[] patch, string md5)
    {
        File.WriteAllBytes(Path.Combine(server, "1.1.zip"), patch);
        // Version 1.0 is listed with a dash and 1.1 with the MD5 passed in, so the fault tests can
        // hand in a mismatching one; the game starts at 1.0 with two files the patch should change
        // and remove.
        File.WriteAllText(Path.Combine(server, "versions.txt"), "1.0 -\n1.1 " + md5 + "\n");
        File.WriteAllText(Path.Combine(game, "version"), "1.0");
        File.WriteAllText(Path.Combine(game, "changed.txt"), "old");
        File.WriteAllText(Path.Combine(game, "removed.txt"), "old");
    }

    string GameFile(string name)
    {
        string path = Path.Combine(game, name);
        // Null for a missing file lets the tests assert that a file was removed.
        return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    [Fact]
    public void LauncherShowsTheInstalledVersion()
    {
        File.WriteAllText(Path.Combine(game, "version"), "1.0\n");
        BuildLauncher();
        Assert.Equal("Version: 1.0", launcher.textUpdate.text);
        Assert.Null(UIUpdater.MGError);
    }

    [Fact]
    public void LauncherReportsAMissingVersionFile()
    {
        BuildLauncher();
        Assert.Equal("Version: ", launcher.textUpdate.text);
        Assert.Equal(LanguageControll.language.CurrentVersionNotFound + Path.Combine(game, "version"), UIUpdater.MGError);
    }

    [Fact]
    public void UpdateAppliesAPatchThatAddsChangesAndRemovesFiles()
    {
        // The patch replaces changed.txt, adds a file in a new Data folder and holds an entry
        // named removed.txt whose text is its own name; afterwards removed.txt is expected to be
        // gone.
        byte[] patch = Zip(("changed.txt", "new"), ("Data/added.txt", "added"), ("removed.txt", "removed.txt\n"));
        Serve(patch, Convert.ToHexString(MD5.HashData(patch)));
        BuildLauncher();

        launcher.RunFunction("UPDATE");
        // Waiting on either outcome ends the loop early on a fault; one more frame follows before
        // the text is checked.
        Assert.True(EngineLoop.RunUntil(() => UIUpdater.MGError != null || GameFile("version") == "1.1"));
        EngineLoop.Frame(0.02f);

        Assert.Null(UIUpdater.MGError);
        Assert.Equal("1.1", GameFile("version"));
        Assert.Equal("new", GameFile("changed.txt"));
        Assert.Equal("added", GameFile("Data/added.txt"));
        Assert.Null(GameFile("removed.txt"));
        Assert.Equal(LanguageControll.language.UpdateDone + "1.1", launcher.textUpdate.text);

        // The launcher restarts: the same program is started anew and this one quits.
        Assert.True(EngineLoop.RunUntil(() => Application.quitRequested, 0.02f, 500));
        Assert.Equal(Environment.ProcessPath, started.FileName);
    }

    [Fact]
    public void AnInstalledLatestVersionNeedsNoUpdateAndNoRestart()
    {
        File.WriteAllText(Path.Combine(server, "versions.txt"), "1.0 -\n");
        File.WriteAllText(Path.Combine(game, "version"), "1.0");
        BuildLauncher();

        launcher.RunFunction("UPDATE");
        Assert.True(EngineLoop.RunUntil(() => launcher.textUpdate.text == LanguageControll.language.UpdateNotRequired));
        // The condition is never true, so this only runs frames, giving any restart time to happen
        // before the two checks.
        EngineLoop.RunUntil(() => false, 0.02f, 250);

        Assert.False(Application.quitRequested);
        Assert.Null(started);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ABrokenPatchIsAFaultAndTheVersionStays(bool corruptZip)
    {
        byte[] patch = Zip(("changed.txt", "new"));
        string md5 = Convert.ToHexString(MD5.HashData(patch));
        if (corruptZip)
        {
            patch = Encoding.UTF8.GetBytes("not a zip");
            md5 = Convert.ToHexString(MD5.HashData(patch));
        }
        else
        {
            // Replace changes every occurrence of the first hex digit, e.g. "3A30" becomes "0A00",
            // so the listed MD5 no longer matches a valid zip; the other case lists a matching MD5
            // for bytes that are not a zip.
            md5 = md5.Replace(md5[0], md5[0] == '0' ? '1' : '0');
        }
        Serve(patch, md5);
        BuildLauncher();

        launcher.RunFunction("UPDATE");
        Assert.True(EngineLoop.RunUntil(() => UIUpdater.MGError != null));

        // Both cases end in the same error naming the zip, with the version file and changed.txt
        // untouched.
        Assert.Equal(LanguageControll.language.InvalidPatchFile + "1.1.zip", UIUpdater.MGError);
        Assert.Equal("1.0", GameFile("version"));
        Assert.Equal("old", GameFile("changed.txt"));
        EngineLoop.RunUntil(() => false, 0.02f, 250);
        Assert.Null(started);
    }
}
