using UnityEngine;

/// <summary>
/// A button that animates in and out, such as the buy button on the player tile. Shown without
/// stay, it fades out again after showTime seconds.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UIAnimatedButton : MonoBehaviour
{
    public float showTime = 3f;
    public float fadeSpeed = 11f;

    float desiredAlpha;
    float hideAt = -1f;

    CanvasGroup _cg;
    CanvasGroup cg
    {
        get
        {
            if (!_cg) _cg = GetComponent<CanvasGroup>();
            return _cg;
        }
    }

    public void show(bool stay)
    {
        desiredAlpha = 1f;
        cg.setEnabled(true);
        hideAt = stay ? -1f : Time.unscaledTime + showTime;
    }

    public void hide()
    {
        desiredAlpha = 0f;
        cg.setEnabled(false);
        hideAt = -1f;
    }

    void Start()
    {
        if (desiredAlpha == 0f) cg.setEnabled(false, 0f);
    }

    void Update()
    {
        if (hideAt != -1f && hideAt < Time.unscaledTime) hide();

        if (cg.alpha.IsApprox(desiredAlpha, 0.01f))
        {
            cg.alpha = desiredAlpha;
        }
        else
        {
            cg.alpha = Mathf.Lerp(cg.alpha, desiredAlpha, Time.deltaTime * fadeSpeed);
        }
    }
}
