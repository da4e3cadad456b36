/*
 * Counts down dead players once per second of unscaled time and brings each back at zero: they
 * rejoin a team, get full health, enter the getting-up state and have their tile sent. Two ticks
 * before that they are moved to the start point, and every tick sends them a countdown message.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class GameRespawn : MonoBehaviour {
	static GameRespawn inst;
	public List<DeadPlayer> deadPlayers = new List<DeadPlayer>();
	public int timeToRespawn = 5;
	/// <summary>
	/// -1 means no deadline is set; Update then schedules the next tick one second ahead, so ticks
	/// are at least a second apart and continue while the time scale is zero.
	/// </summary>
	private float respawnTimer = -1;
	[Serializable]
	public class DeadPlayer {
		public int count;
		public CharacterLive charLive;
	}
	public static GameRespawn instance {
		get {
			return inst;
		}
	}
	void Awake() {
		inst = this;
	}
		
	public static void AddRespawn (CharacterLive deadCharLive) {
		Debug.LogError (deadCharLive.name + " added to dead list");			
		// A character already counting down is ignored, so its countdown is not restarted.
		foreach (DeadPlayer p in instance.deadPlayers) {							
			if (p.charLive == deadCharLive) {
				//Already dead....
				return;
			}			
		}
		DeadPlayer dp = new DeadPlayer {
			count = instance.timeToRespawn,
			charLive = deadCharLive						
		};
		instance.deadPlayers.Add (dp);				
	}
	void Update() {
		if (respawnTimer == -1) {
			respawnTimer = Time.unscaledTime + 1;
		}
		if (Time.unscaledTime > respawnTimer) {
			// Walking backwards lets entries be removed mid-loop without skipping the next one.
			// With timeToRespawn 5 the messages read 5, 4, 3, 2, 1, the move happens at 2, and the
			// respawn comes on the sixth tick.
			for (int i = deadPlayers.Count - 1; i > -1; i--) {
				DeadPlayer dp = deadPlayers [i];
				UnitPlayer up = dp.charLive.cont as UnitPlayer;
				if (dp.count == 0) {					
					CharacterStatsLive alCharStats = dp.charLive.liveStats;
					GameController.instance.addToTeam (dp.charLive);	
					alCharStats.CurrentHealth = alCharStats.MaxHealth;
					up.stateChange (State.GettingUp);
					GameNetworkManager.SendPlayerTile (up.netID, up.CUID);
					deadPlayers.Remove (dp);
					continue;
				}
				if (dp.count == 2) {
					//Move them to the center...
					Vector3 newPos = GameController.instance.START.position;
					up.setPosition (newPos);
					up.sendUpdate ();
				}
				GameNetworkManager.SendMessageLocal (up.netID, "<color=white>" + dp.charLive.name + "</color> respawns in <color=white>" + dp.count.ToString () + "</color> seconds...");
				dp.count--;
			}
			respawnTimer = -1;
		}
	}
}
