using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A zone of the map (its name is announced on entry). On the server its sub-areas keep their
/// zombies, refilled by GameController.RefreshZombies, and an explosion inside a sub-area brings
/// a swarm. The last area to register inits the NPC placements.
/// </summary>
public class GameArea : MonoBehaviour
{
    public int cHash;
    public int musicAreaID;
    public Bounds bounds;
    public List<SubGameArea> subGameAreas = new List<SubGameArea>();
    public List<CharacterLive> NPC = new List<CharacterLive>();
    public int swarmSize = 3;

    void Start()
    {
        GameController.RegisterGameArea(this);
    }

    public void createZombies()
    {
        for (int i = 0; i < subGameAreas.Count; i++)
        {
            SubGameArea sub = subGameAreas[i];
            while (sub.totalCount < sub.zombieCount)
            {
                spawnZombie(i, sub.bounds.Random().OnlyXZ(0));
            }
        }
    }

    /// <summary>
    /// Zombies come from the sub-area of the explosion and walk to it.
    /// </summary>
    public void createSwarm(Vector3 _position)
    {
        int subID = subGameAreas.FindIndex(s => s.bounds.ContainsXZ(_position));
        if (subID == -1)
        {
            return;
        }
        for (int i = 0; i < swarmSize; i++)
        {
            UnitAI zombie = spawnZombie(subID, subGameAreas[subID].bounds.Random().OnlyXZ(0));
            GameController.QueueMovementAdd(zombie, _position, State.Walking);
        }
    }

    /// <summary>
    /// A point of the unit's sub-area to walk to; none for a unit that belongs to no sub-area.
    /// </summary>
    public bool getRoamPosition(Vector3 _from, int _subAreaID, out Vector3 _roam)
    {
        if (_subAreaID < 0 || _subAreaID >= subGameAreas.Count)
        {
            _roam = _from;
            return false;
        }
        _roam = subGameAreas[_subAreaID].bounds.Random().OnlyXZ(_from.y);
        return true;
    }

    UnitAI spawnZombie(int _subAreaID, Vector3 _position)
    {
        int dbID = GameController.DB.NPC.FindIndex(c => c.type == CharacterType.Zombie);
        CharacterLive zombie = GameController.CreateNPC(dbID, 1);
        zombie.areaID = cHash;
        zombie.subAreaID = _subAreaID;
        zombie.position = _position;
        zombie.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
        GameController.SetLevel(zombie, GameController.AveragePlayerLevel);
        NPC.Add(zombie);
        subGameAreas[_subAreaID].totalCount++;

        UnitAI unit = GameController.SpawnNPCServer(zombie);
        unit.currentGameArea = this;
        unit.init();
        return unit;
    }
}
