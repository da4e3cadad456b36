using System;
using System.Collections.Generic;

/// <summary>
/// A dialogue answer. entries holds its text per language ([0] is shown). A function (SHOP,
/// ACCEPT, REWARD, MISSIONS, RESET, END) goes before linkedDialog. requireItem and requireMission
/// are -1 when not needed.
/// </summary>
[Serializable]
public class Answer
{
    public int aID;
    public List<string> entries = new List<string>();
    public string function;
    public int linkedDialog = -1;
    public int requireItem = -1;
    public int requireMission = -1;
}
