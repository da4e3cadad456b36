/*
 * A UI button that, when enabled and clicked, plays its sound and eases its tint toward
 * clickedColor. Update waits until the tint nearly reaches that colour, then sends RunFunction
 * with message to target and eases back to the base colour. A button with no target starts
 * disabled, and hover handling is skipped while disabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// BUTTON
/// This controls a button. Add to a button, and set the settings on the inspector.
/// </summary>
public class UIButton : UIHighlight, IPointerClickHandler
{
    public string message;
    public GameUISFX.Type sfx = GameUISFX.Type.Button;
    /// <summary>
    /// Entity to send the message to.
    /// </summary>
    public GameObject target;

    public Color highlightColor;

    /// <summary>
    /// Color when the button has been pressed
    /// </summary>
    public Color clickedColor;
    public Color disabledColor;
    public TextMeshProUGUI tx;

    [SerializeField]
    private bool _isDisabled;

    public bool isDisabled {
        get {
            return _isDisabled;
        }
        // Changing the flag only sets the colour the highlight eases toward; the base colour
        // itself comes from Start.
        set {
			_isDisabled = value;
			if (_isDisabled)
			{
				_desiredColor = disabledColor;
			}
			else {
                _desiredColor = _baseColor;
            }
        }
    }

    /// <summary>
    /// Supplies highlightColor as the hover colour the base class reads.
    /// </summary>
    protected override Color _highlightedColor
    {
        get { return highlightColor; }
    }

    private void Start()
    {
        if (!target) {
            isDisabled = true;
        }
        // When both are set, the base colour comes from highlightTx, because it is read after
        // highlight.
        if (highlight) {
            _baseColor = highlight.color;
        }
        if (highlightTx) {
            _baseColor = highlightTx.color;
        }

        if (isDisabled) {
            _desiredColor = disabledColor;
        }
        else {
            _desiredColor = _baseColor;
        }

        // Starting the current colour at the target avoids an opening fade on the first frame.
        _currentCol = _desiredColor;
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        activate();
    }

    public void activate()
    {
        if (isDisabled) return;
        GameUISFX.Play(sfx);
		_desiredColor = clickedColor;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (isDisabled) return;
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        // A disabled button keeps its disabled colour on exit instead of returning to the base
        // colour.
        if (isDisabled) {
            _desiredColor = disabledColor;
        }
        else {
            base.OnPointerExit(eventData);
        }
    }

    protected virtual void Update()
    {
        // The click action is delayed so the press colour shows first. With a tolerance of 0.25,
        // the message is sent once the current colour is close to clickedColor. Resetting
        // _desiredColor keeps the message from being sent again on the next frame.
        if (_desiredColor == clickedColor && _currentCol.isApprox(clickedColor, 0.25f)) {
            target.SendMessage("RunFunction", message, SendMessageOptions.DontRequireReceiver);
            _desiredColor = _baseColor;
        }

        base.Update();
    }
}
