using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A designer-placed NPC: charID is its entry in the Database's NPCs. Zombies and turrets join
/// the enemies' team (1), the others the players' (0). The NPC is spawned once the match server
/// runs; on a client nothing is spawned.
/// </summary>
public class NPCPlacement : MonoBehaviour
{
    public int charID;
    public CharacterLive npc;

    public Vector3 position;
    public Quaternion rotation;
    public bool allowRoam;
    public List<Transform> waypoints;

    public List<int> saleItems;
    public List<int> missions;

    public int requireItem = -1;
    public int requireMission = -1;
    public int dialogAccept = -1;
    public int dialogRefuse = -1;

    private int waypointIndex = -1;

    public void init()
    {
        StartCoroutine(spawnWhenServing());
    }

    IEnumerator spawnWhenServing()
    {
        while (!GameNetworkManager.IsServer)
        {
            yield return null;
        }
        Character template = GameController.DB.NPC[charID];
        int teamID = template.type == CharacterType.Zombie || template.type == CharacterType.Turret ? 1 : 0;
        npc = GameController.CreateNPC(charID, teamID);
        npc.placement = this;
        npc.charID = charID;
        npc.position = position;
        npc.rotation = rotation;

        UnitAI unit = GameController.SpawnNPCServer(npc);
        unit.currentGameArea = GameController.GetGameArea(position);
        unit.init();
    }

    /// <summary>
    /// The next waypoint in order; after the last comes the first again, or the last once more
    /// when not looping.
    /// </summary>
    public Vector3 getNextWaypoint(bool _loop)
    {
        waypointIndex++;
        if (waypointIndex >= waypoints.Count)
        {
            waypointIndex = _loop ? 0 : waypoints.Count - 1;
        }
        return waypoints[waypointIndex].position;
    }
}
