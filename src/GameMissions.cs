/*
 * Keeps each player's live missions and reacts to gameplay events reported by network ID. It adds
 * and removes MissionBase entries on the player's CharacterLive, pushes mission, objective and NPC
 * appearance updates through GameNetworkManager, and advances collect and kill counters. When a
 * counter reaches its maximum the objective completes. If every objective in the mission is then
 * complete and the mission has an NPC, a "speak to" turn-in objective is appended. On the server,
 * Update ticks once a second to count down objective timers and fail them. The static wrappers go
 * through the instance set in Awake, so a component must have woken before they are called.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameMissions : MonoBehaviour
{
    /// <summary>
    /// Overwritten by every Awake, so the component that woke most recently serves all static
    /// calls.
    /// </summary>
    static GameMissions inst;
    /// <summary>
    /// The value -1 means no tick is scheduled yet, and the first server Update replaces it with a
    /// time one second ahead.
    /// </summary>
    float lastTick = -1;

    public static GameMissions instance
    {
        get
        {
            return inst;
        }
    }
    void Awake()
    {
        inst = this;
    }

    public static bool IsMissionGiver (string netID, CharacterLive cl)
    {
        return instance.isMissionGiver(netID, cl);
    }

    public static  bool IsMissionSubject (string netID, CharacterLive cl)
    {
        return instance.isMissionSubject(netID, cl);
    }

    public static void RemoveMission (string netID, MissionBase mb)
    {
        instance.removeMission(netID, mb);
    }
    /// <summary>
    /// Drops the mission from the player, tells the client its mUID is gone, and then resends the
    /// appearance of the mission's NPC if it has one.
    /// </summary>
    void removeMission (string netID, MissionBase mb)
    {
        var cl = GameNetworkManager.PlayersByNetID[netID].charLive;

        // remove mission
        cl.liveMissions.Remove(mb);

        GameNetworkManager.SendRemoveMission(netID, mb.mUID);

        // An npcID of -1 marks a mission with no NPC attached, so there is no appearance to
        // refresh.
        if (mb.npcID != -1){
            var unit = GameController.getNPC(mb.npcID).npc.cont;
            GameNetworkManager.SendAppearance(netID, unit.CUID);
        }
    }

    public static void AddMission (string netID, int mID, int npcID = -1)
    {
        instance.addMission(netID, mID, npcID);
    }
    /// <summary>
    /// Does nothing if the player already has mission mID. Otherwise it builds the mission from the
    /// database entry with a free mUID and registers it on the player before sending it. It then
    /// posts a chat notice, refreshes the NPC's appearance and spawns any collectable items.
    /// </summary>
    void addMission (string netID, int mID, int npcID = -1)
    {
        var cl = GameNetworkManager.PlayersByNetID[netID].charLive;

        if (!cl.hasMission(mID))
        {
            var mission = new MissionBase(GameController.DB.GetMission(mID), npcID, cl.getFreeMUID());
            // Register locally
            cl.liveMissions.Add(mission);
            Debug.LogError("Start mission" + mission.shortDescription);
            GameNetworkManager.SendMission (netID, mission);
            GameNetworkManager.SendMessageLocal(netID, "New mission added '<color=white>" + mission.name + "</color>'");
            if (npcID != -1)
            {
                var unit = GameController.getNPC(npcID).npc.cont;
                GameNetworkManager.SendAppearance(netID, unit.CUID);
            }
            spawnMissionItems(netID, mission);
        }
    }

    public static void SpawnMissionItems(string netID, MissionBase m)
    {
        instance.spawnMissionItems (netID, m);
    }
    void spawnMissionItems(string netID, MissionBase m)
    {
        var cl = GameNetworkManager.PlayersByNetID[netID].charLive;
        foreach (var o in m.objectives)
        {
            if (o is ObjectiveCollect)
            {
                var oc = o as ObjectiveCollect;
                // Only collect objectives with a negative dbID get world items spawned here.
                if (oc.dbID > -1)
                    continue;
                // Spawns the remaining count plus two spare items. For example, with maxQuantity 5
                // and curQuantity 1 the loop runs 4 + 2 = 6 times. Each item is stored in
                // liveItems so that despawnMissionItems can remove it later.
                for (int i = 0; i < (oc.maxQuantity - oc.curQuantity) + 2; i++)
                {
                    Vector3 rndPos = GameController.GetRandomItemPosition(oc.areaHash, oc.subAreaID);
                    var item = GameController.SpawnItem(oc.itemHash, rndPos, -1, 2, -1);
                    oc.liveItems.Add(item);
                }
            }
        }
    }

    public static void DespawnMissionItems (ObjectiveCollect collect)
    {
        instance.despawnMissionItems(collect);
    }
    /// <summary>
    /// Destroys each tracked item that is still non-null, then empties the list so the objective no
    /// longer refers to them.
    /// </summary>
    void despawnMissionItems (ObjectiveCollect collect)
    {
        foreach (var item in collect.liveItems)
        {
            if (item != null)
                item.destroy();
        }
        collect.liveItems.Clear();
    }

    /// <summary>
    /// Returns the itemHash of the first active collect objective, in mission order and then
    /// objective order, whose dbID is -1 (any source) or equals dbID. Objectives with dbID -2 are
    /// skipped. The result is -1 when nothing matches. For example, with active objectives whose
    /// dbIDs are -2 and then -1, the second one's itemHash is returned whatever dbID was passed.
    /// </summary>
    public static int ObjectiveItemGet(string netID, int dbID, int areaID)
    {
        var cl = GameNetworkManager.CharactersByNetID[netID];
        var liveMissions = cl.liveMissions;
        foreach (var m in liveMissions)
        {
            for (int i = 0; i < m.objectives.Count; i++)
            {
                var objective = m.objectives[i];
                if (objective.state == ObjectiveBase.State.Active)
                {
                    if (objective is ObjectiveCollect)
                    {
                        var collect = objective as ObjectiveCollect;

                        // skip collect mission without id
                        if (collect.dbID == -2) continue;

                        if (collect.dbID == -1)
                        {
                            return collect.itemHash;
                        }
                        else if (collect.dbID == dbID)
                        {
                            return collect.itemHash;
                        }
                    }

                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns true if any active collect objective wants this itemHash in this area. An areaHash
    /// of -1 accepts any area.
    /// </summary>
    public static bool RequiresItem(string netID, int itemHash, int areaID)
    {
        var cl = GameNetworkManager.CharactersByNetID[netID];
        var liveMissions = cl.liveMissions;
        foreach (var m in liveMissions)
        {
            for (int i = 0; i < m.objectives.Count; i++)
            {
                var objective = m.objectives[i];
                if (objective.state == ObjectiveBase.State.Active)
                {
                    if (objective is ObjectiveCollect)
                    {
                        var collect = objective as ObjectiveCollect;
                        if (collect.areaHash == -1 || collect.areaHash == areaID)
                        {
                            if (collect.itemHash == itemHash)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Uses the same item and area match as RequiresItem, but does not stop at the first hit: every
    /// matching active objective across all missions is incremented.
    /// </summary>
    public static void ObjectiveItemCollected(string netID, int itemHash, int areaID)
    {
        var cl = GameNetworkManager.CharactersByNetID[netID];
        var liveMissions = cl.liveMissions;
        foreach (var m in liveMissions)
        {
            for (int i = 0; i < m.objectives.Count; i++)
            {
                var objective = m.objectives[i];
                if (objective.state == ObjectiveBase.State.Active)
                {
                    if (objective is ObjectiveCollect)
                    {
                        var collect = objective as ObjectiveCollect;
                        if (collect.areaHash == -1 || collect.areaHash == areaID)
                        {
                            if (collect.itemHash == itemHash)
                            {
                                collect.curQuantity++;
                                // Completion triggers only on exact equality. With maxQuantity 3,
                                // the first two pickups just resend progress and the third
                                // completes the objective. Once completed, the objective is no
                                // longer Active, so later pickups skip it.
                                if (collect.curQuantity == collect.maxQuantity)
                                {
                                    ObjectiveChangeState(netID, objective, ObjectiveBase.State.Completed);
                                    // The whole mission is only checked after an objective
                                    // completes, which is the only point where it can become fully
                                    // complete.
                                    if (IsMissionComplete(m))
                                    {
                                        // find turnin NPC
                                        if (m.npcID != -1)
                                        {
                                            // spawn 'turn-in speak to'
                                            _AddTurnInObjectiveSuccess(netID, m);
                                        }
                                    }
                                }
                                else
                                {
                                    GameNetworkManager.SendObjective(netID, objective);
                                }

                            }
                        }
                    }

                }
            }

        }

    }

    /// <summary>
    /// Appends an active "speak to" objective that points at the mission NPC with the rewards
    /// dialogue and takes a fresh oUID from the mission. Because this new objective is Active,
    /// IsMissionComplete stays false until it is completed too. The objective is sent first and the
    /// NPC's appearance second.
    /// </summary>
    static void _AddTurnInObjectiveSuccess (string netID, MissionBase m)
    {
        var newObjective = new ObjectiveSpeakTo();
        var npc = GameController.getNPC(m.npcID);
        newObjective.mUID = m.mUID;
        newObjective.oUID = m.getFreeOUID();
        newObjective.name = "Speak to " + npc.name;
        newObjective.dialogID = GameDialogue.instance.dialogRewardsID;
        newObjective.charID = m.npcID;

        m.objectives.Add(newObjective);

        GameNetworkManager.SendObjective(netID, newObjective);

        GameNetworkManager.SendAppearance(netID, npc.npc.cont.CUID);
    }

    /// <summary>
    /// Same construction as the success turn-in, but it uses the failure dialogue.
    /// </summary>
    static void _AddTurnInObjectiveFailed(string netID, MissionBase m)
    {
        var newObjective = new ObjectiveSpeakTo();
        var npc = GameController.getNPC(m.npcID);
        newObjective.mUID = m.mUID;
        newObjective.oUID = m.getFreeOUID();
        newObjective.name = "Speak to " + npc.name;
        newObjective.dialogID = GameDialogue.instance.dialogFailureID;
        newObjective.charID = m.npcID;

        m.objectives.Add(newObjective);

        GameNetworkManager.SendObjective(netID, newObjective);

        GameNetworkManager.SendAppearance(netID, npc.npc.cont.CUID);
    }

    /// <summary>
    /// For every mission that contains o, sets each of its objectives to Failed, including ones
    /// already completed. Each of those objectives sends its own "failed" notice and update, and
    /// then a failure turn-in is added if the mission has an NPC. After that the appended turn-in
    /// is Active, so IsMissionFailed returns false for that mission until the turn-in is no longer
    /// Active.
    /// </summary>
    public static void ObjectiveFailed (string netID, ObjectiveBase o)
    {
        var cl = GameNetworkManager.CharactersByNetID[netID];
        var liveMissions = cl.liveMissions;
        foreach (var m in liveMissions)
        {
            if (m.objectives.Contains(o))
            {
                foreach (var mo in m.objectives)
                {
                    ObjectiveChangeState(netID, mo, ObjectiveBase.State.Failed);
                }
                if (m.npcID != -1)
                {
                    _AddTurnInObjectiveFailed(netID, m);
                }
            }

        }

    }

    /// <summary>
    /// The state is set before sending, so the client receives the new state. Only Completed and
    /// Failed produce a chat notice, while every call sends the objective.
    /// </summary>
    public static void ObjectiveChangeState (string netID, ObjectiveBase o, ObjectiveBase.State state)
    {

        o.state = state;
        if (state == ObjectiveBase.State.Completed)
        {
            GameNetworkManager.SendMessageLocal(netID, "Objective '<color=white>" + o.name + "</color>' complete!");
        }
        else if (state == ObjectiveBase.State.Failed)
        {
            GameNetworkManager.SendMessageLocal(netID, "Objective '<color=white>" + o.name + "</color>' failed!");
        }
        GameNetworkManager.SendObjective(netID, o);
    }

    /// <summary>
    /// Unlike collect objectives, kill objectives need areaHash to equal areaID exactly. A dbID of
    /// -1 or lower counts any kill in the area, while a non-negative dbID counts only that type.
    /// </summary>
    public static void NPCKilled(string netID, int dbID, int areaID)
    {
        var cl = GameNetworkManager.CharactersByNetID[netID];
        var liveMissions = cl.liveMissions;
        foreach (var m in liveMissions)
        {
            for (int i = 0; i < m.objectives.Count; i++)
            {
                var objective = m.objectives[i];
                if (objective.state == ObjectiveBase.State.Active)
                {
                    if (objective is ObjectiveKill)
                    {
                        var k = objective as ObjectiveKill;
                        if (k.areaHash == areaID)
                        {
                            if (k.dbID > -1 && k.dbID != dbID)
                                continue;
                            k.curQuantity += 1;
                            // Same exact-equality completion as collecting: with maxQuantity 2,
                            // the first kill sends progress and the second completes the
                            // objective.
                            if (k.curQuantity == k.maxQuantity)
                            {
                                ObjectiveChangeState(netID, k, ObjectiveBase.State.Completed);
                                if (IsMissionComplete(m))
                                {
                                    // find turnin NPC
                                    if (m.npcID != -1)
                                    {
                                        // spawn 'turn-in speak to'
                                        _AddTurnInObjectiveSuccess(netID, m);
                                    }
                                }
                            }
                            else
                            {
                                GameNetworkManager.SendObjective(netID, objective);
                            }
                        }

                    }
                }
            }
        }

    }

    /// <summary>
    /// An objective list with no entries counts as complete.
    /// </summary>
    public static bool IsMissionComplete (MissionBase m)
    {
        foreach (var o in m.objectives)
        {
            if (o.state != ObjectiveBase.State.Completed)
            {
                return false;
            }
        }
        return true;
    }

    public static bool IsAnyObjectiveFailed (MissionBase m)
    {
        foreach (var o in m.objectives)
        {
            if (o.state == ObjectiveBase.State.Failed)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false while any objective is still Active. Otherwise it is true only if some
    /// objective Failed. For example, [Completed, Failed] gives true, [Failed, Active] gives false,
    /// and an empty list gives false.
    /// </summary>
    public static bool IsMissionFailed (MissionBase m)
    {
        bool anyFail = false;
        foreach (var o in m.objectives)
        {
            if (o.state == ObjectiveBase.State.Failed)
            {
                anyFail = true;
            }
            if (o.state == ObjectiveBase.State.Active)
            {
                return false;
            }
        }
        return anyFail;
    }

    /// <summary>
    /// Returns false if the character has no placement, if the player is unknown, or if the player
    /// lacks the placement's required mission. Otherwise it returns true when any offered mission
    /// the player does not yet have has its own prerequisite met and a requiredLevel at or below
    /// the player's level. For example, a level 4 player is not offered a mission that requires
    /// level 5. Entries of -1 are skipped.
    /// </summary>
    bool isMissionGiver (string netID, CharacterLive cl)
    {
        if (!cl.placement)
            return false;

        CharacterLive charLive;
        if (!GameNetworkManager.CharactersByNetID.TryGetValue(netID, out charLive))
        {
            return false;
        }

        if (cl.placement.requireMission != -1)
        {
            // check for prerequisiste mission
            if (!charLive.hasMission(cl.placement.requireMission))
            {
                return false;
            }
        }


        if (cl.placement.missions.Count > 0)
        {
            foreach (var mID in cl.placement.missions)
            {
                if (mID == -1) continue;
                // does NOT have mission
                if (!charLive.hasMission(mID))
                {
                    var m = GameController.DB.GetMission(mID);
                    

                    if (m.requiredMission != -1)
                    {
                        // check for prerequisiste mission
                        if (!charLive.hasMission(m.requiredMission))
                        {
                            continue;
                        }
                    }
                    // check if has right level
                    if (m.requiredLevel <= charLive.lvl)
                    {
                        return true; // give mission
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true when an active objective in an uncompleted mission targets this character. That
    /// means a speak-to whose charID matches the placement's charID, or a kill-boss whose charID
    /// matches the character. When important is set, a kill objective whose dbID matches the
    /// character's dbID also counts. The static wrapper never sets important.
    /// </summary>
    bool isMissionSubject(string netID, CharacterLive cl, bool important = false)
    {
        CharacterLive charLive;
        if (!GameNetworkManager.CharactersByNetID.TryGetValue(netID, out charLive))
        {
            return false;
        }

        var liveMissions = charLive.liveMissions;

        foreach (var mission in liveMissions)
        {
            if (mission.completed)
                continue;

            foreach (var o in mission.objectives)
            {
                if (o.state != ObjectiveBase.State.Active)
                    continue;

                if (o is ObjectiveSpeakTo)
                {
                    // A character with no placement cannot match a speak-to objective.
                    if (!cl.placement)
                        continue;
                    var ost = o as ObjectiveSpeakTo;
                    if (ost.charID == cl.placement.charID)
                    {
                        return true;
                    }
                }

                if (o is ObjectiveKillBoss)
                {
                    var okb = o as ObjectiveKillBoss;
                    if (okb.charID == cl.charID)
                    {
                        return true;
                    }
                }

                if (important)
                    if (o is ObjectiveKill)
                    {
                        var ok = o as ObjectiveKill;
                        if (ok.dbID == cl.dbID)
                        {
                            return true;
                        }
                    }
            }
        }
        return false;
    }

    /// <summary>
    /// Runs only on the server. It uses unscaled time, so the one-second tick ignores
    /// Time.timeScale.
    /// </summary>
    void Update()
    {

        if (!GameNetworkManager.IsServer)
            return;

        if (lastTick == -1)
        {
            lastTick = Time.unscaledTime + 1;
        }
        if (Time.unscaledTime > lastTick)
        {
            foreach (var kv in GameNetworkManager.CharactersByNetID)
            {
                var cl = kv.Value;
                foreach (var m in cl.liveMissions)
                {
                    // Walking backwards means an objective appended during this pass, such as a
                    // failure turn-in, is not visited until the next tick.
                    for (int i = m.objectives.Count - 1; i > -1; i--)
                    {
                        var o = m.objectives[i];
                        // skip those that don't have a timer
                        if (o.timer == 0)
                            continue;

                        // skip those not active
                        if (o.state != ObjectiveBase.State.Active)
                            continue;

                        // Timers count whole ticks. A timer of 3 sends 2, then 1, and on the third
                        // tick reaches 0 and fails the objective.
                        o.timer--;

                        // ObjectiveFailed marks all of the mission's objectives Failed, so the
                        // ones at lower indices are skipped by the Active check later in this same
                        // pass.
                        if (o.timer == 0)
                        {
                            // fail objective
                            GameMissions.ObjectiveFailed(kv.Key, o);
                            // gamenetwork will send anyhow
                        }
                        else
                        {
                            GameNetworkManager.SendObjective(kv.Key, o);
                        }

                    }
                }
            }

            // The next tick is rescheduled relative to now, so a slow frame pushes later ticks
            // back instead of triggering catch-up ticks.
            lastTick = Time.unscaledTime + 1;

        }

    }
}
