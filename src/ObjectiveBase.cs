using System;

/// <summary>
/// A mission objective. name is a format string: {0} takes the amount still needed, {1} the time
/// phrase. timer counts down in seconds; 0 means no timer.
/// </summary>
[Serializable]
public class ObjectiveBase
{
    public enum State
    {
        Active,
        Completed,
        Failed
    }

    public int mUID;
    public int oUID;
    public string name;
    public bool watched;
    public State state;
    public int timer;
}
