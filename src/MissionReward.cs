using System;

/// <summary>
/// An item reward of a mission: the item's hash and how many.
/// </summary>
[Serializable]
public class MissionReward
{
    public int itemID;
    public int quantity;
}
