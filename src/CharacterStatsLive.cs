using System;

[Serializable]
public class CharacterStatsLive : CharacterStats{
	public int dbID = -1;
	public float CurrentHealth;
	public float CurrentArmor;

	public CharacterStatsLive(){
	}

	public CharacterStatsLive(CharacterStats s){
		this.MaxHealth = s.MaxHealth;
		this.MaxArmor = s.MaxArmor;
		this.SeeRange = s.SeeRange;
		this.HearRange = s.HearRange;
	}
}
