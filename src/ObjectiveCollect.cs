using System;
using System.Collections.Generic;

/// <summary>
/// Collect maxQuantity items of itemHash. areaHash -1 accepts any area. dbID -1 lets any NPC drop
/// the item, -2 skips drops, any other value names the NPC; below 0 the items are also spawned in
/// the world (subAreaID -1 means the whole area).
/// </summary>
[Serializable]
public class ObjectiveCollect : ObjectiveBase
{
    public int itemHash;
    public int maxQuantity;
    public int curQuantity;
    public int areaHash = -1;
    public int subAreaID = -1;
    public int dbID = -1;

    [NonSerialized]
    public List<ItemIcon> liveItems = new List<ItemIcon>();
}
