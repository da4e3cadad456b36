/*
 * Shows one player's portrait, name, health, armour and cash. Counter text rolls toward new values
 * over timeTakenDuringLerp seconds of unscaled time. setup allocates three lerp slots, with 0 for
 * health, 1 for armour and 2 for cash, and must run before refresh, which needs those arrays.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class UIPlayer : MonoBehaviour , IPointerEnterHandler
{
	public UIAnimatedButton buyButton;

	public UnityEngine.UI.Image imageAvatar;
	public UnityEngine.UI.Image imageBorder;

	public TextMeshProUGUI textName;
	public TextMeshProUGUI textArmor;
	public TextMeshProUGUI textHealth;
	public TextMeshProUGUI textDollar;

	public EnergyBar barArmor;
	public EnergyBar barHealth;

	float maxHealth;
	float maxArmor;

	/// <summary>
	/// -1 means setup has not run, and Update skips the text while it holds.
	/// </summary>
	int CUID = -1;

	float[] _desiredAmount;
  	float[] _startAmount; 
  	float[] _currentAmount;
  	float[] _timeStartedLerping;
  	public float timeTakenDuringLerp = 1f;

  	public void setup(int _CUID, float _maxArmor, float _percArmor, float _maxHealth, float _percHealth, float _cash, int _resourceID, string _tileName)
	{
		_timeStartedLerping = new float[3];
	    _desiredAmount = new float[3];
	    _currentAmount = new float[3];
	    _startAmount = new float[3];

	    CUID = _CUID;
		refresh(_CUID, _maxArmor, _percArmor, _maxHealth, _percHealth, _cash, _resourceID, _tileName);	
	}

	public void showBuyButton(bool stay)
	{
		buyButton.show(stay);
	}

	public void hideBuyButton()
	{
		buyButton.hide();
	}

	public void refresh(int CUID, float _maxArmor, float _percArmor, float _maxHealth, float _percHealth, float _cash, int _resourceID, string _tileName)
	{
		var r = GameResources.Prefabs[_resourceID];

		textName.text = _tileName;

		// The targets are absolute amounts: a max of 100 and a fraction of 0.75 give 75. The bars
		// receive the fractions directly.
		startLerp(0, _maxHealth * _percHealth);
		startLerp(1, _maxArmor * _percArmor);
		startLerp(2, _cash);

		maxHealth = _maxHealth;
		maxArmor = _maxArmor;
		imageAvatar.sprite = r.sprite;
		imageBorder.enabled = false;

		barArmor.setDesiredFill(_percArmor);
		barHealth.setDesiredFill(_percHealth);
	}

	void startLerp(int c, float a)
	{
		_desiredAmount[c] = a;
		_timeStartedLerping[c] = Time.unscaledTime;
		// The lerp starts from the value currently displayed, so a refresh in mid-roll continues
		// from there without jumping.
		_startAmount[c] = _currentAmount[c];
	}

	float tickLerp(int c)
	{
		if (_currentAmount[c] != _desiredAmount[c])
		{
		 	float timeSinceStarted = Time.unscaledTime - _timeStartedLerping[c];
		 	// Mathf.Lerp clamps t to 1, so the value lands exactly on the target, and the check
		 	// above then stops further work. Example: from 50 to 100, 0.5 s into a 1 s roll gives
		 	// 75. Unscaled time keeps the counters moving while the time scale is 0.
		 	float percentageComplete = timeSinceStarted / timeTakenDuringLerp;

		    _currentAmount[c] = Mathf.Lerp(_startAmount[c], _desiredAmount[c], percentageComplete);
		}

		// Only the displayed value is rounded. The stored value keeps its fraction for the next
		// step.
		return Mathf.Round(_currentAmount[c]);
	}


	void Update()
	{
		if (CUID != -1)
		{
		 	textHealth.text = tickLerp(0) + "/" + maxHealth;
			textArmor.text = tickLerp(1) + "/" + maxArmor;
			textDollar.text = tickLerp(2).ToString("C0",UIShop.Culture);
		} 
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Only the local player's own row shows the buy button on hover.
		if (CUID == UnitHuman.LocalPlayer.CUID) showBuyButton(false);
	}
}
