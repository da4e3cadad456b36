/*
 * Rotates a list of hint texts in a window. The first text appears 3.5 s after Start; after that,
 * each text stays for timeToShow seconds, then the window hides, moves to the next text and
 * reopens. Links in the text open a web page chosen by which hint is shown. Timing uses unscaled
 * time, so it keeps running while the game is paused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIHintsTips : UIWindow
{
    public TextMeshProUGUI hintsAndTips;
    public List<string> texts;
    private int showIndex = 0;
    [TextArea(10,30)]
    public string testText;
    public float timeToShow = 6f;
    /// <summary>
    /// -1 means the cycle has not started yet.
    /// </summary>
    private float showTimer = -1f;

    private void Start()
    {
        forceHide();

        hintsAndTips.text = texts[showIndex];
        StartCoroutine(WaitForSeconds(3.5f, delegate { showTimer = Time.unscaledTime + timeToShow; show(GameUISFX.Type.WindowOpen); }));
    }
    
    private void Update()
    {
        // Returning here also skips base.Update while another message or loading screen is up.
        if (UIMessage.isVisible) return; //block for only one message allowed
        if (UILoading.isVisible) return;

        if (showTimer != -1f)
        {
            if (showTimer < Time.unscaledTime)
            {
                // TIME OUT
                hide(() =>
                {
                    showIndex++;

                    // Wraps around: with three texts, index 2 advances to 3 and resets to 0.
                    if (showIndex == texts.Count) showIndex = 0;

                    hintsAndTips.text = texts[showIndex];
                    showTimer = Time.unscaledTime + timeToShow;
                    show();
                });
            }
        }

        if (Input.GetMouseButtonDown(0)|| Input.GetMouseButtonDown(1))
        {
            // Returns -1 when the cursor is over no link.
            int _index = TMP_TextUtilities.FindIntersectingLink(hintsAndTips, Input.mousePosition, null);
            if (_index != -1)
            {
                GameUISFX.Play(GameUISFX.Type.Button2);
                // The page depends on the shown hint index, not the link index; hints past index 1
                // open nothing.
                switch (showIndex)
                {
                    case 0:
                        Application.OpenURL("http://game.example/blog/howtoplay");
                        break;
                    case 1:
                        Application.OpenURL("http://forum.game.example");
                        break;
                }
            }
        }

        base.Update();
    }

    private IEnumerator WaitForSeconds(float seconds, Action callback)
    {
        yield return seconds.WaitFor();
        callback();
    }

}
