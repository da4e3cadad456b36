using System;

/// <summary>
/// Kill maxQuantity NPCs in areaHash; dbID -1 counts any NPC.
/// </summary>
[Serializable]
public class ObjectiveKill : ObjectiveBase
{
    public int areaHash;
    public int dbID = -1;
    public int maxQuantity;
    public int curQuantity;
}
