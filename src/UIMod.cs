/*
 * Shows one weapon attachment in the shop, with its name, its price and a single button that
 * alternates between adding and removing the attachment through UIShop.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIMod : MonoBehaviour {

	WeaponAttachment attachment;

	public TextMeshProUGUI main;
	public TextMeshProUGUI cost;
	public UIButton buttonAdd;

	public void RunFunction(string func)
	{
		// Each branch rewrites both the button's label and its message, so the next click sends
		// the opposite command.
		switch(func)
		{
			case "Add":
			{
				UIShop.instance.addAttachment(this.attachment);
				buttonAdd.tx.text = "Remove";
				buttonAdd.message = "Remove";
				break;
			}
			case "Remove":
			{
				UIShop.instance.removeAttachment(this.attachment);
				buttonAdd.tx.text = "Add";
				buttonAdd.message = "Add";
				break;
			}
		}
	}
	
	public void setup(WeaponAttachment a)
	{
		attachment = a;
		main.text = a.name;
		// "C0" formats the price as currency with no decimals, in the shop's culture.
		cost.text = a.cost.ToString("C0",UIShop.Culture);

		// The price is recoloured only when it exceeds the player's dollars; otherwise the colour
		// is left unchanged.
		if(a.cost > UIShop.instance.ShopData.dollars)
		{
			cost.color = GameUI.Colors[0];
		}

		buttonAdd.isDisabled = a.fitted;
	}
}
