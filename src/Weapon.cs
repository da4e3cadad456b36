using System;
using System.Collections.Generic;

[Serializable]
public class Weapon : Item{
	public SkillType skill;
	public int ammoID;
	public int meleeID = -1;
	public bool twoHanded;
	public int magazine;
	public float accuracy;
	public float damageMult = 1;
	public float wearLevelMax;

	public List<WeaponAttachment> attachments = new List<WeaponAttachment>();
}
