/*
 * Builds the example menu scene and collects references to its singletons and components, so tests
 * can reach them as fields. Fresh clears engine state and deletes the previous prefs file. It then
 * points PlayerPrefs at a new file, sets the screen to 1920 x 1080 and resets static hooks. A test
 * calls Fresh before Build. Frames and Seconds step time in 0.02 s frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AmplifyBloom;
using HighlightingSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;

// The menu scene as the example builds it (Example.Scenes.Menu), with the parts that the options,
// music and feedback tests look at.
public class MenuParts
{
    /// <summary>
    /// One shared pointer event with no event system is passed to every click handler.
    /// </summary>
    public static readonly PointerEventData Pointer = new PointerEventData(null);

    public GameOptions options;
    public PostProcessingProfile profile;
    public AmplifyBloomBase bloom;
    public HighlightingRenderer highlighting;
    public GameMusic music;
    public GameUISFX uiSfx;
    public UIFade fade;
    public UILoading loading;
    public UIMessage message;
    public UIHintsTips hints;
    public UIOptionsWindow window;
    /// <summary>
    /// Selectors are keyed by their options-menu message. If two share a message, the one found
    /// later replaces the earlier entry.
    /// </summary>
    public Dictionary<string, UIOptionsSelector> selectors = new Dictionary<string, UIOptionsSelector>();

    /// <summary>
    /// Remembers the previous prefs file so the next Fresh can delete it.
    /// </summary>
    static string lastPrefs;

    // Starts the test afresh: no objects, preferences in a new empty file, the screen at its default.
    public static string Fresh()
    {
        EngineLoop.Reset();
        if (lastPrefs != null && File.Exists(lastPrefs))
        {
            File.Delete(lastPrefs);
        }
        // A new GUID-based name keeps each test's preferences apart.
        lastPrefs = Path.Combine(Path.GetTempPath(), "menu-ui-" + Guid.NewGuid().ToString("N") + ".json");
        PlayerPrefs.path = lastPrefs;
        Screen.SetResolution(1920, 1080, true);
        UIOptionsWindow.OnCloseOptions = null;
        UIMessage.InputString = null;
        GameNetworkManager.IsServer = false;
        GameClient.CurrentClientData = null;
        GameClient.CurrentCharacter = null;
        return lastPrefs;
    }

    // Builds the menu scene with no master to reach and the web listener on a free port.
    public static MenuParts Build()
    {
        // Free ports with nothing listening stand in for the master and the web listener.
        Example.Scenes.MasterPort = MatchTests.FreePort();
        Example.Scenes.WwwPort = MatchTests.FreePort();
        EngineLoop.Build(Example.Scenes.Menu);

        MenuParts m = new MenuParts();
        m.options = GameOptions.instance;
        m.profile = m.options.postProcessingProfile;
        m.bloom = UnityEngine.Object.FindObjectOfType<AmplifyBloomBase>();
        m.highlighting = UnityEngine.Object.FindObjectOfType<HighlightingRenderer>();
        m.music = GameMusic.instance;
        m.uiSfx = GameUISFX.instance;
        m.fade = UIFade.instance;
        m.loading = UILoading.instance;
        m.message = UIMessage.instance;
        m.hints = UnityEngine.Object.FindObjectOfType<UIHintsTips>();
        m.window = UIOptionsWindow.instance;
        foreach (UIOptionsSelector s in UnityEngine.Object.FindObjectsOfType<UIOptionsSelector>())
        {
            m.selectors[s.optionsMenuMessage] = s;
        }
        return m;
    }

    public void Click(string selectorMessage)
    {
        // An unknown message throws KeyNotFoundException, failing the test at the click.
        selectors[selectorMessage].OnPointerClick(Pointer);
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            EngineLoop.Frame(0.02f);
        }
    }

    public static void Seconds(float s)
    {
        // Rounds up, so a part of a frame still steps one whole frame: 0.01 s gives 1 frame.
        Frames((int)Math.Ceiling(s / 0.02f));
    }
}
