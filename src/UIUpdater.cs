/*
 * Updater screen built on UIWindow: it shows the patcher version, polls MGError once a second and
 * turns an error into a message box, and routes the PLAY, UPDATE and QUIT buttons. Play waits 1.5
 * s, fades out, waits 1.5 s more and loads scene 1.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIUpdater : UIWindow
{
    public static string MGError;
    public RestartApp restarter;
    public TMPro.TextMeshProUGUI textUpdate;
    public UIButton buttonPlay;

    private void Start()
    {
        this.textUpdate.text = "Version: " + MGPatcherClient.Core.MGPatcherControllVersion.instance.CurrentVersion;
        this.StartCoroutine(this.ErrorCheck());
    }

    private IEnumerator ErrorCheck()
    {
        // Stops after the first non-empty error, so error runs once per coroutine.
        while (true)
        {
            if (!string.IsNullOrEmpty(MGError))
            {
                this.error();
                break;
            }
            yield return new WaitForSeconds(1f);
        }
        yield return null;
    }

    public void RunFunction(string func)
    {
        if (func != null)
        {
            // Names are matched exactly, in upper case; others do nothing.
            switch (func)
            {
                case "PLAY":
                    this.play();
                    break;
                case "UPDATE":
                    this.update();
                    break;
                case "QUIT":
                    this.quit();
                    break;
            }
        }
    }

    public void update() => MGPatcherClient.Core.MGPatcherUpdater.instance.StartUpdate();

    public void play()
    {
        this.StartCoroutine(this.WaitForSeconds(1.5f, () => UIFade.Hide(() => this.startLoading())));
    }

    public void quit()
    {
        UIFade.Hide(() => Application.Quit());
    }

    public void restart()
    {
        print("Restarting...");
        this.StartCoroutine(this.WaitForSeconds(1.5f, () => UIFade.Hide(() => this.restarter.GameWasUpdated())));
    }

    /// <summary>
    /// The new WaitForSeconds inside names Unity's yield instruction, not this method.
    /// </summary>
    protected IEnumerator WaitForSeconds(float _seconds, Action _callback)
    {
        yield return new WaitForSeconds(_seconds);
        _callback();
    }

    public void error()
    {
        // In the editor the raw MGError is printed and shown first, with serverError passed as the
        // message's callback; builds go straight to the generic message.
        if (Application.isEditor)
        {
            print(UIUpdater.MGError);
            UIMessage.ShowMessage("Ooops!", UIUpdater.MGError, GameUISFX.Type.WindowOpen, this.serverError);
        }
        else
            this.serverError();
    }

    private void serverError()
    {
        // The first callback opens the forum page and quits; the second just quits.
        UIMessage.ShowMessage("Ooops!", "Couldn't contact the update servers.\n\nWould you like to check the forums?", GameUISFX.Type.WindowOpen, () =>
        {
            Application.OpenURL("http://forum.example");
            this.quit();
        }, () => this.quit());
    }

    private void startLoading()
    {
        this.StartCoroutine(this.WaitForSeconds(1.5f, () => SceneManager.LoadScene(1)));
    }
}
