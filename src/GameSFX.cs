/*
 * Keeps a registry of audio clips addressed by index ID, plus banks of interchangeable sound
 * variants looked up through the Type and Weapon enums. The bank lists are indexed by enum
 * ordinal, so their order must match the enum declarations.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class GameSFX : SFX {
	static GameSFX inst;
	public List<AudioClip> AllSFX = new List<AudioClip>();
	public List<SFXBankWeapon> weapons = new List<SFXBankWeapon> ();
	public List<SFXBank> sounds = new List<SFXBank> ();
	[Serializable]
	public class SFXBankWeapon {
		public string name;
		public List<SFXEntry> shotsSilenced;
		public List<SFXEntry> shots;
		public SFXEntry dryFire;
		public SFXEntry reloadStart;
		public SFXEntry reloadEnd;
		public SFXEntry getSilencedShot() {
			// Random.Range with ints excludes the upper bound, so each entry is equally likely; an
			// empty list leaves no valid index and the lookup throws.
			return shotsSilenced [UnityEngine.Random.Range (0, shotsSilenced.Count)];
		}
		public SFXEntry getShot() {
			return shots [UnityEngine.Random.Range (0, shots.Count)];
		}
	}
	[Serializable]
	public class SFXBank {
		public string name;
		public List<SFXEntry> clips;
		public SFXEntry getClip() {
			return clips [UnityEngine.Random.Range (0, clips.Count)];
		}
	}
	[Serializable]
	public class SFXEntry {
		public AudioClip clip;
		public int ID;
	}	
	public enum Type {
		Explosion, ImpactFlesh, ImpactBody, ImpactRico, ZombieIdle, ZombieDeath, ZombieAttack, Melee, WalkGrass, WalkWater, WalkConcrete, WalkMetal, WalkDirt, PickupAmmo, PickupCash, PickupWeapon, PickupItem, MalePain, MaleDeath, FemalePain, FemaleDeath
	}
	public enum Weapon {
		Revolver, Pistol, AutoPistol, Rifle, AutoRifle, MachineGun, Shotgun
	}
	public int AddSFX(AudioClip clip) {		
		AllSFX.Add (clip);
		// The returned ID is the clip's first position in the list, so adding a clip that is
		// already listed appends it again but returns the earlier index.
		return AllSFX.IndexOf (clip);
	}
	public static List<SFXBankWeapon> Weapons {
		get {
			return instance.weapons;
		}
	}
	public static List<SFXBank> Sounds {
		get {
			return instance.sounds;
		}
	}
	public static GameSFX instance {
		get {
			return inst;
		}
	}
	void Awake () {
		inst = this;
	}
	public static SFXBankWeapon GetWeaponsBank (Weapon type) {
		return Weapons [(int)type];
	}
	public static SFXEntry GetEntryByType(Type type) {		
		return GameSFX.Sounds [(int)type].getClip ();
	}
	public static AudioClip GetClipByID(int ID) {
		return instance.AllSFX [ID];
	}
}
