/*
 * Base window that fades its CanvasGroup toward desiredAlpha, can be dragged, and tracks the last
 * shown window in FocusedWindow. Update plays a queued sound and runs actionOn once when the fade
 * finishes.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIWindow : MonoBehaviour, IDragHandler, IEventSystemHandler
{
  public static UIWindow FocusedWindow;
  public static float FadeSpeed = 11f;
  public bool isDraggable = true;
  protected float desiredAlpha = 1f;
  protected Action actionOn;
  private CanvasGroup _cg;
  private RectTransform _rt;
  private GameUISFX.Type? sfx;

  public bool isVisible
  {
    get
    {
      // Reflects the target, so it is true while still fading in.
      return this.desiredAlpha == 1f;
    }
  }

  private CanvasGroup cg
  {
    get
    {
      if (!this._cg)
        this._cg = this.GetComponent<CanvasGroup>();
      return this._cg;
    }
  }

  protected RectTransform rt
  {
    get
    {
      if (!this._rt)
        this._rt = this.GetComponent<RectTransform>();
      return this._rt;
    }
  }

  public void OnDrag(PointerEventData eventData)
  {
    if (!this.isDraggable)
      return;
    // Follows the pointer by its per-event screen delta.
    this.rt.position += new Vector3(eventData.delta.x, eventData.delta.y);
  }

  protected void show(
    GameUISFX.Type? _sfx = null,
    Vector3? v = null,
    Action aO = null)
  {
    this.actionOn = aO;
    if (v.HasValue)
      this.rt.position = v.Value;
    this.desiredAlpha = 1f;
    this.cg.setEnabled(true);
    UIWindow.FocusedWindow = this;
    // The sound waits until the fade-in completes.
    this.sfx = _sfx;
  }

  protected void hide(Action aO = null)
  {
    this.actionOn = aO;
    this.desiredAlpha = 0.0f;
    this.cg.setEnabled(false);
    // Focus is cleared only when this window holds it.
    if (UIWindow.FocusedWindow != this)
      return;
    UIWindow.FocusedWindow = null;
  }

  public void forceHide()
  {
    this.hide();
    // Jumping alpha to the target lets the next Update fire any sound or callback at once.
    this.cg.alpha = this.desiredAlpha;
  }

  public void forceShow()
  {
    this.show();
    this.cg.alpha = this.desiredAlpha;
  }

  protected void Update()
  {
    // Unsettled, alpha closes FadeSpeed * deltaTime of the gap per frame; at 11 and 0.016 s frames
    // that is about 18%.
    if (this.cg.alpha.IsApprox(this.desiredAlpha, 0.01f))
    {
      this.cg.alpha = this.desiredAlpha;
      if (this.sfx.HasValue)
      {
        GameUISFX.Play(this.sfx.Value);
        this.sfx = null;
      }
      if (this.actionOn == null)
        return;
      this.actionOn();
      this.actionOn = null;
    }
    else
      this.cg.alpha = Mathf.Lerp(this.cg.alpha, this.desiredAlpha, Time.deltaTime * UIWindow.FadeSpeed);
  }
}
