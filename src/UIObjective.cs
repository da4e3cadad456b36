/*
 * Shows one mission objective as text with tick and cross icons. setup copies the client message
 * into the panel, and the state setter turns the matching icon on and plays its animation.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIObjective : MonoBehaviour {

	int oUID;
	public CustomMessage.ObjectiveClient o;

	private UIAnimate _ani;
	public UIAnimate anim
	{
		get
		{
			// The lookup runs on first use and again whenever the cached reference reads as
			// missing.
			if (!_ani)
			{
				_ani = GetComponent<UIAnimate>();
			}
			return _ani;
		}
	}

	public UIAnimate tick;
	public UIAnimate cross;
	public TextMeshProUGUI tx;
	ObjectiveBase.State _state;
	public ObjectiveBase.State state
	{ 
		get { return _state; }
		set {
			// Because an unchanged state returns early, repeated setup calls with the same state
			// do not replay the animation. A first setup whose state equals the enum's default
			// value leaves the icons as the prefab has them.
			if (_state == value) return;

			switch (value)
			{
				case ObjectiveBase.State.Active:
				{
					tick.image.enabled = false;
					cross.image.enabled = false;
					break;
				}
				case ObjectiveBase.State.Completed:
				{
					tick.image.enabled = true;
					cross.image.enabled = false;
					animateTick();
					break;
				}
				case ObjectiveBase.State.Failed:
				{
					tick.image.enabled = false;
					cross.image.enabled = true;
					animateCross();
					break;
				}
			}

			_state = value;
		}
	}

	public void setup (CustomMessage.ObjectiveClient _o)
	{
		oUID = _o.oUID;
		o = _o;

		tx.text = o.txt;
		// The message state is an integer cast straight to the enum.
		state = (ObjectiveBase.State)o.state;

	}

	public void animateCross(System.Action aO = null)
	{
		cross.animate(4,1,aO);
	}

	public void animateTick(System.Action aO = null)
	{
		tick.animate(4,1,aO);
	}
}
