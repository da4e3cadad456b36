/*
 * Runs the options window. Tab buttons switch between four panes. On each opening, the window
 * loads the saved preferences into its controls, and "Apply" saves them. At startup, it fills the
 * resolution picker from the screen's reported resolutions. On closing, it calls the one-shot
 * static OnCloseOptions delegate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIOptionsWindow : UIWindow {

	[System.Serializable]
	public class Options
	{
		public string name;
		public UIOptionsSelector button;
		public List<Transform> options;

		/// <summary>
		/// A pane is a tab button plus the rows it shows. Selecting it highlights the button and
		/// activates the rows, and deselecting it does the reverse.
		/// </summary>
		public void setSelected(bool a)
		{
			button.setSelected(a);
			foreach (Transform gob in options)
			{
				gob.gameObject.SetActive(a);
			}
		}
	}

	public List<Options> selectorOptions;

	private static UIOptionsWindow inst;
	public static UIOptionsWindow instance
	{ get {	return inst; } }

	public static OnClose OnCloseOptions;

	public delegate void OnClose();
	
	public Slider soundMaster;
	public Slider soundSFX;
	public Slider soundUI;
	public Slider soundMusic;

	public UIOptionsToggle displayResolution;
	public UIOptionsCheck displayAO;
	public UIOptionsCheck displayFullscreen;
	public UIOptionsCheck displayGlow;

	public Slider controlZoom;
	public Slider controlRotate;

	public UIOptionsToggle gameBorderThickness;
		
	void Awake()
	{
		inst = this;
	}

	void Start()
	{
		// Without a GameClient, Start skips both the forced hide and the resolution list.
		if (!GameClient.instance) return;

		forceHide();
		getSupportedResolutions();
	}

	/// <summary>
	/// Runs on each show, so the controls reflect saved values rather than any unsaved edits from a
	/// previous opening.
	/// </summary>
	void getPreferences()
	{
		soundMaster.value = GameOptions.SoundMaster;
		soundSFX.value = GameOptions.SoundSFX;
		soundUI.value = GameOptions.SoundUI;
		soundMusic.value = GameOptions.SoundMusic;

		displayResolution.setCurrentValue(GameOptions.instance.displayResolution);
		displayAO.isSelected = GameOptions.instance.displayAO;
		displayFullscreen.isSelected = GameOptions.instance.displayFullscreen;
		displayGlow.isSelected = GameOptions.instance.displayGlow;

		controlZoom.value = GameOptions.instance.controlZoom;
		controlRotate.value = GameOptions.instance.controlRotate;

		gameBorderThickness.setCurrentValue(GameOptions.instance.gameBorderThickness);


	}

	void getSupportedResolutions()
	{
		List<UIOptionsToggle.Option> supportedResolutions = new List<UIOptionsToggle.Option>();
		List<string> usedResolutions = new List<string>();

		Resolution[] resolutions = Screen.resolutions;

		foreach (Resolution r in resolutions)
		{
			// Duplicates are detected by the resolution's text. Modes below 1024 wide or 768 tall
			// are dropped; for example, 800x600 is left out.
			if (usedResolutions.Contains(r.ToString())) continue;
			if (r.width < 1024) continue;
			if (r.height < 768) continue;

			string ResText = r.ToString();

			var res = new UIOptionsToggle.Option()
			{
				name = ResText,
				value = ResText,
			};
			usedResolutions.Add(ResText);
			supportedResolutions.Add(res);
		}

		// With none of at least 1024x768 the current resolution is the one choice.
		if (supportedResolutions.Count == 0)
		{
			string current = Screen.currentResolution.ToString();
			supportedResolutions.Add(new UIOptionsToggle.Option() { name = current, value = current });
		}

		displayResolution.options = supportedResolutions;
		displayResolution.selectOption(0);
	}

	public void RunFunction(string func)
	{
		switch(func)
		{
			case "Apply":		
			{ 
				GameOptions.SavePreferences();
				break;
			}
			case "ApplyClose":	
			{ 
				GameOptions.SavePreferences();
				instance.hide();
				break;
			}
			case "Close":		{ instance.hide(); break;		}
			case "Sound": 		{ selectOptionsPane(0); break; 	}			
			case "Display": 	{ selectOptionsPane(1); break; 	}
			case "Controls":	{ selectOptionsPane(2); break; 	}
			case "Game":		{ selectOptionsPane(3); break; 	}

		}
	}

	/// <summary>
	/// Exactly one pane is active when the index is in range. An out-of-range index deselects them
	/// all.
	/// </summary>
	public void selectOptionsPane(int index)
	{
		for(int i = 0; i < selectorOptions.Count; i++)
		{
			selectorOptions[i].setSelected(i == index);
		}
	}

	public static void Show()
	{
		instance.show();
	}

	void show()
	{
		// Preferences are loaded and the first pane is reset before the base window is shown.
		getPreferences();
		selectOptionsPane(0);
		base.show();
	}

	public static void Hide()
	{
		instance.hide();
	}

	public void hide()
	{
		// The delegate runs once and is then cleared, so a caller must set OnCloseOptions before
		// each opening. If it is not set, an error is logged.
		hide(()=>
		{
			if (OnCloseOptions != null)
			{
				OnCloseOptions();
				OnCloseOptions = null;
			}
			else
			{
				Debug.LogError("Empty return delegate in Options!");
			}
		});
		
	}
}
