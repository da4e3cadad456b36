using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tweens its object from one value to another and calls back when it ends. The value is the
/// object's scale and, when it has a CanvasGroup, its alpha (clamped to 0..1), so 0 to 1 pops a
/// panel in and 4 to 1 stamps a mark down.
/// </summary>
public class UIAnimate : MonoBehaviour
{
    public Image image;
    public float duration = 0.25f;

    float from;
    float to;
    float startTime = -1f;
    Action onDone;

    public void animate(float from, float to, Action onDone = null)
    {
        this.from = from;
        this.to = to;
        this.onDone = onDone;
        startTime = Time.unscaledTime;
        apply(from);
    }

    void apply(float value)
    {
        transform.localScale = Vector3.one * value;
        CanvasGroup cg = GetComponent<CanvasGroup>();
        if (cg)
        {
            cg.alpha = Mathf.Clamp01(value);
        }
    }

    void Update()
    {
        if (startTime < 0f) return;

        float t = duration > 0f ? Mathf.Clamp01((Time.unscaledTime - startTime) / duration) : 1f;
        apply(Mathf.Lerp(from, to, t));
        if (t < 1f) return;

        startTime = -1f;
        Action done = onDone;
        onDone = null;
        if (done != null) done();
    }
}
