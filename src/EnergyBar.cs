using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HUD bar whose fill animates; onFill runs when a fill animation ends. The bar fades its
/// CanvasGroup in while visible and out while not.
/// </summary>
public class EnergyBar : MonoBehaviour
{
    public Image bar;
    public CanvasGroup cg;
    public bool visible = true;
    public Action onFill;
    public float fillTime = 1f;
    public float fadeSpeed = 4f;

    float fromFill;
    float toFill;
    float fillStart = -1f;

    public void setCurrentFill(float fill)
    {
        fillStart = -1f;
        bar.fillAmount = fill;
    }

    public void setDesiredFill(float fill)
    {
        fromFill = bar.fillAmount;
        toFill = Mathf.Clamp01(fill);
        fillStart = Time.unscaledTime;
    }

    public void setFills(float from, float to)
    {
        setCurrentFill(from);
        setDesiredFill(to);
    }

    void Update()
    {
        if (cg)
        {
            float step = Time.deltaTime * fadeSpeed;
            cg.alpha = visible ? Mathf.Min(cg.alpha + step, 1f) : Mathf.Max(cg.alpha - step, 0f);
        }

        if (fillStart < 0f) return;

        float t = fillTime > 0f ? Mathf.Clamp01((Time.unscaledTime - fillStart) / fillTime) : 1f;
        bar.fillAmount = Mathf.Lerp(fromFill, toFill, t);
        if (t < 1f) return;

        fillStart = -1f;
        bar.fillAmount = toFill;
        if (onFill != null) onFill();
    }
}
