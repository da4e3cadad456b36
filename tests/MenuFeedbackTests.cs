/*
 * Checks the menu's timed feedback against simulated time. Each test resets with MenuParts.Fresh,
 * builds the menu, then advances the engine in 0.02 s frames through Seconds and Frames. It then
 * asserts on the hints text, the message box, the fade and loading canvases and the UI sound
 * sources. Input is faked by setting a key, a mouse button or the TMP link under the pointer for
 * exactly one frame and then clearing it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

// Rotating hints and tips, and the UI's feedback: sounds, fades, loading, messages.
public class MenuFeedbackTests
{
    [Fact]
    public void HintsAppearAfterThreeAndAHalfSecondsAndCycleBackToTheFirst()
    {
        MenuParts.Fresh();
        MenuParts m = MenuParts.Build();
        TextMeshProUGUI text = m.hints.hintsAndTips;
        List<string> texts = m.hints.texts;
        Assert.True(texts.Count > 1);

        // At 3.3 s the hints are still hidden, and by 3.8 s they show the first text, so they
        // appear between the two.
        MenuParts.Seconds(3.3f);
        Assert.False(m.hints.isVisible);
        MenuParts.Seconds(0.5f);
        Assert.True(m.hints.isVisible);
        Assert.Equal(texts[0], text.text);

        // After a further 0.2 s, each 6.5 s step shows the next text. The i % Count wraps round,
        // so with three texts the loop expects texts 1, 2 and then 0.
        MenuParts.Seconds(0.2f);
        for (int i = 1; i <= texts.Count; i++)
        {
            MenuParts.Seconds(6.5f);
            Assert.Equal(texts[i % texts.Count], text.text);
        }
        Assert.True(m.hints.isVisible);

        // With link 0 under the pointer and the button down for one frame, the hint's link opens
        // its URL. The pointer link is reset to -1 so later frames click nothing.
        TMP_TextUtilities.SetLinkUnderPointer(text, 0);
        Input.SetMouseButton(0, true);
        MenuParts.Frames(1);
        Input.SetMouseButton(0, false);
        TMP_TextUtilities.SetLinkUnderPointer(text, -1);
        Assert.Contains("http://game.example/blog/howtoplay", Application.openedURLs);
    }

    [Fact]
    public void HintsStayWhileAMessageIsShown()
    {
        MenuParts.Fresh();
        MenuParts m = MenuParts.Build();
        MenuParts.Seconds(4f);
        UIMessage.ShowMessage("Note", "Read me", GameUISFX.Type.OK);
        // A message opened at 4 s holds the first hint past the 6.5 s cycle.
        MenuParts.Seconds(8f);
        Assert.Equal(m.hints.texts[0], m.hints.hintsAndTips.text);

        m.message.RunFunction("OK");
        // Within a second of the message closing, the hint moves on to the second text.
        MenuParts.Seconds(1f);
        Assert.Equal(m.hints.texts[1], m.hints.hintsAndTips.text);
    }

    [Fact]
    public void MessageOkCancelAndInputRunTheirActions()
    {
        MenuParts.Fresh();
        MenuParts m = MenuParts.Build();
        MenuParts.Frames(2);
        List<string> ran = new List<string>();

        UIMessage.ShowMessage("Title", "Body", GameUISFX.Type.Error, () => ran.Add("ok"), () => ran.Add("cancel"));
        Assert.True(UIMessage.isVisible);
        Assert.Equal("Title", m.message.title.text);
        Vector3 at = m.message.transform.position;
        m.message.OnDrag(new UnityEngine.EventSystems.PointerEventData(null) { delta = new Vector2(30f, -10f) });
        // Dragging moves the window by exactly the pointer delta.
        Assert.Equal(at + new Vector3(30f, -10f), m.message.transform.position);
        // A plain message hides the input row.
        Assert.False(m.message.rowInput.activeSelf);
        m.message.button.OnPointerClick(MenuParts.Pointer);
        MenuParts.Seconds(1f);
        Assert.False(UIMessage.isVisible);
        // Clicking OK runs only the OK action, and the box has faded out within a second.
        Assert.Equal(new[] { "ok" }, ran);

        // Return does not press a disabled OK button.
        UIMessage.ShowMessage("Title", "Body", GameUISFX.Type.Error, () => ran.Add("ok"), () => ran.Add("cancel"));
        UIMessage.DisableButton();
        // Return is held for one frame only, like a single key press.
        Input.SetKey(KeyCode.Return, true);
        MenuParts.Frames(1);
        Input.SetKey(KeyCode.Return, false);
        MenuParts.Seconds(1f);
        Assert.True(UIMessage.isVisible);
        Assert.Equal(new[] { "ok" }, ran);

        // Escape runs the cancel action even while OK is disabled.
        Input.SetKey(KeyCode.Escape, true);
        MenuParts.Frames(1);
        Input.SetKey(KeyCode.Escape, false);
        MenuParts.Seconds(1f);
        Assert.Equal(new[] { "ok", "cancel" }, ran);

        UIMessage.ShowInputMessage("Name", "Type a name", GameUISFX.Type.OK, TMP_InputField.ContentType.Standard, () => ran.Add("input " + UIMessage.InputString));
        Assert.True(m.message.rowInput.activeSelf);
        // An input message shows its row and focuses the field, so typing goes straight in.
        Assert.True(m.message.input.isFocused);
        m.message.input.text = "Zed";
        Input.SetKey(KeyCode.Return, true);
        MenuParts.Frames(1);
        Input.SetKey(KeyCode.Return, false);
        MenuParts.Seconds(1f);
        Assert.Equal(new[] { "ok", "cancel", "input Zed" }, ran);
        // The field is cleared after confirming, so the next input message starts empty.
        Assert.Equal(string.Empty, m.message.input.text);
    }

    [Fact]
    public void FadeAndLoadingShowAndHide()
    {
        MenuParts.Fresh();
        MenuParts m = MenuParts.Build();
        CanvasGroup fade = m.fade.GetComponent<CanvasGroup>();
        MenuParts.Frames(1);
        // One frame after the build the fade still covers the screen, and within two seconds it is
        // clear and no longer blocks input.
        Assert.True(fade.alpha > 0.5f);
        MenuParts.Seconds(2f);
        Assert.Equal(0f, fade.alpha);
        Assert.False(fade.blocksRaycasts);

        bool covered = false;
        // Hide starts blocking raycasts at once, before the alpha reaches 1.
        UIFade.Hide(() => covered = true);
        Assert.True(fade.blocksRaycasts);
        MenuParts.Seconds(2f);
        Assert.True(covered);
        Assert.Equal(1f, fade.alpha);

        // A fade started by a fade's callback runs its own callback.
        bool shown = false;
        UIFade.Show(() => UIFade.Hide(() => UIFade.Show(() => shown = true)));
        // Six seconds is enough for three chained fades to finish.
        MenuParts.Seconds(6f);
        Assert.True(shown);
        Assert.Equal(0f, fade.alpha);

        UILoading.Show("Logging in...");
        MenuParts.Seconds(1f);
        Assert.True(UILoading.isVisible);
        Assert.Equal("Logging in...", m.loading.loadingText.text);
        Assert.True(m.loading.main_cg.blocksRaycasts);

        bool hidden = false;
        UILoading.Hide(() => hidden = true);
        MenuParts.Seconds(1f);
        Assert.True(hidden);
        Assert.False(UILoading.isVisible);
        Assert.False(m.loading.main_cg.blocksRaycasts);

        bool atOnce = false;
        UILoading.Hide(() => atOnce = true);
        // Hiding a loading screen that is already hidden runs the callback right away, without
        // waiting for a frame.
        Assert.True(atOnce);
    }

    [Fact]
    public void UISoundsPlayAtTheOptionsVolumeAndFreeTheirChannelWhenDone()
    {
        MenuParts.Fresh();
        // These saved volumes are in place before Build, so the sound object starts with them;
        // with them the expected clip volume is 0.08.
        PlayerPrefs.SetFloat("soundMaster", 0.5f);
        PlayerPrefs.SetFloat("soundUI", 0.8f);
        MenuParts m = MenuParts.Build();
        MenuParts.Frames(2);

        for (int i = 0; i < 5; i++)
        {
            GameUISFX.Play(GameUISFX.Type.Button);
        }
        AudioSource[] playing = m.uiSfx.GetComponentsInChildren<AudioSource>();
        // Five requests in one frame yield four sources, so the fifth gets no channel.
        Assert.Equal(4, playing.Length);
        Assert.Equal(0.08f, playing[0].volume, 4);
        Assert.Same(m.uiSfx.allUISFX[(int)GameUISFX.Type.Button], playing[0].clip);

        MenuParts.Seconds(1f);
        // Once the clips have finished, their sources are removed, and the next play creates
        // exactly one.
        Assert.Empty(m.uiSfx.GetComponentsInChildren<AudioSource>());
        GameUISFX.Play(GameUISFX.Type.OK);
        Assert.Single(m.uiSfx.GetComponentsInChildren<AudioSource>());
    }
}
