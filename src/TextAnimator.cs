using UnityEngine;
using TMPro;

/// <summary>
/// Animated HUD text. animate pops the text from punchScale back to its size over the given
/// seconds; showFor shows it and hides it again after the given seconds. Disabling the component
/// hides the text.
/// </summary>
public class TextAnimator : MonoBehaviour
{
    public TextMeshProUGUI tx;
    public float punchScale = 1.5f;

    float animateStart = -1f;
    float animateSeconds;
    float hideAt = -1f;

    public void animate(float seconds)
    {
        tx.enabled = true;
        animateStart = Time.unscaledTime;
        animateSeconds = seconds;
        tx.transform.localScale = Vector3.one * punchScale;
    }

    public void showFor(float seconds)
    {
        tx.enabled = true;
        hideAt = Time.unscaledTime + seconds;
    }

    void OnEnable()
    {
        if (tx) tx.enabled = true;
    }

    void OnDisable()
    {
        if (tx) tx.enabled = false;
    }

    void Update()
    {
        if (animateStart >= 0f)
        {
            float t = animateSeconds > 0f ? Mathf.Clamp01((Time.unscaledTime - animateStart) / animateSeconds) : 1f;
            tx.transform.localScale = Vector3.one * Mathf.Lerp(punchScale, 1f, t);
            if (t >= 1f) animateStart = -1f;
        }

        if (hideAt >= 0f && hideAt < Time.unscaledTime)
        {
            tx.enabled = false;
            hideAt = -1f;
        }
    }
}
