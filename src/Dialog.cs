using System;
using System.Collections.Generic;

/// <summary>
/// A group of dialogue texts and the answers they offer.
/// </summary>
[Serializable]
public class Dialog
{
    /// <summary>
    /// One dialogue text: entries holds it per language ([0] is shown), answers the aIDs offered,
    /// linked_mID the mission it offers (-1 none).
    /// </summary>
    [Serializable]
    public class LanguageEntry
    {
        public int lID;
        public List<string> entries = new List<string>();
        public List<int> answers = new List<int>();
        public int linked_mID = -1;
    }

    public List<LanguageEntry> table = new List<LanguageEntry>();
    public List<Answer> answers = new List<Answer>();
}
