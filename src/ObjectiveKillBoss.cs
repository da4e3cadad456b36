using System;

/// <summary>
/// Kill the character with charID.
/// </summary>
[Serializable]
public class ObjectiveKillBoss : ObjectiveBase
{
    public int charID;
}
