using System;
using System.Collections.Generic;

/// <summary>
/// Root of Assets/Database/LocalisationDB.json.
/// </summary>
[Serializable]
public class LocalisationDB
{
    public List<Dialog> Dialog = new List<Dialog>();
}
