/*
 * A tab label in the options menu. A click plays a sound and sends its message to the options
 * window. The text colour eases toward a hover, base or selected colour, and hover is ignored
 * while the tab is selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class UIOptionsSelector : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
	public string optionsMenuMessage;

	public TextMeshProUGUI text;
	public Color colorBase;
	public Color colorHighlighted;
	public Color colorClicked;

	bool isSelected;

	private Color _colorCurrent
	{
		get => text.color;
		set => text.color = value;
	}
	private Color _colorDesired;
	public GameUISFX.Type sfx = GameUISFX.Type.Button;
    
    void Start()
    {
    	_colorDesired = colorBase;
	}

    public void OnPointerClick(PointerEventData eventData){
		GameUISFX.Play(sfx);
    	// The message is passed as is to UIOptionsWindow.RunFunction, where "Sound", "Display",
    	// "Controls" and "Game" pick panes 0 to 3.
    	UIOptionsWindow.instance.RunFunction(optionsMenuMessage);
	}

    public void OnPointerEnter(PointerEventData eventData) {
    	if (isSelected) return;
    	_colorDesired = colorHighlighted;
    }

    public void OnPointerExit(PointerEventData eventData) {
    	if (isSelected) return;
    	_colorDesired = colorBase;
    }

    /// <summary>
    /// Setting the tab to selected pins the clicked colour. Setting it to unselected returns it to
    /// the base colour even if the pointer is over it.
    /// </summary>
    public void setSelected(bool a)
    {
    	isSelected = a;
    	if (isSelected)
    	{
    		_colorDesired = colorClicked;
    	}
    	else
    	{
    		_colorDesired = colorBase;
    	}
    }

    void Update()
    {
    	_colorCurrent = Color.Lerp(_colorCurrent, _colorDesired, Time.deltaTime * 8f);
    }
}
