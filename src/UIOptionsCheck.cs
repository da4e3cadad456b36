/*
 * A checkbox row: whether the tick image is enabled is the checked state itself, and a click plays
 * the sound and then flips it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIOptionsCheck : UIOptionsRow, IPointerClickHandler
{
	public Image tick;
	public GameUISFX.Type sfx = GameUISFX.Type.Button;

	public bool isSelected
	{
		get => tick.enabled;
		set => tick.enabled = value;
	}

    public void OnPointerClick(PointerEventData eventData)
    {
    	GameUISFX.Play(sfx);
		isSelected = !isSelected;
	}
}
