using System.Collections.Generic;
using UnityEngine;

public class GameArea : MonoBehaviour
{
    public int cHash;
    public int musicAreaID;
    public Bounds bounds;
    public List<SubGameArea> subGameAreas;
    public List<CharacterLive> NPC;

    public void createZombies()
    {
        throw new System.NotImplementedException();
    }

    public void createSwarm(Vector3 _position)
    {
        throw new System.NotImplementedException();
    }

    public bool getRoamPosition(Vector3 _from, int _subAreaID, out Vector3 _roam)
    {
        throw new System.NotImplementedException();
    }
}
