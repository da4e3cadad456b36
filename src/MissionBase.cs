using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// A mission: the template in MissionDB, and its live copy in CharacterLive.liveMissions.
/// </summary>
[Serializable]
public class MissionBase
{
    public int mID;
    public int mUID = -1;
    public string name;
    public string shortDescription;
    public string answer;
    public int npcID = -1;
    public int requiredLevel;
    public int requiredMission = -1;
    public int dialogBefore = -1;
    public List<ObjectiveBase> objectives = new List<ObjectiveBase>();
    public List<MissionReward> rewards = new List<MissionReward>();

    /// <summary>
    /// Computed by GameMissions.IsMissionComplete, so it is never stored.
    /// </summary>
    [JsonIgnore]
    public bool completed
    {
        get { return GameMissions.IsMissionComplete(this); }
    }

    public MissionBase()
    {
    }

    /// <summary>
    /// A live copy of template: objectives are deep copies owned by this mission, rewards are
    /// shared.
    /// </summary>
    public MissionBase(MissionBase template, int npcID, int mUID)
    {
        mID = template.mID;
        this.mUID = mUID;
        name = template.name;
        shortDescription = template.shortDescription;
        answer = template.answer;
        this.npcID = npcID;
        requiredLevel = template.requiredLevel;
        requiredMission = template.requiredMission;
        dialogBefore = template.dialogBefore;

        JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };
        string json = JsonConvert.SerializeObject(template.objectives, settings);
        objectives = JsonConvert.DeserializeObject<List<ObjectiveBase>>(json, settings);
        foreach (ObjectiveBase o in objectives)
        {
            o.mUID = mUID;
        }
        rewards = new List<MissionReward>(template.rewards);
    }

    public int getFreeOUID()
    {
        int oUID = 0;
        foreach (ObjectiveBase o in objectives)
        {
            if (o.oUID >= oUID)
            {
                oUID = o.oUID + 1;
            }
        }
        return oUID;
    }
}
