/*
 * Base for options rows: it eases its image colour toward a highlight colour while hovered and
 * back to the base colour afterwards.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 
public class UIOptionsRow : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public Image image;
	public Color colorBase;
	public Color colorHighlighted;

	private Color _colorCurrent
	{
		get => image.color;
		set => image.color = value;
	}
	private Color _colorDesired;

    public virtual void OnPointerEnter(PointerEventData eventData) {
    	_colorDesired = colorHighlighted;
    }

    public virtual void OnPointerExit(PointerEventData eventData) {
    	_colorDesired = colorBase;
    }

    protected virtual void Start()
    {
    	_colorDesired = colorBase;
	}

    protected virtual void Update()
    {
    	// Each frame closes a fixed share of the remaining gap. At 60 fps, t is about 0.133, so
    	// roughly 13% of the gap is covered each frame, which gives an eased approach rather than
    	// a fixed-length fade.
    	_colorCurrent = Color.Lerp(_colorCurrent, _colorDesired, Time.deltaTime * 8f);
    }
}
