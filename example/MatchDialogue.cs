using System.Collections.Generic;
using UnityEngine;
using static Example.Kit;

namespace Example
{
    // The match scene's dialogue: GameDialogue's inspector fields and the NPCs' dialogue and missions. The texts
    // are the Database's LocalisationDB (Database.json), the missions MissionDB.json.
    public static partial class Scenes
    {
        // The standard answers go by position: 0 accepts the offered mission, 1 ends (on every dialogue),
        // 3 goes back to the NPC's first dialogue.
        public static GameDialogue Dialogue()
        {
            GameDialogue dialogue = new GameObject("GameDialogue").AddComponent<GameDialogue>();
            dialogue.standardAnswers = new List<Answer>
            {
                StandardAnswer("I will do it.", "ACCEPT"),
                StandardAnswer("Goodbye.", "END"),
                StandardAnswer("What work do you have?", "MISSIONS"),
                StandardAnswer("Let us talk about something else.", "RESET")
            };
            dialogue.dialogMissionsID = 2;
            dialogue.dialogMissionsNoneID = 3;
            dialogue.dialogRewardFullID = 4;
            dialogue.dialogRewardsID = 5;
            dialogue.dialogFailureID = 6;
            return Fill(dialogue);
        }

        static Answer StandardAnswer(string text, string function)
        {
            Answer a = new Answer();
            a.entries.Add(text);
            a.function = function;
            return a;
        }

        // Beside the level's first placement: the trader (charID 1, the Database's NPC) offers missions 1 to 3;
        // the guard (charID 3) refuses who has not done mission 1, whose objective is to speak to him.
        public static void DialoguePlacements(Transform parent)
        {
            NPCPlacement trader = Placement("Trader", parent, new Vector3(-8f, 0f, 6f), 1);
            trader.missions = new List<int> { 1, 2, 3 };
            trader.dialogAccept = 1;

            NPCPlacement guard = Placement("Guard", parent, new Vector3(-14f, 0f, -10f), 3);
            guard.requireMission = 1;
            guard.dialogAccept = 11;
            guard.dialogRefuse = 12;
        }

        static NPCPlacement Placement(string name, Transform parent, Vector3 position, int charID)
        {
            NPCPlacement npc = new GameObject(name).AddComponent<NPCPlacement>();
            npc.transform.SetParent(parent);
            npc.position = position;
            npc.rotation = Quaternion.identity;
            npc.charID = charID;
            return Fill(npc);
        }
    }
}
