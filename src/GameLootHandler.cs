/*
 * Rolls one loot item for a player facing an enemy of a given level, using a weighted pool that
 * chanceOfNothing can make come up empty. getLoot rebuilds the choices on each call: a quest
 * objective item, weapons the player lacks, ammo for the player's non-melee weapons, cash, and
 * sometimes health. Each helper draws random picks from a working list it rebuilds, and one item
 * is then picked by chanceToFind weight.
 */
using UnityEngine;
using MoreLinq;
using System.Collections.Generic;
using LiteDB;

public class GameLootHandler : MonoBehaviour {

	static GameLootHandler inst;
	public static GameLootHandler instance
	{
		get
		{
			return inst;
		}
	} 
	
	public List<Item> choices;
	List<Item> working;
	
	//Modifiers
	public float chanceOfNothing = 0.25f;  
	  
	void Awake()
	{
		inst = this;
	}
  
	public static Item GetLoot(CharacterLive charL, int enemyLvl)
	{
		return instance.getLoot(charL, enemyLvl);
	}
	
	Item getLoot(CharacterLive cl, int enemyLvl)
	{
		choices = new List<Item>();
		
		// ROUGH COVERAGE

		// Mis objectives
		addRelevantQuest(cl, choices); // 1max
		
		// An enemy more than three levels above the player (for example enemy 9 against player 5)
		// adds one non-melee and one melee weapon; otherwise two melee picks are added.
		if (enemyLvl - 3 > cl.lvl)
		{
			addRelevantWeapon(cl, 1, false, choices);
			addRelevantWeapon(cl, 1, true, choices);
		}
		else
		{
			addRelevantWeapon(cl, 2, true, choices); // 2max
		}

		addRelevantAmmo(cl, 3, choices); // 3max
		addItemsOfType(ItemType.Cash, 2, choices);

		// Health joins the pool when the player is below half health, and otherwise about one time
		// in five.
		if ( cl.healthPerc < 0.5f || Random.value > 0.8f )
		{
			addItemsOfType(ItemType.Health, 1, choices);
		}

		// Normalize these weights
		float tally = 0;
		int i;
		for (i = 0; i < choices.Count; i++)
		{
			tally += choices[i].chanceToFind;
		}

		// Nothing is weighted at chanceOfNothing times the summed weights, so 0.25 gives 0.25 /
		// 1.25 = 20% of rolls whatever the pool holds.
		float chanceOfNothingScaled = chanceOfNothing * tally;

		// Scale the nothing chance so that it is by percentage
		tally += chanceOfNothingScaled;		

		// Grab a random chance
		float choice = Random.Range(0, tally);

		// Add the chance to the original tallied value, but don't store it
		tally = 0;
		// Cumulative walk: weights 1, 2 and 1 give bounds 1, 3 and 4 out of a total of 5. A roll
		// of 3.5 picks the third item, and a roll above 4 returns null. An empty pool always
		// returns null.
		for (int it = 0; it < choices.Count; it++)
		{
			tally += choices[it].chanceToFind;
			if (choice <= tally)
			{
				return choices[it];
			}
		}              
		
		return null;
	}

	void addItemsOfType(ItemType it, int quantity, List<Item> choices)
	{
		working = new List<Item>(); 
		for (int i = 0; i < GameController.DB.Items.Count; i++)
		{
			GameItem wC = GameController.DB.Items[i];
			// Items with a chanceToFind of 0 are never offered; picks are made with replacement,
			// so one item can go into the pool more than once.
			if (wC.chanceToFind == 0f)
				continue;
				
		  	if (wC.type == it)
			{
				working.Add(wC);
			} 	
		}	
		
		if ( working.Count == 0)
			return;
			
        for (int i2 = 0; i2 < quantity; i2++)
        {
			choices.Add(working[Random.Range(0, working.Count)]);		
		}
	}

	void addRelevantAmmo(CharacterLive charLive, int quantity, List<Item> choices)
	{
		working = new List<Item>();	
		for (int i = 0; i < charLive.inventory.Count; i++)
		{		
		  	if (charLive.inventory[i] is WeaponLive)
			{
				WeaponLive wL = charLive.inventory[i] as WeaponLive;

				// Melee weapons are skipped; each remaining weapon contributes the ammo item named
				// by its ammoID.
				if ( wL.meleeID != -1)
					continue;

				Ammo a = GameController.DB.getItemByHash(wL.ammoID) as Ammo;
				if (a.chanceToFind == 0f)
					continue;

				working.Add(a);					
			} 	
		} 
		
		if ( working.Count == 0)
			return;
			
        for (int i2 = 0; i2 < quantity; i2++)
        {
			choices.Add(working[Random.Range(0, working.Count)]);		
		}			
	}
	
	void addRelevantQuest(CharacterLive charLive, List<Item> choices)
	{   		
		// The character's controller must be a UnitPlayer; a hash of -1 adds nothing.
		string netID = (charLive.cont as UnitPlayer).netID;
		int hash = GameMissions.ObjectiveItemGet(netID, charLive.appearanceIndex, charLive.areaID);
		if (hash == -1)
			return;
			
		Item i = GameController.DB.getItemByHash(hash);	
		choices.Add(i);
	}
	
	void addRelevantWeapon(CharacterLive charLive, int quantity, bool melee, List<Item> choices)
	{    
		working = new List<Item>();  
		for (int i = 0; i < GameController.DB.Weapons.Count; i++)
		{
			Weapon wC = GameController.DB.Weapons[i];
			if (wC.chanceToFind == 0f)
				continue;
				
			// A weapon with a minimum level appears only two levels later, so minimumLevel 5 needs
			// player level 7. Weapons the player already carries are left out.
			if (wC.minimumLevel != 0 && wC.minimumLevel + 2 > charLive.lvl )
				continue;
			
			if (charLive.getFirstItem(wC.hashID) != null)
				continue;
				
		  	if (melee == (wC.skill == SkillType.Melee))
			{
				working.Add(wC);
			} 	
		}	
		
		if ( working.Count == 0)
			return;
			
        for (int i2 = 0; i2 < quantity; i2++)
        {
			choices.Add(working[Random.Range(0, working.Count)]);		
		}
	}
}
