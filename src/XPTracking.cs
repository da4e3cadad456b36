/*
 * Records how many times each skill was used. XPTracker is built from a base record, copying its
 * skill and usage count.
 */
using System;
using UnityEngine;

[Serializable]
public class XPTrackerBase
{
    public SkillType skill;
    public int usage;

    public XPTrackerBase()
    {
        
    }

    /// <summary>
    /// A new record counts the skill's first use, so usage starts at 1.
    /// </summary>
    public XPTrackerBase(SkillType s)
    {
        this.skill = s;
        this.usage = 1;
    }
}

[Serializable]
public class XPTracker : XPTrackerBase
{
    public float increment;

    public XPTracker(XPTrackerBase xpb, CharacterLive c)
    {
        skill = xpb.skill;
        usage = xpb.usage;
    }
}
