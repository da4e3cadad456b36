using System;
using System.Collections.Generic;

[Serializable]
public class WeaponLive : Weapon{
	public float wearLevelCur;

	public WeaponLive(){
	}

	/// <summary>
	/// Each attachment is copied, so fitting one on this weapon leaves the template unchanged.
	/// </summary>
	public WeaponLive(Weapon w){
		this.name = w.name;
		this.hashID = w.hashID;
		this.resourceID = w.resourceID;
		this.minimumLevel = w.minimumLevel;
		this.chanceToFind = w.chanceToFind;
		this.maxAmount = w.maxAmount;
		this.cost = w.cost;

		this.skill = w.skill;
		this.ammoID = w.ammoID;
		this.meleeID = w.meleeID;
		this.twoHanded = w.twoHanded;
		this.magazine = w.magazine;
		this.accuracy = w.accuracy;
		this.damageMult = w.damageMult;
		this.wearLevelMax = w.wearLevelMax;
		this.wearLevelCur = w.wearLevelMax;

		attachments = new List<WeaponAttachment>();
		foreach(WeaponAttachment a in w.attachments){
			attachments.Add(new WeaponAttachment{
				name = a.name,
				cost = a.cost,
				transformIndex = a.transformIndex,
				fitted = a.fitted
			});
		}
	}
}
