/*
 * A single-instance note window: Show puts the text in place and opens the window with the
 * window-open sound, and "Hide" closes it without a callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UINote : UIWindow {

	public TextMeshProUGUI main;

	private static UINote inst;
	public static UINote instance
	{ get { return inst; } }

	void Awake ()
	{
		inst = this;
	}

	public void RunFunction(string s)
	{
		switch(s)
		{
			case "Hide":	{ hide(null); break; }	
		}
	}	

	public static void Show(string tx)
	{
		instance.main.text = tx;
		instance.show(GameUISFX.Type.WindowOpen);
	}
}
