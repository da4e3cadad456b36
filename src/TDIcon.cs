using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The indicator icon over a unit's head. icons holds one child per IndicatorIcon value, in the
/// enum's order; setIcon shows that one only. animateScale tweens the scale and calls back at the end.
/// </summary>
public class TDIcon : MonoBehaviour
{
    public IndicatorIcon type;
    public List<GameObject> icons;
    public float duration = 0.25f;

    float from;
    float to;
    float startTime = -1f;
    Action onDone;

    public void setIcon(int icon)
    {
        type = (IndicatorIcon)icon;
        for (int i = 0; i < icons.Count; i++)
        {
            icons[i].SetActive(i == icon);
        }
    }

    public void animateScale(float from, float to, Action onDone)
    {
        this.from = from;
        this.to = to;
        this.onDone = onDone;
        startTime = Time.unscaledTime;
        transform.localScale = Vector3.one * from;
    }

    void Update()
    {
        if (startTime < 0f) return;

        float t = duration > 0f ? Mathf.Clamp01((Time.unscaledTime - startTime) / duration) : 1f;
        transform.localScale = Vector3.one * Mathf.Lerp(from, to, t);
        if (t < 1f) return;

        startTime = -1f;
        Action done = onDone;
        onDone = null;
        if (done != null) done();
    }
}
