using System;

[Serializable]
public class CharacterStats{
	public float MaxHealth;
	public float MaxArmor;
	public float SeeRange;
	public float HearRange;
}
