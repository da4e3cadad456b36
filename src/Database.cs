/*
 * Holds the game's content tables (characters, weapons, ammo, grenades, items, quest items,
 * skills, elements, purchases) and the mission and localisation databases, which are read from and
 * written to JSON files next to the Assets folder. It also holds the per-player data types: a
 * Profile owns a list of CharacterLive objects, and each CharacterLive is built from a Character
 * template plus the shared Skill and Element lists. A CharacterLive keeps stacked inventory,
 * experience-driven skill levels, and the maximum health and armor derived from those levels.
 * Items share an int hashID that links content entries, inventory stacks and quick bar slots.
 * ProfileBinder limits which types a type-named JSON profile may create.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine.Networking;

/// <summary>
/// A single asset shared by the lookup helpers below; the lists are filled in the inspector or from
/// JSON, and the lookups scan them linearly.
/// </summary>
public class Database : ScriptableObject {

	public static string MissionDBPath = "Assets/Database/MissionDB.json";
	public static string LocalisationDBPath = "Assets/Database/LocalisationDB.json";

	public List<PublicProfile> PUBLIC_PROFILES;

	[Header("Gameplay Attributes")]
	public List<Character> Player;
	public List<Character> NPC;
	public List<Weapon> Weapons;
	public List<Grenade> Grenades;
	public List<Ammo> Ammo;
	public List<Skill> Skills;
	public List<Element> Elements;
	public List<GameItem> Items;
	public List<Purchasable> IAP;
	public List<QuestItem> QuestItems;
	public MissionDB MissionDB;
	public LocalisationDB LocalisationDB;

	[Header("Blacklisting and Verification")]
	public List<string> OfflineEmailValidation;
	public List<string> OfflineIPBlacklist;
	public List<string> OfflineProfanityWords;
	public List<CachedValidation> ValidationCache;

	public string fraudLabsAPIkey;

	public string offlineEmailTimeStamp;
	public string offlineIPTimeStamp;
	public string offlineProfanityTimeStamp;

	/// <summary>
	/// Incremented before use, so the first call to getGuestName returns "Guest502".
	/// </summary>
	private int guestCounter = 501;


	/// <summary>
	/// When the file is missing, the current in-memory LocalisationDB is saved first so the read
	/// below always finds a file. Application.dataPath is the Assets folder, and "/../" makes the
	/// path relative to the folder above it. TypeNameHandling.All must match SaveLocalisationDB,
	/// because the stored $type names are what rebuild derived classes.
	/// </summary>
	public void LoadLocalisationDB(){
		if(!File.Exists(Application.dataPath + "/../" + LocalisationDBPath)){
			SaveLocalisationDB();
		}
		
		JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
		var sr = new StreamReader(Application.dataPath + "/../" + LocalisationDBPath);
		string toParse = sr.ReadToEnd();
		sr.Close();
		LocalisationDB = JsonConvert.DeserializeObject<LocalisationDB>(toParse, settings);
		
		Debug.Log("Localisation DB loaded!");
	}

	/// <summary>
	/// Overwrites the whole file with the current LocalisationDB, including the $type names that
	/// LoadLocalisationDB relies on.
	/// </summary>
	public void SaveLocalisationDB(){
		JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
		string json = JsonConvert.SerializeObject(LocalisationDB, settings);
		StreamWriter sw = new StreamWriter(Application.dataPath +"/../" + LocalisationDBPath);
		sw.Write(json);
		sw.Close();
		
		Debug.Log("Localisation DB saved!");
	}

	/// <summary>
	/// Same flow as LoadLocalisationDB: creates the file from the current MissionDB if it is
	/// absent, then replaces MissionDB with what was read.
	/// </summary>
	public void LoadMissionDB(){
		if(!File.Exists(Application.dataPath + "/../" + MissionDBPath)){
			SaveMissionDB();
		}
		
		JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
		var sr = new StreamReader(Application.dataPath + "/../" + MissionDBPath);
		string toParse = sr.ReadToEnd();
		sr.Close();
		MissionDB = JsonConvert.DeserializeObject<MissionDB>(toParse, settings);
		
		Debug.Log("Mission DB loaded!");
	}

	public void SaveMissionDB(){
		JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
		string json = JsonConvert.SerializeObject(MissionDB, settings);
		StreamWriter sw = new StreamWriter(Application.dataPath +"/../" + MissionDBPath);
		sw.Write(json);
		sw.Close();
		
		Debug.Log("Mission DB saved!");
	}
	
	/// <summary>
	/// mapIndex indexes MissionDB.List and throws if out of range. mID is matched against each
	/// mission's mID, and no match returns null.
	/// </summary>
	public MissionBase GetMission(int mapIndex,int mID){
		MissionMap mm = MissionDB.List[mapIndex];
		foreach(MissionBase mb in mm.Missions){
			if(mb.mID == mID){
				return mb;
			}
		}
		return null;
	}
	
	/// <summary>
	/// dialogIndex indexes LocalisationDB.Dialog and throws when out of range; an lID with no match
	/// in that dialog's table returns null.
	/// </summary>
	public Dialog.LanguageEntry GetDialogue(int dialogIndex,int lID){
		Dialog dialog = LocalisationDB.Dialog[dialogIndex];
		foreach(Dialog.LanguageEntry entry in  dialog.table){
			if(entry.lID == lID){
				return entry;
			}
		}
		return null;
	}
	
	public Answer GetAnswer(int dialogIndex,int aID){
		Dialog dialog = LocalisationDB.Dialog[dialogIndex];
		foreach(Answer a in dialog.answers){
			if(a.aID == aID){
				return a;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Searches every map in order and returns the first mission with that mID, so with duplicate
	/// mIDs across maps the earlier map wins.
	/// </summary>
	public MissionBase GetMission(int mID){
		foreach(MissionMap mm in MissionDB.List){
			foreach(MissionBase mb in mm.Missions){
				if(mb.mID == mID){
					return mb;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns the first entry with this lID across all dialogs, scanned in list order, or null.
	/// </summary>
	public Dialog.LanguageEntry GetDialogue(int lID){
		foreach(Dialog dialog in LocalisationDB.Dialog){
			foreach(Dialog.LanguageEntry entry in dialog.table){
				if(entry.lID == lID){
					return entry;
				}
			}
		}
		return null;
	}
	
	public Answer GetAnswer(int aID){
		foreach(Dialog dialog in LocalisationDB.Dialog){
			foreach(Answer a in dialog.answers){
				if(a.aID == aID){
					return a;
				}
			}
		}
		return null;
	}
	
	public CharacterLive createNewCharacterInProfile(Profile p, int dbID, string name){
		// dbID indexes Player and is also kept as the character's dbID. The new character joins
		// team 0 and gets every element.
		CharacterLive pc = new CharacterLive(Player[dbID], Skills, 0, Elements);
		pc.name = name;
		pc.dbID = dbID;
		pc.liveStats.dbID = dbID;
		p.characters.Add(pc);
		return pc;
	}
	
	/// <summary>
	/// Matches on tCode with ordinal string equality; the first match is returned, or null if none.
	/// </summary>
	public Purchasable GetIAP(string c){
		foreach(Purchasable p in IAP){
			if(p.tCode == c){
				return p;
			}
		}
		return null;
	}

	public string getGuestName(){
		guestCounter++;
		return "Guest"+guestCounter;
	}


	/// <summary>
	/// Unity's int Random.Range excludes its upper bound, so hashes fall in 1000 to 9998. The loop
	/// keeps drawing until no item in any of the five item lists uses the value.
	/// </summary>
	public int getFreeItemHash(){
		int hash = UnityEngine.Random.Range(1000,9999);
		while(getItemByHash(hash)!=null){
			hash = UnityEngine.Random.Range(1000,9999);
		}
		return hash;
	}

	/// <summary>
	/// Same approach as getFreeItemHash, drawing from 1000000 to 9999998 and checking only
	/// PUBLIC_PROFILES.
	/// </summary>
	public int getFreePublicHash(){
		int hash = UnityEngine.Random.Range(1000000, 9999999);
		while (getPublicProfileByHash(hash) != null) {
			hash = UnityEngine.Random.Range(1000000, 9999999);
		}
		return hash;
	}

	public PublicProfile getPublicProfileByHash(int hash){
		foreach(PublicProfile p in PUBLIC_PROFILES){
			if(p.cHash == hash){
				return p;
			}
		}
		return null;
	}

	/// <summary>
	/// Searches weapons, ammo, general items, grenades and quest items in that order and returns
	/// the first match. Because the lists share one hash space, a hash is expected to identify a
	/// single entry.
	/// </summary>
	public Item getItemByHash(int hash){
		foreach(Weapon w in Weapons){
			if(w.hashID == hash){
				return w;
			}
		}

		foreach(Ammo w in Ammo){
			if(w.hashID == hash){
				return w;
			}
		}

		foreach(GameItem w in Items){
			if(w.hashID == hash){
				return w;
			}
		}

		foreach(Grenade w in Grenades){
			if(w.hashID == hash){
				return w;
			}
		}

		foreach(QuestItem w in QuestItems){
			if(w.hashID == hash){
				return w;
			}
		}


		return null;
	}

	/// <summary>
	/// A hashID of -1 marks an entry without a hash. Each new hash is checked against all lists,
	/// including entries given hashes earlier in this pass, so the new hashes don't collide with
	/// one another.
	/// </summary>
	public void populateHashs(){
		foreach(Weapon w in Weapons){
			if(w.hashID == -1){
				w.hashID =  getFreeItemHash();
			}
		}
		
		foreach(Ammo w in Ammo){
			if(w.hashID == -1){
				w.hashID = getFreeItemHash();
			}
		}
		
		foreach(GameItem w in Items){
			if(w.hashID == -1){
				w.hashID = getFreeItemHash();
			}
		}
		
		foreach(Grenade w in Grenades){
			if(w.hashID == -1){
				w.hashID = getFreeItemHash();
			}
		}
		
		foreach(QuestItem w in QuestItems){
			if(w.hashID == -1){
				w.hashID =  getFreeItemHash();
			}
		}
	}

}



[Serializable]
public class Purchasable{
	public string tCode;
	public string description;
	public float cost;
	public float bulkQuantity;
}

[Serializable]
public class Item{
	public string name;

	public int UID = -1;
	public int hashID =-1;

	public int resourceID = -1;
	public int iHashIndex = -1;

	public int minimumLevel;
	public float chanceToFind;
	public int amount = 1;
	public int maxAmount;

	public Vector2 cashHeal;

	public float cost;

	/// <summary>
	/// Unity's float Random.Range includes both ends; the roll is rounded to a whole number, e.g.
	/// cashHeal (5, 10) rolling 7.6 gives 8.
	/// </summary>
	public float getCashHealAmount(){
		return Mathf.Round(UnityEngine.Random.Range(cashHeal.x, cashHeal.y));
	}

}

[Serializable]
public class ItemLive : Item{

	public ItemLive(){
	}
	
	/// <summary>
	/// Copies only the fields listed here. UID stays -1 until _addNewItem assigns one.
	/// </summary>
	public ItemLive(Item i, int amount){
		this.name = i.name;
		this.hashID = i.hashID;
		this.resourceID = i.resourceID;
		this.chanceToFind = i.chanceToFind;
		this.maxAmount = i.maxAmount;
		this.cashHeal = i.cashHeal;

		this.amount = amount;
	}
	
}

[Serializable]
public class Profile{
	public string username;
	public bool renameAllow;
	public int slots = 1;
	/// <summary>
	/// A new profile starts with 100 cash.
	/// </summary>
	private float _cash = 100;

	public float cash{
		get{
			return _cash;
		}
		set{
			_cash = value;
		}
	}

	public List<CharacterLive> characters = new List<CharacterLive>();
	
	public List<int> unlockedSkins = new List<int>();

	public Profile(string n){
		username = n;
	}

	public Profile(){
	}

	public void allowRename(){
		renameAllow = true;
	}
	
	public void disallowRename(){
		renameAllow = false;
	}
	
	public bool isRenameAllowed(){
		return renameAllow;
	}
	
	public void addUnlockedSkin(int n){
		if(!unlockedSkins.Contains(n)){
			unlockedSkins.Add(n);
		}
	}
	
	/// <summary>
	/// Skin 0 counts as unlocked for every profile, even when it is not in unlockedSkins.
	/// </summary>
	public bool hasUnlockedSkin(int n){
		if(n == 0){
			return true;
		}
		return unlockedSkins.Contains(n);
	}

	public int characterCount{
		get{
			return characters.Count;
		}
	}

	public void addCharacterSlot(){
		slots++;
	}

	public int getCharacterSlots(){
		return slots;
	}

	public void deleteCharacterLive(int n){
		characters.RemoveAt (n);
	}

	/// <summary>
	/// Renaming uses up the permission given by allowRename.
	/// </summary>
	public void renameCharacterLive(int n, string s){
		characters[n].name = s;
		renameAllow = false;
	}

	public void addCharacter(CharacterLive cl){
		characters.Add (cl);
	}

	public int getCharacterCount(CharacterLive cl){
		return characters.Count;
	}
}

/// <summary>
/// A profile that comes over the network names its types (TypeNameHandling.All). Only the game's
/// own types, and lists and dictionaries of them, are made from it.
/// </summary>
public class ProfileBinder : Newtonsoft.Json.Serialization.DefaultSerializationBinder {
	/// <summary>
	/// Resolves the type in the usual way first, then rejects any type that isProfileType refuses,
	/// which stops deserialization with an exception.
	/// </summary>
	public override Type BindToType(string assemblyName, string typeName){
		Type type = base.BindToType(assemblyName, typeName);
		if(!isProfileType(type)){
			throw new JsonSerializationException("Type " + typeName + " is not part of a profile");
		}
		return type;
	}

	/// <summary>
	/// Generic types are allowed only when they come from the core library that defines
	/// List&lt;&gt; and every type argument passes this same check recursively, e.g.
	/// Dictionary&lt;int, KillTracker&gt;. Other types are allowed when they are primitive, string,
	/// or defined in the game's own assembly or in the assembly that holds Vector3.
	/// </summary>
	static bool isProfileType(Type type){
		if(type.IsGenericType){
			return type.Assembly == typeof(List<>).Assembly && Array.TrueForAll(type.GetGenericArguments(), isProfileType);
		}
		return type.IsPrimitive || type == typeof(string) || type.Assembly == typeof(Profile).Assembly || type.Assembly == typeof(Vector3).Assembly;
	}
}

public class PublicProfile {
	public int cHash =-1;

	public string name;
	public List<KillTracker> killTrackers;
	public StatsTracker statsTracker;
}

public class StatsTracker{
	public float timeTotalPlayed;
	public float timeLastLogin;
	public float gameCurrencyTotal;
	public float IAPtotal;
}

public class KillTracker{
	public SkillType skill;

	public int shotsFired;
	public int shotsHit;

	public int zombieKills;
	public int humanKills;
	public int playerKills;

	public int knockdowns;

	public KillTracker(SkillType s){
		this.skill = s;
	}

}

[Serializable]
public class Element:Item{
	public ElementType type;
}

[Serializable]
public class ElementLive : Element{
	public int quantity;

	public ElementLive(){}

	public ElementLive(Element e, int quantity, int oID){
		this.name = e.name;
		this.type = e.type;
		this.quantity = quantity;
	}
}



[Serializable]
public class SkillBase {
	public SkillType type;
	public int startLevel;
}

[Serializable]
public class Skill{
	public SkillType type;
	
	public float accuracy;
	public float damage;
	public float health;
	public float armor;
	public float construction;
	public float range;

	public static int GetLevel(float xp) { 
		// The cast applies to (1 + sqrt) before the integer division by 2. With 0 xp, sqrt(1) is 1
		// and 2 / 2 gives level 1. With 100 xp, sqrt(9) is 3 and 4 / 2 gives level 2. With 299 xp,
		// sqrt(24.92) is about 4.99, which truncates to 5, and 5 / 2 gives level 2.
		return (int)(1 + Mathf.Sqrt(1 + 8 * xp / 100)) / 2;
	}
	
	/// <summary>
	/// Inverse of GetLevel, giving the total xp where a level starts: level 2 needs 100 and level 3
	/// needs 300, and GetLevel(300) returns 3.
	/// </summary>
	public static float GetXP(int lvl) { 
		return 0.5f * (lvl * lvl - lvl) * 100;
	}
}

[Serializable]
public class SkillLive:Skill{
	public Skill  skillBase;
	public float experience;

	public SkillLive(){
	}

	public SkillLive(Skill s){
		this.skillBase = s;
		this.type = s.type;
		initLevel();
	}

	/// <summary>
	/// The constructor runs initLevel at zero experience, so every field is copied over afterwards
	/// to match this instance.
	/// </summary>
	public SkillLive getCopy(){
		SkillLive copy = new SkillLive(skillBase);
		copy.experience = experience;

		copy.type = type;
		copy.accuracy = accuracy;
		copy.damage = damage;
		copy.health = health;
		copy.armor = armor;
		copy.construction = construction;
		copy.range = range;
		return copy;
	}

	public int getLevel(){
		return Skill.GetLevel(experience);
	}

	/// <summary>
	/// Each stat is the base value times the current level, so a level 1 skill has exactly the base
	/// stats. Call this after experience changes, or the stats keep the previous level.
	/// </summary>
	public void initLevel(){
		int currentLvl = getLevel ();
		accuracy = skillBase.accuracy * currentLvl;
		damage = skillBase.damage * currentLvl;
		health = skillBase.health * currentLvl;
		armor = skillBase.armor * currentLvl;
		range =skillBase.range * currentLvl;
		construction = skillBase.construction * currentLvl;
	}

}

[System.Serializable]
public class GameItem : Item {
	public ItemType type;
}

[System.Serializable]
public class QuestItem : Item {
	public int questID = -1;
	public int dialogID = -1;
 	
	public int runtime_ObjectiveID = -1;

}

[System.Serializable]
public class QuestLive : QuestItem {
	public QuestLive(){}

	/// <summary>
	/// The quest copy always holds an amount of 1, whatever amount was being added.
	/// </summary>
	public QuestLive(QuestItem q){
		amount = 1;
		this.maxAmount = q.maxAmount;
		this.name = q.name;
		this.chanceToFind = q.chanceToFind;
		this.questID = q.questID;
		this.dialogID = q.dialogID;
		this.runtime_ObjectiveID = q.runtime_ObjectiveID;
		this.hashID = q.hashID;
		this.resourceID = q.resourceID;
	}
}

[Serializable]
public class Ammo : Item{
	public float speed;
	public Vector2 damage;
	public Vector2 foundInQuantity;
	
	/// <summary>
	/// Returns a float within foundInQuantity, not rounded.
	/// </summary>
	public float getQuantity(){
		return UnityEngine.Random.Range(foundInQuantity.x, foundInQuantity.y);
	}
}

[Serializable]
public class AmmoLive : Ammo{
	
	public AmmoLive(){
		
	}

	public AmmoLive(Ammo a, int amount){
		this.name = a.name;
		this.chanceToFind = a.chanceToFind;
		this.speed = a.speed;
		this.damage = a.damage;
		this.hashID = a.hashID;
		this.resourceID = a.resourceID;
		this.maxAmount = a.maxAmount;

		this.amount = amount;
	}
}

[Serializable]
public class Character{
	public string name;
	public int resourceID;
	public CharacterType type;
	public int appearanceIndex;
	public CharacterStats stats;

	public List<SkillBase> startingSkills;

	public float XP;
}

[Serializable]
public class CharacterLive : Character{
	
	[NonSerialized]
	public NPCPlacement placement;

	public int dbID =-1;
	public int charID =-1;
	public int teamID =-1;
	public int areaID =-1;
	public int subAreaID =-1;
	public bool invunerable;

	public Vector3 moveToPosition;

	[NonSerialized]
	public Transform transform;

	[NonSerialized]
	public UnitHuman cont;

	[NonSerialized]
	public UIBlip liveBlip;

	public int inventorySlots = 6;

	public List<MissionBase> liveMissions;
	

	public CharacterStatsLive liveStats;
	

	public List<int> completedMissions;

	public Dictionary<int, KillTracker> killTracker;

	public StatsTracker statsTracker;
	
	public List<SkillLive> liveSkills;
	public List<ElementLive> liveElements;
	public List<Item> inventory;
	public List<int> inventoryHashs;
	public List<int> quickBarHashs;
	
	public int equippedWeaponHashID = -1;
	public int equippedSubItemHashID = -1;
	
	public Vector3 position;
	public Quaternion rotation;
	
	public int lvl = 1;
	private float lvlXP;
	
	public CharacterLive(){
	}
	
	public CharacterLive(Character c){
		this.name = c.name;
		this.type = c.type;
		this.resourceID = c.resourceID;
		this.appearanceIndex = c.appearanceIndex;
	}
	
	/// <summary>
	/// Order matters here. Skills are created at level 1, then starting experience is added, and
	/// initLevel then rescales every skill and sets the maximum health and armor. initLevel only
	/// adds the change in maximum health to current health, so current health is set to full
	/// afterwards. Each element is given a quantity of 100000.
	/// </summary>
	public CharacterLive(Character c, List<Skill> skills, int tID, List<Element> elements = null){
		this.name = c.name;
		this.type = c.type;
		this.resourceID = c.resourceID;
		this.stats = c.stats;
		this.XP = c.XP;
		this.startingSkills = c.startingSkills;
		this.appearanceIndex = c.appearanceIndex;
		this.lvlXP = XP;
		this.teamID = tID;
		
		inventory = new List<Item>();
		
		liveStats = new CharacterStatsLive(stats);
		liveSkills = new List<SkillLive>();
		
		liveMissions = new List<MissionBase>();
		
		liveElements = new List<ElementLive>();
		completedMissions = new List<int>();
		if(elements != null){
			for(int i=0; i<elements.Count; i++){
				liveElements.Add(new ElementLive(elements[i],100000, i));
			}
		}

		foreach (Skill s in skills) {
			SkillLive ss = new SkillLive(s);
			liveSkills.Add (ss);
			if(startingSkills != null){
				foreach(SkillBase sb in startingSkills){
					if(sb.type == s.type){
						// Every startingSkills entry of this type adds experience, e.g. a
						// startLevel of 3 adds 300 xp, which becomes level 3.
						ss.experience += Skill.GetXP(sb.startLevel);
					}
				}
			}
		}
		
		quickBarHashs = new List<int>();
		
		// Ten quick bar slots, with -1 marking an empty slot.
		for(int i=0; i<10; i++){
			quickBarHashs.Add(-1);
		}
		
		initLevel();
		liveStats.CurrentHealth = liveStats.MaxHealth;
	}
	
	/// <summary>
	/// With test set, this only reports whether the amount would fit and changes nothing. A real
	/// add that succeeds sends chat and inventory messages only when cont is a UnitPlayer, and
	/// plays the collect sound for any cont.
	/// </summary>
	public bool addItem(Item item, int amount=1, bool test = false){
		
		bool added = _addItem (item, amount, test);
		if(!test){
			if(added && cont){
				if(cont is UnitPlayer){
					String playerNetID = (cont as UnitPlayer).netID;
					if(item is Weapon){
						GameNetworkManager.SendMessageLocal(playerNetID, "Recieved weapon <color=yellow>"+item.name+"</color>!");
					}
					else{
						GameNetworkManager.SendMessageLocal(playerNetID, "Recieved <color=white>"+Mathf.RoundToInt(amount)+"</color> x <color=yellow>"+item.name+"</color>");
					}
					if(cont.currentGameArea != null){
						GameMissions.ObjectiveItemCollected(playerNetID, item.hashID, cont.currentGameArea.cHash);
					}
					
					GameNetworkManager.SendInventory(playerNetID);
				}
				cont.sfx.playItemCollect(item);
			}
		
		}
		return added;
	}
	
	bool _addItem(Item i, int amount, bool test){
		List<Item> invList = getAllItems (i.hashID);
		// Without a positive maxAmount, stacks are capped at 5.
		int spaceInPerItem = 5; //default for currency/weapons,etc...

		bool itemAdded = true;

		if(i.maxAmount > 0){
			spaceInPerItem = i.maxAmount;
		}

		
		// Tops up existing stacks of the same hash first, e.g. cap 10, a stack of 8 and an amount
		// of 5: the stack goes to 10 and 3 is carried over.
		foreach (Item currenctItem in invList) {
			int total = currenctItem.amount + amount;
			if( total <= spaceInPerItem){
				if(!test){
					currenctItem.amount += amount; 
				}
				return true; //there is space on an exisiting - all added
			} else {
				// The amount left over is counted in test mode too, so the test needs no more new
				// stacks than the real add.
				int spaceRemaining = spaceInPerItem - currenctItem.amount;
				if(!test){
					currenctItem.amount = spaceInPerItem;
				}
				amount -= spaceRemaining;
			}
		}
		//if amount still has a value either add a new inv item with total if its still less or more space than 5
		while(amount > 0){
			if(amount >= spaceInPerItem){
				itemAdded = _addNewItem(i, spaceInPerItem, test);
				amount -= spaceInPerItem;
			} else {
				itemAdded = _addNewItem(i, amount, test);
				amount = 0;
			}
		}
		
		return itemAdded;
	}
	
	bool _addNewItem(Item orignal, int amount, bool test){
		// Fails once inventory holds inventorySlots entries (6 by default).
		if (inventory.Count >= inventorySlots) {
			return false;
		}

		Item newItem;
		if(orignal is Ammo){
			newItem = new AmmoLive(orignal as Ammo, amount);
		}
		else if(orignal is QuestItem){
			newItem = new QuestLive(orignal as QuestItem);
		}
		else if(orignal is Grenade){
			newItem = new GrenadeLive(orignal as Grenade, amount);
		}
		else if(orignal is Weapon){
			newItem = new WeaponLive(orignal as Weapon);
		} else {
			newItem = new ItemLive(orignal, amount);
		}
		
		// The UID is unique within this character's inventory, in the range 1000 to 9998.
		newItem.UID = getFreeUID();
		
		if(!test){
			inventory.Add(newItem);
		}

		return true;
	}


	/// <summary>
	/// A mission UID in 10000 to 19998 that no live mission uses yet.
	/// </summary>
	public int getFreeMUID(){
		int mUID = UnityEngine.Random.Range(10000, 19999);
		while(getMissionByUID(mUID)!=null){
			mUID = UnityEngine.Random.Range(10000, 19999);
		}
		return mUID;
	}

	public MissionBase getMissionByUID(int uID){
		foreach (MissionBase m in liveMissions) {
			if(m.mUID == uID){
				return m;
			}
		}
		return null;
	}


	public Item getItemByUID(int uID){
		foreach (Item item in inventory) {
			if(item.UID == uID){
				return item;
			}
		}
		return null;
	}

	public int getFreeUID(){
		int UID = UnityEngine.Random.Range(1000,9999);
		while(getItemByUID(UID)!=null){
			UID = UnityEngine.Random.Range(1000,9999);
		}
		return UID;
	}


	/// <summary>
	/// True when the mission is either active or already completed, so a completed mission also
	/// counts as owned.
	/// </summary>
	public bool hasMission(int ID){
		foreach (MissionBase m in liveMissions) {
			if(m.mID == ID){
				return true;
			}
		}

		foreach (int completedID in completedMissions) {
			if(completedID == ID){
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Creates a tracker the first time a weapon hash is asked for, using the skill of the first
	/// inventory stack with that hash.
	/// </summary>
	public KillTracker getTrackerForWeapon(int weaponID){
		if(killTracker.ContainsKey(weaponID)){
			return killTracker[weaponID];
		}

		WeaponLive w = (WeaponLive)getFirstItem(weaponID);
		KillTracker k = new KillTracker(w.skill);
		killTracker.Add(weaponID, k);
		return k;
	}



	/// <summary>
	/// Picks the tracker with the most shots fired; ties keep the earlier entry. When no tracker
	/// has fired a shot, the hash stays -1 and is looked up as is.
	/// </summary>
	public WeaponLive getFavouriteWeapon(){
		int previousMax = 0;
		int mostUsedWeaponHash = -1;
		foreach(KeyValuePair<int, KillTracker> entry in killTracker){
			if(entry.Value.shotsFired > previousMax){
				previousMax = entry.Value.shotsFired;
				mostUsedWeaponHash = entry.Key;
			}
		}

		return (WeaponLive)getFirstItem(mostUsedWeaponHash);
	}

	/// <summary>
	/// Weapons whose skill is not Explosives. liveGrenades returns the remaining WeaponLive
	/// entries.
	/// </summary>
	public List<WeaponLive> liveWeapons{
		get{
			List<WeaponLive> l = new List<WeaponLive>();
			for(int i=0; i<inventory.Count; i++){
				if(inventory[i] is WeaponLive){
					WeaponLive w = inventory[i] as WeaponLive;
					if(w.skill != SkillType.Explosives){
						l.Add(w);
					}
				}
			}

			return l;
		}
	}

	public List<WeaponLive> liveGrenades{
		get{
			List<WeaponLive> l = new List<WeaponLive>();
			for(int i=0; i<inventory.Count; i++){
				if(inventory[i] is WeaponLive){
					WeaponLive w = inventory[i] as WeaponLive;
					if(w.skill == SkillType.Explosives){
						l.Add(w);
					}
				}
			}
			
			return l;
		}
	}

	public float healthPerc{
		get{
			return liveStats.CurrentHealth/liveStats.MaxHealth;
		}
	}

	public float armorPerc{
		get{
			return liveStats.CurrentArmor/liveStats.MaxArmor;
		}
	}

	
	public Item getFirstItem(int hash){
		for(int i = 0; i < inventory.Count; i++){
			if(inventory[i].hashID == hash){
				return inventory[i];
			}
		}
		return null;
	}
	
	public List<Item> getAllItems(int hash){
		List<Item> itemList = new List<Item>();
		for(int i = 0; i < inventory.Count; i++){
			if(inventory[i].hashID == hash){
				itemList.Add(inventory[i]);
			}
		}
		return itemList;
	}
	
	/// <summary>
	/// Removes the stack once its amount reaches exactly 0.
	/// </summary>
	public void useItem(Item item){
		item.amount--;
		if(item.amount == 0){
			removeItem(item);
		}
	}
	
	/// <summary>
	/// Clears the inventoryHashs slot that holds the item's UID. The quick bar slot for the hash is
	/// cleared only when no other stack with that hash remains.
	/// </summary>
	public void removeItem(Item item){
		int index = inventoryHashs.IndexOf(item.UID);
		inventoryHashs[index] = -1;
		inventory.Remove(item);
		
		if(getFirstItem (item.hashID)==null){
			int quickIndex = quickBarHashs.IndexOf (item.hashID);
			if(quickIndex != -1){
				quickBarHashs[quickIndex] = -1;
			}
		}
	}

	/// <summary>
	/// Does nothing while invunerable; otherwise the result is clamped to 0 to MaxHealth.
	/// </summary>
	public void adjustHealth(float hp){
		if(invunerable){
			return;
		}

		liveStats.CurrentHealth += hp;
		liveStats.CurrentHealth = Mathf.Clamp(liveStats.CurrentHealth,0, liveStats.MaxHealth);
	}

	public void adjustArmor(float armor){
		if(invunerable){
			return;
		}
		
		liveStats.CurrentArmor += armor;
		liveStats.CurrentArmor = Mathf.Clamp(liveStats.CurrentArmor,0, liveStats.MaxArmor);
	}

	/// <summary>
	/// oID indexes liveElements, which follows the order of the Elements list used at construction.
	/// The check uses the unrounded amount, while the change applied is rounded.
	/// </summary>
	public bool adjustElement(int oID, float amount){
		ElementLive e = liveElements[oID];
		if(e.quantity+amount < 0){
			return false;
		}

		e.quantity += Mathf.RoundToInt(amount);
		return true;
	}

	/// <summary>
	/// Returns a damage multiplier. When this character's level is at or below oLvl, damage is
	/// taken in full (1). Otherwise ScaleRange is given the range 1 to 9 and the outputs 0.95 to
	/// 0.05, and the result is clamped to 0.05 to 0.95.
	/// </summary>
	public float getDamageResistance(int oLvl){
		int lvl_diff = (lvl)-(oLvl);
		if(lvl_diff <= 0){
			return 1;
		}

		float damageMult = lvl_diff.ScaleRange(1, 9, 0.95f, 0.05f);
		damageMult = Mathf.Clamp(damageMult, 0.05f, 0.95f);
		return damageMult;
	}
	
	/// <summary>
	/// The result is clamped to at least 1, so every reward is at least 1 xp.
	/// </summary>
	public float getExperience(int oLvl){
		int lvl_diff = (oLvl)-(lvl);
		float XpMult = lvl_diff.ScaleRange(1, 9, 0.6f, 0.1f);
		
		
		return Mathf.Clamp(XpMult*lvlXP, 1, float.PositiveInfinity);
	}
	
	/// <summary>
	/// The character's level is the highest skill level. Expects at least one skill, since it
	/// starts from liveSkills[0].
	/// </summary>
	int getLevel(){
		int maxLvl = liveSkills[0].getLevel();
		for(int i=1; i<liveSkills.Count; i++){
			int l = liveSkills[i].getLevel();
			if(l > maxLvl){
				maxLvl = l;
			}
		}
		return maxLvl;
	}
	
	/// <summary>
	/// Returns true when the overall level changed. Current health moves by the change in max
	/// health, e.g. max 100 to 130 with current 50 gives 80. lvlXP is XP times the new level.
	/// </summary>
	public bool initLevel(){
		int i=0;
		for(i=0; i< liveSkills.Count;i++){
			liveSkills[i].initLevel();
		}

		float curMaxHealth = liveStats.MaxHealth;
		liveStats.MaxHealth = getMaxHealth();
		liveStats.MaxArmor = getMaxArmor();

		float healthDiff = liveStats.MaxHealth-curMaxHealth;

		liveStats.CurrentHealth += healthDiff;

		int old_lvl = lvl;
		lvl = getLevel();
		lvlXP = XP*lvl;

		return old_lvl != lvl;

	}
	
	/// <summary>
	/// Skills above level 1 each add base MaxHealth times their health stat, e.g. base 100 and a
	/// level 3 skill with base health 0.1 give 100 + 100 * 0.3 = 130. getMaxArmor works the same
	/// way with armor.
	/// </summary>
	public float getMaxHealth(){
		float health = stats.MaxHealth;
		
		foreach (SkillLive s in liveSkills) {
			if(s.getLevel() > 1){
				health += stats.MaxHealth*s.health;
			}
		}
		return health;
	}

	public float getMaxArmor(){
		float armor = stats.MaxArmor;

		foreach (SkillLive s in liveSkills) {
			if(s.getLevel() > 1){
				armor += stats.MaxArmor*s.armor;
			}
		}
		return armor;
	}
	
	/// <summary>
	/// Narrows the firing cone by the skill's accuracy, which is capped at 0.95, e.g. a cone of 10
	/// with accuracy 0.3 gives 7.
	/// </summary>
	public float getAccuracy(SkillType type, float firingCone){
		return firingCone*(1-getAccuracyMult(type));
	}

	/// <summary>
	/// Rolls within damage and adds the skill's share, e.g. a roll of 15 with a damage stat of 0.2
	/// gives 18. The WeaponLive overloads scale the roll by the weapon's damageMult first.
	/// </summary>
	public float getDamage(SkillType skill, Vector2 damage){
		float baseDamage = UnityEngine.Random.Range(damage.x, damage.y);
		return baseDamage + baseDamage*getDamageMult(skill);
	}

	public float getDamage(WeaponLive weapon, Vector2 damage){
		float baseDamage = UnityEngine.Random.Range(damage.x, damage.y)*weapon.damageMult;
		return baseDamage + baseDamage*getDamageMult(weapon.skill);
	}

	public float getDamage(WeaponLive weapon, float damage){
		float baseDamage = damage*weapon.damageMult;
		return baseDamage + baseDamage*getDamageMult(weapon.skill);
	}

	/// <summary>
	/// Adds the xp to every skill of this type, then recomputes levels and returns initLevel's
	/// level-changed flag.
	/// </summary>
	public bool addSkillExperience(SkillType type, float xp){
		for (int i=0; i<liveSkills.Count; i++) {
			SkillLive s = liveSkills[i];
			if(s.type != type){
				continue;
			}
			s.experience += xp;
		}
		return initLevel ();
	}

	/// <summary>
	/// Returns -1 when the character has no skill of this type; getSkillLevel does the same.
	/// </summary>
	public float getSkillExperience(SkillType type){
		for (int i=0; i<liveSkills.Count; i++) {
			SkillLive s = liveSkills[i];
			if(s.type != type){
				continue;
			}
			return s.experience;
		}
		return -1;
	}

	public int getSkillLevel(SkillType type){
		for (int i=0; i<liveSkills.Count; i++) {
			SkillLive s = liveSkills[i];
			if(s.type != type){
				continue;
			}
			return s.getLevel();
		}
		return -1;
	}
	
	/// <summary>
	/// A missing skill gives 0, which leaves damage unchanged in getDamage.
	/// </summary>
	public float getDamageMult(SkillType type){
		for (int i=0; i<liveSkills.Count; i++) {
			SkillLive s = liveSkills[i];
			if(s.type != type){
				continue;
			}
			return s.damage;
		}
		return 0;
	}

	/// <summary>
	/// Capped to 0 to 0.95; returns 0 when the skill is missing.
	/// </summary>
	public float getRangeMult(SkillType type){
		for (int i=0; i<liveSkills.Count; i++) {
			SkillLive s = liveSkills[i];
			if(s.type != type){
				continue;
			}
			return Mathf.Clamp(s.range, 0,0.95f);
		}
		return 0;
	}
	
	public float getAccuracyMult(SkillType type){
		for (int i=0; i<liveSkills.Count; i++) {
			SkillLive s = liveSkills[i];
			if(s.type != type){
				continue;
			}

			return Mathf.Clamp(s.accuracy, 0,0.95f) ;
		}
		return 0;
	}
	
	public float getHealthMult(SkillType type){
		for (int i=0; i<liveSkills.Count; i++) {
			SkillLive s = liveSkills[i];
			if(s.type != type){
				continue;
			}
			
			return s.health;
		}
		return 0;
	}
	
	public float getArmorMult(SkillType type){
		for (int i=0; i<liveSkills.Count; i++) {
			SkillLive s = liveSkills[i];
			if(s.type != type){
				continue;
			}

			return s.armor;
		}
		return 0;
	}
	
	public float getConstructionMult(SkillType type){
		for (int i=0; i<liveSkills.Count; i++) {
			SkillLive s = liveSkills[i];
			if(s.type != type){
				continue;
			}
			
			return s.construction;
		}
		return 0;
	}
}

[Serializable]
public class Grenade : Item {
	public BurnType burnType;
	public float burnChance;
	public VFXType  fxType;
	public Vector2 damage;
	public float range;
}

[Serializable]
public class GrenadeLive : Grenade{
	
	[NonSerialized]
	public Transform liveGrenade;
	
	public GrenadeLive(){
	}

	/// <summary>
	/// Copies the grenade fields through the single-argument constructor, then sets the stack
	/// amount.
	/// </summary>
	public GrenadeLive(Grenade i, int amount):this(i){
		this.amount = amount;
	}

	public GrenadeLive(Grenade i){
		this.burnType = i.burnType;
		this.burnChance = i.burnChance;
		this.damage = i.damage;
		this.fxType = i.fxType;
		this.range = i.range;

		this.name = i.name;
		this.hashID = i.hashID;
		this.resourceID = i.resourceID;
		this.maxAmount = i.maxAmount;
	}
}
