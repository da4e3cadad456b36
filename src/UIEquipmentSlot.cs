/*
 * An equipment slot whose CanvasGroup alpha eases toward 0.4 when empty and toward 0.95 when it
 * holds an icon or is hovered. Clicking a filled slot flashes GameUI's selected colour and calls
 * use on the icon. Update returns the highlight to the base colour once that flash nearly arrives.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// UI EQUIPMENT SLOT
/// Parent Type: UI SLOT
/// This equips items that are equipable. This will move the item once again into the inventory if clicked again.
/// </summary>
public class UIEquipmentSlot : UISlot, IPointerClickHandler
{
    private CanvasGroup _cg;
    private float desiredAlpha;

    private CanvasGroup cg
    {
        get {
            if (!_cg) {
                _cg = GetComponent<CanvasGroup>();
            }
            return _cg;
        }
    }

    public override UIIcon icon
    {
        get {
            return base.icon;
        }
        set {
            base.icon = value;
            if (base.icon == null) {
                desiredAlpha = 0.4f;
            }
            else {
                desiredAlpha = 0.95f;
            }
        }
    }

    private void Start()
    {
        desiredAlpha = 0.4f;
        base.Start();
    }

    private void Update()
    {
        // Moves a fraction of the way each frame, scaled by frame time, so the alpha fades instead
        // of jumping.
        cg.alpha = Mathf.Lerp(cg.alpha, desiredAlpha, Time.deltaTime * 5);

        // Within 0.1 of the flash colour, the target reverts to the base colour, so a click
        // produces a brief pulse.
        if (_desiredColor == GameUI.instance.selectedUI &&
            highlight.color.isApprox(GameUI.instance.selectedUI, 0.1f)) {
            _desiredColor = _baseColor;
        }
        base.Update();
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        desiredAlpha = 0.95f;
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        // A filled slot keeps its hover alpha of 0.95 after the pointer leaves, while an empty one
        // drops to 0.45.
        if (icon == null) {
            desiredAlpha = 0.45f;
        }
        base.OnPointerExit(eventData);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        click();
    }

    public void click()
    {
        // An empty slot ignores clicks.
        if (!icon) {
            return;
        }
        _desiredColor = GameUI.instance.selectedUI;
        icon.use();
    }
}
