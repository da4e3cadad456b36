/*
 * A left/right picker over a list of name/value options. It shows the chosen option's name and
 * disables the arrow at each end of the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIOptionsToggle : UIOptionsRow
{
	[System.Serializable]
	public class Option
	{
		public string name;
		public string value;
	}

	public UIButton arrowLeft;
	public UIButton arrowRight;

	public TMPro.TextMeshProUGUI label;

	public List<Option> options;

	int currentOption;

	public void RunFunction(string func)
	{
		switch(func)
		{
			case "Left":
			{
				selectOption(currentOption - 1);
				break;
			}
			case "Right":
			{
				selectOption(currentOption + 1);
				break;
			}
		}
	}

	/// <summary>
	/// The search is linear by value, and an unknown value falls back to the last option.
	/// </summary>
	public void setCurrentValue(string value)
	{
		for(int i = 0; i < options.Count; i++)
		{
			if (options[i].value == value)
			{
				selectOption(i);
				return;
			}
		}
		selectOption(options.Count-1);
	}

	public string getCurrentValue()
	{
		return options[currentOption].value;
	}

	public void selectOption(int index)
	{
		currentOption = index;
		// Example: with three options and index 2, the right arrow is disabled, and the left arrow
		// is enabled.
		label.text = options[currentOption].name;
		arrowLeft.isDisabled = (currentOption == 0);
		arrowRight.isDisabled = (currentOption == options.Count - 1);
	}

    /// <summary>
    /// Unity calls these methods, so each one calls the base method to keep the hover colour easing
    /// working.
    /// </summary>
    void Start()
    {
    	selectOption(0);
    	base.Start();
    }

    void Update()
    {
    	base.Update();
    }
}
