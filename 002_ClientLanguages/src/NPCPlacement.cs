using System.Collections.Generic;
using UnityEngine;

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

    public void init()
    {
        throw new System.NotImplementedException();
    }

    public Vector3 getNextWaypoint(bool _loop)
    {
        throw new System.NotImplementedException();
    }
}
