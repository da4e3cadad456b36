using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI FADE
/// This fades the Unity3D camera and serves as a temporary cover.
/// Mostly used between screen changes, and when transitioning between scenes within the game.
/// </summary>
public class UIFade : MonoBehaviour
{
    private static UIFade inst;
    private CanvasGroup _cg;
    protected Action actionOn;
    protected float desiredAlpha;

    public static UIFade instance
    {
        get {
            return inst;
        }
    }

    protected CanvasGroup cg
    {
        get {
            if (!_cg) {
                _cg = GetComponent<CanvasGroup>();
            }
            return _cg;
        }
    }

    private void Awake()
    {
        inst = this;
    }

    /// <summary>
    /// Starts fully opaque and blocking input, then fades out, so each scene appears from a covered
    /// screen.
    /// </summary>
    private void Start()
    {
        cg.interactable = true;
        cg.blocksRaycasts = true;
        desiredAlpha = 1;
        cg.alpha = 1;
        Show();
    }

    /// <summary>
    /// Fade the overlay out, revealing the scene to the player.
    /// </summary>
    public static void Show(Action aO = null)
    {
        // Input is released as soon as the fade-out starts, not when it ends.
        instance.cg.interactable = false;
        instance.cg.blocksRaycasts = false;
        instance.desiredAlpha = 0;
        instance.actionOn = aO;
    }

    /// <summary>
    /// Fade the overlay in, covering the scene.
    /// </summary>
    public static void Hide(Action aO)
    {
        // Input is blocked immediately, even before the cover becomes visible.
        instance.cg.interactable = true;
        instance.cg.blocksRaycasts = true;
        instance.desiredAlpha = 1;
        // Replaces any callback still pending, which then never runs.
        instance.actionOn = aO;
    }

    /// <summary>
    /// Animate the overlay.
    /// </summary>
    private void Update()
    {
        // The Lerp only approaches the target, so alpha is snapped within 0.005. The callback is
        // cleared before it runs once, so a fade that it starts keeps its own callback.
        if (cg.alpha.IsApprox(desiredAlpha, 0.005f)) {
            cg.alpha = desiredAlpha;
            if (actionOn != null) {
                Action done = actionOn;
                actionOn = null;
                done();
            }
        }
        else {
            cg.alpha = Mathf.Lerp(cg.alpha, desiredAlpha, Time.deltaTime * 5);
        }
    }
}
