using System;

/// <summary>
/// Speak to the NPC whose placement has charID; its dialogue is dialogID.
/// </summary>
[Serializable]
public class ObjectiveSpeakTo : ObjectiveBase
{
    public int charID;
    public int dialogID;
}
