using System;
using System.Collections.Generic;

/// <summary>
/// A group of missions in MissionDB.
/// </summary>
[Serializable]
public class MissionMap
{
    public List<MissionBase> Missions = new List<MissionBase>();
}
