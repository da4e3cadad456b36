/*
 * Exercises the options window on a menu built by MenuParts. OpenOptions builds the scene, shows
 * the window and waits for it to fade in. Tests set controls, click selectors by their message
 * name, then check GameOptions, post-processing, bloom, highlighting, Screen and the PlayerPrefs
 * file. Fresh returns the prefs path, so a test can read the saved file back.
 */
using UnityEngine;
using Xunit;

// Changing an option, saved options loaded at the start, and the menu's music.
public class MenuOptionsTests
{
    static MenuParts OpenOptions(out bool[] closed)
    {
        MenuParts m = MenuParts.Build();
        MenuParts.Frames(2);
        // A lambda cannot capture an out parameter, so the closed flag lives in a one-element
        // array that both the lambda and the caller share.
        bool[] c = new bool[1];
        closed = c;
        UIOptionsWindow.OnCloseOptions = () => c[0] = true;
        UIOptionsWindow.Show();
        // One second lets the window finish fading in.
        MenuParts.Seconds(1f);
        return m;
    }

    [Fact]
    public void ApplySavesTheChangedOptionsToPlayerPrefsAndAppliesThem()
    {
        string prefs = MenuParts.Fresh();
        MenuParts m = OpenOptions(out bool[] closed);
        Assert.True(m.window.isVisible);
        Assert.Equal(1f, m.window.soundMaster.value);
        // Defaults: master volume 1 and ambient occlusion on.
        Assert.True(m.window.displayAO.isSelected);

        m.window.soundMaster.value = 0.4f;
        m.Click("Display");
        MenuParts.Frames(1);
        m.window.displayAO.OnPointerClick(MenuParts.Pointer);
        // One step left from the default 1920 x 1080 selects 1600 x 900.
        m.window.displayResolution.arrowLeft.OnPointerClick(MenuParts.Pointer);
        MenuParts.Seconds(0.5f);
        Assert.Equal("1600 x 900 @ 60Hz", m.window.displayResolution.label.text);
        m.Click("Apply");

        Assert.Equal(0.4f, GameOptions.SoundMaster);
        Assert.False(m.profile.ambientOcclusion.enabled);
        Assert.Equal(1600, Screen.width);
        Assert.Equal(900, Screen.height);
        Assert.Equal("Solid 1px", m.highlighting.presetName);

        PlayerPrefs.path = prefs;
        Assert.Equal(0.4f, PlayerPrefs.GetFloat("soundMaster"));
        Assert.Equal(0, PlayerPrefs.GetInt("displayAO"));
        Assert.Equal("1600 x 900 @ 60Hz", PlayerPrefs.GetString("displayResolution"));

        // Apply alone leaves the window open; ApplyClose applies and fires the close hook.
        Assert.False(closed[0]);
        m.Click("ApplyClose");
        MenuParts.Seconds(1f);
        Assert.True(closed[0]);
        Assert.False(m.window.isVisible);
    }

    [Fact]
    public void SavedOptionsAreLoadedAndAppliedAtTheStartAndShownInTheWindow()
    {
        MenuParts.Fresh();
        // The prefs are written before the build, so the start-up load applies them.
        PlayerPrefs.SetFloat("soundMaster", 0.3f);
        PlayerPrefs.SetInt("displayGlow", 0);
        PlayerPrefs.SetInt("displayFullscreen", 0);
        PlayerPrefs.SetString("displayResolution", "1600 x 900 @ 60Hz");
        PlayerPrefs.SetString("gameBorderThickness", "Solid 2px");

        MenuParts m = OpenOptions(out bool[] closed);

        Assert.Equal(0.3f, GameOptions.SoundMaster);
        // soundSFX was never saved, so its default of 0.75 is used.
        Assert.Equal(0.75f, GameOptions.SoundSFX);
        Assert.False(m.bloom.enabled);
        Assert.Equal(1600, Screen.width);
        Assert.False(Screen.fullScreen);
        Assert.Equal("Solid 2px", m.highlighting.presetName);

        Assert.Equal(0.3f, m.window.soundMaster.value);
        Assert.Equal("1600 x 900 @ 60Hz", m.window.displayResolution.getCurrentValue());
        Assert.False(m.window.displayFullscreen.isSelected);
        Assert.False(m.window.displayGlow.isSelected);
        Assert.Equal("Solid 2px", m.window.gameBorderThickness.label.text);
    }

    [Fact]
    public void ADisplayWithNoResolutionOfAtLeast1024x768OffersItsCurrentOne()
    {
        MenuParts.Fresh();
        Resolution[] all = Screen.resolutions;
        // The display is faked with only 800 x 600. The real list is restored in finally, because
        // Screen.resolutions is shared by every later test.
        Screen.resolutions = new[] { new Resolution { width = 800, height = 600, refreshRate = 60 } };
        Screen.SetResolution(800, 600, true);
        try
        {
            MenuParts m = OpenOptions(out bool[] closed);
            Assert.Equal("800 x 600 @ 60Hz", m.window.displayResolution.label.text);
        }
        finally
        {
            Screen.resolutions = all;
        }
    }

    [Fact]
    public void AChangeClosedWithoutApplyIsNeitherSavedNorShownAgain()
    {
        MenuParts.Fresh();
        MenuParts m = OpenOptions(out bool[] closed);

        m.window.soundMusic.value = 0.1f;
        m.Click("Close");
        MenuParts.Seconds(1f);
        Assert.True(closed[0]);
        // Closing without Apply writes nothing, so the key stays absent.
        Assert.False(PlayerPrefs.HasKey("soundMusic"));

        UIOptionsWindow.OnCloseOptions = () => { };
        UIOptionsWindow.Show();
        // Reopening shows the value from before the change, 0.6, not the discarded 0.1.
        Assert.Equal(0.6f, m.window.soundMusic.value);
    }

    [Fact]
    public void TheMenuMusicPlaysTheChosenClipAtTheOptionsVolume()
    {
        MenuParts.Fresh();
        // Music volume is master times music: 0.5 × 0.6 = 0.3 here, and 0.5 × 1 = 0.5 after the
        // change below.
        PlayerPrefs.SetFloat("soundMaster", 0.5f);
        PlayerPrefs.SetFloat("soundMusic", 0.6f);
        MenuParts m = MenuParts.Build();
        MenuParts.Frames(2);
        AudioSource source = m.music.GetComponent<AudioSource>();

        GameMusic.Play(1);
        // At 0.02 s per frame, 5000 frames allow up to 100 simulated seconds.
        Assert.True(EngineLoop.RunUntil(() => m.music.state == GameMusic.State.Playing, 0.02f, 5000));

        Assert.Same(m.music.music[1], source.clip);
        Assert.True(source.loop);
        Assert.True(source.isPlaying);
        Assert.Equal(0.3f, source.volume, 3);

        UIOptionsWindow.OnCloseOptions = () => { };
        UIOptionsWindow.Show();
        m.window.soundMusic.value = 1f;
        m.Click("Apply");
        Assert.Equal(0.5f, source.volume, 3);
    }

    [Fact]
    public void AnotherTrackIsSwappedInOnlyAfterTheCurrentOneHasFadedOut()
    {
        MenuParts.Fresh();
        MenuParts m = MenuParts.Build();
        MenuParts.Frames(2);
        AudioSource source = m.music.GetComponent<AudioSource>();
        GameMusic.Play(0);
        EngineLoop.RunUntil(() => m.music.state == GameMusic.State.Playing, 0.02f, 5000);

        GameMusic.Play(2);
        // One second into the swap, the old clip is still loaded and its volume sits between full
        // and silent.
        MenuParts.Seconds(1f);
        Assert.Equal(GameMusic.State.FadeOut, m.music.state);
        Assert.Same(m.music.music[0], source.clip);
        Assert.True(source.volume < 0.6f && source.volume > 0.01f);

        Assert.True(EngineLoop.RunUntil(() => m.music.state == GameMusic.State.Playing, 0.02f, 5000));
        Assert.Same(m.music.music[2], source.clip);
        // The new track comes back to the full music volume of 0.6.
        Assert.Equal(0.6f, source.volume, 2);

        // Asked back for the playing track while fading out to another, the playing one stays.
        GameMusic.Play(0);
        MenuParts.Seconds(1f);
        GameMusic.Play(2);
        Assert.True(EngineLoop.RunUntil(() => m.music.state == GameMusic.State.Playing, 0.02f, 5000));
        Assert.Same(m.music.music[2], source.clip);
    }
}
