/*
 * Loading overlay with a spinning image. Show and hide only set a target alpha. Update fades the
 * canvas toward that target and runs a pending hide callback once the fade settles.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UILoading : MonoBehaviour
{
    public Image loadingImage;
    public TextMeshProUGUI loadingText;
    public CanvasGroup main_cg;

    private float desiredAlpha;
    private Action actionOn;

    private static UILoading inst;
    public static bool isVisible
    {
        get
        {
            // True during any part of the fade, not only when fully shown.
            return instance.main_cg.alpha > 0f;
        }
    }

    public static UILoading instance
    {
        get
        {
            return inst;
        }
    }

    private void Awake()
    {
        inst = this;
    }

    private void Start()
    {
        main_cg.setEnabled(false);
    }

    public static void Show(string tx)
    {
        instance.show(tx);
    }

    public static void Hide(Action aO = null)
    {
        instance.hide(aO);
    }

    public void show(string tx)
    {
        GameUISFX.Play(GameUISFX.Type.WindowOpen);

        loadingText.text = tx;
        desiredAlpha = 1f;
    }

    public void hide(Action aO = null)
    {
        GameUISFX.Play(GameUISFX.Type.OK);

        desiredAlpha = 0f;
        // Already hidden: the callback runs now, since no fade will finish to trigger it.
        if (!isVisible && aO != null)
        {
            aO();
            return;
        }
        else
        {
            // Replaces any callback still waiting from an earlier hide.
            actionOn = aO;
        }
    }

    private void Update()
    {
        lerpCanvas(main_cg, desiredAlpha);

        if (isVisible)
        {
            // -540 degrees per second about the z axis, which is 1.5 turns each second.
            loadingImage.transform.Rotate(Vector3.forward, -Time.deltaTime * 360f * 1.5f);
        }
    }

    private void lerpCanvas(CanvasGroup cg, float alpha)
    {
        // Within 0.01 of the target, the group is snapped through setEnabled and the pending
        // action runs once.
        if (cg.alpha.IsApprox(alpha, 0.01f))
        {
            cg.setEnabled(alpha == 1f, alpha);
            if (actionOn != null)
            {
                actionOn();
                actionOn = null;
            }
        }
        else
        {
            // The factor is 15 * deltaTime, about 0.25 per frame at 60 fps.
            cg.alpha = Mathf.Lerp(cg.alpha, alpha, Time.deltaTime * 15f);
        }
    }

}
