/*
 * Builds and updates the mission panel from client mission messages. The static entry points
 * forward to the single live window. addMission creates a mission panel, registers it, and then
 * feeds each of its objectives through updateObjective. updateObjective either refreshes an
 * objective panel that is already registered or creates one under its mission. removeMission only
 * starts a fade-out. The dictionary entries stay until _DeleteMission removes the mission and its
 * whole objective map together.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class UIMissionWindow : MonoBehaviour
{
	/// <summary>
	/// Static, and cleared when a new window wakes, since the panels go with the old window.
	/// Missions are keyed by mission UID, and objectives by mission UID and then objective UID.
	/// </summary>
	public static Dictionary<int, UIMission> Missions = new Dictionary<int, UIMission>();
	public static Dictionary<int, Dictionary<int, UIObjective>> Objectives = new Dictionary<int, Dictionary<int, UIObjective>>();

	private static UIMissionWindow inst = null;

	public Transform prefabMission;
	public Transform prefabObjective;
	public Transform parentMission;

	public static UIMissionWindow instance
	{
		get { return inst; }
	}

	void Awake ()
	{
		inst = this;
		Missions.Clear();
		Objectives.Clear();
	}

	public static void AddMission(CustomMessage.MissionClient m)
	{
		instance.addMission(m);
	}

	public static void UpdateObjective(CustomMessage.ObjectiveClient o)
	{
		instance.updateObjective(o);
	}

	public static void RemoveMission(int mUID)
	{
		instance.removeMission(mUID);
	}

	void addMission (CustomMessage.MissionClient m)
	{
		// A repeated mission UID is ignored entirely, including the objectives carried in the
		// repeated message.
		if (Missions.ContainsKey(m.mUID))
		{
			print("Mission already setup!");
			return;
		}

		var gob = Instantiate<Transform>(prefabMission);
		var mission = gob.GetComponent<UIMission>();

		mission.setup(m);
		gob.setParent(parentMission);
		mission.anim.animate(0,1);

		// The mission is registered before its objectives are processed, because updateObjective
		// discards any objective whose mission UID is not in Missions.
		Missions.Add(m.mUID, mission);

		foreach (CustomMessage.ObjectiveClient o in m.objectives)
		{
			updateObjective(o);
		}
	}

	void updateObjective (CustomMessage.ObjectiveClient o)
	{
		// Both levels are checked, so an oUID already present under its mission is set up again
		// rather than added, and the Add further down never meets a duplicate key.
		if (Objectives.ContainsKey(o.mUID) && Objectives[o.mUID].ContainsKey(o.oUID))
		{
			var objective = Objectives[o.mUID][o.oUID];
			objective.setup(o);
		}
		else
		{
			// destroyed prematurely; ignore
			if (!Missions.ContainsKey(o.mUID))
			{
				print("Client: Orphaned Mission Objective recieved and discarded.");
				return;
			}

			var gob = Instantiate<Transform>(prefabObjective);
			var objective = gob.GetComponent<UIObjective>();

			objective.setup(o);
			Missions[o.mUID].addObjective(gob);

			// The inner map for a mission is created lazily by its first objective.
			if(Objectives.ContainsKey(o.mUID))
			{
				Objectives[o.mUID].Add(o.oUID, objective);
			}
			else
			{
				var mObjectives = new Dictionary<int, UIObjective>();
				mObjectives.Add(o.oUID, objective);
				Objectives.Add(o.mUID, mObjectives);
			}

			objective.anim.animate(0,1);
		}

	}

	void removeMission(int mUID)
	{
		if (Missions.TryGetValue(mUID, out UIMission mission))
		{
			// The panel plays its animation from 1 back to 0 and hands mission.destroy as the
			// completion callback.
			mission.anim.animate(1,0,mission.destroy);
		}
	}

	public static void _DeleteMission(int mUID)
	{
		Missions.Remove(mUID);
		Objectives.Remove(mUID);
	}
}
