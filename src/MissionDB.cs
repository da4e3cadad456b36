using System;
using System.Collections.Generic;

/// <summary>
/// Root of Assets/Database/MissionDB.json.
/// </summary>
[Serializable]
public class MissionDB
{
    public List<MissionMap> List = new List<MissionMap>();
}
