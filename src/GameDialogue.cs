/*
 * Builds NPC dialogue messages for players and carries out the actions their answers trigger, such
 * as opening the shop, accepting a mission or claiming a mission reward. The static Talk, Run and
 * Get go through the scene singleton set in Awake. talkTo and runFunction choose a dialogue entry,
 * and getDialogue turns it into a message with numbered answers that GameNetworkManager sends.
 * Three dictionaries keyed by the player's network ID carry state between calls: talkTo stores the
 * mission and objective to reward, getDialogue stores a linked mission ID, and the REWARD and
 * ACCEPT functions read them back.
 */
using UnityEngine;
using System.Collections.Generic;
using LiteDB;
using MoreLinq;

public class GameDialogue : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake; every static entry point goes through it, so none can be called before
	/// this component has awoken.
	/// </summary>
	static GameDialogue inst;
	public static GameDialogue instance
	{
		get
		{
			return inst;
		}
	}

	/// <summary>
	/// Per-player state keyed by network ID. This holds the mission whose SpeakTo objective the
	/// player is turning in; talkTo sets it, and REWARD and getDialogue read it.
	/// </summary>
	Dictionary<string, MissionBase> _cachedRewardMission = new Dictionary<string, MissionBase>();
	/// <summary>
	/// The matching SpeakTo objective, which is marked Completed when REWARD succeeds.
	/// </summary>
	Dictionary<string, ObjectiveBase> _cachedRewardObjective = new Dictionary<string, ObjectiveBase>();
	/// <summary>
	/// Mission ID of the last shown dialogue entry that had a linked mission; ACCEPT adds that
	/// mission, and getMissionID returns -1 when the player has no entry.
	/// </summary>
	Dictionary<string, int> _cachedMissionID = new Dictionary<string, int>();
	/// <summary>
	/// Running number put in front of each answer; getDialogue resets it to 1, so every message
	/// starts at "1. ".
	/// </summary>
	int answerCount;
    /// <summary>
    /// Database dialogue IDs for the mission list (with and without offers) and for the
    /// inventory-full reply to a reward claim.
    /// </summary>
    public int dialogMissionsID;
    public int dialogMissionsNoneID;
    public int dialogRewardFullID;
    public int dialogRewardsID;
    public int dialogFailureID;

	/// <summary>
	/// Shared answers picked by index. Indices 0, 1 and 3 are used, so the list needs at least four
	/// entries, and index 1 ends every message getDialogue builds.
	/// </summary>
	public List<Answer> standardAnswers;

	void Awake()
	{
		inst = this;
	}

	/// <summary>
	/// Runs the answer function _func for the player _netID talking to human _CUID. Both IDs are
	/// read with the dictionary indexer, so both must already be registered.
	/// </summary>
	public static void Run(string _netID, int _CUID, string _func)
	{
		instance.runFunction(_netID, _CUID, _func);
	}

	void runFunction(string _netID, int _CUID, string func)
	{
		CharacterLive charLiveFrom = GameNetworkManager.PlayersByNetID[_netID].charLive;
		CharacterLive charLiveTo = GameController.HumansByCUID[_CUID].charLive;

		// A function name not listed here does nothing.
		switch (func)
		{
			case "SHOP":
				{
					clearCached(_netID);
					shop(_netID, _CUID);
					break;
				}
			// Clears the cache and reopens the NPC with forceReset, which skips the SpeakTo check
			// so the NPC's normal dialogue is shown.
			case "RESET":
				{
					clearCached(_netID);
					talkTo(_netID, charLiveTo, true);
					break;
				}
			// Claims the reward for the objective cached by talkTo; with no cached mission or
			// objective nothing happens.
			case "REWARD":
				{
					ObjectiveBase ob = getRewardObjective(_netID);
					MissionBase mb = getRewardMission(_netID);

					if (mb == null || ob == null)
						return;

					// If any objective failed, the reward block is skipped but the mission is
					// still removed below, so failure ends the mission without rewards.
					if (!GameMissions.IsAnyObjectiveFailed(mb)) // Success!
					{
						// take items off player
						foreach (ObjectiveBase o in mb.objectives)
						{
							// Every carried item with a collect objective's hash is taken, not
							// just a set amount, and the objective's world items are despawned.
							if (o is ObjectiveCollect)
							{
								ObjectiveCollect oc = o as ObjectiveCollect;
								var items = charLiveFrom.getAllItems(oc.itemHash);
								foreach (Item i in items)
								{
									charLiveFrom.removeItem(i);
								}
								GameMissions.DespawnMissionItems(oc);
							}
						}

						bool canAdd = true;
						// any item rewards? (only counting first for now)
						if (mb.rewards.Count > 0)
						{
							// Only the first reward decides whether the claim can go ahead; if it
							// cannot be added, the inventory-full dialogue is sent and the
							// function returns with the mission and cache kept, so the claim can
							// be tried again.
							MissionReward mr = mb.rewards[0];
							Item newItem = GameController.DB.getItemByHash(mr.itemID);
							canAdd = charLiveFrom.addItem(newItem, mr.quantity, true);
						}
						if (!canAdd)
						{
							mb = null; // we don't want to remove the quest

							Dialog.LanguageEntry e = GameController.DB.GetDialogue(dialogRewardFullID);
							CustomMessage.Dialogue msg = getDialogue(_netID, e, charLiveTo, new List<Answer>() { standardAnswers[3] });
							GameNetworkManager.SendDialogue(_netID, msg);
							return;
						}
						else
						{
							// All rewards are then added with the last argument false, the
							// objective is completed and the mission ID is recorded as completed.
							foreach (MissionReward _mr in mb.rewards)
							{
								Item reward = GameController.DB.getItemByHash(_mr.itemID);
								charLiveFrom.addItem(reward, _mr.quantity, false);
							}
							GameMissions.ObjectiveChangeState(_netID, ob, ObjectiveBase.State.Completed);
							charLiveFrom.completedMissions.Add(mb.mID);
						}
					}

					// Reached after both success and failure: removes the mission, syncs the
					// inventory, clears the cache and reopens dialogue with the NPC.
					GameMissions.RemoveMission(_netID, mb);

					GameNetworkManager.SendInventory(_netID);
					clearCached(_netID);
					talkTo(_netID, charLiveTo);

					break;
				}
			// Adds the mission cached when the player last saw a mission-linked entry, recording
			// the NPC's charID with it; with nothing cached it only reopens dialogue.
			case "ACCEPT":
				{
					int mID = getMissionID(_netID);
					if (mID != -1)
					{
						GameMissions.AddMission(_netID, mID, charLiveTo.placement.charID);
					}
					talkTo(_netID, charLiveTo);
					break;
				}
			// Lists the missions on offer, picks the dialogue by whether the list is empty, and
			// appends standardAnswers[3] in both cases.
			case "MISSIONS":
				{
					List<Answer> aList = getMissionAnswers(_netID, _CUID);

					Dialog.LanguageEntry e;
					if ( aList.Count > 0 )
					{
						e = GameController.DB.GetDialogue(dialogMissionsID);						
					}
					else
					{
						e = GameController.DB.GetDialogue(dialogMissionsNoneID);
					}

					aList.Add(standardAnswers[3]);

					CustomMessage.Dialogue msg = getDialogue(_netID, e, charLiveTo, aList);
					GameNetworkManager.SendDialogue(_netID, msg);
					break;
				}
			case "END":
				{
					clearCached(_netID);
					break;
				}
		}
	}

	/// <summary>
	/// Builds one answer per mission on the NPC's placement that the player can take. It skips
	/// missions hasMission reports, missions whose requiredMission (when not -1) the player does
	/// not have, and missions above the player's level. Each answer has an empty function, so
	/// addAnswer links it to the mission's dialogBefore entry.
	/// </summary>
	List<Answer> getMissionAnswers(string _netID, int _CUID)
	{
		CharacterLive charLiveFrom = GameNetworkManager.PlayersByNetID[_netID].charLive;
		CharacterLive charLiveTo = GameController.HumansByCUID[_CUID].charLive;

		List<Answer> al = new List<Answer>();

		foreach (int id in charLiveTo.placement.missions)
		{
			if (charLiveFrom.hasMission(id))
				continue;

			MissionBase mb = GameController.DB.GetMission(id);

			if (mb.requiredMission != -1 && !charLiveFrom.hasMission(mb.requiredMission))
				continue;

			if (charLiveFrom.lvl < mb.requiredLevel)
				continue;

			Answer a = new Answer();
			a.entries.Add(mb.answer);
			a.linkedDialog = mb.dialogBefore;
			a.function = string.Empty;
			al.Add(a);
		}

		return al;
	}

	/// <summary>
	/// Entry point for starting a conversation; an unknown CUID is ignored silently.
	/// </summary>
	public static void Talk(string _netID, int _CUID)
	{
		UnitHuman charCont = null;
		if (!GameController.HumansByCUID.TryGetValue(_CUID, out charCont))
			return;

		instance.talkTo(_netID, charCont.charLive);
	}

	void shop(string _netID, int CUID)
	{
		GameNetworkManager.SendShopList(_netID, CUID);
	}

	/// <summary>
	/// Sends one dialogue, checking in this order and stopping at the first match: an active
	/// SpeakTo objective aimed at this NPC (unless forceReset), a refusal for a missing required
	/// item, a refusal for an uncompleted required mission, then dialogAccept. The refusals apply
	/// only when dialogRefuse is set, and characters without a placement get nothing.
	/// </summary>
	void talkTo(string _netID, CharacterLive charLive, bool forceReset = false)
	{
		if (charLive.placement) // its a NPC
		{
			NPCPlacement placement = charLive.placement;
			CharacterLive charLiveTo = GameNetworkManager.PlayersByNetID[_netID].charLive;

            // quest givers
            if ( !forceReset ) 
            {
                foreach (MissionBase mb in charLiveTo.liveMissions)
                {
                    foreach (ObjectiveBase o in mb.objectives)
                    {
                        if (o is ObjectiveSpeakTo)
                        {
                            ObjectiveSpeakTo speakTo = o as ObjectiveSpeakTo;
                            if (speakTo.state != ObjectiveBase.State.Active)
                                continue;

                            if (speakTo.charID == placement.charID)
                            {
                                Dialog.LanguageEntry e = GameController.DB.GetDialogue(speakTo.dialogID);

                                // Caching the mission makes getDialogue list its rewards, and lets
                                // a later REWARD complete this objective.
                                setRewardMission(_netID, mb);
                                setRewardObjective(_netID, speakTo);                       

                                CustomMessage.Dialogue msg = getDialogue(_netID, e, charLive);

                                GameNetworkManager.SendDialogue(_netID, msg);
                                return;
                            }
                        }
                    }
                }
            }

			if (placement.requireItem != -1 && placement.dialogRefuse != -1 &&
				charLiveTo.getFirstItem(placement.requireItem) == null)
			{
				Dialog.LanguageEntry e = GameController.DB.GetDialogue(placement.dialogRefuse);
				CustomMessage.Dialogue msg = getDialogue(_netID, e, charLive);
				GameNetworkManager.SendDialogue(_netID, msg);
				return;
			}

			if (placement.requireMission != -1 && placement.dialogRefuse != -1 &&
				!charLiveTo.completedMissions.Contains(placement.requireMission))
			{
				Dialog.LanguageEntry e = GameController.DB.GetDialogue(placement.dialogRefuse);
				CustomMessage.Dialogue msg = getDialogue(_netID, e, charLive);
				GameNetworkManager.SendDialogue(_netID, msg);
				return;
			}

			if ( placement.dialogAccept != -1 )
			{
				Dialog.LanguageEntry e = GameController.DB.GetDialogue(placement.dialogAccept);
				CustomMessage.Dialogue msg = getDialogue(_netID, e, charLive);
				GameNetworkManager.SendDialogue(_netID, msg);
			}	

		}
	}

	void clearCached(string _netID)
	{
		_cachedRewardObjective.Remove(_netID);
		_cachedRewardMission.Remove(_netID);
		_cachedMissionID.Remove(_netID);
	}

	/// <summary>
	/// Adds the player's entry or overwrites it; setRewardObjective and setRewardMission work the
	/// same way.
	/// </summary>
	void setMissionID(string _netID, int _id)
	{
		if (_cachedMissionID.ContainsKey(_netID))
		{
			_cachedMissionID[_netID] = _id;
		}
		else
		{
			_cachedMissionID.Add(_netID, _id);
		}
	}

	int getMissionID(string _netID)
	{
		int i;
		if (!_cachedMissionID.TryGetValue(_netID, out i))
		{
			return -1;
		}
		return i;
	}

	void setRewardObjective(string _netID, ObjectiveBase o)
	{
		if (_cachedRewardObjective.ContainsKey(_netID))
		{
			_cachedRewardObjective[_netID] = o;
		}
		else
		{
			_cachedRewardObjective.Add(_netID, o);
		}
	}

	ObjectiveBase getRewardObjective(string _netID)
	{
		ObjectiveBase o = null;
		_cachedRewardObjective.TryGetValue(_netID, out o);
		return o;
	}

	void setRewardMission(string _netID, MissionBase m)
	{
		if (_cachedRewardMission.ContainsKey(_netID))
		{
			_cachedRewardMission[_netID] = m;
		}
		else
		{
			_cachedRewardMission.Add(_netID, m);
		}
	}

	MissionBase getRewardMission(string _netID)
	{
		MissionBase m = null;
		_cachedRewardMission.TryGetValue(_netID, out m);
		return m;
	}

	// Use this to call a dialog from function 
	public static void Get(string _netID, int _CUID, int _dialogID)
    {		
        var charLive = GameController.HumansByCUID[_CUID].charLive;
		Dialog.LanguageEntry e = GameController.DB.GetDialogue(_dialogID);

        CustomMessage.Dialogue msg = instance.getDialogue(_netID, e, charLive);

		GameNetworkManager.SendDialogue(_netID, msg);
	}

	/// <summary>
	/// Fills in the NPC's name, resource and CUID and the entry's first text, then adds rewards and
	/// answers in a fixed order. The answers are mission-link answers, then the _oAnswers passed
	/// in, then the entry's own answers that pass their item and completed-mission checks, and
	/// standardAnswers[1] last.
	/// </summary>
	CustomMessage.Dialogue getDialogue(string _netID, Dialog.LanguageEntry _entry, CharacterLive _npc, List<Answer> _oAnswers = null)
	{
		CustomMessage.Dialogue msg = new CustomMessage.Dialogue();
		CharacterLive charLive = GameNetworkManager.PlayersByNetID[_netID].charLive;

		answerCount = 1;

		msg.name = _npc.name;
		msg.resourceID = _npc.cont.charLive.resourceID;
		msg.dialog = _entry.entries[0];
		msg.CUID = _npc.cont.CUID;

		// check for mission on NPC first
		MissionBase rewardMission = getRewardMission(_netID);
		// A cached reward mission with rewards wins. Only otherwise is a mission linked to the
		// entry cached for ACCEPT, with its rewards shown and standard answers 0 and 3 numbered 1
		// and 2, so the entry's own answers start at 3.
		if (rewardMission != null && rewardMission.rewards != null && rewardMission.rewards.Count > 0 )
		{
			addRewards(msg, rewardMission);
		}
		else // check for 'talkTo'
		{
			if (_entry.linked_mID != -1)
			{
				MissionBase mLink = GameController.DB.GetMission(_entry.linked_mID);
				setMissionID(_netID, _entry.linked_mID);
				addRewards(msg, mLink);
				addAnswer(msg, standardAnswers[0]);
				addAnswer(msg, standardAnswers[3]);
			}
		}

		if (_oAnswers != null)
		{
			foreach (Answer a in _oAnswers)
			{
				addAnswer(msg, a);
			}
		}

		// any answers?
		foreach (int id in _entry.answers)
		{
			Answer a = GameController.DB.GetAnswer(id);
			if (a.requireItem != -1 && charLive.getFirstItem(a.requireItem) == null)
				continue;

			if (a.requireMission != -1 && ! charLive.completedMissions.Contains(a.requireMission))
				continue;

			addAnswer(msg, a);
		}

		addAnswer(msg, standardAnswers[1]);
		

		return msg;
	}

	void addRewards(CustomMessage.Dialogue msg, MissionBase mission)
	{
		foreach (MissionReward r in mission.rewards)
		{
			CustomMessage.Dialogue.Reward reward = new CustomMessage.Dialogue.Reward()
			{
				itemHash = r.itemID,
				itemQuantity = r.quantity
			};
			msg.rewards.Add(reward);
		}
	}

	/// <summary>
	/// A non-empty function string is sent in answerRef with answerMID -1; otherwise linkedDialog
	/// is sent in answerMID. Only entries[0] of the answer is shown.
	/// </summary>
	void addAnswer(CustomMessage.Dialogue msg, Answer answer)
	{
		// Functions precede linked dialogs

		if ( !string.IsNullOrEmpty(answer.function) )
		{
			addAnswer(msg, answer.entries[0], answer.function);
		}
		else
		{
			addAnswer(msg, answer.entries[0], answer.linkedDialog);
		}
	}

	void addAnswer(CustomMessage.Dialogue msg, string aTx, string aRef)
	{
		// The text gets a number and an indent tag; for example answer 2 with text Bye becomes "2.
		// <indent=5%>Bye</indent>".
		CustomMessage.Dialogue.Answer o = new CustomMessage.Dialogue.Answer()
		{
			answerText = answerCount + ". <indent=5%>" + aTx + "</indent>",
            answerRef = aRef,
			answerMID = -1
		};
		msg.answers.Add(o);
		answerCount++;
	}

	void addAnswer(CustomMessage.Dialogue msg, string aTx, int aDID)
	{
		CustomMessage.Dialogue.Answer o = new CustomMessage.Dialogue.Answer()
		{
			answerText = answerCount + ". <indent=5%>" + aTx + "</indent>",
			answerMID = aDID
		};
		msg.answers.Add(o);
		answerCount++;
	}
}
