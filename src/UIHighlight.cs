/*
 * Fades an Image and/or text colour toward a target colour each frame. Pointer enter targets the
 * highlight colour taken from GameUI, and pointer exit restores the colour the Image had at Start.
 * Subclasses reuse resetHighlight and can override the highlight colour and the pointer handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class UIHighlight : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public TextMeshProUGUI highlightTx;
    public Image highlight;
    protected Color _baseColor;
    protected Color _desiredColor;
    private Color _hc;

    protected Color _currentCol
    {
        get
        {
            // The Image colour wins when both are assigned; red is returned only when neither is.
            if (highlight) return highlight.color;
            if (highlightTx) return highlightTx.color;
            return Color.red;
        }
        set
        {
            if (highlight) highlight.color = value;
            if (highlightTx) highlightTx.color = value;
        }
    }

    protected virtual Color _highlightedColor
    {
        get
        {
            return _hc;
        }
        set
        {
            _hc = value;
        }
    }

    protected void Start()
    {
        // Requires highlight to be assigned, since its colour becomes the base colour.
        _baseColor = highlight.color;
        _highlightedColor = GameUI.instance.highlightedUI;
        _desiredColor = _baseColor;
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        _desiredColor = _highlightedColor;
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        resetHighlight();
    }

    protected void resetHighlight()
    {
        _desiredColor = _baseColor;
    }

    protected void Update()
    {
        // t = deltaTime * 8, about 0.13 at 60 fps, so each frame closes roughly 13% of the
        // remaining gap and the colour eases toward the target.
        Color _newColor = Color.Lerp(_currentCol, _desiredColor, Time.deltaTime * 8f);
        if (highlight) highlight.color = _newColor;
        if (highlightTx) highlightTx.color = _newColor;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        
    }

}
